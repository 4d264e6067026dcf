/*
 * Gives auto-named connector and module components stable short names that do not depend on the
 * order in which the components are found. ScanConnectorComponents walks a Grasshopper document
 * once. It records names that users already supplied into a taken set, and lists each remaining
 * component with the number of names it needs. Resolve then sorts that list by guid and hashes
 * each guid, name index and attempt number with SHA-256 to pick entries from a generated
 * consonant-vowel table. It adds every name it hands out to the shared taken set, so later picks
 * never collide with earlier ones.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Mivora
{
    // Assigns deterministic short names to auto-named components. Each component gets a
    // requested number of names, picked from a name table by hashing its instance guid,
    // so the result does not depend on the order the components were found in.
    internal static class AutoNameGenerator
    {
        /// <summary>
        /// The five-letter table has 16·5·16·5·16 = 102400 names. The four-letter connector table
        /// has 16·5·16·5 = 6400 names.
        /// </summary>
        internal static readonly string[] ModuleNameTable = GenerateTable(5);
        internal static readonly string[] ConnectorNameTable = GenerateTable(4);

        // Generates every name of the given length: even positions take a letter from the
        // consonant list and odd positions one from the vowel list, so each name starts with
        // a consonant and alternates from there.
        private static string[] GenerateTable(int length)
        {
            string consonants = "bdfghklmnprstvwz";
            string vowels = "aeiou";

            int total = 1;
            for (int i = 0; i < length; i++)
            {
                // The table size is the product of the pool sizes per position. For length 4 that
                // is 16, then ×5, ×16 and ×5, giving 6400.
                total *= i % 2 == 0 ? consonants.Length : vowels.Length;
            }

            var table = new string[total];
            var indices = new int[length];
            var chars = new char[length];

            for (int t = 0; t < total; t++)
            {
                for (int i = 0; i < length; i++)
                {
                    string pool = i % 2 == 0 ? consonants : vowels;
                    chars[i] = pool[indices[i]];
                }

                table[t] = new string(chars);

                // increment odometer-style
                for (int i = length - 1; i >= 0; i--)
                {
                    int poolLen = i % 2 == 0 ? consonants.Length : vowels.Length;
                    indices[i]++;
                    if (indices[i] < poolLen)
                        break;
                    indices[i] = 0;
                }
            }

            return table;
        }

        // Returns a map from component instance guid to name array. autoComponents lists each
        // auto-named component with its name count. taken is the set of names already used by
        // user-named components; it is updated with every name handed out.
        internal static Dictionary<Guid, string[]> Resolve(List<Tuple<Guid, int>> autoComponents, HashSet<string> taken, string prefix, string[] table)
        {
            // Sorting in place by guid fixes which component claims a contested name first. This
            // keeps the output the same whatever order the caller collected the components in.
            autoComponents.Sort((a, b) => a.Item1.CompareTo(b.Item1));

            // pick a pseudo-random name for each component from a hash of its guid, the name
            // index and the attempt number
            var pending = new Dictionary<Guid, List<string>>();
            using (var crypto = System.Security.Cryptography.SHA256.Create())
            {
                const int maxAttempts = 100000;
                // The hash input has a fixed layout. Bytes 0–15 hold the guid, bytes 16–19 the
                // little-endian name index and bytes 20–22 the attempt number.
                var input = new byte[23];
                foreach (var component in autoComponents)
                {
                    Buffer.BlockCopy(component.Item1.ToByteArray(), 0, input, 0, 16);
                    var names = new List<string>();

                    for (int index = 0; index < component.Item2; index++)
                    {
                        const int idxShift = 16;
                        input[idxShift] = (byte)index;
                        input[idxShift + 1] = (byte)(index >> 8);
                        input[idxShift + 2] = (byte)(index >> 16);
                        input[idxShift + 3] = (byte)(index >> 24);

                        string name = null;
                        for (int attempt = 0; attempt < maxAttempts; attempt++)
                        {
                            const int attemptShift = 20;
                            // Three bytes are enough for the attempt number because maxAttempts
                            // (100000) is below 2^24.
                            input[attemptShift] = (byte)attempt;
                            input[attemptShift + 1] = (byte)(attempt >> 8);
                            input[attemptShift + 2] = (byte)(attempt >> 16);

                            byte[] hash = crypto.ComputeHash(input, 0, 23);
                            // The first three hash bytes form a 24-bit number, which is reduced
                            // modulo the table size. For example, bytes 01 02 03 give 66051, and
                            // 66051 % 6400 = 2051.
                            uint rand = ((uint)(hash[0] << 16 | hash[1] << 8 | hash[2])) % (uint)table.Length;
                            string candidate = prefix + table[rand];
                            if (!taken.Contains(candidate))
                            {
                                name = candidate;
                                break;
                            }
                        }

                        // This runs only when 100000 hashed candidates were all taken. The name
                        // then falls back to prefix, underscore and the index.
                        if (name == null)
                            name = prefix + "_" + index;

                        // Adding the name to taken right away stops both later indices of this
                        // component and later components from receiving it.
                        taken.Add(name);
                        names.Add(name);
                    }

                    pending[component.Item1] = names;
                }
            }

            var result = new Dictionary<Guid, string[]>();
            foreach (var kv in pending)
                result[kv.Key] = kv.Value.ToArray();
            return result;
        }

        // Collects the connector-producing components of doc. Detectors are listed with one
        // name per group (at least one). Connector components whose name input is wired or
        // holds data add those names to taken and are not listed; the others are listed with
        // the number of names they need, at least one.
        internal static void ScanConnectorComponents(
              GH_Document doc,
              List<Tuple<Guid, int>> autoComponents,
              HashSet<string> taken)
        {
            if (doc == null)
                return;

            foreach (var obj in doc.Objects)
            {
                // Detectors are always auto-named, with one name per group. They get one name even
                // when GroupCount is zero.
                if (obj is GH_DetectConnectorsFromVoxels detector)
                {
                    autoComponents.Add(Tuple.Create(
                        detector.InstanceGuid,
                        Math.Max(1, detector.GroupCount)));
                    continue;
                }

                GH_Component comp;
                if (obj is GH_ConnectorConstruct)
                    comp = (GH_Component)obj;
                else if (obj is GH_ConnectorFromPoint)
                    comp = (GH_Component)obj;
                else
                    continue;

                // Input 0 is treated as the name input. Any source wire or stored data there
                // counts as user naming.
                var param = comp.Params.Input[0];
                if (param.SourceCount > 0 || param.VolatileData.DataCount > 0)
                {
                    // the name input is wired or holds data: its names are taken and the
                    // component is left out of the automatic naming
                    foreach (IGH_Goo param_value in param.VolatileData.AllData(true))
                    {
                        var name = new GH_ConnectorName();
                        // Only values that cast to a valid GH_ConnectorName reserve a name. Other
                        // values are skipped silently.
                        if (name.CastFrom(param_value) && name.IsValid)
                            taken.Add(name.Name);
                    }
                    continue;
                }

                int count;
                if (comp is GH_ConnectorConstruct)
                {
                    // GH_ConnectorConstruct needs one name per data path of input 1.
                    // GH_ConnectorFromPoint takes the larger of input 1's path count and input 2's
                    // item count.
                    count = comp.Params.Input[1].VolatileData.PathCount;
                }
                else
                {
                    count = Math.Max(
                        comp.Params.Input[1].VolatileData.PathCount,
                        comp.Params.Input[2].VolatileData.DataCount);
                }
                // An empty input still yields one name, so every listed component receives at
                // least one.
                if (count == 0)
                    count = 1;

                autoComponents.Add(Tuple.Create(comp.InstanceGuid, count));
            }
        }
    }
}
