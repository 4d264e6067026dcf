/*
 * Checks Grasshopper goo inputs for null or invalid items. It either attaches one runtime message
 * covering every offender, or strips the offenders and warns. The two Validate methods collect
 * offender labels and pass them to ReportIssues, then invert its result, so true means the input
 * is clean. RemoveInvalid changes the caller's list in place instead.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Collections.Generic;

namespace Mivora
{
    /// <summary>
    /// Input validation for the Grasshopper components: null/invalid items are detected and
    /// either reported (fail the run) or removed (run with the valid items).
    /// </summary>
    internal static class GH_Validation
    {
        /// <summary>Adds the standard offender summary to <paramref name="component"/>; false on none.</summary>
        internal static bool ReportIssues(List<string> offenders, string summary,
            GH_RuntimeMessageLevel level, GH_Component component)
        {
            // With no offenders no message is added, so callers can call this without checking
            // first.
            if (offenders.Count == 0) return false;
            component.AddRuntimeMessage(level, ValidationIssues.Format(summary, offenders));
            return true;
        }

        /// <summary>
        /// Reports a list input holding a null or invalid item (with its index) as an error,
        /// naming the items <paramref name="label"/> (for example <c>"Modules"</c>).
        /// </summary>
        internal static bool ValidateList<T>(List<T> list, string label, GH_Component component)
            where T : class, IGH_Goo
        {
            var offenders = new List<string>();
            for (int i = 0; i < list.Count; i++)
                if (list[i] == null || !list[i].IsValid) offenders.Add("#" + i);
            return !ReportIssues(offenders, "Some " + label + " are null or invalid", GH_RuntimeMessageLevel.Error, component);
        }

        /// <summary>
        /// Reports a tree input holding a null or invalid item (with its branch and item
        /// indices) as an error, naming the items <paramref name="label"/>.
        /// </summary>
        internal static bool ValidateTree<T>(GH_Structure<T> tree, string label, GH_Component component)
            where T : class, IGH_Goo
        {
            var offenders = new List<string>();
            for (int i = 0; i < tree.Branches.Count; i++)
            {
                List<T> branch = tree.Branches[i];
                for (int j = 0; j < branch.Count; j++)
                    if (branch[j] == null || !branch[j].IsValid)
                        offenders.Add(string.Format("{0}[{1}]", tree.Paths[i], j));
            }
            return !ReportIssues(offenders, "Some " + label + " are null or invalid", GH_RuntimeMessageLevel.Error, component);
        }

        /// <summary>
        /// Removes each null or invalid item from a list input, with a warning naming how many
        /// were removed; returns the number removed.
        /// </summary>
        internal static int RemoveInvalid<T>(List<T> list, string label, GH_Component component)
            where T : class, IGH_Goo
        {
            int removed = 0;
            // Walks backwards so that RemoveAt only shifts items already checked; going forwards
            // would skip the item after each removal.
            for (int i = list.Count - 1; i >= 0; i--)
                if (list[i] == null || !list[i].IsValid)
                {
                    list.RemoveAt(i);
                    removed++;
                }
            if (removed > 0)
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    string.Format("{0} null or invalid {1} were removed from the input.", removed, label));
            return removed;
        }
    }
}
