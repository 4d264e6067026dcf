// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
// (The plug-in imports Grasshopper.Kernel.Utility without using a type from it.)
using System.Collections.Generic;

namespace Grasshopper.Kernel.Utility
{
    /// <summary>The order of a solution: each active object after the objects it takes data from.</summary>
    internal static class GH_SolutionOrder
    {
        internal static List<GH_ActiveObject> Sort(IEnumerable<IGH_DocumentObject> objects)
        {
            var order = new List<GH_ActiveObject>();
            var visited = new HashSet<GH_ActiveObject>();
            foreach (IGH_DocumentObject obj in objects)
                if (obj is GH_ActiveObject active) Visit(active, visited, order);
            return order;
        }

        private static void Visit(GH_ActiveObject obj, HashSet<GH_ActiveObject> visited, List<GH_ActiveObject> order)
        {
            if (!visited.Add(obj)) return;
            foreach (IGH_ActiveObject upstream in obj.UpstreamObjects())
                if (upstream is GH_ActiveObject active) Visit(active, visited, order);
            order.Add(obj);
        }
    }
}
