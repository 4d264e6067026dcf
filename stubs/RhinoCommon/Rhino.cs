// Stand-in for the host (RhinoCommon of Rhino 7): holds only the members the Mivora plug-in calls; not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public static class RhinoApp
    {
        public static Version Version => new Version(7, 0, 0, 0);
        public static event EventHandler Closing;
        /// <summary>
        /// Writes to standard output, where RhinoCommon writes to the Rhino command line.
        /// </summary>
        public static void WriteLine(string message) => Console.WriteLine(message);
    }

    public static class RhinoMath
    {
        public const double SqrtEpsilon = 1.490116119385e-8;
        internal const double ZeroTolerance = 2.3283064365386963e-10;
        internal const double UnsetValue = -1.23432101234321e+308;

        public static bool EpsilonEquals(double x, double y, double epsilon)
        {
            if (double.IsNaN(x) || double.IsNaN(y)) return false;
            if (double.IsPositiveInfinity(x)) return double.IsPositiveInfinity(y);
            if (double.IsNegativeInfinity(x)) return double.IsNegativeInfinity(y);
            return Math.Abs(x - y) <= epsilon;
        }

        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }

    public class RhinoDoc
    {
        static RhinoDoc s_active = new RhinoDoc();
        public static RhinoDoc ActiveDoc { get => s_active; set => s_active = value; }

        public RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Linetypes = new LinetypeTable(this);
            Groups = new GroupTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
        }

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public LinetypeTable Linetypes { get; }
        public GroupTable Groups { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }

        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes { LayerIndex = Layers.CurrentLayerIndex };
    }
}

namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        // There is no Rhino main window in the stand-in; dialogs open without a parent.
        public static Eto.Forms.Window MainWindow => null;
    }
}

namespace Rhino.Runtime
{
    public abstract class CommonObject : IDisposable
    {
        /// <summary>
        /// Always true in this stub, where RhinoCommon asks the underlying native object whether it
        /// is valid.
        /// </summary>
        public virtual bool IsValid => true;
        internal bool Disposed;
        /// <summary>
        /// Only marks the object as disposed, where RhinoCommon also releases the native object
        /// behind it.
        /// </summary>
        public void Dispose() { Disposed = true; GC.SuppressFinalize(this); }
    }
}

namespace Rhino.Collections
{
    public class RhinoList<T> : IEnumerable<T>
    {
        internal readonly List<T> m_items;
        public RhinoList() { m_items = new List<T>(); }
        public RhinoList(int initialCapacity) { m_items = new List<T>(initialCapacity); }
        public RhinoList(IEnumerable<T> collection) { m_items = new List<T>(collection); }
        public int Count => m_items.Count;
        public T this[int index] { get => m_items[index]; set => m_items[index] = value; }
        public void Add(T item) => m_items.Add(item);
        public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
    }

    public class Point3dList : RhinoList<Rhino.Geometry.Point3d>
    {
        public Point3dList() { }
        public Point3dList(int initialCapacity) : base(initialCapacity) { }
        public Point3dList(IEnumerable<Rhino.Geometry.Point3d> collection) : base(collection) { }
    }
}
