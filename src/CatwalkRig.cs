using System;
using System.Collections.Generic;
using HarmonyLib;
using NewShip.Core;
using UnityEngine;

namespace NewShip;

/// <summary>
/// Gives a hull its rear catwalk.
///
/// Three things, in order:
///   1. hide the porch meshes the spec names and switch off the porch colliders it lists;
///   2. build the fixed parts of the catwalk: grated floor, metal rails and blocks;
///   3. build the stairs down to the ground each time the ship lands, and hide them again when it leaves.
/// </summary>
internal sealed class CatwalkRig : MonoBehaviour
{
    #region state
#pragma warning disable S1144
    // Texture repeats per metre of grating, across and along
    private const float GrateU = 0.035f;
    private const float GrateV = 0.038f;

    private Transform ship, stairs;
    private CatwalkSpec spec;
    private Material grate, metal;
    private int layer;
    private bool built;
    private Mesh cube, tube;

    /// <summary>Adds the rig to a hull that has a catwalk spec.</summary>
    internal static void Build(Transform ship, GameObject hull, HullId id)
    {
        // A hull without a spec gets no rig.
        CatwalkSpec spec = Catwalk.For(id);
        if (spec == null)
        {
            return;
        }
        hull.AddComponent<CatwalkRig>().Init(ship, spec);
    }

    private void Init(Transform hangarShip, CatwalkSpec s)
    {
        this.ship = hangarShip;
        this.spec = s;

        // The deck and rail materials come from the ship's own catwalk and rails
        Transform floor = this.ship.Find("CatwalkShip");
        this.grate = floor != null ? floor.GetComponent<Renderer>()?.sharedMaterial : null;
        Renderer rails = this.ship.Find("ShipRails")?.GetComponent<Renderer>();
        // Without ShipRails the rails borrow the grate material. Without CatwalkShip both
        // materials stay null and the layer falls back to 0.
        this.metal = rails != null ? rails.sharedMaterial : this.grate;
        this.layer = floor != null ? floor.gameObject.layer : 0;
        // Only the shared mesh of each temporary primitive is kept; the object itself is
        // destroyed.
        this.cube = Primitive(PrimitiveType.Cube);
        this.tube = Primitive(PrimitiveType.Cylinder);

        int hidden = 0, cols = 0;
        foreach (string name in s.HidePorchMeshes)
        {
            Transform t = this.transform.Find(name);
            if (t == null)
            {
                Plugin.Log.LogWarning("catwalk: " + name + " not in the hull");
                continue;
            }
            // Inactive children are included, so porch parts that are switched on later stay
            // hidden.
            foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = false;
                hidden++;
            }
        }
        // Colliders are matched by object name anywhere under the hull. This runs before the
        // catwalk is built, so the new pieces are never switched off.
        var off = new HashSet<string>(s.PorchCollidersOff);
        foreach (Collider c in this.GetComponentsInChildren<Collider>(true))
        {
            if (off.Contains(c.gameObject.name))
            {
                c.enabled = false;
                cols++;
            }
        }

        var root = new GameObject("Catwalk").transform;
        root.SetParent(this.transform, false);
        // A fixed seed per hull, so the grate offsets are the same every time
        var rng = new System.Random(unchecked((int)s.RearX * 7919 + 17));
        foreach (CatwalkPart p in Catwalk.Fixed(s))
        {
            this.Piece(root, p, rng);
        }

        // The stairs stay inactive until the first landing builds them.
        this.stairs = new GameObject("CatwalkStairs").transform;
        this.stairs.SetParent(root, false);
        this.stairs.gameObject.SetActive(false);
        Plugin.V($"catwalk: built, {hidden} porch meshes hidden, {cols} porch rail colliders off");
    }

    private static Mesh Primitive(PrimitiveType type)
    {
        GameObject g = GameObject.CreatePrimitive(type);
        Mesh m = g.GetComponent<MeshFilter>().sharedMesh;
        Destroy(g);
        return m;
    }

    /// <summary>One part, placed in the hull's frame and pitched about Z.</summary>
    private void Piece(Transform parent, CatwalkPart p, System.Random rng)
    {
        var go = new GameObject(p.Name);
        go.layer = this.layer;
        go.transform.SetParent(parent, false);
        Vec3 c = Catalog.D(p.Center.X, p.Center.Y, p.Center.Z);
        go.transform.localPosition = new Vector3(c.X, c.Y, c.Z);
        go.transform.localRotation = Quaternion.Euler(0f, 0f, -p.Pitch);
        // The part's size has Z up, and Unity is X,Z,Y
        var size = new Vector3(p.Size.X, p.Size.Z, p.Size.Y);

        // Block and Ramp are collision only, Grate and Metal are only drawn, and Deck is both.
        bool view = p.Kind == CatwalkKind.Deck || p.Kind == CatwalkKind.Grate || p.Kind == CatwalkKind.Metal;
        bool solid = p.Kind == CatwalkKind.Deck || p.Kind == CatwalkKind.Block || p.Kind == CatwalkKind.Ramp;
        if (solid)
        {
            go.AddComponent<BoxCollider>().size = size;
        }
        if (!view)
        {
            return;
        }
        var mf = go.AddComponent<MeshFilter>();
        var mr = go.AddComponent<MeshRenderer>();

        if (p.Kind == CatwalkKind.Metal)
        {
            mr.sharedMaterial = this.metal;
            if (p.Round)
            {
                mf.sharedMesh = this.tube;
                // Unity's cylinder is one metre across and two tall along local Y
                Transform t = go.transform;
                // Lay the cylinder along the longest axis and halve that scale because the mesh is
                // two units tall. For example, size (0.05, 0.05, 2) turns 90 degrees about X and
                // scales to (0.05, 1, 0.05).
                if (size.x >= size.y && size.x >= size.z)
                {
                    t.localRotation *= Quaternion.Euler(0f, 0f, 90f);
                    t.localScale = new Vector3(size.y, size.x * 0.5f, size.z);
                }
                else if (size.z >= size.y)
                {
                    t.localRotation *= Quaternion.Euler(90f, 0f, 0f);
                    t.localScale = new Vector3(size.x, size.z * 0.5f, size.y);
                }
                else
                {
                    t.localScale = new Vector3(size.x, size.y * 0.5f, size.z);
                }
            }
            else
            {
                mf.sharedMesh = this.cube;
                go.transform.localScale = size;
            }

            // A collider added above would be scaled again by the localScale set in this branch.
            if (solid)
            {
                Debug.LogWarning("catwalk: a metal piece has a collider");
            }
        }
        else
        {
            mr.sharedMaterial = this.grate;
            // Each grate part gets its own mesh. Random offsets in [0, 1) keep neighbouring parts
            // from repeating the same pattern.
            mf.sharedMesh = GrateBox(size, (float)rng.NextDouble(), (float)rng.NextDouble());
        }
    }

    /// <summary>
    /// A box for the grated floor, with UVs laid on metres instead of one sheet per face, so the pitch is
    /// the same whatever the size of the box and between the faces that meet at a corner.
    /// </summary>
    private static Mesh GrateBox(Vector3 s, float du, float dv)
    {
        Vector3 h = s * 0.5f;
        var v = new List<Vector3>();
        var uv = new List<Vector2>();
        var n = new List<Vector3>();
        var tri = new List<int>();
        // UV "along" follows the longer horizontal side. For example, a 3 x 1 floor runs along X.
        bool alongX = s.x >= s.z;

        // A face is a flat rectangle: its own normal, and the two half widths along its U and V
        void Face(Vector3 normal, Vector3 a, Vector3 o)
        {
            Vector3 c = Vector3.Scale(normal, h);
            int b = v.Count;
            var ps = new[] { c - a - o, c + a - o, c + a + o, c - a + o };
            foreach (Vector3 p in ps)
            {
                v.Add(p);
                n.Add(normal);
                float along = alongX ? p.x : p.z;
                float across = alongX ? p.z : p.x;
                // On side faces the height takes the place of the across coordinate.
                if (Mathf.Abs(normal.y) < 0.5f)
                {
                    across = p.y;
                }
                // For example, a 2 m run along the grate spans 2 * 0.038 = 0.076 in V, plus the
                // offset.
                uv.Add(new Vector2(across * GrateU + du, along * GrateV + dv));
            }
            // The winding is chosen from the face's normal, so every face points outward
            if (Vector3.Dot(Vector3.Cross(ps[1] - ps[0], ps[2] - ps[0]), normal) > 0f)
            {
                tri.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
            }
            else
            {
                tri.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
            }
        }

        Face(Vector3.up, new Vector3(h.x, 0, 0), new Vector3(0, 0, h.z));
        Face(Vector3.down, new Vector3(h.x, 0, 0), new Vector3(0, 0, h.z));
        Face(Vector3.right, new Vector3(0, h.y, 0), new Vector3(0, 0, h.z));
        Face(Vector3.left, new Vector3(0, h.y, 0), new Vector3(0, 0, h.z));
        Face(Vector3.forward, new Vector3(h.x, 0, 0), new Vector3(0, h.y, 0));
        Face(Vector3.back, new Vector3(h.x, 0, 0), new Vector3(0, h.y, 0));

        var m = new Mesh { name = "CatwalkGrate" };
        m.SetVertices(v);
        m.SetNormals(n);
        m.SetUVs(0, uv);
        m.SetTriangles(tri, 0);
        m.RecalculateBounds();
        // Tangents are computed from the normals and UVs, so they must be set before this call.
        m.RecalculateTangents();
        return m;
    }
    #endregion

    #region terrain

    /// <summary>How far below a deck point the nearest ground outside the ship lies, or null when nothing is
    /// within reach. RaycastAll rather than Raycast, because the ship's own colliders have to be skipped.</summary>
    private float? Depth(float x, float y)
    {
        Vec3 p = Catalog.D(x, y, 0f);
        // The ray starts one unit above the deck point, and that unit is subtracted again from the
        // result.
        Vector3 o = this.ship.TransformPoint(new Vector3(p.X, 1f, p.Z));
        // Reach from the start point, so ground up to 7.6 below the deck is found.
        float reach = 8.6f;
        RaycastHit[] hits = Physics.RaycastAll(o, -this.ship.up, reach,
            StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore);
        float best = float.MaxValue;
        foreach (RaycastHit h in hits)
        {
            // RaycastAll returns hits in no set order, so the nearest hit outside the ship is
            // searched for.
            if (h.transform.IsChildOf(this.ship))
            {
                continue;
            }
            if (h.distance < best)
            {
                best = h.distance;
            }
        }
        // Ground within the first unit, at or above deck level, counts as depth 0.
        return best == float.MaxValue ? (float?)null : Mathf.Max(0f, best - 1f);
    }

    private void Unfold()
    {
        // Raycasts see the ship where it stands this frame only after transforms are synced.
        Physics.SyncTransforms();
        // Clear the treads of an earlier landing
        foreach (Transform t in this.stairs)
        {
            // Destroy takes effect at the end of the frame, so the children can be removed while
            // iterating. A grate tread's mesh is its own, made at runtime, so it goes too.
            MeshFilter mf = t.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != this.tube && mf.sharedMesh != this.cube) { Destroy(mf.sharedMesh); }
            Destroy(t.gameObject);
        }
        // A fixed seed gives the same grate offsets on every landing.
        var rng = new System.Random(4242);
        // Stairs on both sides, with as many treads as the ground below calls for
        var made = new List<int>();
        // The log reads made[0] as the terminal side, so side -1 must stay first.
        foreach (int side in new[] { -1, 1 })
        {
            int steps = Catwalk.StairSteps(this.spec, side, this.Depth);
            made.Add(steps);
            foreach (CatwalkPart p in Catwalk.Stair(this.spec, side, steps))
            {
                this.Piece(this.stairs, p, rng);
            }
        }
        this.stairs.gameObject.SetActive(true);
        Plugin.V($"catwalk: stairs unfolded, {made[0]} treads on the terminal side, {made[1]} on the far side");
    }

    private void Update()
    {
        StartOfRound sor = StartOfRound.Instance;
        if (sor == null || this.ship == null || this.stairs == null)
        {
            return;
        }
        bool landed = sor.shipHasLanded && !sor.shipIsLeaving;
        // The flag limits Unfold to once per landing and lets takeoff hide the stairs only once.
        if (landed && !this.built)
        {
            this.Unfold();
            this.built = true;
        }
        else if (!landed && this.built)
        {
            // Taken off again; the stairs are rebuilt on the next landing
            this.stairs.gameObject.SetActive(false);
            this.built = false;
        }
    }
    #endregion
}
