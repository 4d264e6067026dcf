/*
 * Merges modules that share a name into one module per name. Modules may share a name only when
 * they are rotation variants of one source module (the Module Rotations output): each variant
 * carries its source's name and the engine orientation index it was rotated by, and the merged
 * module takes the first variant and allows exactly those orientations, one mask bit per index.
 * Any other repeat of a name is reported as an issue. PresetOf and Label read an orientation mask
 * back as a rotational freedom preset, whose masks the engine defines.
 */
using System.Collections.Generic;

namespace Mivora
{
    /// <summary>One module offered for merging, in input order.</summary>
    internal struct RotationMergeEntry
    {
        internal string Name;
        /// <summary>Name of the module it was rotated from; null when it is no variant.</summary>
        internal string SourceName;
        /// <summary>Engine orientation index (0 to 23) of a variant.</summary>
        internal int RotationIndex;
        internal uint OrientationMask;
    }

    /// <summary>One merged module: the entry it is taken from and the mask it gets.</summary>
    internal struct RotationMergeGroup
    {
        /// <summary>Index of the entry the merged module is taken from.</summary>
        internal int Base;
        internal uint OrientationMask;
    }

    internal static class ModuleRotationMerge
    {
        /// <summary>Number of orientations of a cube, one mask bit each.</summary>
        private const int OrientationCount = 24;

        /// <summary>Preset names, indexed by rotational freedom, as the components list them.</summary>
        private static readonly string[] PresetNames = { "None", "X only", "Y only", "Z only", "Full" };

        /// <summary>The engine's mask for each preset, read once.</summary>
        private static uint[] _presetMasks;

        /// <summary>
        /// One group per distinct name, in order of first appearance. A name used once keeps its
        /// entry's mask. A name used several times merges when every entry is a variant of the
        /// same source with its own orientation index; for example variants 0, 4 and 9 of source
        /// "a", all named "a", give one group based on the first with mask bits 0, 4 and 9.
        /// Otherwise the name is added to issues and its group keeps the first entry's mask.
        /// </summary>
        internal static List<RotationMergeGroup> Merge(List<RotationMergeEntry> entries, List<string> issues)
        {
            var groups = new List<RotationMergeGroup>();
            var members = new List<List<int>>();
            var groupByName = new Dictionary<string, int>();
            for (int i = 0; i < entries.Count; i++)
            {
                if (!groupByName.TryGetValue(entries[i].Name, out int g))
                {
                    g = groups.Count;
                    groupByName.Add(entries[i].Name, g);
                    groups.Add(new RotationMergeGroup { Base = i, OrientationMask = entries[i].OrientationMask });
                    members.Add(new List<int>());
                }
                members[g].Add(i);
            }

            for (int g = 0; g < groups.Count; g++)
            {
                if (members[g].Count < 2) continue;
                string source = entries[members[g][0]].SourceName;
                uint mask = 0u;
                bool variants = source != null;
                foreach (int i in members[g])
                {
                    RotationMergeEntry entry = entries[i];
                    // A second entry with the same orientation is a plain duplicate, not a variant.
                    if (entry.SourceName != source || entry.RotationIndex < 0 || entry.RotationIndex >= OrientationCount
                        || (mask & (1u << entry.RotationIndex)) != 0)
                    {
                        variants = false;
                        break;
                    }
                    mask |= 1u << entry.RotationIndex;
                }
                if (!variants)
                {
                    issues.Add("'" + entries[groups[g].Base].Name + "'");
                    continue;
                }
                RotationMergeGroup group = groups[g];
                group.OrientationMask = mask;
                groups[g] = group;
            }
            return groups;
        }

        /// <summary>
        /// The rotational freedom preset (0 to 4) whose engine mask equals the given mask, or -1
        /// when the mask is no preset's, as after merging an arbitrary set of variants.
        /// </summary>
        internal static int PresetOf(uint orientationMask)
        {
            uint[] masks = PresetMasks();
            for (int preset = 0; preset < masks.Length; preset++)
                if (masks[preset] == orientationMask) return preset;
            return -1;
        }

        /// <summary>
        /// Text appended to a module's name in its description: empty for the default mask 1, the
        /// preset name for a preset mask, for example " (rotation: Z only)", and otherwise the
        /// number of allowed orientations, for example " (rotation: 3 of 24 orientations)".
        /// </summary>
        internal static string Label(uint orientationMask)
        {
            if (orientationMask == 1u) return "";
            int preset = PresetOf(orientationMask);
            if (preset >= 0) return " (rotation: " + PresetNames[preset] + ")";
            int count = 0;
            for (int i = 0; i < OrientationCount; i++)
                if ((orientationMask & (1u << i)) != 0) count++;
            return " (rotation: " + count + " of " + OrientationCount + " orientations)";
        }

        private static uint[] PresetMasks()
        {
            if (_presetMasks == null)
            {
                var masks = new uint[PresetNames.Length];
                for (int preset = 0; preset < masks.Length; preset++)
                    masks[preset] = SoltanixNative.OrientationMaskFromRotationalFreedom((uint)preset);
                _presetMasks = masks;
            }
            return _presetMasks;
        }
    }
}
