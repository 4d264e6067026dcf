/*
 * Lists connector face entries that are not covered by a face-wide entry on the same module face.
 * The first pass collects, for each module and direction, the connector and rotation pairs of
 * entries with a negative Ordinal. The second pass keeps the index of every entry without such a
 * match, once for each distinct combination of face, ordinal and pair. Assignments turns those
 * indices into tuples, in ascending index order.
 */
using System;
using System.Collections.Generic;

namespace Mivora
{
    internal static class ConnectorFaceAudit
    {
        /// <summary>
        /// Example: connector "A" with rotation 90 gives "A|90"; the rotation is part of the key,
        /// so the same connector at another rotation counts as a different payload.
        /// </summary>
        private static string PayloadKey(ConnectorFaceEntry entry) =>
            entry.Connector + "|" + entry.Rotation;

        /// <summary>
        /// The direction is cast to int, so "m1:2" names module m1, direction 2.
        /// </summary>
        private static string DirectionKey(ConnectorFaceEntry entry) =>
            entry.Module + ":" + entry.Direction;

        internal static List<int> Run(IList<ConnectorFaceEntry> entries)
        {
            Dictionary<string, HashSet<string>> faceOnlyPayloads = new Dictionary<string, HashSet<string>>();
            for (int source = 0; source < entries.Count; source++)
            {
                // Only entries with a negative Ordinal are recorded here, as face-wide payloads.
                if (entries[source].Ordinal >= 0)
                    continue;
                string directionKey = DirectionKey(entries[source]);
                if (!faceOnlyPayloads.TryGetValue(directionKey, out HashSet<string> payloads))
                {
                    payloads = new HashSet<string>();
                    faceOnlyPayloads[directionKey] = payloads;
                }
                payloads.Add(PayloadKey(entries[source]));
            }

            List<int> mismatches = new List<int>();
            HashSet<string> emittedDirections = new HashSet<string>();
            for (int candidate = 0; candidate < entries.Count; candidate++)
            {
                ConnectorFaceEntry entry = entries[candidate];
                string directionKey = DirectionKey(entry);
                string payloadKey = PayloadKey(entry);
                // This is true only for an entry with a non-negative ordinal whose pair also
                // appears face-wide on the same face. Face-wide entries are therefore never
                // excluded, and the first copy of each is always reported.
                bool payloadInFront = entry.Ordinal >= 0 &&
                                      faceOnlyPayloads.TryGetValue(directionKey, out HashSet<string> payloads) &&
                                      payloads.Contains(payloadKey);
                // Example: (m,0,-1,A,0), (m,0,2,A,0), (m,0,3,B,0), (m,0,3,B,0) gives [0,2]. Index
                // 1 is covered by the face-wide A, and index 3 repeats the key of index 2.
                if (!payloadInFront && emittedDirections.Add(directionKey + ":" + entry.Ordinal + "|" + payloadKey))
                    mismatches.Add(candidate);
            }
            return mismatches;
        }

        internal static (string module, int direction, int ordinal, string connector, int rotation)[] Assignments(
            IList<ConnectorFaceEntry> entries)
        {
            var mismatches = Run(entries);
            var assignments = new (string module, int direction, int ordinal, string connector, int rotation)[mismatches.Count];
            for (int index = 0; index < mismatches.Count; index++)
            {
                ConnectorFaceEntry entry = entries[mismatches[index]];
                assignments[index] = (entry.Module, entry.Direction, entry.Ordinal, entry.Connector, entry.Rotation);
            }
            return assignments;
        }
    }
}
