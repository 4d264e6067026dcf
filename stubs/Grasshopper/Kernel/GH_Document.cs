// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Utility;

namespace Grasshopper.Kernel
{
    public class GH_DocObjectEventArgs : EventArgs
    {
        internal GH_DocObjectEventArgs(GH_Document document, IList<IGH_DocumentObject> objects)
        {
            Document = document;
            Objects = objects;
        }

        public GH_Document Document { get; }
        public IList<IGH_DocumentObject> Objects { get; }
    }

    public class GH_SolutionEventArgs : EventArgs
    {
        internal GH_SolutionEventArgs(GH_Document document) { Document = document; }

        public GH_Document Document { get; }
    }

    /// <summary>
    /// A definition: its objects in the order they were added, and the solution that solves every
    /// expired object after the objects it takes data from.
    /// </summary>
    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private readonly List<GH_ScheduleDelegate> _scheduled = new List<GH_ScheduleDelegate>();
        private bool _solving;

        public GH_Document() { DocumentID = Guid.NewGuid(); }

        public Guid DocumentID { get; }

        public IList<IGH_DocumentObject> Objects => _objects.AsReadOnly();

        public event EventHandler<GH_DocObjectEventArgs> ObjectsAdded;
        public event EventHandler<GH_SolutionEventArgs> SolutionEnd;

        /// <summary>The stand-in has no keyboard: the solution is never cancelled.</summary>
        public static bool IsEscapeKeyDown() => false;

        /// <summary>Adds <paramref name="obj"/> (with attributes, as placing it on the canvas does) and raises ObjectsAdded.</summary>
        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || _objects.Contains(obj)) return false;
            if (obj.Attributes == null) obj.CreateAttributes();
            if (obj is GH_DocumentObject documentObject) documentObject.m_document = this;
            _objects.Add(obj);
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, new List<IGH_DocumentObject> { obj }));
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>
        /// Solves the document: with <paramref name="expireAllObjects"/> every object is expired
        /// first. Each expired, unlocked active object then collects and computes its data, after
        /// the objects its inputs are wired to (in the order the objects were added otherwise).
        /// A locked object keeps no data. An exception thrown while an object collects or computes
        /// becomes an error message on it, and the solution goes on. SolutionEnd follows; then the callbacks given to
        /// ScheduleSolution run and the document is solved again. Called while a solution runs,
        /// it does nothing.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (_solving) return;
            _solving = true;
            try
            {
                if (expireAllObjects)
                    foreach (IGH_DocumentObject obj in _objects)
                        (obj as GH_ActiveObject)?.ClearData();
                foreach (GH_ActiveObject obj in GH_SolutionOrder.Sort(_objects))
                {
                    if (obj.m_solved) continue;
                    if (!obj.Locked)
                    {
                        try
                        {
                            obj.CollectData();
                            obj.ComputeData();
                        }
                        catch (Exception ex)
                        {
                            obj.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                        }
                    }
                    obj.m_solved = true;
                }
            }
            finally
            {
                _solving = false;
            }
            SolutionEnd?.Invoke(this, new GH_SolutionEventArgs(this));
            if (_scheduled.Count == 0) return;
            var callbacks = new List<GH_ScheduleDelegate>(_scheduled);
            _scheduled.Clear();
            foreach (GH_ScheduleDelegate callback in callbacks) callback?.Invoke(this);
            NewSolution(false);
        }

        /// <summary>
        /// Runs <paramref name="callback"/> and solves again once the current solution has ended
        /// (at once when none runs). The delay is not waited for.
        /// </summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            _scheduled.Add(callback);
            if (!_solving) NewSolution(false);
        }
    }

    /// <summary>The documents the host has open.</summary>
    public class GH_DocumentServer
    {
        public delegate void DocumentRemovedEventHandler(GH_DocumentServer sender, GH_Document doc);

        private readonly List<GH_Document> _documents = new List<GH_Document>();

        internal GH_DocumentServer() { }

        public event DocumentRemovedEventHandler DocumentRemoved;

        public void AddDocument(GH_Document document)
        {
            if (document != null && !_documents.Contains(document)) _documents.Add(document);
        }
    }
}
