/*
 * Escapes text for use inside a JSON string literal. Only the characters JSON requires are
 * escaped: the quote, the backslash and the control characters below 0x20. The surrounding quotes
 * are left to the caller.
 */
using System.Text;

namespace Mivora
{
    internal static class JsonStringEscape
    {
        /// <summary>
        /// Appends s to sb with JSON escapes applied, for example a"b becomes a\"b and a line
        /// break becomes \n.
        /// </summary>
        internal static void AppendEscaped(StringBuilder sb, string s)
        {
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"':  sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n");  break;
                    case '\r': sb.Append("\\r");  break;
                    case '\t': sb.Append("\\t");  break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
        }
    }
}
