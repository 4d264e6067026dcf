/*
 * Runs one diagnostic solve of a serialized engine assembly and turns its resolution record into
 * text. Run deserializes the assembly, seeds a session, switches on resolution tracking, solves to
 * completion and passes the finished session's JSON to Format, which prints the counters and one
 * line per resolved slot. When the JSON cannot be read as expected, the raw JSON is returned
 * instead of text.
 */
using System;
using System.Text;

namespace Mivora
{
/// <summary>
/// Resolution annotation. Opens a tracked solve, drives it to completion,
/// and emits a human-readable summary of how each resolved slot was resolved.
/// </summary>
internal static class ResolutionReadout
{
    public static string Run(byte[] engineAssemblyBytes, ulong seed)
    {
        // Checked before deserializing, so an absent engine state yields this message rather than
        // an engine exception.
        if (engineAssemblyBytes == null || engineAssemblyBytes.Length == 0)
            return "Resolution: no engine assembly available (rebuild the assembly).";

        using (var assembly = SoltanixAssembly.Deserialize(engineAssemblyBytes))
        using (var empty = Session.CreateSeeded(assembly, seed))
        {
            SolveStatus openStatus = default;
            // Tracking is set on the session that is then solved, so the JSON read afterwards
            // comes from a tracked run; each step returns a new Session, and every one is disposed
            // separately.
            Session tracked = empty.SetResolutionTracking(true, ref openStatus);
            try
            {
                SolveStatus finishStatus = default;
                using (Session finished = tracked.SolveToCompletion(ref finishStatus))
                {
                    string json = finished.GetResolutionJson();
                    return Format(json, finishStatus, seed);
                }
            }
            finally
            {
                // The finished session is disposed by its using block first, then the tracked one
                // here, then the seeded session and the assembly as the outer using blocks close.
                if (tracked != null) tracked.Dispose();
            }
        }
    }

    private static string Format(string json, SolveStatus status, ulong seed)
    {
        try
        {
            JsonValue root = JsonValue.Parse(json);
            if (root == null || !root.IsObject) return json;

            StringBuilder sb = new StringBuilder();
            int observed = ReadInt(root, "observed");
            int propagated = ReadInt(root, "propagated");
            int unresolved = ReadInt(root, "unresolved");
            int maxOrder = ReadInt(root, "max_order");

            sb.Append("RESOLUTION (diagnostic solve, seed ").Append(seed);
            sb.Append(", status ").Append(status).Append(")\n");
            sb.Append("  observed=").Append(observed);
            sb.Append("  propagated=").Append(propagated);
            sb.Append("  unresolved=").Append(unresolved);
            sb.Append("  maxOrder=").Append(maxOrder).Append("\n");
            sb.Append("  legend: [order] KIND slot@(x,y,z) module\n");

            JsonValue slots = root["slots"];
            if (slots != null)
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    JsonValue e = slots[i];
                    // Entries with no kind are treated as unresolved and skipped, so only resolved
                    // slots get a line.
                    string kind = e["kind"] != null ? e["kind"].AsString() : "unresolved";
                    if (string.Equals(kind, "unresolved", StringComparison.Ordinal))
                        continue;
                    int slot = ReadInt(e, "slot");
                    int order = ReadInt(e, "order");
                    string module = e["module"] != null ? e["module"].AsString() : "";
                    JsonValue pos = e["position"];
                    int px = pos != null && pos.Count > 0 ? pos[0].AsInt() : 0;
                    int py = pos != null && pos.Count > 1 ? pos[1].AsInt() : 0;
                    int pz = pos != null && pos.Count > 2 ? pos[2].AsInt() : 0;
                    // For an entry with order 3, kind K, slot 12, position [1,0,2] and module M
                    // this prints "  [3] K 12@(1,0,2) M"; a position shorter than three values
                    // fills the gaps with 0.
                    sb.Append("  [").Append(order).Append("] ");
                    sb.Append(kind).Append(" ");
                    sb.Append(slot).Append("@(")
                      .Append(px).Append(",")
                      .Append(py).Append(",")
                      .Append(pz).Append(") ");
                    sb.Append(module).Append("\n");
                }
            }
            return sb.ToString();
        }
        catch (Exception)
        {
            return json;
        }
    }

    private static int ReadInt(JsonValue obj, string key)
    {
        JsonValue v = obj[key];
        return v == null ? 0 : v.AsInt();
    }
}
}
