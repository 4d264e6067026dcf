/*
 * Turns the JSON problem list from an Assembly build into message strings, joins them into one
 * summary, and wraps that summary in the Error text saying the Solver cannot run. The methods
 * chain in that order: messages, then summary, then rejection reason. Each falls back to fixed
 * wording when there is nothing to report.
 */
using System.Collections.Generic;

namespace Mivora
{
  /// <summary>
  /// Collects and words the problems reported for an Assembly build, and
  /// the Error text for an Assembly the Solver cannot run on.
  /// </summary>
  internal static class AssemblyValidity
  {
    /// <summary>
    /// The non-empty messages of the problems in problemsJson, in array
    /// order. Empty when the JSON does not parse or holds no messages.
    /// </summary>
    internal static List<string> BuildProblemMessages(string problemsJson)
    {
      List<string> messages = new List<string>();
      JsonValue parsed;
      try
      {
        // A malformed document raises FormatException and yields an empty list rather than an
        // error, so callers then fall back to the generic summary.
        parsed = JsonValue.Parse(problemsJson);
      }
      catch (System.FormatException)
      {
        return messages;
      }
      if (parsed == null)
        return messages;

      for (int i = 0; i < parsed.Count; i++)
      {
        JsonValue problem = parsed[i];
        // The null-conditional chain skips array entries that are null or carry no message, and
        // empty messages are dropped too.
        string message = problem?["message"]?.AsString();
        if (!string.IsNullOrEmpty(message))
          messages.Add(message);
      }
      return messages;
    }

    /// <summary>
    /// The problem messages joined for display, or a generic fallback when
    /// there are none.
    /// </summary>
    internal static string InvalidBuildSummary(List<string> messages)
    {
      return messages.Count > 0
        ? string.Join(" ", messages.ToArray())
        : "recoverable build problems were reported";
    }

    /// <summary>
    /// The Error text for an Assembly whose build is invalid; empty for a
    /// valid Assembly.
    /// </summary>
    internal static string RejectionReason(bool buildInvalid, string buildProblemSummary)
    {
      if (!buildInvalid)
        return "";
      return "Assembly build is incomplete: " +
        (string.IsNullOrEmpty(buildProblemSummary) ? "recoverable build problems were reported." : buildProblemSummary) +
        " The Assembly was emitted with everything that could be built, but the Solver cannot run on it. Fix the problems reported by the component that built the Assembly.";
    }
  }
}
