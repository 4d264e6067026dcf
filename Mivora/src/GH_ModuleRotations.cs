/*
 * Turns one module into a set of rotated variants and outputs them as a list. After reading and
 * checking the inputs, it asks the native engine which of the 24 cube orientations the chosen
 * preset covers and fetches one rotation matrix per orientation. Each matrix is applied in the
 * module's pivot frame to copies of the geometry and cells, and each copy is shifted along the
 * pivot X axis. When culling is on, the source cells are voxelized into one sparse grid, and the
 * engine flags which variants are voxel-unique. Native objects are released in a finally block on
 * every exit path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Display;
using Rhino.Geometry;

namespace Mivora {
	public class GH_ModuleRotations : GH_MivoraComponent {
		/// <summary>
		/// Input indices must follow the order of the Add calls in RegisterInputParams, because
		/// SolveInstance reads inputs by these numbers.
		/// </summary>
		const int InParam_Module = 0;
		const int InParam_Freedom = 1;
		const int InParam_Deduplicate = 2;
		const int InParam_Voxels = 3;

		const int OutParam_Modules = 0;

		public GH_ModuleRotations()
			: base(
				"Module Rotations",
				"ModuleRot",
				"Generate rotated variants of modules.\n\nCreates rotated copies of module geometry and optionally deduplicates identical variants. Useful for expanding module inventories with\norientation variants.",
				"Soltanix 3",
				"Module",
				Properties.module_rotations_hires,
				"comp-modulerot",
				false,
				new int[] { InParam_Module, InParam_Freedom },
				null
			)
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.tertiary;

		protected override System.Drawing.Bitmap Icon => Properties.module_rotations;

		public override Guid ComponentGuid => new Guid("B63AECD6-8B87-4EFE-A2D7-8A5B7AFEAF3B");

		protected override void RegisterInputParams(GH_InputParamManager pManager) {
			pManager.AddParameter(
				new GH_ModuleParameter(),
				"Module",
				"MM",
				"Module.\n\nA Module whose geometry and structure will be rotated. All parts rotate as a group; internal rules and external faces are recomputed for the rotated orientation.",
				GH_ParamAccess.item
			);
			pManager.AddIntegerParameter(
				"Rotational Freedom",
				"R",
				"Rotational Freedom.\n\nHow much a module may rotate. Each option is a closed set of orientations:\n0 = None (1 orientation)\n1 = X only (4 rotations about X)\n2 = Y only (4 rotations about Y)\n3 = Z only (4 rotations about Z)\n4 = Full (all 24 cube orientations)\n\nAny two axes already generate the full 24, so there is no two-axis option. Right-click to choose directly. Defaults to 4 (Full).",
				GH_ParamAccess.item,
				4
			);
			(pManager[InParam_Freedom] as Param_Integer).AddNamedValue("None", 0);
			(pManager[InParam_Freedom] as Param_Integer).AddNamedValue("X only", 1);
			(pManager[InParam_Freedom] as Param_Integer).AddNamedValue("Y only", 2);
			(pManager[InParam_Freedom] as Param_Integer).AddNamedValue("Z only", 3);
			(pManager[InParam_Freedom] as Param_Integer).AddNamedValue("Full", 4);
			pManager.AddBooleanParameter(
				"Cull Duplicates",
				"C",
				"Cull Duplicates.\n\nRemove rotated Modules with identical geometry.",
				GH_ParamAccess.item,
				true
			);
			// The default comes from Config.VoxelsPerModule; the vector is later converted to
			// whole voxel counts.
			pManager.AddVectorParameter(
				"Voxel Resolution",
				"V",
				"Voxel Resolution.\n\nNumber of voxels in each direction of the module Cell. Soltanix 3 considers two modules identical when voxelized geometry and module Cell dimensions are identical. Higher resolution detects finer differences but increases processing time and may amplify rounding imprecision. The default value is suitable for most cases.",
				GH_ParamAccess.item,
				new Vector3d(Config.VoxelsPerModule.X, Config.VoxelsPerModule.Y, Config.VoxelsPerModule.Z));
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
			pManager.AddParameter(
				new GH_ModuleParameter(),
				"Modules",
				"M",
				"Modules.\n\nRotated Module variants.",
				GH_ParamAccess.list
			);
		}

		protected override void SolveInstance(IGH_DataAccess DA) {
			// Get Inputs ---------------------------------------------------

			int rotationalFreedom = 4;
			bool cull = true;
			Vector3d voxelResolutionVector = new Vector3d();

			GH_Module module = new GH_Module();
			if (!DA.GetData(InParam_Module, ref module)) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Module.");
				return;
			}
			if (module == null || !module.IsValid) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Module is invalid.");
				return;
			}
			if (!DA.GetData(InParam_Freedom, ref rotationalFreedom)) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Rotational Freedom.");
				return;
			}
			// Only the five named presets pass, and the value is then cast to uint; a negative
			// value would otherwise wrap to a huge preset.
			if (rotationalFreedom < 0 || rotationalFreedom > 4) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Rotational Freedom must be 0 (None), 1 (X), 2 (Y), 3 (Z) or 4 (Full).");
				return;
			}
			if (!DA.GetData(InParam_Deduplicate, ref cull)) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Cull Duplicates.");
				return;
			}
			if (!DA.GetData(InParam_Voxels, ref voxelResolutionVector)) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Voxel Resolution.");
				return;
			}
			// The check runs before rounding, so a value such as 0.6 is rejected even if it would
			// round to 1.
			if (voxelResolutionVector.X < 1 || 
				voxelResolutionVector.Y < 1 || 
				voxelResolutionVector.Z < 1) 
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Voxel resolution must be at least 1 in each direction.");
				return;
			}

			Point3i voxelResolution = Point3i.FromDoubleRounded(voxelResolutionVector.X, voxelResolutionVector.Y, voxelResolutionVector.Z);

			// Main Function ------------------------------------------------

			// Empty module
			if (module.Geometry.Count == 0) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Module contains no geometry: {module}.");
				DA.SetDataList(OutParam_Modules, new List<GH_Module>() { module });
				return;
			}

			// Compute grid spacing
			BoundingBox moduleBounds = BoundingBox.Empty;
			// Spacing is twice the largest extent of the union of all cells; for cells spanning
			// 3×1×1 it is 6, so variant i sits 6·i units along pivot X.
			foreach (Box c in module.Cells) moduleBounds.Union(c.BoundingBox);
			double spacing = Math.Max(moduleBounds.Diagonal.X, Math.Max(moduleBounds.Diagonal.Y, moduleBounds.Diagonal.Z)) * 2;

			// The first cell is the reference for the cell sizes and grid offsets used during
			// voxelization.
			Box moduleCell = module.Cells[0];
			string moduleName = module.GH_ModuleName.Name;
			Plane pivot = module.Pivot;

			// The native library is probed before any native object exists, so a missing library
			// becomes an error message rather than an exception partway through.
			try {
				SoltanixNative.Probe();
			} catch (DllNotFoundException) {
				string nativePath = SoltanixNative.LibraryFileName();
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
					NativeLibraryLoad.BlockedMessage(nativePath, RuntimeInformation.IsOSPlatform(OSPlatform.Windows)));
				return;
			}

			Module mod = Module.Create(moduleName);
			SparseCellGrid moduleGrids = null;
			try {
				mod.SetRotationalFreedom((uint)rotationalFreedom);

				// The engine expands a preset to the union of the axis rotation groups it
				// contains and regenerates the matching matrices. Derive that same expanded
				// orientation mask here from the same basis whose order the matrices come back
				// in so that the C# geometry transforms below agree with the engine.
				uint expandedMask = SoltanixNative.OrientationMaskFromRotationalFreedom((uint)rotationalFreedom);
				// Bit i of the mask selects orientation i; the indices are collected in ascending
				// order, and position i of this list is later recorded as the RotationIndex of
				// variant i.
				var selectedIndices = new List<int>();
				for (int i = 0; i < 24; i++) {
					if ((expandedMask & (1u << i)) != 0) selectedIndices.Add(i);
				}

				using (var variants = ExpandedModules.Expand(new Module[] { mod }, true)) {
					uint count = variants.Count();
					// The index mapping only holds if the counts agree; the exception leaves
					// SolveInstance after the finally block has disposed the native objects.
					if (count != (uint)selectedIndices.Count) {
						throw new System.InvalidOperationException($"Rotation expansion returned {count} variants for a preset of {selectedIndices.Count} orientations.");
					}

					// Each matrix is copied into a managed 16-element array before the variants
					// object is disposed at the end of the using block.
					var matrices = new double[count][];
					for (uint i = 0; i < count; i++) {
						matrices[i] = new double[16];
						variants.RotationMatrix(i, matrices[i]);
					}

					// Deduplicate only when asked; otherwise every rotated variant is kept.
					if (cull) {
						// Each cell is voxelized on its own and then placed into one shared grid.
						// The offset is the cell's integer position relative to the first cell
						// times the voxel resolution; for example, a cell one width along pivot X
						// at resolution 8 gives ix 1 and dx 8, so voxel (0,2,3) lands at (8,2,3).
						moduleGrids = new SparseCellGrid();

						Point3d module_center = moduleCell.Center;
						foreach (Box moduleBox in module.Cells) {
							using (CellGrid cg = VoxelTools.VoxelizeForModuleEngine(module.Geometry, moduleBox, voxelResolution))
							{
								Vector3d offsetV = moduleBox.Center - module_center;
								// The offset is projected onto the pivot axes, divided by the
								// reference cell's edge length and rounded to absorb
								// floating-point error.
								int ix = (int)Math.Round(offsetV * pivot.XAxis / moduleCell.X.Length);
								int iy = (int)Math.Round(offsetV * pivot.YAxis / moduleCell.Y.Length);
								int iz = (int)Math.Round(offsetV * pivot.ZAxis / moduleCell.Z.Length);

								int dx = ix * voxelResolution.X;
								int dy = iy * voxelResolution.Y;
								int dz = iz * voxelResolution.Z;

								// Occupied voxels come back as flat x, y, z triples, which is why
								// the loop steps by 3.
								uint[] occ = cg.GetAllOccupied();
								for (int k = 0; k < occ.Length; k += 3)
									moduleGrids.SetOn((int)occ[k] + dx, (int)occ[k + 1] + dy, (int)occ[k + 2] + dz);
							}
						}
					}

					var variantModules = new List<GH_Module>();
					// These flat buffers hold 16 matrix values and 3 dimensions per variant and
					// are filled only when culling.
					double[] variantMatrices = cull ? new double[count * 16] : null;
					double[] variantDimensions = cull ? new double[count * 3] : null;

					// Rotating in the pivot's local frame makes each matrix turn about the pivot
					// origin and its axes rather than about the world axes.
					Transform variantToLocal = Transform.PlaneToPlane(pivot, Plane.WorldXY);
					Transform localToVariant = Transform.PlaneToPlane(Plane.WorldXY, pivot);

					for (uint i = 0; i < count; i++) {
						double[] matrix = matrices[i];
						// The array is read column by column: elements 0–3 fill column 0 (M00 to
						// M30), so element 4 goes to M01.
						var rotationTransform = new Transform {
							M00 = matrix[0], M10 = matrix[1], M20 = matrix[2], M30 = matrix[3],
							M01 = matrix[4], M11 = matrix[5], M21 = matrix[6], M31 = matrix[7],
							M02 = matrix[8], M12 = matrix[9], M22 = matrix[10], M32 = matrix[11],
							M03 = matrix[12], M13 = matrix[13], M23 = matrix[14], M33 = matrix[15]
						};
						Transform transform = localToVariant * rotationTransform * variantToLocal;

						// Offset the variant by its module order along the local X axis.
						Vector3d offsetVector = new Vector3d(i * spacing, 0, 0);
						offsetVector.Transform(Transform.PlaneToPlane(Plane.WorldXY, pivot));
						Transform moveTransform = Transform.Translation(offsetVector) * transform;

						List<GeometryBase> newGeometry = new List<GeometryBase>();
						foreach (var geom in module.Geometry) {
							var dupGeom = geom.Duplicate();
							// Any geometry that fails to transform aborts the whole solve and no
							// output is set.
							if (!dupGeom.Transform(moveTransform)) throw new Exception("Module geometry rotation failed");
							newGeometry.Add(dupGeom);
						}
						List<Box> newCells = new List<Box>(module.Cells.Count);
						foreach (var box in module.Cells) {
							box.Transform(moveTransform);
							newCells.Add(new Box(pivot, box.GetCorners()));
						}

						// If footprint offsets cannot be derived for any variant, the error is
						// reported and the method returns without output, discarding the variants
						// built so far.
						if (!FootprintTools.TryDeriveOffsets(newCells, out int[] newFootprintOffsets, out string offsetError)) {
							AddRuntimeMessage(GH_RuntimeMessageLevel.Error, offsetError);
							return;
						}

						// Attribute lists are copied so that each variant owns its own lists
						// rather than sharing the source module's lists.
						var variant = new GH_Module(
							new GH_ModuleName(module.GH_ModuleName),
							newGeometry,
							new List<Color>(module.GeometryColors),
							new List<DisplayMaterial>(module.GeometryMaterials),
							new List<Color>(module.GeometryPrintColors),
							new List<string>(module.GeometryLayerNames),
							new List<string>(module.GeometryLinetypeNames),
							new List<double[]>(module.GeometryLinetypeSegments),
							new List<double>(module.GeometryLineweights),
							newCells,
							newFootprintOffsets
						);
						variant.OrientationMask = module.OrientationMask;
						variant.SourceModuleName = new GH_ModuleName(module.GH_ModuleName);
						// RotationIndex stores the engine's orientation index, not the loop
						// position; for preset 0 the list holds one index.
						variant.RotationIndex = selectedIndices[(int)i];
						variantModules.Add(variant);

						if (cull) {
							// The matrix is stored as received. The dimensions are the edge
							// lengths of a pivot-aligned box around all transformed cell corners,
							// so a 2×1×1 module turned 90° about Z gives 1×2×1.
							for (int k = 0; k < 16; k++) variantMatrices[i * 16 + k] = matrix[k];
							var variantPoints = new List<Point3d>();
							foreach (var box in newCells) variantPoints.AddRange(box.GetCorners());
							var variantBounds = new Box(pivot, variantPoints);
							variantDimensions[i * 3 + 0] = variantBounds.X.Length;
							variantDimensions[i * 3 + 1] = variantBounds.Y.Length;
							variantDimensions[i * 3 + 2] = variantBounds.Z.Length;
						}
					}

					// Decide which survivors are voxel-unique, in the engine.
					var survivors = new List<GH_Module>();
					if (!cull) {
						survivors = variantModules;
					} else {
						// The engine receives the source grid together with every matrix and
						// dimension triple, and it returns one flag per variant in the same order
						// as variantModules.
						bool[] keep = moduleGrids.RotationVoxelSurvivors(
							variantMatrices, variantDimensions, (int)count, 1.490116119385e-08);
						for (int i = 0; i < variantModules.Count; i++)
							if (keep[i]) survivors.Add(variantModules[i]);
					}

					DA.SetDataList(OutParam_Modules, survivors);
				}
			} finally {
				// The grid is null when culling is off, hence the conditional dispose. The
				// variants object has already been released by its using block.
				moduleGrids?.Dispose();
				mod.Dispose();
			}
		}
	}
}
