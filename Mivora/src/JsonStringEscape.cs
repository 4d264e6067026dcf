/*
 * Escapes text for use inside a JSON string literal, as LicenseState.JsonEscape does: the quote,
 * the backslash and the control characters below 0x20. The surrounding quotes are left to the
 * caller.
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
            // LicenseState.JsonEscape escapes the same way and adds the quotes, which are left out.
            string quoted = LicenseState.JsonEscape(s);
            sb.Append(quoted, 1, quoted.Length - 2);
        }
    }
}
