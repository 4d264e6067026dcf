// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// The address of a branch in a data tree: a sequence of integers, shown as {0;1;2}. Paths are
    /// compared element by element; a path that is a prefix of another sorts first.
    /// </summary>
    public class GH_Path : IComparable<GH_Path>
    {
        private int[] _indices;

        public GH_Path() { _indices = new int[0]; }

        public GH_Path(int index) { _indices = new[] { index }; }

        public GH_Path(params int[] args) { _indices = (int[])(args ?? new int[0]).Clone(); }

        public int[] Indices
        {
            get => _indices;
            set => _indices = value ?? new int[0];
        }

        public GH_Path AppendElement(int index) => new GH_Path(_indices.Concat(new[] { index }).ToArray());

        public GH_Path Increment(int index) => Increment(index, 1);

        public GH_Path Increment(int index, int offset)
        {
            var copy = (int[])_indices.Clone();
            copy[index] += offset;
            return new GH_Path(copy);
        }

        public int CompareTo(GH_Path other)
        {
            if (other is null) return 1;
            int n = Math.Min(_indices.Length, other._indices.Length);
            for (int i = 0; i < n; i++)
            {
                int c = _indices[i].CompareTo(other._indices[i]);
                if (c != 0) return c;
            }
            return _indices.Length.CompareTo(other._indices.Length);
        }

        public override bool Equals(object obj) => obj is GH_Path p && CompareTo(p) == 0;

        public override int GetHashCode()
        {
            int h = 17;
            foreach (int i in _indices) h = h * 31 + i;
            return h;
        }

        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }
}
