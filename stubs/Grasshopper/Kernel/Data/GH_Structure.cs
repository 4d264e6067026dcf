// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A data tree of goo as a parameter holds it, seen without its item type.</summary>
    public interface IGH_Structure
    {
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList<GH_Path> Paths { get; }
        /// <summary>The branch at <paramref name="path"/>, or null.</summary>
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    /// <summary>A data tree that a component hands to an output (DataTree&lt;T&gt;).</summary>
    public interface IGH_DataTree
    {
        int BranchCount { get; }
        int DataCount { get; }
        IList<GH_Path> Paths { get; }
        /// <summary>The branch at <paramref name="path"/>, or null.</summary>
        IList Branch(GH_Path path);
    }

    /// <summary>A data tree of goo: branches of items addressed by paths, kept sorted by path.</summary>
    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();

        public GH_Structure() { }

        public IList<GH_Path> Paths => _branches.Keys;
        public IList<List<T>> Branches => _branches.Values;
        public int PathCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>The branch at <paramref name="path"/>, created empty when missing.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out List<T> branch))
            {
                branch = new List<T>();
                _branches.Add(path, branch);
            }
            return branch;
        }

        /// <summary>The branch at <paramref name="path"/>, or null.</summary>
        public List<T> get_Branch(GH_Path path) => _branches.TryGetValue(path, out List<T> branch) ? branch : null;

        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        public void Clear() => _branches.Clear();

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) =>
            _branches.Values.SelectMany(b => b).Where(g => !skipNulls || g != null).Cast<IGH_Goo>();

        public IEnumerator<T> GetEnumerator() => _branches.Values.SelectMany(b => b).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
