/*
 * Merges a module's mixed geometry into one triangle mesh for the engine and records, per
 * triangle, which geometry item it came from, so per-item materials and colours can follow the
 * triangles. Breps, extrusions and surfaces are meshed with the FastRenderMesh preset, as in
 * FaceAnalysisTools.PrepareWorldMesh; meshes are copied; points and curves have no faces and add
 * nothing. Every piece is triangulated before it is appended, so one face is one triangle and the
 * source list lines up with the triangles HostInterop.MeshToFlat writes.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace Mivora
{
    internal static class MeshTools
    {
        static readonly MeshingParameters MeshParams = MeshingParameters.FastRenderMesh;

        /// <summary>
        /// The merged triangle mesh, or null when no item has faces. triangleMaterials holds the
        /// index in <paramref name="geometry"/> of the item each triangle came from; a brep at
        /// index 1 meshed into 12 triangles after a 2-triangle mesh at index 0 gives [0, 0, 1, …,
        /// 1].
        /// </summary>
        internal static Mesh MergeGeometryToMesh(List<GeometryBase> geometry, out List<int> triangleMaterials)
        {
            triangleMaterials = new List<int>();
            var merged = new Mesh();
            for (int item = 0; item < geometry.Count; item++)
            {
                foreach (var piece in ItemMeshes(geometry[item]))
                {
                    // Quads become two triangles here, before appending, so each appended face
                    // is one triangle of this item.
                    piece.Faces.ConvertQuadsToTriangles();
                    for (int f = 0; f < piece.Faces.Count; f++)
                        triangleMaterials.Add(item);
                    merged.Append(piece);
                }
            }

            if (merged.Faces.Count == 0)
            {
                merged.Dispose();
                triangleMaterials = null;
                return null;
            }
            return merged;
        }

        /// <summary>
        /// The meshes of one item, each a new mesh the caller may change. Extrusions are tested
        /// before the general brep form, as in PrepareWorldMesh.
        /// </summary>
        private static List<Mesh> ItemMeshes(GeometryBase gb)
        {
            var meshes = new List<Mesh>();
            Brep brep = null;
            if (gb is Extrusion extrusion)
                brep = extrusion.ToBrep();
            else if (gb.HasBrepForm)
                brep = Brep.TryConvertBrep(gb);
            else if (gb is Mesh mesh)
            {
                // Appending to an empty mesh copies the item, so the module's own mesh is left
                // untouched.
                var copy = new Mesh();
                copy.Append(mesh);
                meshes.Add(copy);
            }

            if (brep != null)
            {
                var brepMeshes = Mesh.CreateFromBrep(brep, MeshParams);
                if (brepMeshes != null)
                    meshes.AddRange(brepMeshes);
            }
            return meshes;
        }
    }
}
