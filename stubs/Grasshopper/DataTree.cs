// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
    /// <summary>A data tree of plain values (any type), branches kept sorted by path.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();

        public DataTree() { }

        public int BranchCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public IList<GH_Path> Paths => _branches.Keys;

        /// <summary>Adds to the branch {0}.</summary>
        public void Add(T data) => Add(data, new GH_Path(0));

        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>The branch at <paramref name="path"/>, or null.</summary>
        public List<T> Branch(GH_Path path) => _branches.TryGetValue(path, out List<T> branch) ? branch : null;

        public List<T> Branch(int index) => _branches.Values[index];

        IList IGH_DataTree.Branch(GH_Path path) => Branch(path);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out List<T> branch))
            {
                branch = new List<T>();
                _branches.Add(path, branch);
            }
            return branch;
        }

        public bool PathExists(GH_Path path) => _branches.ContainsKey(path);

        /// <summary>Appends every branch of <paramref name="other"/> to the branch with the same path.</summary>
        public void MergeTree(DataTree<T> other)
        {
            foreach (var pair in other._branches) AddRange(pair.Value, pair.Key);
        }
    }
}
