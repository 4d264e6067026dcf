/*
 * Builds one-line validation notices: the summary, a colon, up to MaxListed items separated by
 * commas, an optional count of the rest, and a final period.
 */
using System.Collections.Generic;
using System.Text;

namespace Mivora
{
    /// <summary>
    /// Shared formatting for model-validation notices, so every site uses
    /// the same separator, count cap, and ending.
    /// </summary>
    internal static class ValidationIssues
    {
        /// <summary>
        /// How many issue items a notice lists before collapsing the rest
        /// into an "and N more" tally.
        /// </summary>
        internal const int MaxListed = 10;

        /// <summary>
        /// "summary: item1, item2 and N more." — at most
        /// <see cref="MaxListed"/> items are named.
        /// </summary>
        internal static string Format(string summary, List<string> items)
        {
            var sb = new StringBuilder(summary);
            sb.Append(": ");
            // With 12 items, the first 10 are named and " and 2 more" follows. An empty list gives
            // "summary: .".
            var shown = items.Count < MaxListed ? items.Count : MaxListed;
            for (int i = 0; i < shown; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(items[i]);
            }
            int more = items.Count - shown;
            if (more > 0)
            {
                sb.Append(" and ");
                sb.Append(more);
                sb.Append(" more");
            }
            sb.Append(".");
            return sb.ToString();
        }
    }
}
