/*
 * Bundles everything a solver run needs: the authored design inputs, their expanded modules, slots
 * and rules, and an audit result. The data can be built three ways: from supplied lists, as a deep
 * copy of another bundle, or by reading a document chunk. Validity is judged only from the audit's
 * build flag and problem summary. The viewport preview draws rule curves, the authored modules and
 * slots, and badge glyphs for connectors, terminators, strict boundaries, uncovered faces and
 * faulty slots; the glyphs and the clipping box are built lazily and cached until new preview
 * curves arrive. Write and Read must keep the same key names and order of sections, and Read
 * accepts only format version 5.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;
using Rhino.Display;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Immutable-looking container whose lists are still reachable and mutable through its getters;
    /// equality is by reference, so two bundles with the same content are still distinct values.
    /// </summary>
    public class GH_DiscreteAssembly: IGH_Goo, GH_ISerializable, IGH_PreviewData
    {
        /// <summary>
        /// Authored inputs as they came from the design, before expansion; these are the lists
        /// drawn in the viewport and used to place badges.
        /// </summary>
        List<GH_Module> _authoredModules;
        List<GH_Slot> _authoredSlots;
        int[] _authoredSlotExpandedIndex;  // index into _slots for this authored slot
        List<GH_Connector> _connectors;
        List<GH_ConnectorPair> _allowedConnectorPairs;
        List<GH_ConnectorPair> _disallowedConnectorPairs;
        List<GH_ConnectorPair> _exclusiveConnectorPairs;
        List<GH_Rule> _authoredExplicitRules;
        List<GH_Rule> _disallowedRules;
        List<GH_Rule> _exclusiveRules;
        bool _indifferenceEnabled;
        List<GH_Terminator> _terminators;
        bool _strictBoundary;

        /// <summary>
        /// Expanded data the solver consumes; _rules is always rebuilt as _explicitRules followed
        /// by _indifferentRules, so with 3 explicit and 2 indifferent rules, indices 0 to 2 are
        /// explicit and 3 to 4 indifferent.
        /// </summary>
        List<GH_Module> _modules;
        List<GH_Slot> _slots;
        List<GH_Rule> _rules;
        List<GH_Rule> _explicitRules;
        List<GH_Rule> _indifferentRules;
        AssemblyAuditResult _auditResult;

        /// <summary>
        /// Lazily filled 3D lookup of expanded slot indices and its dimensions; null means not yet
        /// computed.
        /// </summary>
        int[,,] _slotOrder3D;
        Point3i _gridSize;

        /// <summary>
        /// Preview curves plus a cached clipping box; the flag tells ClippingBox whether the cache
        /// is current.
        /// </summary>
        List<RulePreviewCurve> _previewCurves;
        BoundingBox _cachedClippingBox;
        bool _clippingBoxComputed;

        /// <summary>
        /// Glyph sets built once by EnsurePreviewGlyphs; a set whose condition fails stays at its
        /// default value.
        /// </summary>
        bool _previewGlyphsBuilt;
        ConnectorPreviewData _connectorGlyphs;
        ConnectorPreviewData _terminatorBadges;
        ConnectorPreviewData _slotBadges;
        ConnectorPreviewData _uncoveredBadges;
        ConnectorPreviewData _slotFaultBadges;

        /// <summary>
        /// Opaque byte payloads and analytics text carried alongside the bundle; the bytes are
        /// written only when non-null, and the analytics text is not written at all.
        /// </summary>
        byte[] _serializedAssemblyBytes;
        byte[] _serializedProjectBytes;
        string _analyticsJson = "";

        /// <summary>
        /// Empty bundle used before Read fills it; every list starts empty and the audit result is
        /// fresh, so IsValid and the preview code can run without null checks.
        /// </summary>
        public GH_DiscreteAssembly()
        {
            _authoredModules = new List<GH_Module>();
            _authoredSlots = new List<GH_Slot>();
            _authoredSlotExpandedIndex = new int[0];
            _connectors = new List<GH_Connector>();
            _allowedConnectorPairs = new List<GH_ConnectorPair>();
            _disallowedConnectorPairs = new List<GH_ConnectorPair>();
            _exclusiveConnectorPairs = new List<GH_ConnectorPair>();
            _authoredExplicitRules = new List<GH_Rule>();
            _disallowedRules = new List<GH_Rule>();
            _exclusiveRules = new List<GH_Rule>();
            _indifferenceEnabled = false;
            _terminators = new List<GH_Terminator>();
            _strictBoundary = false;
            _modules = new List<GH_Module>();
            _slots = new List<GH_Slot>();
            _rules = new List<GH_Rule>();
            _explicitRules = new List<GH_Rule>();
            _indifferentRules = new List<GH_Rule>();
            _auditResult = new AssemblyAuditResult();
        }

        /// <summary>
        /// Takes the lists by shallow copy: the containers are new, but the module, slot, rule and
        /// other items are the same objects the caller holds. The index array must be non-null,
        /// since Clone is called on it.
        /// </summary>
        public GH_DiscreteAssembly(
            List<GH_Module> authoredModules, List<GH_Slot> authoredSlots, int[] authoredSlotExpandedIndex,
            List<GH_Connector> connectors,
            List<GH_ConnectorPair> allowedConnectorPairs, List<GH_ConnectorPair> disallowedConnectorPairs, List<GH_ConnectorPair> exclusiveConnectorPairs,
            List<GH_Rule> authoredExplicitRules, List<GH_Rule> disallowedRules, List<GH_Rule> exclusiveRules,
            bool indifferenceEnabled,
            List<GH_Terminator> terminators,
            bool strictBoundary,
            List<GH_Module> expandedModules, List<GH_Slot> expandedSlots,
            List<GH_Rule> explicitRules, List<GH_Rule> indifferentRules,
            AssemblyAuditResult auditResult)
        {
            _authoredModules = new List<GH_Module>(authoredModules);
            _authoredSlots = new List<GH_Slot>(authoredSlots);
            _authoredSlotExpandedIndex = (int[])authoredSlotExpandedIndex.Clone();
            _connectors = new List<GH_Connector>(connectors);
            _allowedConnectorPairs = new List<GH_ConnectorPair>(allowedConnectorPairs);
            _disallowedConnectorPairs = new List<GH_ConnectorPair>(disallowedConnectorPairs);
            _exclusiveConnectorPairs = new List<GH_ConnectorPair>(exclusiveConnectorPairs);
            _authoredExplicitRules = new List<GH_Rule>(authoredExplicitRules);
            _disallowedRules = new List<GH_Rule>(disallowedRules);
            _exclusiveRules = new List<GH_Rule>(exclusiveRules);
            _indifferenceEnabled = indifferenceEnabled;
            _terminators = new List<GH_Terminator>(terminators);
            _strictBoundary = strictBoundary;
            _modules = new List<GH_Module>(expandedModules);
            _slots = new List<GH_Slot>(expandedSlots);
            _explicitRules = new List<GH_Rule>(explicitRules);
            _indifferentRules = new List<GH_Rule>(indifferentRules);
            // Combined list sized exactly for both parts, explicit rules first; Read and the copy
            // constructor rebuild it the same way so the order stays consistent.
            _rules = new List<GH_Rule>(_explicitRules.Count + _indifferentRules.Count);
            _rules.AddRange(_explicitRules);
            _rules.AddRange(_indifferentRules);
            _auditResult = auditResult;
        }

        /// <summary>
        /// Deep copy: every item is duplicated through its own Duplicate, byte arrays and the grid
        /// are cloned, and only the preview curve objects are shared, because just their list is
        /// copied.
        /// </summary>
        public GH_DiscreteAssembly(GH_DiscreteAssembly other)
        {
            _authoredModules = DuplicateList(other._authoredModules);
            _authoredSlots = DuplicateList(other._authoredSlots);
            _authoredSlotExpandedIndex = (int[])other._authoredSlotExpandedIndex.Clone();
            _connectors = DuplicateList(other._connectors);
            _allowedConnectorPairs = DuplicateList(other._allowedConnectorPairs);
            _disallowedConnectorPairs = DuplicateList(other._disallowedConnectorPairs);
            _exclusiveConnectorPairs = DuplicateList(other._exclusiveConnectorPairs);
            _authoredExplicitRules = DuplicateList(other._authoredExplicitRules);
            _disallowedRules = DuplicateList(other._disallowedRules);
            _exclusiveRules = DuplicateList(other._exclusiveRules);
            _indifferenceEnabled = other._indifferenceEnabled;
            _terminators = DuplicateList(other._terminators);
            _strictBoundary = other._strictBoundary;
            _modules = DuplicateList(other._modules);
            _slots = DuplicateList(other._slots);
            _explicitRules = DuplicateList(other._explicitRules);
            // The curve items themselves are shared with the source; only the list container is
            // new.
            if (other._previewCurves != null)
                _previewCurves = new List<RulePreviewCurve>(other._previewCurves);
            _indifferentRules = DuplicateList(other._indifferentRules);
            // Built from this instance's duplicated lists, so the combined list refers to the
            // copies rather than to the source's rules.
            _rules = new List<GH_Rule>(_explicitRules.Count + _indifferentRules.Count);
            _rules.AddRange(_explicitRules);
            _rules.AddRange(_indifferentRules);
            _auditResult = other._auditResult?.Duplicate();
            // A null grid stays null here and is computed later on first access through
            // SlotOrder3D or GridSize.
            _slotOrder3D = (int[,,])other._slotOrder3D?.Clone();
            _gridSize = other._gridSize;
            if (other._serializedAssemblyBytes != null)
                _serializedAssemblyBytes = (byte[])other._serializedAssemblyBytes.Clone();
            if (other._serializedProjectBytes != null)
                _serializedProjectBytes = (byte[])other._serializedProjectBytes.Clone();
            // Glyph and clipping-box caches are not copied; their flags start false, so the copy
            // rebuilds them on first draw.
            _analyticsJson = other._analyticsJson;
        }

        /// <summary>
        /// These getters hand out the live lists, so callers that change them also change this
        /// bundle, and the cached glyphs and clipping box are not refreshed by such changes.
        /// </summary>
        public List<GH_Module> AuthoredModules => _authoredModules;
        public List<GH_Slot> AuthoredSlots => _authoredSlots;
        public int[] AuthoredSlotExpandedIndex => _authoredSlotExpandedIndex;
        public List<GH_Connector> Connectors => _connectors;
        public List<GH_ConnectorPair> AllowedConnectorPairs => _allowedConnectorPairs;
        public List<GH_ConnectorPair> DisallowedConnectorPairs => _disallowedConnectorPairs;
        public List<GH_ConnectorPair> ExclusiveConnectorPairs => _exclusiveConnectorPairs;
        public List<GH_Rule> AuthoredExplicitRules => _authoredExplicitRules;
        public List<GH_Rule> DisallowedRules => _disallowedRules;
        public List<GH_Rule> ExclusiveRules => _exclusiveRules;
        public bool IndifferenceEnabled => _indifferenceEnabled;
        public List<GH_Terminator> Terminators => _terminators;
        public bool StrictBoundary => _strictBoundary;
        public List<GH_Module> Modules => _modules;
        public List<GH_Slot> Slots => _slots;
        public List<GH_Rule> Rules => _rules;
        public List<GH_Rule> ExplicitRules => _explicitRules;
        public List<GH_Rule> IndifferentRules => _indifferentRules;
        public AssemblyAuditResult AuditResult => _auditResult;

        /// <summary>
        /// Both grid getters trigger a lazy build from the expanded slots when no grid has been
        /// stored yet.
        /// </summary>
        public int[,,] SlotOrder3D { get { EnsureGridComputed(); return _slotOrder3D; } }
        public Point3i GridSize { get { EnsureGridComputed(); return _gridSize; } }

        /// <summary>
        /// Stores the given array by reference; passing null makes the next grid access rebuild it
        /// from the slot boxes.
        /// </summary>
        public void SetGridData(int[,,] slotOrder3D, Point3i gridSize)
        {
            _slotOrder3D = slotOrder3D;
            _gridSize = gridSize;
        }

        /// <summary>
        /// Builds the grid only once: any non-null _slotOrder3D, whether computed here or set by
        /// SetGridData, short-circuits the call.
        /// </summary>
        void EnsureGridComputed()
        {
            if (_slotOrder3D != null) return;

            // Collects the boxes of the expanded slots, not the authored ones, in slot order, so
            // grid entries line up with indices into _slots.
            var slotBoxes = new List<Box>(_slots.Count);
            foreach (var s in _slots) slotBoxes.Add(s.Box);

            // Only the slot order and grid size are kept; the other two outputs of MakeGrid are
            // discarded.
            List<Box> dummy;
            int[,,] gridIdx;
            GridTools.MakeGrid(slotBoxes, false, false, false, false,
                out _slotOrder3D, out _gridSize, out dummy, out gridIdx);
        }

        /// <summary>
        /// Replacing the curves clears both caches so the next ClippingBox read and the next wire
        /// draw rebuild them with the new curves.
        /// </summary>
        internal void SetPreviewCurves(List<RulePreviewCurve> previewCurves)
        {
            _previewCurves = previewCurves;
            _clippingBoxComputed = false;
            _previewGlyphsBuilt = false;
        }

        internal List<RulePreviewCurve> PreviewCurves => _previewCurves;

        internal void SetSerializedAssembly(byte[] data) { _serializedAssemblyBytes = data; }
        internal byte[] SerializedAssemblyBytes => _serializedAssemblyBytes;

        internal void SetSerializedProject(byte[] data) { _serializedProjectBytes = data; }
        internal byte[] SerializedProjectBytes => _serializedProjectBytes;

        public string AnalyticsJson => _analyticsJson;
        /// <summary>
        /// A null argument becomes an empty string, so AnalyticsJson is never null.
        /// </summary>
        internal void SetAnalyticsJson(string json) { _analyticsJson = json ?? ""; }

        /// <summary>
        /// Valid exactly when the rejection reason built from the audit's build flag and problem
        /// summary is an empty string.
        /// </summary>
        public bool IsValid => AssemblyValidity.RejectionReason(_auditResult.BuildInvalid, _auditResult.BuildProblemSummary).Length == 0;

        /// <summary>
        /// Returns the same rejection text as IsValid tests, or a fixed message when that text is
        /// empty.
        /// </summary>
        public string IsValidWhyNot
        {
            get
            {
                string rejection = AssemblyValidity.RejectionReason(_auditResult.BuildInvalid, _auditResult.BuildProblemSummary);
                return rejection.Length > 0 ? rejection : "Discrete Assembly is valid.";
            }
        }

        public string TypeName => "Soltanix 3 Assembly";

        public string TypeDescription => "A Soltanix 3 Discrete Assembly - an opaque bundle containing modules, slots, rules, and audit results ready for the solver.";

        public override string ToString()
        {
            // An invalid bundle shows its rejection reason instead of the counts.
            if (!IsValid) return IsValidWhyNot;
            // The rule count here is the combined explicit plus indifferent count, for example 3
            // explicit and 2 indifferent give "5 rules".
            return $"Assembly ({_modules.Count} modules, {_slots.Count} slots, {_rules.Count} rules)";
        }

        /// <summary>
        /// Reference equality paired with the runtime identity hash keeps Equals and GetHashCode
        /// consistent even though the lists can change.
        /// </summary>
        public override bool Equals(object obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// Returns a deep copy built by the copy constructor.
        /// </summary>
        public IGH_Goo Duplicate()
        {
            return new GH_DiscreteAssembly(this);
        }

        /// <summary>
        /// Each item is copied through its own Duplicate and cast back to T, so the new list shares
        /// no items with the source; it throws on a null source list.
        /// </summary>
        static List<T> DuplicateList<T>(List<T> source) where T: IGH_Goo
        {
            var result = new List<T>(source.Count);
            foreach (var item in source) result.Add((T)item.Duplicate());
            return result;
        }

        /// <summary>
        /// No proxy is offered for this type.
        /// </summary>
        public IGH_GooProxy EmitProxy() => null;

        /// <summary>
        /// Combines the rule preview curves with the authored modules and slots; expanded modules
        /// and slots are not included, which matches what DrawViewportMeshes draws.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get
            {
                // The cache is cleared only by SetPreviewCurves, so changes made through the list
                // getters do not show up here until then.
                if (_clippingBoxComputed)
                    return _cachedClippingBox;

                // Starts from BoundingBox.Empty and grows by union with each part's box.
                var bbox = BoundingBox.Empty;
                if (_previewCurves != null) bbox.Union(RulePreviewCurve.GetClippingBox(_previewCurves));
                // Modules are read through the IGH_PreviewData interface to reach their clipping
                // box.
                foreach (var mod in _authoredModules) bbox.Union(((IGH_PreviewData)mod).ClippingBox);
                foreach (var slot in _authoredSlots) bbox.Union(slot.ClippingBox);

                _cachedClippingBox = bbox;
                _clippingBoxComputed = true;
                return _cachedClippingBox;
            }
        }

        /// <summary>
        /// Builds every badge set in one pass and marks them built; each set is only built when its
        /// source has content, otherwise it keeps its default value, which is why DrawViewportWires
        /// tests the same conditions before drawing.
        /// </summary>
        void EnsurePreviewGlyphs()
        {
            if (_previewGlyphsBuilt) return;
            // Connector glyphs are built with an empty pair list, so no connector pairs take part
            // in this preview.
            _connectorGlyphs = _connectors.Count > 0
                ? GH_Connector.BuildPreview(_connectors, _authoredModules, new List<GH_ConnectorPair>())
                : default;
            _terminatorBadges = _terminators.Count > 0
                ? TerminatorPreview.BuildPreview(_terminators, _authoredModules)
                : default;
            // Slot boundary badges exist only when strict boundary mode is on.
            _slotBadges = _strictBoundary
                ? TerminatorPreview.BuildSlotPreview(_authoredSlots)
                : default;
            _uncoveredBadges = _auditResult.FacesNotInRules.Count > 0
                ? TerminatorPreview.BuildUncoveredFacePreview(_auditResult.FacesNotInRules, _authoredModules)
                : default;

            // Merges the two audit slot lists into one list without repeats, keeping first-seen
            // order; for example {4, 7} and {7, 2} yield [4, 7, 2].
            var faultSlotIndices = new List<int>();
            var faultSeen = new HashSet<int>();
            foreach (var slotIndex in _auditResult.SlotsWithoutFittingModules)
                if (faultSeen.Add(slotIndex)) faultSlotIndices.Add(slotIndex);
            foreach (var slotIndex in _auditResult.SlotsWithUnknownModules)
                if (faultSeen.Add(slotIndex)) faultSlotIndices.Add(slotIndex);
            // All fault badges share the colour used for the X axis.
            _slotFaultBadges = faultSlotIndices.Count > 0
                ? TerminatorPreview.BuildSlotFaultPreview(_authoredSlots, faultSlotIndices, Config.ColorFromAxis(Axis.X))
                : default;

            _previewGlyphsBuilt = true;
        }

        /// <summary>
        /// Draws in a fixed order: rule curves, authored modules and slots, then the badge layers;
        /// glyphs are built just before the first badge layer needs them.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (_previewCurves != null)
                RulePreviewCurve.DrawWiresToPipeline(_previewCurves, args.Pipeline, Config.PreviewThickness(args.Thickness));

            foreach (var t in _authoredModules)
                t.DrawViewportWires(args);
            foreach (var s in _authoredSlots)
                s.DrawViewportWires(args);

            EnsurePreviewGlyphs();
            // Each guard repeats the condition used when the glyph set was built, because a set
            // left at its default has nothing to iterate.
            if (_connectors.Count > 0)
                GH_Connector.DrawPreviewWires(_connectorGlyphs, args.Pipeline, Config.PreviewBoldThickness(args.Thickness));

            if (_terminators.Count > 0)
            {
                var badges = _terminatorBadges;
                foreach (var entry in badges.Lines)
                    args.Pipeline.DrawLine(entry.Line, entry.Color, Config.PreviewBoldThickness(args.Thickness));
                foreach (var entry in badges.Curves)
                    args.Pipeline.DrawCurve(entry.Curve, entry.Color, Config.PreviewBoldThickness(args.Thickness));
            }

            if (_strictBoundary)
            {
                var badges = _slotBadges;
                foreach (var entry in badges.Lines)
                    args.Pipeline.DrawLine(entry.Line, entry.Color, Config.PreviewBoldThickness(args.Thickness));
                foreach (var entry in badges.Curves)
                    args.Pipeline.DrawCurve(entry.Curve, entry.Color, Config.PreviewBoldThickness(args.Thickness));
            }

            if (_auditResult.FacesNotInRules.Count > 0)
            {
                var badges = _uncoveredBadges;
                // Uncovered faces are drawn at twice the bold thickness, for example 6 when the
                // bold thickness is 3, so they stand out from the other badges.
                int thick = 2 * Config.PreviewBoldThickness(args.Thickness);
                foreach (var entry in badges.Lines)
                    args.Pipeline.DrawLine(entry.Line, entry.Color, thick);
                foreach (var entry in badges.Curves)
                    args.Pipeline.DrawCurve(entry.Curve, entry.Color, thick);
            }

            // Unlike the other layers, this one tests the built data itself, since its condition
            // came from the merged fault list rather than a single field.
            if (_slotFaultBadges.Lines != null && _slotFaultBadges.Lines.Count > 0)
            {
                int thick = 2 * Config.PreviewBoldThickness(args.Thickness);
                foreach (var entry in _slotFaultBadges.Lines)
                    args.Pipeline.DrawLine(entry.Line, entry.Color, thick);
                foreach (var entry in _slotFaultBadges.Curves)
                    args.Pipeline.DrawCurve(entry.Curve, entry.Color, thick);
            }
        }

        /// <summary>
        /// Shaded preview covers only the authored modules and slots; expanded geometry and badges
        /// are wire-only.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            foreach (var mod in _authoredModules)
                mod.DrawViewportMeshes(args);
            foreach (var slot in _authoredSlots)
                slot.DrawViewportMeshes(args);
        }

        /// <summary>
        /// No conversion into this type is supported; every cast attempt fails.
        /// </summary>
        public bool CastFrom(object inputData)
        {
            return false;
        }

        public bool CastTo<T>(out T target)
        {
            // Casting out is also refused, leaving the target at its default.
            target = default(T);
            return false;
        }

        public object ScriptVariable() => this;

        /// <summary>
        /// Writes a version stamp, then each list as a count followed by indexed chunks, in the
        /// same order Read expects. The audit is stored only as its report, three flags and summary
        /// text; its face and slot lists are not written. Grid data, preview curves and analytics
        /// text are not stored either.
        /// </summary>
        public bool Write(GH_IWriter writer)
        {
            writer.SetInt32("FormatVersion", 5);

            writer.SetInt32("AuthoredModuleCount", _authoredModules.Count);
            for (int index = 0; index < _authoredModules.Count; index++)
                _authoredModules[index].Write(writer.CreateChunk("AuthoredModule", index));

            writer.SetInt32("AuthoredSlotCount", _authoredSlots.Count);
            for (int index = 0; index < _authoredSlots.Count; index++)
                _authoredSlots[index].Write(writer.CreateChunk("AuthoredSlot", index));
            // The expanded-index entries carry no count of their own: Read sizes this array from
            // AuthoredSlotCount, so it needs exactly one entry per authored slot, keyed as
            // AuthoredSlotExpandedIndex_0, AuthoredSlotExpandedIndex_1 and so on.
            for (int index = 0; index < _authoredSlotExpandedIndex.Length; index++)
                writer.SetInt32($"AuthoredSlotExpandedIndex_{index}", _authoredSlotExpandedIndex[index]);

            writer.SetInt32("ConnectorCount", _connectors.Count);
            for (int index = 0; index < _connectors.Count; index++)
                _connectors[index].Write(writer.CreateChunk("Connector", index));

            writer.SetInt32("AllowedConnectorPairCount", _allowedConnectorPairs.Count);
            for (int index = 0; index < _allowedConnectorPairs.Count; index++)
                _allowedConnectorPairs[index].Write(writer.CreateChunk("AllowedConnectorPair", index));

            writer.SetInt32("DisallowedConnectorPairCount", _disallowedConnectorPairs.Count);
            for (int index = 0; index < _disallowedConnectorPairs.Count; index++)
                _disallowedConnectorPairs[index].Write(writer.CreateChunk("DisallowedConnectorPair", index));

            writer.SetInt32("ExclusiveConnectorPairCount", _exclusiveConnectorPairs.Count);
            for (int index = 0; index < _exclusiveConnectorPairs.Count; index++)
                _exclusiveConnectorPairs[index].Write(writer.CreateChunk("ExclusiveConnectorPair", index));

            writer.SetInt32("AuthoredExplicitRuleCount", _authoredExplicitRules.Count);
            for (int index = 0; index < _authoredExplicitRules.Count; index++)
                _authoredExplicitRules[index].Write(writer.CreateChunk("AuthoredExplicitRule", index));

            writer.SetInt32("DisallowedRuleCount", _disallowedRules.Count);
            for (int index = 0; index < _disallowedRules.Count; index++)
                _disallowedRules[index].Write(writer.CreateChunk("DisallowedRule", index));

            writer.SetInt32("ExclusiveRuleCount", _exclusiveRules.Count);
            for (int index = 0; index < _exclusiveRules.Count; index++)
                _exclusiveRules[index].Write(writer.CreateChunk("ExclusiveRule", index));

            writer.SetBoolean("IndifferenceEnabled", _indifferenceEnabled);

            writer.SetInt32("TerminatorCount", _terminators.Count);
            for (int index = 0; index < _terminators.Count; index++)
                _terminators[index].Write(writer.CreateChunk("Terminator", index));

            writer.SetBoolean("StrictBoundary", _strictBoundary);

            writer.SetInt32("ModuleCount", _modules.Count);
            for (int index = 0; index < _modules.Count; index++)
                _modules[index].Write(writer.CreateChunk("Module", index));

            writer.SetInt32("SlotCount", _slots.Count);
            for (int index = 0; index < _slots.Count; index++)
                _slots[index].Write(writer.CreateChunk("Slot", index));

            writer.SetInt32("ExplicitRuleCount", _explicitRules.Count);
            for (int index = 0; index < _explicitRules.Count; index++)
                _explicitRules[index].Write(writer.CreateChunk("ExplicitRule", index));

            writer.SetInt32("IndifferentRuleCount", _indifferentRules.Count);
            for (int index = 0; index < _indifferentRules.Count; index++)
                _indifferentRules[index].Write(writer.CreateChunk("IndifferentRule", index));

            writer.SetString("AuditReport", _auditResult.Report);
            writer.SetBoolean("AuditSlotsValid", _auditResult.SlotsFormValidGrid);
            writer.SetBoolean("AuditUncoveredFacesNotHandled", _auditResult.UncoveredFacesNotHandled);
            writer.SetBoolean("AuditBuildInvalid", _auditResult.BuildInvalid);
            // A null summary is written as an empty string so the key is always present.
            writer.SetString("AuditBuildProblemSummary", _auditResult.BuildProblemSummary ?? "");

            // The byte payloads are optional; a missing key on read leaves the field as it was.
            if (_serializedAssemblyBytes != null)
                writer.SetByteArray("SerializedAssembly", _serializedAssemblyBytes);

            if (_serializedProjectBytes != null)
                writer.SetByteArray("SerializedProject", _serializedProjectBytes);

            return true;
        }

        /// <summary>
        /// Replaces every list with freshly read items. Returns false when no version key exists at
        /// all, throws for any version other than 5, and throws when a counted chunk is absent, so
        /// partial data never loads silently.
        /// </summary>
        public bool Read(GH_IReader reader)
        {
            if (!reader.ItemExists("FormatVersion"))
                return false;

            int formatVersion = reader.GetInt32("FormatVersion");
            if (formatVersion != 5)
                throw new InvalidDataException($"Unsupported GH_DiscreteAssembly format version {formatVersion}. Expected 5.");

            int authoredModuleCount = reader.GetInt32("AuthoredModuleCount");
            _authoredModules = new List<GH_Module>(authoredModuleCount);
            for (int index = 0; index < authoredModuleCount; index++)
            {
                var chunk = reader.FindChunk("AuthoredModule", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'AuthoredModule' chunk at index {index}.");

                var goo = new GH_Module();
                goo.Read(chunk);
                _authoredModules.Add(goo);
            }

            int authoredSlotCount = reader.GetInt32("AuthoredSlotCount");
            _authoredSlots = new List<GH_Slot>(authoredSlotCount);
            // The index array is sized from the authored slot count and filled in the same loop,
            // one key per slot.
            _authoredSlotExpandedIndex = new int[authoredSlotCount];
            for (int index = 0; index < authoredSlotCount; index++)
            {
                var chunk = reader.FindChunk("AuthoredSlot", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'AuthoredSlot' chunk at index {index}.");

                var goo = new GH_Slot();
                goo.Read(chunk);
                _authoredSlots.Add(goo);
                _authoredSlotExpandedIndex[index] = reader.GetInt32($"AuthoredSlotExpandedIndex_{index}");
            }

            int connectorCount = reader.GetInt32("ConnectorCount");
            _connectors = new List<GH_Connector>(connectorCount);
            for (int index = 0; index < connectorCount; index++)
            {
                var chunk = reader.FindChunk("Connector", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'Connector' chunk at index {index}.");

                var goo = new GH_Connector();
                goo.Read(chunk);
                _connectors.Add(goo);
            }

            int allowedConnectorPairCount = reader.GetInt32("AllowedConnectorPairCount");
            _allowedConnectorPairs = new List<GH_ConnectorPair>(allowedConnectorPairCount);
            for (int index = 0; index < allowedConnectorPairCount; index++)
            {
                var chunk = reader.FindChunk("AllowedConnectorPair", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'AllowedConnectorPair' chunk at index {index}.");

                var goo = new GH_ConnectorPair();
                goo.Read(chunk);
                _allowedConnectorPairs.Add(goo);
            }

            int disallowedConnectorPairCount = reader.GetInt32("DisallowedConnectorPairCount");
            _disallowedConnectorPairs = new List<GH_ConnectorPair>(disallowedConnectorPairCount);
            for (int index = 0; index < disallowedConnectorPairCount; index++)
            {
                var chunk = reader.FindChunk("DisallowedConnectorPair", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'DisallowedConnectorPair' chunk at index {index}.");

                var goo = new GH_ConnectorPair();
                goo.Read(chunk);
                _disallowedConnectorPairs.Add(goo);
            }

            int exclusiveConnectorPairCount = reader.GetInt32("ExclusiveConnectorPairCount");
            _exclusiveConnectorPairs = new List<GH_ConnectorPair>(exclusiveConnectorPairCount);
            for (int index = 0; index < exclusiveConnectorPairCount; index++)
            {
                var chunk = reader.FindChunk("ExclusiveConnectorPair", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'ExclusiveConnectorPair' chunk at index {index}.");

                var goo = new GH_ConnectorPair();
                goo.Read(chunk);
                _exclusiveConnectorPairs.Add(goo);
            }

            int authoredExplicitRuleCount = reader.GetInt32("AuthoredExplicitRuleCount");
            _authoredExplicitRules = new List<GH_Rule>(authoredExplicitRuleCount);
            for (int index = 0; index < authoredExplicitRuleCount; index++)
            {
                var chunk = reader.FindChunk("AuthoredExplicitRule", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'AuthoredExplicitRule' chunk at index {index}.");

                var goo = new GH_Rule();
                goo.Read(chunk);
                _authoredExplicitRules.Add(goo);
            }

            int disallowedRuleCount = reader.GetInt32("DisallowedRuleCount");
            _disallowedRules = new List<GH_Rule>(disallowedRuleCount);
            for (int index = 0; index < disallowedRuleCount; index++)
            {
                var chunk = reader.FindChunk("DisallowedRule", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'DisallowedRule' chunk at index {index}.");

                var goo = new GH_Rule();
                goo.Read(chunk);
                _disallowedRules.Add(goo);
            }

            int exclusiveRuleCount = reader.GetInt32("ExclusiveRuleCount");
            _exclusiveRules = new List<GH_Rule>(exclusiveRuleCount);
            for (int index = 0; index < exclusiveRuleCount; index++)
            {
                var chunk = reader.FindChunk("ExclusiveRule", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'ExclusiveRule' chunk at index {index}.");

                var goo = new GH_Rule();
                goo.Read(chunk);
                _exclusiveRules.Add(goo);
            }

            _indifferenceEnabled = reader.GetBoolean("IndifferenceEnabled");

            int terminatorCount = reader.GetInt32("TerminatorCount");
            _terminators = new List<GH_Terminator>(terminatorCount);
            for (int index = 0; index < terminatorCount; index++)
            {
                var chunk = reader.FindChunk("Terminator", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'Terminator' chunk at index {index}.");

                var goo = new GH_Terminator();
                goo.Read(chunk);
                _terminators.Add(goo);
            }

            _strictBoundary = reader.GetBoolean("StrictBoundary");

            int moduleCount = reader.GetInt32("ModuleCount");
            _modules = new List<GH_Module>(moduleCount);
            for (int index = 0; index < moduleCount; index++)
            {
                var chunk = reader.FindChunk("Module", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'Module' chunk at index {index}.");

                var goo = new GH_Module();
                goo.Read(chunk);
                _modules.Add(goo);
            }

            int slotCount = reader.GetInt32("SlotCount");
            _slots = new List<GH_Slot>(slotCount);
            for (int index = 0; index < slotCount; index++)
            {
                var chunk = reader.FindChunk("Slot", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'Slot' chunk at index {index}.");

                var goo = new GH_Slot();
                goo.Read(chunk);
                _slots.Add(goo);
            }

            int explicitRuleCount = reader.GetInt32("ExplicitRuleCount");
            _explicitRules = new List<GH_Rule>(explicitRuleCount);
            for (int index = 0; index < explicitRuleCount; index++)
            {
                var chunk = reader.FindChunk("ExplicitRule", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'ExplicitRule' chunk at index {index}.");

                var goo = new GH_Rule();
                goo.Read(chunk);
                _explicitRules.Add(goo);
            }

            int indifferentRuleCount = reader.GetInt32("IndifferentRuleCount");
            _indifferentRules = new List<GH_Rule>(indifferentRuleCount);
            for (int index = 0; index < indifferentRuleCount; index++)
            {
                var chunk = reader.FindChunk("IndifferentRule", index);
                if (chunk == null)
                    throw new InvalidDataException($"Missing 'IndifferentRule' chunk at index {index}.");

                var goo = new GH_Rule();
                goo.Read(chunk);
                _indifferentRules.Add(goo);
            }

            // Rebuilt in the same explicit-then-indifferent order used by the constructors.
            _rules = new List<GH_Rule>(_explicitRules.Count + _indifferentRules.Count);
            _rules.AddRange(_explicitRules);
            _rules.AddRange(_indifferentRules);

            // A new audit result is created, so any audit lists not stored by Write keep whatever
            // a new AssemblyAuditResult holds.
            _auditResult = new AssemblyAuditResult();
            _auditResult.Report = reader.GetString("AuditReport");
            _auditResult.SlotsFormValidGrid = reader.GetBoolean("AuditSlotsValid");
            // These three audit entries are read only when present, so a chunk without them keeps
            // the new result's defaults for those fields.
            if (reader.ItemExists("AuditUncoveredFacesNotHandled"))
                _auditResult.UncoveredFacesNotHandled = reader.GetBoolean("AuditUncoveredFacesNotHandled");
            if (reader.ItemExists("AuditBuildInvalid"))
                _auditResult.BuildInvalid = reader.GetBoolean("AuditBuildInvalid");
            if (reader.ItemExists("AuditBuildProblemSummary"))
                _auditResult.BuildProblemSummary = reader.GetString("AuditBuildProblemSummary");

            // Byte payloads are optional and read only when their keys exist.
            if (reader.ItemExists("SerializedAssembly"))
                _serializedAssemblyBytes = reader.GetByteArray("SerializedAssembly");

            if (reader.ItemExists("SerializedProject"))
                _serializedProjectBytes = reader.GetByteArray("SerializedProject");
            return true;
        }
    }
}
