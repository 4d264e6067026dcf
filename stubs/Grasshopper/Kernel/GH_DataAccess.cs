// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>What SolveInstance reads from its inputs and writes to its outputs in one run.</summary>
    public interface IGH_DataAccess
    {
        /// <summary>The zero-based index of this run within the solution.</summary>
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_DataTree tree);
    }

    /// <summary>
    /// One run of a component: the current branch of each item/list input and the item index.
    /// Values are cast to the asked type as parameters cast them (GH_Convert); a failed cast is
    /// reported as an error and the item is left out. A null item stays null in a list of a
    /// reference type and in a tree.
    /// </summary>
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;
        private readonly IList[] _branches;
        private readonly int _item;
        private readonly GH_Path _path;
        private readonly bool _extendListPaths;

        internal GH_DataAccess(GH_Component component, IList[] branches, int item, GH_Path path, bool extendListPaths)
        {
            _component = component;
            _branches = branches;
            _item = item;
            _path = path;
            _extendListPaths = extendListPaths;
            Iteration = component.RunCount - 1;
        }

        public int Iteration { get; }

        private bool Cast<T>(object item, out T value)
        {
            if (GH_Convert.TryCast(item, out value)) return true;
            string from = item is IGH_Goo goo ? goo.TypeName : item.GetType().Name;
            _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid cast: " + from + " » " + typeof(T).Name);
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            IList branch = _branches[index] ?? FirstBranch(index);
            if (branch == null || branch.Count == 0) return false;
            bool item = _component.Params.Input[index].Access == GH_ParamAccess.item;
            object value = branch[item ? System.Math.Min(_item, branch.Count - 1) : 0];
            if (value == null || !Cast(value, out T result)) return false;
            destination = result;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            IList branch = _branches[index] ?? FirstBranch(index);
            if (branch == null || branch.Count == 0) return false;
            foreach (object value in branch)
            {
                if (value != null && Cast(value, out T result)) list.Add(result);
                else if (value == null && !typeof(T).IsValueType) list.Add(default(T));
            }
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            IGH_Structure data = _component.Params.Input[index].VolatileData;
            tree = new GH_Structure<T>();
            foreach (GH_Path path in data.Paths)
            {
                List<T> branch = tree.EnsurePath(path);
                foreach (object value in data.get_Branch(path))
                    branch.Add(value != null && Cast(value, out T result) ? result : default(T));
            }
            return true;
        }

        /// <summary>A tree input read as an item or list gives its first branch.</summary>
        private IList FirstBranch(int index)
        {
            IGH_Structure data = _component.Params.Input[index].VolatileData;
            return data.PathCount == 0 ? null : data.get_Branch(data.Paths[0]);
        }

        private IGH_ParamInternal Output(int index) => (IGH_ParamInternal)_component.Params.Output[index];

        public bool SetData(int paramIndex, object data)
        {
            Output(paramIndex).AppendOutput(data, _path);
            return true;
        }

        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            if (data == null) return false;
            GH_Path path = _extendListPaths ? _path.AppendElement(_item) : _path;
            IGH_ParamInternal output = Output(paramIndex);
            output.EnsureOutputPath(path);
            foreach (object value in data) output.AppendOutput(value, path);
            return true;
        }

        public bool SetDataTree(int paramIndex, IGH_DataTree tree)
        {
            if (tree == null) return false;
            IGH_ParamInternal output = Output(paramIndex);
            foreach (GH_Path path in tree.Paths)
            {
                output.EnsureOutputPath(path);
                foreach (object value in tree.Branch(path)) output.AppendOutput(value, path);
            }
            return true;
        }
    }
}
