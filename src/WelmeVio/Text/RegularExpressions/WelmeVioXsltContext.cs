/*
 * Provides an XsltContext for XPath evaluation that resolves every variable from an
 * XsltArgumentList and offers one custom function, RegexIsMatch(input, pattern). When the context
 * is set on an expression, the engine calls ResolveVariable and ResolveFunction. The objects these
 * return then read back the context's ArgList or a shared cache of compiled regexes. Whitespace is
 * always reported as significant, and every pair of documents compares as equal.
 */
using System;
using WelmeVio.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text.RegularExpressions;

namespace WelmeVio.Text.RegularExpressions
{
    [Serializable()]
    public class WelmeVioXsltContext : XsltContext
    {
        /// <summary>
        /// Only the three-argument constructor sets this; with the other two it stays null, and
        /// evaluating a variable then fails.
        /// </summary>
        private XsltArgumentList m_ArgList;


        public WelmeVioXsltContext()
            : base()
        {
        }

        public WelmeVioXsltContext(NameTable nt)
            : base(nt)
        {
        }
       
        public WelmeVioXsltContext(NameTable nt, XsltArgumentList argList)
            : base(nt)
        {
            m_ArgList = argList;
        }

        public XsltArgumentList ArgList
        {
            get
            {
                return m_ArgList;
            }
        }

        /// <summary>
        /// Holds only a variable name and fetches the value at evaluation time, so changes made to
        /// the argument list after resolution are seen.
        /// </summary>
        [Serializable()]
        public class XsltContextVariable : IXsltContextVariable
        {
            private string m_VarName;

            public XsltContextVariable(string VarName)
            {
                m_VarName = VarName;
            }

            /// <summary>
            /// Requires the context to be a WelmeVioXsltContext that has an argument list. Otherwise
            /// the cast or the GetParam call throws.
            /// </summary>
            public object Evaluate(XsltContext xsltContext) 
            {
                 XsltArgumentList args = ((WelmeVioXsltContext)xsltContext).ArgList;
                 // A name that is absent from the argument list gives null.
                 return args.GetParam(m_VarName, null);
            }

            public bool IsLocal 
            {
                get
                {
                    return false;
                }
            }

            public bool IsParam
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Any lets the engine accept whatever type GetParam returns.
            /// </summary>
            public XPathResultType VariableType
            {
                get
                {
                    return XPathResultType.Any;
                }
            }
        }

        [Serializable()]
        public class RegexIsMatchXsltContextFunction : IXsltContextFunction
        {
            /// <summary>
            /// Created on first use and then shared by every context, so the regex cache it owns
            /// lasts as long as the type.
            /// </summary>
            private static RegexIsMatchXsltContextFunction StaticInstance;
            /// <summary>
            /// Keyed by pattern text; Invoke stores each newly built Regex here.
            /// </summary>
            private Cache regexCache;

            private RegexIsMatchXsltContextFunction()
                : base()
            {
                this.regexCache = new Cache();
            }


            public static RegexIsMatchXsltContextFunction GetInstance()
            {
                if (StaticInstance == null)
                {
                    StaticInstance = new RegexIsMatchXsltContextFunction();
                }
                return StaticInstance;
            }


            public XPathResultType[] ArgTypes
            {
                get
                {
                    return new XPathResultType[] { XPathResultType.String, XPathResultType.String };
                }
            }
            public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
            {
                // ArgTypes declares both arguments as String; the first is the text to test and
                // the second is the pattern.
                string Input       = args[0] as string;
                string RegexPattern = args[1] as string;
                Regex regex = null;
                // A cached entry that is not a Regex comes back null from the as-cast, and it is
                // rebuilt and overwritten below.
                if( this.regexCache.Contains( RegexPattern ) )
                {
                    regex = this.regexCache[RegexPattern] as Regex;
                }
                if (regex == null)
                {
                    // RegexOptions.Compiled makes construction costly, and the cache offsets this
                    // by building each distinct pattern only once.
                    regex = new Regex(RegexPattern, RegexOptions.Compiled);
                    this.regexCache[RegexPattern] = regex;
                }

                return regex.IsMatch(Input);
            }

            public int Maxargs
            {
                get
                {
                    return 2;
                }
            }

            public int Minargs
            {
                get
                {
                    return 2;
                }
            }

            public XPathResultType ReturnType
            {
                get
                {
                    return XPathResultType.Boolean;
                }
            }
        }


        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            // Only the local name and argument types are checked, and the prefix is ignored; any
            // other call returns null, which leaves the function unresolved.
            if (name == "RegexIsMatch" && ArgTypes.Length == 2 && ArgTypes[0] == XPathResultType.String && ArgTypes[1] == XPathResultType.String)
            {
                return RegexIsMatchXsltContextFunction.GetInstance();
            }
            return null;
        }


        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            // The prefix is dropped, so a prefixed and an unprefixed variable with the same local
            // name read the same argument.
            return new WelmeVioXsltContext.XsltContextVariable(name);
        }

        /// <summary>
        /// Returns 0, which reports every pair of documents as equal in document order.
        /// </summary>
        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return 0;
        }

        /// <summary>
        /// Together with Whitespace below, this reports whitespace as significant for every node,
        /// so whitespace-only text nodes are kept.
        /// </summary>
        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }

        public override bool Whitespace
        {
            get
            {
                return true;
            }
        }
    }
}
