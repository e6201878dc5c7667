/*
 * Typed list of ParseError items, held by each ParseTree as its Errors.
 */
using System;
using System.Collections.Generic;

namespace TinyPG {
    /// <summary>
    /// Lets a serialized ParseTree also serialize its Errors field.
    /// </summary>
    [Serializable]
    public class ParseErrors : List<ParseError> {
        public ParseErrors() : base() { }
    }
}
