/*
 * Builds named, rotated Connectors on module faces and draws them in the viewport. Before each
 * solution, CollectData clears the shared preview state. When the name input is empty, ComputeData
 * then resolves a set of generated names for this component. SolveInstance runs once per data
 * iteration: it picks a name by iteration number, expands Module references into their six faces,
 * and creates one Connector per face. Each iteration appends its text and line preview to the same
 * shared state; ClippingBox returns that state's box and DrawViewportWires draws it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Display;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Grasshopper component that constructs Connector objects.
    /// Accepts a Face or Module input for placement, applies name and rotation,
    /// and outputs a Connector.
    /// </summary>
    public class GH_ConnectorConstruct : GH_MivoraComponent, IGH_PreviewObject
    {
        #region Parameter indices

        /// <summary>
        /// Indices follow registration order in RegisterInputParams and are used both for reading
        /// data and for setting the Optional and DataMapping flags.
        /// </summary>
        private const int InParam_Name = 0;
        private const int InParam_Face = 1;
        private const int InParam_Rotation = 2;
        private const int InParam_Modules = 3;

        private const int OutParam_Connector = 0;

        #endregion

        /// <summary>
        /// Holds the preview text, lines and clipping box gathered over all iterations of one
        /// solution; CollectData resets it, and the drawing overrides read it.
        /// </summary>
        private ConnectorPreviewData _preview;
        /// <summary>
        /// Generated names for this instance, one per iteration; null when the name input carries
        /// data, and an empty array when no names could be resolved.
        /// </summary>
        private string[] _autoNames;

        /// <summary>
        /// Initializes a new instance of the GH_ConnectorConstruct class.
        /// </summary>
        public GH_ConnectorConstruct()
          : base("Construct Connector", "ConstructConn",
              "Construct Connector.\n\n" +
              "Create Connectors - named, rotation-aware interfaces placed on module faces. " +
              "Either a Face or a whole Module may be wired into the Face or Module input; " +
              "wiring a Module produces one Connector per face of that Module. " +
              "For point-based placement, use Connector from Point.",
              "Soltanix 3", "Connector",
              Properties.connector_from_face_hires,
              "comp-connectorconstruct",
              inputParamIdsExposedLevel: new[] { InParam_Name, InParam_Face })
        {
        }

        /// <summary>
        /// Gets the exposure level of this component in the visual programming interface.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Gets the small 24x24 pixel icon displayed in the visual programming interface.
        /// </summary>
        protected override Bitmap Icon => Properties.connector_from_face;

        /// <summary>
        /// Gets the unique identifier for this component instance.
        /// </summary>
        public override Guid ComponentGuid { get; } = new Guid("32724AAF-6969-4FE5-ADD2-7AF8655E09F7");

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        /// <param name="pManager">The parameter manager to register input parameters with.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ConnectorNameParameter(),
                "Connector Name",
                "CN",
                "Connector Name.\n\n" +
                "Connector type name. Cast from string. " +
                "If not provided, a deterministic name is auto-generated from the component instance. (Optional)",
                GH_ParamAccess.item
            );
            // Making the input optional lets the component run with the name unwired, which is the
            // case that triggers automatic naming in ComputeData.
            pManager[InParam_Name].Optional = true;

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                "Face or Module",
                "F",
                "Face or Module.\n\n" +
                "Face where the Connector is placed, obtained from the Get Module Faces component. " +
                "A Module may be wired here instead, in which case it is expanded into all six of its faces " +
                "and one Connector is produced per face.",
                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Face Rotation",
                "R",
                "Face Rotation.\n\n" +
                "In-plane current rotation of the connector.\n" +
                "0 = 0°,\n1 = 90°,\n2 = 180°,\n3 = 270°.\n" +
                "Default: 0.",
                GH_ParamAccess.item,
                0
            );
            {
                // The named values label the integers 0 to 3 as quarter turns in the input's menu;
                // only the integer itself reaches SolveInstance.
                var rParam = pManager[InParam_Rotation] as Param_Integer;
                rParam.AddNamedValue("0°", 0);
                rParam.AddNamedValue("90°", 1);
                rParam.AddNamedValue("180°", 2);
                rParam.AddNamedValue("270°", 3);
            }

            pManager.AddParameter(
                new GH_ModuleParameter(),
                "Modules",
                "M",
                "Modules (optional).\n\n" +
                "Modules for viewport preview. When connected, the connector is displayed on the target face. Provide a flattened list.",
                GH_ParamAccess.list
            );
            pManager[InParam_Modules].Optional = true;
            // Flattening turns all preview Module branches into one list, so every iteration sees
            // all of the preview Modules.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        /// <param name="pManager">The parameter manager to register output parameters with.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ConnectorParameter(),
                "Connector",
                "C",
                "Connector.\n\n" +
                "The constructed Connectors.",
                GH_ParamAccess.list
            );
            // Flattening the output puts the Connectors from all iterations into one list.
            pManager[OutParam_Connector].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// Collects data from input parameters and prepares them for processing.
        /// </summary>
        public override void CollectData()
        {
            // The preview is reset before any iteration runs, so geometry from the previous
            // solution is neither drawn again nor merged into the new clipping box.
            base.CollectData();

            _preview.TextEntries = new List<ConnectorPreviewTextEntry>();
            _preview.Lines = new List<ConnectorPreviewLineEntry>();
            _preview.Curves = new List<ConnectorPreviewCurveEntry>();
            // An empty box is the neutral starting point for the Union calls that each iteration
            // makes.
            _preview.ClippingBox = BoundingBox.Empty;
        }

        /// <summary>
        /// Generates connector names when the Connector Name input is left empty.
        /// </summary>
        public override void ComputeData()
        {
            var param = Params.Input[InParam_Name];
            // Automatic names are used only when nothing is wired and no local data is set;
            // otherwise _autoNames is null, and every iteration must supply its own name.
            if (param.SourceCount == 0 && param.VolatileData.DataCount == 0)
            {
                var doc = OnPingDocument();
                var pool = new HashSet<string>();
                var components = new List<Tuple<Guid, int>>();
                // The scan fills the component list and the name pool from the document; Resolve
                // turns these into arrays of names prefixed with "c-", keyed by component id.
                AutoNameGenerator.ScanConnectorComponents(doc, components, pool);
                var resolved = AutoNameGenerator.Resolve(components, pool, "c-", AutoNameGenerator.ConnectorNameTable);
                // If this instance has no entry, the empty array makes every iteration report a
                // missing name instead of failing on null.
                _autoNames = resolved.TryGetValue(InstanceGuid, out string[] names) ? names : new string[0];
            }
            else _autoNames = null;

            // This must run after _autoNames is set, because base.ComputeData is what calls
            // SolveInstance for each iteration.
            base.ComputeData();
        }

        /// <summary>
        /// Core solving logic: validates inputs, creates Connectors, outputs them.
        /// </summary>
        /// <param name="DA">Data access for this instance.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare placeholder variables and assign initial values
            GH_ConnectorName connectorName = new GH_ConnectorName();
            List<GH_FaceId> faceList = new List<GH_FaceId>();
            int rotationValue = 0;

            // Attempt to fetch data; fall back to a generated name when the input is unconnected
            if (!DA.GetData(InParam_Name, ref connectorName))
            {
                // The name index is RunCount - 1, so the first run of a solution takes name 0;
                // with three names, the fourth run gets index 3 and reports a missing name instead
                // of reading past the array.
                if (_autoNames == null || RunCount - 1 >= _autoNames.Length)
                { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Connector Name."); return; }

                connectorName = new GH_ConnectorName(_autoNames[RunCount - 1]);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Auto-generated connector name: \"{_autoNames[RunCount - 1]}\"");
            }
            // The whole face list is read in each iteration, so one name and one rotation apply to
            // every face in it.
            if (!DA.GetDataList(InParam_Face, faceList))
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Face."); return; }
            if (!DA.GetData(InParam_Rotation, ref rotationValue))
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Face Rotation."); return; }

            // Gather optional preview inputs; a missing input is not an error
            List<GH_Module> previewModules = new List<GH_Module>();
            // Preview Modules are optional: a failed read just leaves the list empty, and the
            // Connectors are still built.
            if (!DA.GetDataList(InParam_Modules, previewModules))
            { previewModules.Clear(); }

            if (!GH_Validation.ValidateList(previewModules, "preview Modules", this))
            { return; }

            // Expand any Module references on the Face or Module input into their actual faces
            List<GH_FaceId> faces = GH_FaceId.ExpandWildcards(faceList, out int wildcardsExpanded);

            if (!GH_Validation.ValidateList(faces, "Faces", this))
            { return; }

            // Each expanded Module counts as six faces, so two Module references are reported as
            // 12 faces.
            if (wildcardsExpanded > 0)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Expanded {wildcardsExpanded} Module reference(s) on the Face or Module input into {wildcardsExpanded * 6} explicit faces."); }

            // Create connectors for each face
            var connectors = new List<GH_Connector>();
            var errors = new List<string>();
            // The indices here refer to the expanded list, so once a Module reference has been
            // expanded, the numbers in error messages no longer match positions on the input wire.
            for (int i = 0; i < faces.Count; i++)
            {
                if (!GH_Connector.TryCreate(connectorName, faces[i], rotationValue, out var connector, out string error))
                {
                    // Trailing periods are trimmed so each entry reads as "#2: message" inside the
                    // combined report. A failed face is skipped and the remaining faces are still
                    // tried. If the collected errors make ReportIssues return true, the iteration
                    // ends before any output or preview is produced.
                    errors.Add($"#{i}: {error.TrimEnd('.')}");
                    continue;
                }

                connectors.Add(connector);
            }

            // Report any errors encountered
            if (GH_Validation.ReportIssues(errors, "Some Connectors could not be created",
                GH_RuntimeMessageLevel.Warning, this))
            { return; }

            // Output
            DA.SetDataList(OutParam_Connector, connectors);

            // Build preview using connectors + preview-only modules
            var previewData = GH_Connector.BuildPreview(connectors, previewModules, new List<GH_ConnectorPair>());
            // The preview is appended, not replaced, so every iteration adds to what CollectData
            // cleared; an empty pair list is passed, so no pairs take part in this preview.
            _preview.TextEntries.AddRange(previewData.TextEntries);
            _preview.Lines.AddRange(previewData.Lines);
            // Union widens the shared box in place, so ClippingBox covers the preview of every
            // iteration.
            _preview.ClippingBox.Union(previewData.ClippingBox);
        }

        /// <summary>
        /// Gets a value indicating whether this instance of the Grasshopper component
        /// is able to preview its object in the Rhino viewport.
        /// </summary>
        public override bool IsPreviewCapable => !Hidden && !Locked;

        /// <summary>
        /// When overridden in a component, this method returns the clipping box for this component's preview geometry.
        /// </summary>
        public override BoundingBox ClippingBox => _preview.ClippingBox;

        /// <summary>
        /// This is the method that actually does the drawing of the components geometry.
        /// </summary>
        /// <param name="args">
        /// A Grasshopper.Kernel.IGH_PreviewArgs object representing the preview arguments.
        /// </param>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Drawing only uses the state built during the last solution; nothing is computed
            // here.
            GH_Connector.DrawPreviewWires(_preview, args.Display, args.DefaultCurveThickness);
        }
    }
}
