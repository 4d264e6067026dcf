/*
 * Reports, for every face id on the input tree, its module name, direction vector and six axis
 * flags. When modules are supplied it also gives face planes and rectangles, and when rules or
 * connectors are supplied it gives whether any of them reference the face. SolveInstance first
 * builds two lookups from the optional inputs: a coverage map filled from rule source and target
 * faces and from connector faces, and a table of modules grouped by name. It then walks each input
 * branch, expands module references into faces and writes one sub-branch per face, so that all
 * thirteen outputs stay parallel. Problems are collected during the walk and reported together at
 * the end, and any error there stops every output from being set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Mivora.Types;
using Rhino.Geometry;

namespace Mivora
{
    public class GH_FaceAnalyze : GH_MivoraComponent
    {
        /// <summary>
        /// Input indices must follow the order of the AddParameter calls in RegisterInputParams,
        /// because pManager[...] and DA look parameters up by position.
        /// </summary>
        int InParam_FaceId = 0;
        int InParam_Modules = 1;
        int InParam_Rules = 2;
        int InParam_Connectors = 3;

        /// <summary>
        /// Output indices follow the registration order in RegisterOutputParams, where the positive
        /// X, Y and Z flags sit at 4 to 6 and the negative ones at 7 to 9.
        /// </summary>
        int OutParam_ModuleName = 0;
        int OutParam_FacePlanes = 1;
        int OutParam_FaceRectangles = 2;
        int OutParam_FaceDirection = 3;
        int OutParam_FaceDirectionX = 4;
        int OutParam_FaceDirectionY = 5;
        int OutParam_FaceDirectionZ = 6;
        int OutParam_FaceDirectionNx = 7;
        int OutParam_FaceDirectionNy = 8;
        int OutParam_FaceDirectionNz = 9;
        int OutParam_FaceUsePattern = 10;
        int OutParam_FaceUsed = 11;
        int OutParam_FaceUnused = 12;

        public GH_FaceAnalyze()
          : base("Analyze Face", "AnalyzeFace",
              "Analyze Face.\n\nAnalyze Module face properties including geometry, direction, and usage in Rules and Connectors.",
              "Soltanix 3", "Face", Properties.face_analyze_hires, "comp-analyzeface", false, null, [2, 9])
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.face_analyze;

        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed identifier to match saved definitions to this component,
            // so changing it detaches the component from files that already contain it.
            get { return new Guid("6EE2C70C-748D-4853-A55F-1C9A39576BB9"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(),
                "Face or Module", "F",
                "Face or Module.\n\nFace to analyze, obtained from the Get Module Faces component or other face-producing components. A Module wired here instead is expanded into all six of its faces.",
                GH_ParamAccess.tree);

            // Graft puts every incoming item in its own branch, so each face or module reference
            // is later handled under its own path; for example, items a and b on {0} arrive on
            // {0;0} and {0;1}.
            pManager[InParam_FaceId].DataMapping = GH_DataMapping.Graft;

            pManager.AddParameter(new GH_ModuleParameter(),
                "Modules", "M",
                "Modules.\n\nOptional list of Module objects used to resolve face geometry and planes. If omitted, some geometric outputs will be unavailable. Provide a flattened list.",
                GH_ParamAccess.list);

            // Optional, so the component still solves without modules; the plane and rectangle
            // outputs then get empty branches instead.
            pManager[InParam_Modules].Optional = true;

            pManager.AddParameter(new GH_RuleParameter(),
                "Rules", "R",
                "Rules.\n\nOptional list of Rule objects used to determine face usage patterns. When provided, outputs will indicate whether faces are used by any rule.",
                GH_ParamAccess.tree);

            pManager[InParam_Rules].Optional = true;
            // Flattening merges all rule branches into one pool, so every face is checked against
            // the same set of rules regardless of how the rules were structured.
            pManager[InParam_Rules].DataMapping = GH_DataMapping.Flatten;

            pManager.AddParameter(new GH_ConnectorParameter(),
                "Connectors", "C",
                "Connectors.\n\nOptional list of Connector objects used to determine face usage patterns. A Face that has any Connector assigned to it is considered used.",
                GH_ParamAccess.tree);

            pManager[InParam_Connectors].Optional = true;
            pManager[InParam_Connectors].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleNameParameter(),
                "Module Name", "MN",
                "Module Name.\n\nThe module name associated with the analyzed face (normalized to lowercase).",
                GH_ParamAccess.tree);

            pManager.AddPlaneParameter("Face Planes", "FP",
                "Face Planes.\n\nLocal planes describing the face geometry when module geometry is provided.",
                GH_ParamAccess.tree);

            pManager.AddRectangleParameter("Face Rectangles", "FR",
                "Face Rectangles.\n\nProjected rectangle outlines of each face when module geometry is available.",
                GH_ParamAccess.tree);

            pManager.AddVectorParameter("Face Direction", "FD",
                "Face Direction.\n\nUnit vectors describing the face normal in the face base plane; returned as a tree parallel to Face Planes.",
                GH_ParamAccess.tree);

            pManager.AddBooleanParameter("Is X", "X",
                "True if the face points in the X direction of the Module.",
                GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Is Y", "Y",
                "True if the face points in the Y direction of the Module.",
                GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Is Z", "Z",
                "True if the face points in the Z direction of the Module.",
                GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Is -X", "-X",
                "True if the face points in the -X direction of the Module.",
                GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Is -Y", "-Y",
                "True if the face points in the -Y direction of the Module.",
                GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Is -Z", "-Z",
                "True if the face points in the -Z direction of the Module.",
                GH_ParamAccess.tree);

            pManager.AddBooleanParameter("Face Use Pattern", "FUP",
                "Face Use Pattern.\n\ntrue when the face is referenced by any provided Rule or Connector.",
                GH_ParamAccess.tree);

            pManager.AddParameter(new GH_FaceIdParameter(),
                "Used Faces", "FU",
                "Used Faces.\n\nFaces that are referenced by at least one Rule or Connector. Flattened for convenience.",
                GH_ParamAccess.tree);

            // Flatten collapses the per-face branches built in SolveInstance into a single list on
            // this output.
            pManager[OutParam_FaceUsed].DataMapping = GH_DataMapping.Flatten;

            pManager.AddParameter(new GH_FaceIdParameter(),
                "Unused Faces", "FUU",
                "Unused Faces.\n\nFaces that are not referenced by any provided Rule or Connector. Flattened for convenience.",
                GH_ParamAccess.tree);

            pManager[OutParam_FaceUnused].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_FaceId> ghTree;
            // Without the face tree there is nothing to analyze, so the solve ends with only a
            // warning.
            if (!DA.GetDataTree(InParam_FaceId, out ghTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Face.");
                return;
            }

            var ghModules = new List<GH_Module>();
            // An empty module list is treated the same as a missing one, so planes and rectangles
            // fall back to empty branches.
            var hasGeo = DA.GetDataList(InParam_Modules, ghModules) && ghModules.Count > 0;
            if (!hasGeo)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Failed to collect Modules. Face Planes and Rectangles could not be determined.");
            }

            var hasRules = DA.GetDataTree(InParam_Rules, out GH_Structure<GH_Rule> ghRuleTree) && !ghRuleTree.IsEmpty;
            var hasConns = DA.GetDataTree(InParam_Connectors, out GH_Structure<GH_Connector> ghConnTree) && !ghConnTree.IsEmpty;
            // More than one path means a tree was supplied; the enumeration below still walks
            // every item of every branch as one sequence.
            if (hasRules && ghRuleTree.Paths.Count > 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Rules provided as a data tree. They will be flattened internally.");
            if (hasConns && ghConnTree.Paths.Count > 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Connectors provided as a data tree. They will be flattened internally.");
            if (!hasRules && !hasConns)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Neither Rules nor Connectors provided. Face Use Pattern could not be determined.");

            // Face Use Pattern

            var coverage = new Dictionary<string, HashSet<int>>();

            // Validate per element.

            if (hasRules)
            {
                // Collects the positions of rejected rules in enumeration order; for example, the
                // third rule yields "#2". The index is advanced on both paths so that later
                // entries keep their true position.
                var nullRules = new List<string>();
                var index = 0;
                foreach (var ghRule in ghRuleTree)
                {
                    if (ghRule == null || !ghRule.IsValid) { nullRules.Add($"#{index}"); index++; continue; }
                    // Both ends of a rule count as use, so the source and target faces go into the
                    // same coverage map that FaceCoverage.Covers reads later.
                    FaceCoverage.Add(ghRule.SourceFaceId, coverage);
                    FaceCoverage.Add(ghRule.TargetFaceId, coverage);
                    index++;
                }
                // Any null or invalid rule ends the solve with an error before the face loop runs,
                // so no output is set.
                if (GH_Validation.ReportIssues(nullRules, "Some Rules are null or invalid", GH_RuntimeMessageLevel.Error, this)) return;
            }

            if (hasConns)
            {
                var nullConns = new List<string>();
                var index = 0;
                foreach (var ghConn in ghConnTree)
                {
                    if (ghConn == null || !ghConn.IsValid) { nullConns.Add($"#{index}"); index++; continue; }
                    // A connector marks the face given by its module name and face index, recorded
                    // in the same map as the rule faces, so rules and connectors are not told
                    // apart in the usage outputs.
                    FaceCoverage.Add(new GH_FaceId(ghConn.ModuleName, ghConn.FaceIndex), coverage);
                    index++;
                }
                if (GH_Validation.ReportIssues(nullConns, "Some Connectors are null or invalid", GH_RuntimeMessageLevel.Error, this)) return;
            }

            // Face Plane + Rectangle, divided by Module name.

            var modulesByName = new Dictionary<GH_ModuleName, List<GH_Module>>();

            if (hasGeo)
            {
                // A failed module list validation ends the solve before the modules are grouped.
                if (!GH_Validation.ValidateList(ghModules, "Modules", this)) return;
                // Runs on the whole module list before grouping, so every FaceFrameAt lookup below
                // sees the modules after this call.
                FaceGeometryTools.ExternalFaces(ghModules);
                foreach (var ghModule in ghModules)
                {
                    // Modules sharing a name are grouped, and a face naming that module later gets
                    // one plane and one rectangle per module in the group; for example, two
                    // modules named "a" put two planes on that face's branch.
                    if (modulesByName.ContainsKey(ghModule.GH_ModuleName))
                        modulesByName[ghModule.GH_ModuleName].Add(ghModule);
                    else
                        modulesByName.Add(ghModule.GH_ModuleName, [ghModule]);
                }
            }

            // Prepare output collections.

            var ghModuleNameTree = new DataTree<GH_ModuleName>();
            var vecTree = new DataTree<Vector3d>();
            var indexXTree = new DataTree<bool>();
            var indexMinusXTree = new DataTree<bool>();
            var indexYTree = new DataTree<bool>();
            var indexMinusYTree = new DataTree<bool>();
            var indexZTree = new DataTree<bool>();
            var indexMinusZTree = new DataTree<bool>();
            var plaTree = new DataTree<Plane>();
            var repTree = new DataTree<Rectangle3d>();
            var patTree = new DataTree<bool>();
            var usedTree = new DataTree<GH_FaceId>();
            var unusedTree = new DataTree<GH_FaceId>();

            // Fill output collections.

            var expanded = 0;
            // These issue lists are filled during the loop and reported only after it, so a single
            // run lists every problem instead of stopping at the first.
            var badPaths = new List<string>();
            var unknownModules = new List<string>();
            var invalidFaces = new List<string>();

            foreach (var path in ghTree.Paths)
            {
                var branchValues = ghTree.get_Branch(path);

                // Items are cast one by one; an item that is not a GH_FaceId becomes null in this
                // list.
                var nominals = new List<GH_FaceId>(branchValues.Count);
                for (var i = 0; i < branchValues.Count; i++)
                    nominals.Add(branchValues[i] as GH_FaceId);

                // Module references in the branch are replaced by explicit faces. expandedHere
                // counts the references, and the closing remark reports six faces per reference,
                // so two references are reported as 12 faces.
                var faces = GH_FaceId.ExpandWildcards(nominals, out var expandedHere);
                expanded += expandedHere;

                for (int i = 0; i < faces.Count; i++)
                {
                    var ghFace = faces[i];

                    // The reported index i counts positions after expansion, so it can differ from
                    // the item's position on the input branch.
                    if (ghFace == null || !ghFace.IsValid) { badPaths.Add($"{path}[{i}]"); continue; }

                    // Each face gets its own sub-branch; for example, the fourth face on {0;2}
                    // goes to {0;2;3}. Every output tree uses this same path, which keeps their
                    // branches aligned face by face.
                    var newPath = path.AppendElement(i);

                    ghModuleNameTree.Add(ghFace.GH_ModuleName, newPath);

                    var direction = ghFace.GH_FaceIndex.Direction;
                    // The face direction is split into three components to build the Face
                    // Direction vector.
                    direction.ToComponents(out var vecX, out var vecY, out var vecZ);

                    vecTree.Add(new Vector3d(vecX, vecY, vecZ), newPath);

                    // Each flag compares both the axis and the orientation; for example, a -Y face
                    // gives true only in the -Y tree and false in the other five.
                    indexXTree.Add(ghFace.GH_FaceIndex.Direction.Axis == Axis.X
                        && ghFace.GH_FaceIndex.Direction.Orientation == Orientation.Positive,
                        newPath);

                    indexMinusXTree.Add(ghFace.GH_FaceIndex.Direction.Axis == Axis.X
                        && ghFace.GH_FaceIndex.Direction.Orientation == Orientation.Negative,
                        newPath);

                    indexYTree.Add(ghFace.GH_FaceIndex.Direction.Axis == Axis.Y
                        && ghFace.GH_FaceIndex.Direction.Orientation == Orientation.Positive,
                        newPath);

                    indexMinusYTree.Add(ghFace.GH_FaceIndex.Direction.Axis == Axis.Y
                        && ghFace.GH_FaceIndex.Direction.Orientation == Orientation.Negative,
                        newPath);

                    indexZTree.Add(ghFace.GH_FaceIndex.Direction.Axis == Axis.Z
                        && ghFace.GH_FaceIndex.Direction.Orientation == Orientation.Positive,
                        newPath);

                    indexMinusZTree.Add(ghFace.GH_FaceIndex.Direction.Axis == Axis.Z
                        && ghFace.GH_FaceIndex.Direction.Orientation == Orientation.Negative,
                        newPath);

                    // Planes and Rectangles are produced on the Module's external faces;
                    // a request naming a face its Module does not possess is reported.

                    if (hasGeo)
                    {
                        // A face whose module name matches no supplied module is recorded here.
                        // The continue skips this face's remaining outputs, and because that error
                        // ends the solve before any output is set, no partial trees are published.
                        if (!modulesByName.TryGetValue(ghFace.GH_ModuleName, out var modList))
                        {
                            // The message pairs the face with the module name it asked for, so the
                            // user can see which name failed to match.
                            unknownModules.Add($"{ghFace} -> \"{ghFace.GH_ModuleName}\"");
                            continue;
                        }
                        else
                        {
                            var frames = new List<FaceFrame>();
                            foreach (var ghModule in modList)
                            {
                                // A null frame means this module yields no face frame for that
                                // index. It is recorded per module, so within a group one module
                                // can succeed while another fails.
                                var frame = ghModule.FaceFrameAt(ghFace.GH_FaceIndex);
                                if (frame == null)
                                    invalidFaces.Add($"{ghFace.GH_FaceIndex} on \"{ghModule.GH_ModuleName}\"");
                                else
                                    frames.Add(frame.Value);
                            }

                            foreach (var frame in frames)
                            {
                                // Each plane and its rectangle are added together from the same
                                // frame, so the n-th plane and the n-th rectangle on a path
                                // describe the same module.
                                plaTree.Add(FaceAnalysisTools.FaceFramePlane(frame), newPath);
                                repTree.Add(FaceAnalysisTools.FaceFrameRect(frame), newPath);
                            }
                        }
                    }
                    else
                    {
                        // Without modules, empty branches are still created so that plane and
                        // rectangle paths match those of the other outputs.
                        plaTree.EnsurePath(newPath);
                        repTree.EnsurePath(newPath);
                    }

                    // Covers checks the face against the map filled from the rules and connectors
                    // above.
                    var inUse = hasRules || hasConns
                        ? FaceCoverage.Covers(ghFace, coverage)
                        : true;

                    if (hasRules || hasConns)
                    {
                        // Each face lands in exactly one of the used or unused trees, on the same
                        // path as its pattern flag.
                        patTree.Add(inUse, newPath);
                        if (inUse) usedTree.Add(ghFace, newPath);
                        else unusedTree.Add(ghFace, newPath);
                    }
                    else
                    {
                        // Without rules or connectors, usage cannot be decided, so all three usage
                        // outputs get empty branches on the face's path.
                        patTree.EnsurePath(newPath);
                        usedTree.EnsurePath(newPath);
                        unusedTree.EnsurePath(newPath);
                    }
                }
            }

            // The non-short-circuit | makes all three ReportIssues calls run, so every category of
            // problem is reported before the solve returns.
            if (GH_Validation.ReportIssues(badPaths, "Some Face IDs are null or invalid", GH_RuntimeMessageLevel.Error, this) |
                GH_Validation.ReportIssues(unknownModules, "Some Faces reference unknown Modules", GH_RuntimeMessageLevel.Error, this) |
                GH_Validation.ReportIssues(invalidFaces, "Some Faces name no external face of their Module", GH_RuntimeMessageLevel.Error, this))
                return;

            // This is only a remark, and it is shown only when at least one module reference was
            // expanded.
            if (expanded > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Expanded {expanded} Module reference(s) on the Face or Module input into {expanded * GH_FaceIndex.Count} explicit faces.");

            // The output positions set here must match the registration order.
            DA.SetDataTree(OutParam_ModuleName, ghModuleNameTree);
            DA.SetDataTree(OutParam_FacePlanes, plaTree);
            DA.SetDataTree(OutParam_FaceRectangles, repTree);
            DA.SetDataTree(OutParam_FaceDirection, vecTree);
            DA.SetDataTree(OutParam_FaceDirectionX, indexXTree);
            DA.SetDataTree(OutParam_FaceDirectionY, indexYTree);
            DA.SetDataTree(OutParam_FaceDirectionZ, indexZTree);
            DA.SetDataTree(OutParam_FaceDirectionNx, indexMinusXTree);
            DA.SetDataTree(OutParam_FaceDirectionNy, indexMinusYTree);
            DA.SetDataTree(OutParam_FaceDirectionNz, indexMinusZTree);
            DA.SetDataTree(OutParam_FaceUsePattern, patTree);
            DA.SetDataTree(OutParam_FaceUsed, usedTree);
            DA.SetDataTree(OutParam_FaceUnused, unusedTree);
        }
    }
}
