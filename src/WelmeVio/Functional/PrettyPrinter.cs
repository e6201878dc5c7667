/*
 * Builds text by composing deferred writers. Each PrettyPrinter wraps a function that appends to a
 * StringBuilder for a given indent string, and nothing is written until Apply or ToString runs.
 * Add and + run two writers one after the other at the same indent, Indent adds four spaces for
 * everything it wraps, and Line writes one indented line. Concat, ConcatLines and Enumerate turn
 * sequences into writers and enumerate them again on each Apply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace WelmeVio.Functional
{
  public interface IPrettyPrintable
  {
    PrettyPrinter PrettyPrint();
  }

  public class PrettyPrinter : IMonoid<PrettyPrinter>, IPrettyPrintable
  {

    private delegate StringBuilder PrettyPrinterImpl(StringBuilder sb, string indent);

    private PrettyPrinterImpl impl;

    private static string indentIncrement = "    ";

    private PrettyPrinter(PrettyPrinterImpl impl)
    {
      this.impl = impl;
    }

    public StringBuilder Apply(StringBuilder sb, string indent)
    {
      return impl.Invoke(sb, indent);
    }

    public StringBuilder Apply(StringBuilder sb)
    {
      return Apply(sb, string.Empty);
    }

    public override string ToString()
    {
      return Apply(new StringBuilder()).ToString();
    }

    public static readonly PrettyPrinter NewLine =
     new PrettyPrinter((sb, indent) => sb.AppendLine());

    /// <summary>
    /// Uses the identity writer, so p + Empty writes the same text as p.
    /// </summary>
    public static readonly PrettyPrinter Empty =
      new PrettyPrinter();

    public static PrettyPrinter operator +(PrettyPrinter a, PrettyPrinter b)
    {
      return a.Add(b);
    }

    public PrettyPrinter Add(PrettyPrinter other)
    {
      return new PrettyPrinter((sb, indent) =>
        {
          sb = Apply(sb, indent);
          sb = other.Apply(sb, indent);
          return sb;
        }
      );
    }

    public static PrettyPrinter Concat<T>(IEnumerable<T> ps)
      where T : IPrettyPrintable
    {
      return new PrettyPrinter((sb, indent) =>
        {
          foreach (var p in ps)
          {
            sb = p.PrettyPrint().Apply(sb, indent);
          }
          return sb;
        }
      );
    }

    public static PrettyPrinter ConcatLines<T>(IEnumerable<T> ps)
      where T : IPrettyPrintable
    {
      // NewLine appends a bare line break and ignores the indent, so placed after a Line it gives
      // a blank line. A PrettyPrinter is itself IPrettyPrintable, which lets Concat take them
      // directly.
      return Concat(ps.Select(p => p.PrettyPrint()).Intersperse(NewLine));
    }

    public PrettyPrinter AddNewLine()
    {
      return Add(NewLine);
    }

    public PrettyPrinter()
      : this((sb, indent) => sb)
    {
    }

    public static PrettyPrinter Line(string line)
    {
      return new PrettyPrinter((sb, indent) => sb.Append(indent).AppendLine(line));
    }

    public static PrettyPrinter FormatLine(string format, params object[] objects)
    {
      return Line(string.Format(format, objects));
    }

    public static PrettyPrinter Print(object x)
    {
      var p = x as IPrettyPrintable;
      return p == null ? Line(x.ToString()) : p.PrettyPrint();
    }

    public static PrettyPrinter Enumerate<T>(IEnumerable<T> xs, string label)
    {
      return new PrettyPrinter((sb, indent) =>
        {
          foreach (var x in xs)
          {
            // Example: with label "Item" at indent "", each x is written as the line "Item"
            // followed by x's output indented by four spaces.
            sb = (Line(label) + Print(x).Indent()).Apply(sb, indent);
          }
          return sb;
        }
      );
    }

    public PrettyPrinter Indent()
    {
      // Example: Line("a").Indent().Indent() applied at "" writes eight spaces, then a and a line
      // break.
      return new PrettyPrinter((sb, indent) => Apply(sb, indent + indentIncrement));
    }

    public PrettyPrinter PrettyPrint()
    {
      return this;
    }
  }
}
