// Stand-in for the host (RhinoCommon of Rhino 7): holds only the members the Mivora plug-in calls; not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        internal MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public bool IsQuad => C != D;
        internal int[] Indices() => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
    }

    public class Mesh : GeometryBase
    {
        internal readonly List<Point3d> m_v = new List<Point3d>();
        internal readonly List<MeshFace> m_f = new List<MeshFace>();
        internal readonly List<Vector3d> m_n = new List<Vector3d>();
        internal readonly List<Vector3d> m_fn = new List<Vector3d>();

        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList(this);
            Normals = new MeshVertexNormalList(this);
            FaceNormals = new MeshFaceNormalList(this);
            TopologyEdges = new MeshTopologyEdgeList(this);
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }
        public MeshVertexNormalList Normals { get; }
        public MeshFaceNormalList FaceNormals { get; }
        public MeshTopologyEdgeList TopologyEdges { get; }

        public override ObjectType ObjectType => ObjectType.Mesh;

        /// <summary>
        /// Only a non-empty face list and vertex indices within range are checked here.
        /// RhinoCommon's Mesh.IsValid is stricter: among other things, it rejects faces that repeat
        /// a vertex, such as (0,0,0,0), which this stub accepts.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (m_f.Count == 0) return false;
                foreach (var f in m_f)
                    foreach (var i in f.Indices()) if (i < 0 || i >= m_v.Count) return false;
                return true;
            }
        }

        public static Mesh CreateFromBox(Box box, int xCount, int yCount, int zCount)
        {
            if (!box.IsValid || xCount < 1 || yCount < 1 || zCount < 1) return null;
            var c = box.GetCorners();
            var mesh = new Mesh();
            // each side as its own grid, normals pointing out
            void Side(Point3d o, Point3d pu, Point3d pv, int nu, int nv)
            {
                int start = mesh.m_v.Count;
                for (int j = 0; j <= nv; j++)
                    for (int i = 0; i <= nu; i++)
                        mesh.m_v.Add(o + (pu - o) * ((double)i / nu) + (pv - o) * ((double)j / nv));
                for (int j = 0; j < nv; j++)
                    for (int i = 0; i < nu; i++)
                    {
                        int a = start + j * (nu + 1) + i;
                        mesh.m_f.Add(new MeshFace(a, a + 1, a + nu + 2, a + nu + 1));
                    }
            }
            Side(c[0], c[3], c[1], yCount, xCount); // bottom
            Side(c[4], c[5], c[7], xCount, yCount); // top
            Side(c[0], c[1], c[4], xCount, zCount); // front
            Side(c[1], c[2], c[5], yCount, zCount); // right
            Side(c[2], c[3], c[6], xCount, zCount); // back
            Side(c[3], c[0], c[7], yCount, zCount); // left
            return mesh;
        }

        // A Brep is kept as the mesh of its faces, so meshing gives that mesh back.
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            // The meshing parameters are ignored in this stub: it returns a copy of the mesh the
            // Brep is kept as. In RhinoCommon, those parameters control density and accuracy.
            if (brep == null || brep.m_mesh.Faces.Count == 0) return null;
            return new[] { (Mesh)brep.m_mesh.Duplicate() };
        }

        // Eight shared corners (Rhino corner order) and six outward quads.
        internal static Mesh BoxMesh(Point3d[] c)
        {
            var m = new Mesh();
            m.m_v.AddRange(c);
            m.m_f.Add(new MeshFace(0, 3, 2, 1));
            m.m_f.Add(new MeshFace(4, 5, 6, 7));
            m.m_f.Add(new MeshFace(0, 1, 5, 4));
            m.m_f.Add(new MeshFace(1, 2, 6, 5));
            m.m_f.Add(new MeshFace(2, 3, 7, 6));
            m.m_f.Add(new MeshFace(3, 0, 4, 7));
            return m;
        }

        public void Append(Mesh other)
        {
            if (other == null) return;
            bool keepN = m_n.Count == m_v.Count && other.m_n.Count == other.m_v.Count;
            bool keepFn = m_fn.Count == m_f.Count && other.m_fn.Count == other.m_f.Count;
            int offset = m_v.Count;
            var v = new List<Point3d>(other.m_v); var f = new List<MeshFace>(other.m_f);
            var n = new List<Vector3d>(other.m_n); var fn = new List<Vector3d>(other.m_fn);
            m_v.AddRange(v);
            foreach (var face in f) m_f.Add(new MeshFace(face.A + offset, face.B + offset, face.C + offset, face.D + offset));
            if (keepN) m_n.AddRange(n); else m_n.Clear();
            if (keepFn) m_fn.AddRange(fn); else m_fn.Clear();
        }

        // Drops faces with bad indices and vertices no face uses.
        public bool Compact()
        {
            var keepFaces = new List<int>();
            for (int i = 0; i < m_f.Count; i++)
            {
                bool ok = true;
                foreach (var k in m_f[i].Indices()) if (k < 0 || k >= m_v.Count) ok = false;
                if (ok) keepFaces.Add(i);
            }
            var used = new bool[m_v.Count];
            foreach (var i in keepFaces) foreach (var k in m_f[i].Indices()) used[k] = true;
            bool hasN = m_n.Count == m_v.Count, hasFn = m_fn.Count == m_f.Count;
            var nfn = new List<Vector3d>();
            foreach (var i in keepFaces) if (hasFn) nfn.Add(m_fn[i]);
            // vertex order is kept: remap in original order
            var order = new List<int>();
            for (int k = 0; k < used.Length; k++) if (used[k]) order.Add(k);
            var remap = new int[m_v.Count];
            var fv = new List<Point3d>(); var fnrm = new List<Vector3d>();
            foreach (var k in order) { remap[k] = fv.Count; fv.Add(m_v[k]); if (hasN) fnrm.Add(m_n[k]); }
            var ff = new List<MeshFace>();
            foreach (var i in keepFaces)
            {
                var f = m_f[i];
                ff.Add(new MeshFace(remap[f.A], remap[f.B], remap[f.C], f.IsQuad ? remap[f.D] : remap[f.C]));
            }
            m_v.Clear(); m_v.AddRange(fv);
            m_n.Clear(); m_n.AddRange(fnrm);
            m_f.Clear(); m_f.AddRange(ff);
            m_fn.Clear(); if (hasFn) m_fn.AddRange(nfn);
            return true;
        }

        // Gives each face its own copies of vertices shared with faces whose normals differ by at least the angle.
        public void Unweld(double angleToleranceRadians, bool modifyNormals)
        {
            var fnorm = new List<Vector3d>();
            foreach (var f in m_f) { var n = FaceNormal(f); n.Unitize(); fnorm.Add(n); }
            var incident = new List<List<int>>();
            for (int i = 0; i < m_v.Count; i++) incident.Add(new List<int>());
            for (int fi = 0; fi < m_f.Count; fi++) foreach (var k in m_f[fi].Indices()) if (!incident[k].Contains(fi)) incident[k].Add(fi);
            bool hasN = m_n.Count == m_v.Count;
            int vcount = m_v.Count;
            for (int vi = 0; vi < vcount; vi++)
            {
                var groups = new List<List<int>>();
                foreach (var fi in incident[vi])
                {
                    List<int> home = null;
                    foreach (var g in groups)
                        if (angleToleranceRadians > 0 && Angle(fnorm[g[0]], fnorm[fi]) < angleToleranceRadians) { home = g; break; }
                    if (home == null) groups.Add(new List<int> { fi }); else home.Add(fi);
                }
                for (int gi = 0; gi < groups.Count; gi++)
                {
                    int target = vi;
                    if (gi > 0)
                    {
                        target = m_v.Count;
                        m_v.Add(m_v[vi]);
                        if (hasN) m_n.Add(m_n[vi]);
                        foreach (var fi in groups[gi]) m_f[fi] = Replace(m_f[fi], vi, target);
                    }
                    if (hasN && modifyNormals)
                    {
                        var s = Vector3d.Zero;
                        foreach (var fi in groups[gi]) s = s + fnorm[fi];
                        s.Unitize();
                        m_n[target] = s;
                    }
                }
            }
        }

        static double Angle(Vector3d a, Vector3d b) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, a * b)));

        static MeshFace Replace(MeshFace f, int from, int to) =>
            new MeshFace(f.A == from ? to : f.A, f.B == from ? to : f.B, f.C == from ? to : f.C, f.D == from ? to : f.D);

        // Naked edges are used by one face only; vertices at the same location count as one. Chained into polylines.
        public Polyline[] GetNakedEdges()
        {
            var topo = TopologyVertices(out var topoPoints);
            var count = new Dictionary<long, int>();
            var order = new List<long>();
            foreach (var f in m_f)
            {
                var idx = f.Indices();
                for (int i = 0; i < idx.Length; i++)
                {
                    long key = EdgeKey(topo[idx[i]], topo[idx[(i + 1) % idx.Length]]);
                    if (key < 0) continue;
                    if (count.ContainsKey(key)) count[key]++; else { count[key] = 1; order.Add(key); }
                }
            }
            var adj = new Dictionary<int, List<int>>();
            var naked = new HashSet<long>();
            foreach (var key in order)
            {
                if (count[key] != 1) continue;
                naked.Add(key);
                int a = (int)(key >> 32), b = (int)(key & 0xffffffff);
                if (!adj.ContainsKey(a)) adj[a] = new List<int>();
                if (!adj.ContainsKey(b)) adj[b] = new List<int>();
                adj[a].Add(b); adj[b].Add(a);
            }
            if (naked.Count == 0) return null;
            var result = new List<Polyline>();
            var usedEdges = new HashSet<long>();
            // open chains first (start at vertices of odd degree), then closed loops
            var starts = new List<int>();
            foreach (var kv in adj) if (kv.Value.Count % 2 == 1) starts.Add(kv.Key);
            foreach (var kv in adj) starts.Add(kv.Key);
            foreach (var s in starts)
            {
                while (true)
                {
                    int next = -1;
                    foreach (var nb in adj[s]) if (!usedEdges.Contains(EdgeKey(s, nb))) { next = nb; break; }
                    if (next < 0) break;
                    var pl = new Polyline();
                    pl.Add(topoPoints[s]);
                    int cur = s;
                    while (next >= 0)
                    {
                        usedEdges.Add(EdgeKey(cur, next));
                        pl.Add(topoPoints[next]);
                        cur = next; next = -1;
                        foreach (var nb in adj[cur]) if (!usedEdges.Contains(EdgeKey(cur, nb))) { next = nb; break; }
                    }
                    result.Add(pl);
                }
            }
            return result.ToArray();
        }

        static long EdgeKey(int a, int b) => a == b ? -1 : ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);

        internal int[] TopologyVertices(out List<Point3d> points)
        {
            var map = new Dictionary<Point3d, int>();
            var topo = new int[m_v.Count];
            points = new List<Point3d>();
            for (int i = 0; i < m_v.Count; i++)
            {
                if (!map.TryGetValue(m_v[i], out int t)) { t = points.Count; map[m_v[i]] = t; points.Add(m_v[i]); }
                topo[i] = t;
            }
            return topo;
        }

        internal Vector3d FaceNormal(MeshFace f)
        {
            if (f.IsQuad) return Vector3d.CrossProduct(m_v[f.C] - m_v[f.A], m_v[f.D] - m_v[f.B]);
            return Vector3d.CrossProduct(m_v[f.B] - m_v[f.A], m_v[f.C] - m_v[f.A]);
        }

        internal List<Point3d[]> Triangles()
        {
            var list = new List<Point3d[]>();
            foreach (var f in m_f)
            {
                list.Add(new[] { m_v[f.A], m_v[f.B], m_v[f.C] });
                if (f.IsQuad) list.Add(new[] { m_v[f.A], m_v[f.C], m_v[f.D] });
            }
            return list;
        }

        // Splits this mesh with a convex closed mesh (such as a box): the piece inside and the piece outside.
        // No pieces when the splitter leaves the mesh whole.
        public Mesh[] Split(Mesh mesh)
        {
            // RhinoCommon's Mesh.Split accepts any cutting mesh. This stub builds cutting planes
            // from the splitter's faces and treats them as bounding a convex region. A splitter
            // with fewer than four distinct face planes gives no pieces.
            if (mesh == null) return new Mesh[0];
            var cut = MeshClip.Clip(this, mesh, 1e-12);
            if (cut == null || cut.Item1.Faces.Count == 0 || cut.Item2.Faces.Count == 0) return new Mesh[0];
            return new[] { cut.Item1, cut.Item2 };
        }

        public override GeometryBase Duplicate()
        {
            var m = new Mesh();
            m.m_v.AddRange(m_v); m.m_f.AddRange(m_f); m.m_n.AddRange(m_n); m.m_fn.AddRange(m_fn);
            return m;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.FromPoints(m_v);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < m_v.Count; i++) { var p = m_v[i]; p.Transform(xform); m_v[i] = p; }
            if (m_fn.Count == m_f.Count && m_fn.Count > 0) FaceNormals.ComputeFaceNormals();
            if (m_n.Count == m_v.Count && m_n.Count > 0) Normals.ComputeNormals();
            return true;
        }
    }

    // Clips the faces of a mesh by the planes of a convex closed mesh; each face polygon is cut plane by plane,
    // the parts outside going to the outside piece and the rest to the inside piece.
    internal static class MeshClip
    {
        internal static Tuple<Mesh, Mesh> Clip(Mesh subject, Mesh convex, double relTol)
        {
            var planes = ConvexPlanes(convex);
            if (planes == null) return null;
            var bb = subject.GetBoundingBox(false); bb.Union(convex.GetBoundingBox(false));
            double tol = Math.Max(1e-12, relTol * Math.Max(1.0, bb.Diagonal.Length));
            var inside = new PolyMesh(); var outside = new PolyMesh();
            foreach (var f in subject.m_f)
            {
                var poly = new List<Point3d>();
                foreach (var k in f.Indices()) poly.Add(subject.m_v[k]);
                foreach (var pl in planes)
                {
                    SplitPolygon(poly, pl.Item1, pl.Item2, tol, out var inPart, out var outPart);
                    if (outPart.Count >= 3) outside.Add(outPart);
                    poly = inPart;
                    if (poly.Count < 3) break;
                }
                if (poly.Count >= 3) inside.Add(poly);
            }
            return Tuple.Create(inside.Mesh, outside.Mesh);
        }

        static List<Tuple<Point3d, Vector3d>> ConvexPlanes(Mesh m)
        {
            if (m.m_f.Count < 4) return null;
            var c = new Point3d(0, 0, 0);
            foreach (var v in m.m_v) c = c + new Vector3d(v.X, v.Y, v.Z);
            c = c / m.m_v.Count;
            var planes = new List<Tuple<Point3d, Vector3d>>();
            foreach (var f in m.m_f)
            {
                var n = m.FaceNormal(f);
                if (!n.Unitize()) continue;
                var p = m.m_v[f.A];
                if ((c - p) * n > 0) n = -n; // outward: the centre lies behind the plane
                bool dup = false;
                foreach (var q in planes)
                    if ((q.Item2 - n).Length < 1e-9 && Math.Abs((p - q.Item1) * n) < 1e-9) { dup = true; break; }
                if (!dup) planes.Add(Tuple.Create(p, n));
            }
            return planes.Count >= 4 ? planes : null;
        }

        static void SplitPolygon(List<Point3d> poly, Point3d o, Vector3d n, double tol, out List<Point3d> inPart, out List<Point3d> outPart)
        {
            inPart = new List<Point3d>(); outPart = new List<Point3d>();
            int cnt = poly.Count;
            var d = new double[cnt];
            bool anyOut = false, anyIn = false;
            for (int i = 0; i < cnt; i++)
            {
                d[i] = (poly[i] - o) * n;
                if (Math.Abs(d[i]) <= tol) d[i] = 0;
                if (d[i] > 0) anyOut = true;
                if (d[i] < 0) anyIn = true;
            }
            if (!anyOut) { inPart = poly; return; }
            if (!anyIn) { outPart = poly; return; }
            for (int i = 0; i < cnt; i++)
            {
                int j = (i + 1) % cnt;
                Point3d a = poly[i], b = poly[j];
                if (d[i] <= 0) inPart.Add(a);
                if (d[i] >= 0) outPart.Add(a);
                if ((d[i] < 0 && d[j] > 0) || (d[i] > 0 && d[j] < 0))
                {
                    // the crossing is computed from the edge in a fixed order, so both faces of an edge get the same point
                    double da = d[i], db = d[j];
                    if (Less(b, a)) { var tp = a; a = b; b = tp; var td = da; da = db; db = td; }
                    double s = da / (da - db);
                    var p = a + (b - a) * s;
                    inPart.Add(p); outPart.Add(p);
                }
            }
        }

        static bool Less(Point3d p, Point3d q) => p.X != q.X ? p.X < q.X : p.Y != q.Y ? p.Y < q.Y : p.Z < q.Z;

        // Collects convex polygons into a mesh: shared corners welded, triangles and quads kept, larger polygons fanned.
        sealed class PolyMesh
        {
            internal readonly Mesh Mesh = new Mesh();
            readonly Dictionary<Point3d, int> m_index = new Dictionary<Point3d, int>();

            int Vertex(Point3d p)
            {
                if (!m_index.TryGetValue(p, out int i)) { i = Mesh.m_v.Count; Mesh.m_v.Add(p); m_index[p] = i; }
                return i;
            }

            internal void Add(List<Point3d> poly)
            {
                var idx = new List<int>();
                foreach (var p in poly) { int i = Vertex(p); if (idx.Count == 0 || (idx[idx.Count - 1] != i && idx[0] != i)) idx.Add(i); }
                if (idx.Count < 3) return;
                // drop polygons without area
                var a = Vector3d.Zero;
                for (int i = 1; i + 1 < idx.Count; i++)
                    a = a + Vector3d.CrossProduct(Mesh.m_v[idx[i]] - Mesh.m_v[idx[0]], Mesh.m_v[idx[i + 1]] - Mesh.m_v[idx[0]]);
                if (a.Length <= 1e-20) return;
                if (idx.Count == 3) Mesh.m_f.Add(new MeshFace(idx[0], idx[1], idx[2], idx[2]));
                else if (idx.Count == 4) Mesh.m_f.Add(new MeshFace(idx[0], idx[1], idx[2], idx[3]));
                else for (int i = 1; i + 1 < idx.Count; i++) Mesh.m_f.Add(new MeshFace(idx[0], idx[i], idx[i + 1], idx[i + 1]));
            }
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3f>
    {
        readonly Mesh m_mesh;
        internal MeshVertexList(Mesh mesh) { m_mesh = mesh; }

        public int Count
        {
            get => m_mesh.m_v.Count;
            set
            {
                if (value < 0) return;
                if (value < m_mesh.m_v.Count) m_mesh.m_v.RemoveRange(value, m_mesh.m_v.Count - value);
                while (m_mesh.m_v.Count < value) m_mesh.m_v.Add(Point3d.Origin);
            }
        }

        public Point3f this[int index]
        {
            get { var p = m_mesh.m_v[index]; return new Point3f((float)p.X, (float)p.Y, (float)p.Z); }
            set => m_mesh.m_v[index] = value;
        }

        public Point3d Point3dAt(int index) => m_mesh.m_v[index];

        public int Add(Point3d vertex)
        {
            m_mesh.m_v.Add(vertex);
            return m_mesh.m_v.Count - 1;
        }

        public IEnumerator<Point3f> GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        readonly Mesh m_mesh;
        internal MeshFaceList(Mesh mesh) { m_mesh = mesh; }

        public int Count
        {
            get => m_mesh.m_f.Count;
            set
            {
                if (value < 0) return;
                if (value < m_mesh.m_f.Count) m_mesh.m_f.RemoveRange(value, m_mesh.m_f.Count - value);
                while (m_mesh.m_f.Count < value) m_mesh.m_f.Add(new MeshFace());
            }
        }

        public MeshFace this[int index] { get => m_mesh.m_f[index]; set => m_mesh.m_f[index] = value; }

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            m_mesh.m_f.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            return m_mesh.m_f.Count - 1;
        }

        // Each quad is split along its shorter diagonal; the first triangle takes the quad's place, the second goes to the end.
        public bool ConvertQuadsToTriangles()
        {
            var v = m_mesh.m_v;
            int n = m_mesh.m_f.Count;
            bool any = false;
            for (int i = 0; i < n; i++)
            {
                var f = m_mesh.m_f[i];
                if (!f.IsQuad) continue;
                any = true;
                if (v[f.A].DistanceTo(v[f.C]) <= v[f.B].DistanceTo(v[f.D]))
                {
                    m_mesh.m_f[i] = new MeshFace(f.A, f.B, f.C, f.C);
                    m_mesh.m_f.Add(new MeshFace(f.A, f.C, f.D, f.D));
                }
                else
                {
                    m_mesh.m_f[i] = new MeshFace(f.A, f.B, f.D, f.D);
                    m_mesh.m_f.Add(new MeshFace(f.B, f.C, f.D, f.D));
                }
            }
            if (any && m_mesh.m_fn.Count > 0) m_mesh.FaceNormals.ComputeFaceNormals();
            return true;
        }

        public IEnumerator<MeshFace> GetEnumerator() => m_mesh.m_f.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceNormalList
    {
        readonly Mesh m_mesh;
        internal MeshFaceNormalList(Mesh mesh) { m_mesh = mesh; }
        public int Count => m_mesh.m_fn.Count;

        public bool ComputeFaceNormals()
        {
            m_mesh.m_fn.Clear();
            foreach (var f in m_mesh.m_f) { var n = m_mesh.FaceNormal(f); n.Unitize(); m_mesh.m_fn.Add(n); }
            return true;
        }
    }

    public class MeshVertexNormalList
    {
        readonly Mesh m_mesh;
        internal MeshVertexNormalList(Mesh mesh) { m_mesh = mesh; }
        public int Count => m_mesh.m_n.Count;

        // Area-weighted average of the normals of the faces around each vertex.
        public bool ComputeNormals()
        {
            var sums = new Vector3d[m_mesh.m_v.Count];
            foreach (var f in m_mesh.m_f)
            {
                var n = m_mesh.FaceNormal(f);
                foreach (var k in f.Indices()) if (k >= 0 && k < sums.Length) sums[k] = sums[k] + n;
            }
            m_mesh.m_n.Clear();
            foreach (var s in sums) { var n = s; n.Unitize(); m_mesh.m_n.Add(n); }
            return true;
        }
    }

    public class MeshTopologyEdgeList
    {
        readonly Mesh m_mesh;
        internal MeshTopologyEdgeList(Mesh mesh) { m_mesh = mesh; }

        List<Line> Edges()
        {
            var topo = m_mesh.TopologyVertices(out var pts);
            var seen = new HashSet<long>();
            var lines = new List<Line>();
            foreach (var f in m_mesh.m_f)
            {
                var idx = f.Indices();
                for (int i = 0; i < idx.Length; i++)
                {
                    int a = topo[idx[i]], b = topo[idx[(i + 1) % idx.Length]];
                    if (a == b) continue;
                    long key = ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);
                    if (seen.Add(key)) lines.Add(new Line(pts[Math.Min(a, b)], pts[Math.Max(a, b)]));
                }
            }
            return lines;
        }

        public int Count => Edges().Count;
        public Line EdgeLine(int topologyEdgeIndex) => Edges()[topologyEdgeIndex];
    }

    public class NurbsCurvePointList
    {
        readonly NurbsCurve m_curve;
        internal NurbsCurvePointList(NurbsCurve curve) { m_curve = curve; }
        public int Count => m_curve.m_pts.Count;

        public bool SetPoint(int index, Point3d point)
        {
            if (index < 0 || index >= m_curve.m_pts.Count) return false;
            m_curve.m_pts[index] = point;
            return true;
        }
    }

    public class NurbsCurveKnotList
    {
        readonly NurbsCurve m_curve;
        internal NurbsCurveKnotList(NurbsCurve curve) { m_curve = curve; }
        public int Count => m_curve.m_knots.Length;
        public double this[int index] { get => m_curve.m_knots[index]; set => m_curve.m_knots[index] = value; }
    }
}
