// Stand-in for UnityEngine (Unity engine): meshes, renderers, materials, lights and primitives.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Only Cylinder and Cube are declared, with Unity's values 2 and 3; Unity's enum also has
    /// Sphere, Capsule, Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Cylinder = 2, Cube = 3 }
    /// <summary>
    /// Point is the zero value here, while in Unity Point is 2 and the zero value is Spot.
    /// </summary>
    public enum LightType { Point }
    public enum LightShadows { None }

    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        private Vector4[] tans = new Vector4[0];
        private readonly Dictionary<int, Vector2[]> uvs = new Dictionary<int, Vector2[]>();
        private readonly List<int[]> subMeshes = new List<int[]>();

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        /// Nothing here gives a mesh blend shapes
        public int blendShapeCount => 0;

        /// Setting the vertices recomputes the bounds, as Unity does
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals => (Vector3[])norms.Clone();
        public Vector2[] uv => uvs.TryGetValue(0, out var u) ? (Vector2[])u.Clone() : new Vector2[0];
        public int[] triangles => subMeshes.SelectMany(s => s).ToArray();

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => norms = n.ToArray();
        public void SetUVs(int channel, List<Vector2> u) => uvs[channel] = u.ToArray();
        public void SetTriangles(List<int> t, int submesh)
        {
            while (subMeshes.Count <= submesh) subMeshes.Add(new int[0]);
            subMeshes[submesh] = t.ToArray();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        /// Area-weighted face normals summed at each vertex
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            norms = n.Select(v => v.normalized).ToArray();
        }

        /// Tangents along the first UV set's u direction, orthogonal to the normals
        public void RecalculateTangents()
        {
            var uv0 = uv;
            var acc = new Vector3[verts.Length];
            var t = triangles;
            for (int i = 0; uv0.Length == verts.Length && i + 2 < t.Length; i += 3)
            {
                int a = t[i], b = t[i + 1], c = t[i + 2];
                Vector3 e1 = verts[b] - verts[a], e2 = verts[c] - verts[a];
                Vector2 d1 = uv0[b] - uv0[a], d2 = uv0[c] - uv0[a];
                float det = d1.x * d2.y - d2.x * d1.y;
                if (Math.Abs(det) < 1e-12f) continue;
                var tu = (e1 * d2.y - e2 * d1.y) / det;
                acc[a] += tu; acc[b] += tu; acc[c] += tu;
            }
            tans = new Vector4[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                var n = i < norms.Length ? norms[i] : Vector3.zero;
                var tg = (acc[i] - n * Vector3.Dot(n, acc[i])).normalized;
                if (tg == Vector3.zero) tg = Vector3.right;
                // The w component is always 1 in this stub, while Unity's RecalculateTangents sets
                // it to 1 or -1 from the handedness of the UV mapping.
                tans[i] = new Vector4(tg.x, tg.y, tg.z, 1f);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Material : Object
    {
        /// <summary>
        /// Only the name is copied in this stub, unlike Unity, which copies the shader and all
        /// property values from the source material.
        /// </summary>
        public Material(Material source) { name = source.name; }
        internal Material(string name) { this.name = name; }
    }

    /// Per-renderer shader values; keeps what it is given
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Clear() => values.Clear();
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : default;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// The blocks set, by material index (-1: the whole renderer)
        [NonSerialized] private readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            var copy = new MaterialPropertyBlock();
            if (properties != null) foreach (var kv in properties.values) copy.values[kv.Key] = kv.Value;
            blocks[materialIndex] = copy;
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            dest.Clear();
            if (blocks.TryGetValue(materialIndex, out var b)) foreach (var kv in b.values) dest.values[kv.Key] = kv.Value;
        }

        internal virtual Mesh LocalMesh() => GetComponent<MeshFilter>()?.sharedMesh;

        /// World axis-aligned box of the mesh's bounds through the transform
        public Bounds bounds
        {
            get
            {
                var m = LocalMesh();
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                var lb = m.bounds;
                var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(lb.center + Vector3.Scale(lb.extents,
                        new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        /// <summary>
        /// Without a mesh, the bounds are a zero-size box at the transform position in this stub,
        /// unlike Unity, which bounds the live particles.
        /// </summary>
        internal override Mesh LocalMesh() => null;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        private List<float> weights = new List<float>();
        internal override Mesh LocalMesh() => sharedMesh;
        /// <summary>
        /// Weights are only stored here and change neither the mesh nor the bounds, unlike Unity,
        /// which deforms the skinned mesh by them.
        /// </summary>
        public void SetBlendShapeWeight(int index, float value)
        {
            while (weights.Count <= index) weights.Add(0f);
            weights[index] = value;
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public LightShadows shadows { get; set; }
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
    }

    /// CreatePrimitive's meshes: Unity's unit cube and its cylinder (0.5 radius, y from -1 to 1)
    internal static class Primitives
    {
        private static readonly Material Default = new Material("Default-Material");

        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = type == PrimitiveType.Cylinder ? Cylinder() : Cube();
            go.AddComponent<MeshRenderer>().sharedMaterial = Default;
            if (type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }

        private sealed class Builder
        {
            internal readonly List<Vector3> V = new List<Vector3>(), N = new List<Vector3>();
            internal readonly List<Vector2> U = new List<Vector2>();
            internal readonly List<int> T = new List<int>();
            internal int Add(Vector3 v, Vector3 n, Vector2 u) { V.Add(v); N.Add(n); U.Add(u); return V.Count - 1; }
            /// A triangle wound so that it faces `outward` (Unity's clockwise front faces)
            internal void Tri(int a, int b, int c, Vector3 outward)
            {
                if (Vector3.Dot(Vector3.Cross(V[b] - V[a], V[c] - V[a]), outward) < 0f) (b, c) = (c, b);
                T.Add(a); T.Add(b); T.Add(c);
            }
            internal Mesh Build(string name)
            {
                var m = new Mesh { name = name };
                m.SetVertices(V);
                m.SetNormals(N);
                m.SetUVs(0, U);
                m.SetTriangles(T, 0);
                return m;
            }
        }

        internal static Mesh Cube()
        {
            var b = new Builder();
            foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                var u = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                var v = Vector3.Cross(n, u);
                int i0 = b.Add((n - u - v) * 0.5f, n, new Vector2(0f, 0f)), i1 = b.Add((n + u - v) * 0.5f, n, new Vector2(1f, 0f));
                int i2 = b.Add((n + u + v) * 0.5f, n, new Vector2(1f, 1f)), i3 = b.Add((n - u + v) * 0.5f, n, new Vector2(0f, 1f));
                b.Tri(i0, i1, i2, n);
                b.Tri(i0, i2, i3, n);
            }
            return b.Build("Cube");
        }

        internal static Mesh Cylinder()
        {
            const int sides = 20;
            var b = new Builder();
            for (int i = 0; i < sides; i++)
            {
                float a0 = 2f * Mathf.PI * i / sides, a1 = 2f * Mathf.PI * (i + 1) / sides;
                Vector3 n0 = new Vector3(Mathf.Cos(a0), 0f, Mathf.Sin(a0)), n1 = new Vector3(Mathf.Cos(a1), 0f, Mathf.Sin(a1));
                float u0 = (float)i / sides, u1 = (float)(i + 1) / sides;
                int p0 = b.Add(n0 * 0.5f + Vector3.down, n0, new Vector2(u0, 0f)), p1 = b.Add(n1 * 0.5f + Vector3.down, n1, new Vector2(u1, 0f));
                int p2 = b.Add(n1 * 0.5f + Vector3.up, n1, new Vector2(u1, 1f)), p3 = b.Add(n0 * 0.5f + Vector3.up, n0, new Vector2(u0, 1f));
                var mid = (n0 + n1).normalized;
                b.Tri(p0, p1, p2, mid);
                b.Tri(p0, p2, p3, mid);
                foreach (var cap in new[] { Vector3.up, Vector3.down })
                {
                    int c = b.Add(cap, cap, new Vector2(0.5f, 0.5f));
                    int e0 = b.Add(n0 * 0.5f + cap, cap, new Vector2(0.5f + n0.x * 0.5f, 0.5f + n0.z * 0.5f));
                    int e1 = b.Add(n1 * 0.5f + cap, cap, new Vector2(0.5f + n1.x * 0.5f, 0.5f + n1.z * 0.5f));
                    b.Tri(c, e0, e1, cap);
                }
            }
            return b.Build("Cylinder");
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// The only member is the zero value, so a new Mesh's indexFormat is UInt32 in this stub, while
    /// Unity's zero value and mesh default is UInt16.
    /// </summary>
    public enum IndexFormat { UInt32 }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum LightUnit { Lumen }

    /// HDRP's extra light settings: keeps the intensity and its unit, drops the rest
    public class HDAdditionalLightData : MonoBehaviour
    {
        public float intensity { get; set; } = 1f;
        public LightUnit lightUnit { get; set; } = LightUnit.Lumen;
        public bool affectsVolumetric { get; set; } = true;

        public void SetIntensity(float value, LightUnit unit) { intensity = value; lightUnit = unit; }
        /// <summary>
        /// SetRange, SetColor and EnableShadows have empty bodies in this stub, unlike HDRP, which
        /// applies the range, colour and shadow setting to the light.
        /// </summary>
        public void SetRange(float value) { }
        public void SetColor(Color value, float colorTemperature = -1f) { }
        public void EnableShadows(bool enabled) { }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp }
}
