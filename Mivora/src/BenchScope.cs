/*
 * Times steps inside a component's solve. The caller creates one scope at the start of the solve
 * and calls Mark after each stage, and each mark posts a blank runtime message. When benchmarking
 * is off, the scope holds no stopwatch and every Mark returns at once.
 */
using System.Diagnostics;
using Grasshopper.Kernel;

namespace Mivora
{
    // Timing marks, enabled by Config.BenchmarkingEnabled. When on, each mark adds a blank
    // runtime message to the component with the milliseconds since the previous mark.
    internal struct BenchScope
    {
        private Stopwatch _sw;
        private GH_Component _component;
        private long _lastMs;

        internal static BenchScope Start(GH_Component component)
        {
            if (!Config.BenchmarkingEnabled)
            {
                // The default struct leaves _sw null, and Mark treats that as disabled.
                return new BenchScope(); // null Stopwatch is the off signal
            }
            var scope = new BenchScope
            {
                _sw = Stopwatch.StartNew(),
                _component = component,
                _lastMs = 0,
            };
            return scope;
        }

        internal void Mark(string label)
        {
            if (_sw == null)
            {
                return;
            }
            // The message reports time since the previous mark, not the total. For example, marks
            // at 120 ms and 300 ms print 120 and 180.
            long elapsed = _sw.ElapsedMilliseconds;
            _component.AddRuntimeMessage(
                GH_RuntimeMessageLevel.Blank,
                label + ": " + (elapsed - _lastMs) + " ms");
            // Because BenchScope is a struct, a copy keeps its own _lastMs. Marks on a copy do not
            // advance the original's baseline.
            _lastMs = elapsed;
        }
    }
}
