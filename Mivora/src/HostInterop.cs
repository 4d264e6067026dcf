/*
 * Adapts Rhino meshes and Grasshopper wrapper types to the library's flat-array builders.
 * MeshToFlat turns a mesh into xyz vertex triples and triangle index triples, with each quad split
 * into two triangles. MeshBvh and FaceFingerprint feed those arrays to the library. Rule,
 * Terminator and SessionFromSolvedAssembly unpack names, face indices and slot module lists into
 * plain strings and integers.
 */
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Host-side wrappers that convert Rhino meshes and Grasshopper types into calls to the library functions.
    /// </summary>
    internal static class HostInterop
    {
        /// <summary>
        /// Counts triangles before allocating, so the faces array is sized exactly. Each quad
        /// A,B,C,D becomes A-B-C and A-C-D, and the counts are returned alongside the arrays for
        /// the builders.
        /// </summary>
        internal static void MeshToFlat(Mesh mesh,
            out double[] vertices, out int vertCount,
            out uint[] faces, out int triCount)
        {
            vertCount = mesh.Vertices.Count;
            // Quads count as two triangles.
            triCount = 0;
            for (int i = 0; i < mesh.Faces.Count; i++)
                triCount += mesh.Faces[i].IsQuad ? 2 : 1;

            vertices = new double[vertCount * 3];
            for (int i = 0; i < vertCount; i++)
            {
                var v = mesh.Vertices[i];
                vertices[i * 3] = v.X;
                vertices[i * 3 + 1] = v.Y;
                vertices[i * 3 + 2] = v.Z;
            }

            faces = new uint[triCount * 3];
            int out_ = 0;
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                var f = mesh.Faces[i];
                faces[out_ * 3] = (uint)f.A;
                faces[out_ * 3 + 1] = (uint)f.B;
                faces[out_ * 3 + 2] = (uint)f.C;
                out_++;
                if (f.IsQuad)
                {
                    faces[out_ * 3] = (uint)f.A;
                    faces[out_ * 3 + 1] = (uint)f.C;
                    faces[out_ * 3 + 2] = (uint)f.D;
                    out_++;
                }
            }
        }

        internal static MeshBvh MeshBvh(Mesh mesh)
        {
            MeshToFlat(mesh, out var v, out var vc, out var f, out var tc);
            // Inside this class MeshBvh names the method, so global:: is needed to reach the
            // library type's Build. The same applies to FaceFingerprint, Rule and Terminator
            // below.
            return global::Mivora.MeshBvh.Build(v, vc, f, tc);
        }

        internal static FaceFingerprint FaceFingerprint(
            Mesh mesh,
            Point3d faceOrigin, Vector3d uDir, Vector3d vDir,
            double uExtent, double vExtent,
            int nu, int nv,
            double cellD, int precision,
            double innerDepth, double outerDepth)
        {
            // Flattens the mesh on every call.
            MeshToFlat(mesh, out var v, out var vc, out var f, out var tc);
            return global::Mivora.FaceFingerprint.Build(v, vc, f, tc,
                faceOrigin.X, faceOrigin.Y, faceOrigin.Z,
                uDir.X, uDir.Y, uDir.Z,
                vDir.X, vDir.Y, vDir.Z,
                uExtent, vExtent,
                nu, nv, cellD, precision,
                innerDepth, outerDepth);
        }

        /// <summary>
        /// Cached-BVH variant: takes a prebuilt MeshBvh instead of building one from a mesh.
        /// </summary>
        internal static FaceFingerprint FaceFingerprintCached(
            MeshBvh cachedMesh,
            Point3d faceOrigin, Vector3d uDir, Vector3d vDir,
            double uExtent, double vExtent,
            int nu, int nv,
            double cellD, int precision,
            double innerDepth, double outerDepth)
        {
            // Callers fingerprinting several faces of one mesh can build a MeshBvh once with
            // MeshBvh(mesh) and pass it here for each face.
            return global::Mivora.FaceFingerprint.BuildCached(cachedMesh,
                faceOrigin.X, faceOrigin.Y, faceOrigin.Z,
                uDir.X, uDir.Y, uDir.Z,
                vDir.X, vDir.Y, vDir.Z,
                uExtent, vExtent,
                nu, nv, cellD, precision,
                innerDepth, outerDepth);
        }

        internal static Rule Rule(GH_FaceId sourceFaceId, GH_FaceId targetFaceId)
        {
            // A face is identified by module name, integer face index and cell ordinal, taken for
            // both source and target.
            return global::Mivora.Rule.Create(
                sourceFaceId.GH_ModuleName.Name, sourceFaceId.GH_FaceIndex.IntIndex, sourceFaceId.GH_FaceIndex.CellOrdinal,
                targetFaceId.GH_ModuleName.Name, targetFaceId.GH_FaceIndex.IntIndex, targetFaceId.GH_FaceIndex.CellOrdinal);
        }

        internal static Terminator Terminator(GH_ModuleName moduleName, GH_FaceIndex faceIndex)
        {
            return global::Mivora.Terminator.Create(moduleName.Name, faceIndex.IntIndex, faceIndex.CellOrdinal);
        }

        internal static Session SessionFromSolvedAssembly(GH_DiscreteAssembly ghAssembly, out string error)
        {
            var slots = ghAssembly.Slots;
            // One string array per slot, in slot order, holding the names of the modules that slot
            // allows.
            var slotsModuleNames = new string[slots.Count][];
            for (int i = 0; i < slots.Count; i++)
            {
                var menu = new string[slots[i].ModuleNames.Count];
                for (int k = 0; k < menu.Length; k++) menu[k] = slots[i].ModuleNames[k].Name;
                slotsModuleNames[i] = menu;
            }
            // Any failure is reported through error together with whatever Create returns.
            return SolvedAssemblySession.Create(ghAssembly.SerializedAssemblyBytes, slotsModuleNames, out error);
        }
    }
}
