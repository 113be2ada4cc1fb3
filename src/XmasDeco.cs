/*
 * Builds Christmas decorations on the ship from the anchor list that Festive gives for the current
 * hull, and keeps them in step with the hull and the round. Tick decides each call whether to tear
 * down, leave things alone or rebuild; PutUp loads the asset bundle and then dispatches each
 * anchor by kind. Each anchor has its own RNG seeded from its name, so the same ship always gets
 * the same layout. Prefab pieces go through Put and the Prefab cache, and procedural wire, icicles
 * and snow go through MeshBuilder, whose meshes MeshOwner frees. XmasTwinkle animates the bulbs,
 * and the planned inside lights are built once after all anchors are placed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NewShip.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace NewShip;

// Christmas decorations: one GameObject parented under the ship, rebuilt when the hull or the round changes.
static class XmasDeco
{
    /// <summary>
    /// Bundle file name; Load looks for it in the plugin assembly's directory.
    /// </summary>
    const string BundleFile = "newship_xmas";

    /// <summary>
    /// Loaded lazily by Load and released only by TakeDown; once it is set, Load no longer touches
    /// the file.
    /// </summary>
    static AssetBundle bundle;
    /// <summary>
    /// Keyed by the id without the "Xmas_" prefix; TakeDown empties it because every entry belongs
    /// to the bundle.
    /// </summary>
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();  // null = looked already
    /// <summary>
    /// The one material for every procedural mesh (wire, icicles, snow); it is loaded together with
    /// the bundle.
    /// </summary>
    static Material atlas;

    static GameObject root;
    /// <summary>
    /// Hull and StartOfRound instance that the current root, or the last failure, belongs to; a new
    /// round object triggers a rebuild even for the same hull.
    /// </summary>
    static HullId builtFor;
    static StartOfRound builtIn;
    static bool failed;                                     // don't retry a ship that just threw, every frame
    /// <summary>
    /// Shared by Tint and Present and cleared before each use, so no property leaks from one
    /// renderer to the next.
    /// </summary>
    static MaterialPropertyBlock mpb;

    // Where the gift goes, in ship space, or null when this ship hasn't one.
    internal static Vector3? GiftSpot { get; private set; }

    internal static bool Up => root != null;

    /// <summary>
    /// Swag prefab lengths; Garland picks the nearest and stretches it: a 2.0 span picks 2.25 (off
    /// by 0.25, against 0.5 for 1.5), so the x scale is about 0.89.
    /// </summary>
    static readonly float[] SwagLengths = { 1f, 1.5f, 2.25f, 3f };
    /// <summary>
    /// Wreath prefab sizes: an anchor size of 1.0 picks 0.7, so the id is "wreath_070_a" or "_b"
    /// and the scale is about 1.43 before jitter.
    /// </summary>
    static readonly float[] WreathSizes = { 0.45f, 0.7f, 1.6f };

    // Present variants in build order; the UV offsets below place each paper and ribbon tile in the atlas.
    static readonly string[] Presents = { "cube", "flat", "tall", "long", "big", "round" };
    /// <summary>
    /// The paper tile each present mesh is authored on; Present subtracts its offset, so a randomly
    /// chosen tile becomes a relative UV shift.
    /// </summary>
    static readonly int[] PresentPaper = { 0, 1, 2, 3, 4, 5 };         // its own tile each
    /// <summary>
    /// Ribbon tile authored per present, indexed like Presents; several variants share tile 0.
    /// </summary>
    static readonly int[] PresentRibbon = { 1, 0, 3, 0, 1, 0 };
    /// <summary>
    /// Entry 0 is zero, so the difference of two entries is the shift from one tile to another.
    /// </summary>
    static readonly Vector2[] PaperOff =
    {
        new Vector2(0, 0),
        new Vector2(-0.773438f, 0.2617188f),
        new Vector2(-0.6054688f, 0.2617188f),
        new Vector2(-0.4375f, 0.2617188f),
        new Vector2(-0.2695313f, 0.2617188f),
        new Vector2(-0.1015625f, 0.2617188f),
    };
    static readonly Vector2[] RibbonOff =
    {
        new Vector2(0, 0),
        new Vector2(0.1054688f, 0),
        new Vector2(0.2109375f, 0),
        new Vector2(-0.6835938f, 0.1367188f),
    };
    /// <summary>
    /// Atlas rectangles as (xMin, yMin, xMax, yMax) in UV after the divide; Tube samples the
    /// centre, while Icicles and Snow interpolate inside them.
    /// </summary>
    static readonly Vector4 WireCell = new Vector4(92.5f, 181.5f, 104.5f, 189.5f) / 256f;
    static readonly Vector4 IceCell = new Vector4(55.5f, 146.5f, 79.5f, 178.5f) / 256f;
    static readonly Vector4 SnowCell = new Vector4(132.5f, 1.5f, 196.5f, 65.5f) / 256f;

    // Bulb palette, one draw of the RNG each.
    internal static readonly Color[] BulbColours =
    {
        new Color(1f, 0.08f, 0.05f), new Color(0.1f, 0.9f, 0.2f), new Color(0.15f, 0.35f, 1f),
        new Color(1f, 0.72f, 0.3f), new Color(0.9f, 0.2f, 0.8f), new Color(1f, 0.55f, 0.18f),
    };

    /// <summary>
    /// Each call tears down, does nothing, or rebuilds; it is cheap once the decorations match the
    /// current hull and round.
    /// </summary>
    internal static void Tick()
    {
        var sor = StartOfRound.Instance;
        var ship = Applier.Ship;
        bool up = Plugin.Xmas != null && Plugin.Xmas.On && sor != null && ship != null;

        // Clearing failed here means that switching Christmas off and on again retries a ship that
        // had thrown.
        if (!up) { if (root != null || bundle != null) TakeDown("Christmas off"); failed = false; return; }

        // Built already, or failed already, for this hull in this round: nothing to do.
        if (root != null && builtFor == Current.Hull && builtIn == sor) return;
        // After a failure, nothing is retried until the hull or the StartOfRound instance changes.
        if (failed && builtIn == sor && builtFor == Current.Hull) return;

        // Unity defers Destroy to the end of the frame, so root is nulled at once and the new
        // build never sees the old one.
        if (root != null) UnityEngine.Object.Destroy(root);
        root = null;
        // Recorded before building, so a throw or an empty result is also pinned to this hull and
        // round.
        builtFor = Current.Hull;
        builtIn = sor;
        try
        {
            PutUp(ship);
            // PutUp returns without a root when Load fails, for instance with no bundle file; that
            // also counts as failed, so the warning appears once per hull and round.
            failed = root == null;
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Christmas decorations failed: {e}");
            if (root != null) UnityEngine.Object.Destroy(root);
            root = null;
            failed = true;                                    // doesn't put itself right on the next pass
        }
    }

    // Off, or the ship went away under us: drop the cached prefabs too, they come from a bundle that's
    // about to unload.
    internal static void TakeDown(string why)
    {
        // Logs only when something was actually up.
        if (root != null) { UnityEngine.Object.Destroy(root); Plugin.Log.LogInfo($"Christmas decorations down ({why})"); }
        root = null;
        GiftSpot = null;
        // Cleared before the unload, so the cache never holds prefabs the unload destroys.
        prefabs.Clear();
        atlas = null;
        // Unload(true) also destroys the assets loaded from the bundle, including the atlas.
        if (bundle != null) { bundle.Unload(true); bundle = null; }
    }

    /// <summary>
    /// Returns whether the atlas is usable; after the first load it never reads the file again.
    /// </summary>
    static bool Load()
    {
        if (bundle != null) return atlas != null;
        string path = Path.Combine(
            Path.GetDirectoryName(typeof(Plugin).Assembly.Location) ?? ".", BundleFile);
        if (!File.Exists(path)) { Plugin.Log.LogWarning($"No {BundleFile} next to NewShip.dll; no Christmas decorations"); return false; }
        bundle = AssetBundle.LoadFromFile(path);
        if (bundle == null) { Plugin.Log.LogError($"{BundleFile} didn't load"); return false; }
        atlas = bundle.LoadAsset<Material>("Xmas_Atlas");
        return atlas != null;
    }

    /// <summary>
    /// Needs bundle to be set, so it is only reached from PutUp after Load succeeded.
    /// </summary>
    static GameObject Prefab(string id)
    {
        if (prefabs.TryGetValue(id, out var have)) return have;     // null cached too: one LogWarning, not 40
        var p = bundle.LoadAsset<GameObject>("Xmas_" + id);
        if (p == null) Plugin.Log.LogWarning($"{BundleFile} has no Xmas_{id}");
        prefabs[id] = p;
        return p;
    }

    /// <summary>
    /// root is assigned before any piece is built, so the catch in Tick can destroy a half-built
    /// tree.
    /// </summary>
    static void PutUp(Transform ship)
    {
        if (!Load()) return;
        mpb ??= new MaterialPropertyBlock();
        var anchors = Festive.For(Current.Hull);

        root = new GameObject("NewShipXmas");
        root.transform.SetParent(ship, false);
        // Every anchor goes under Inside or Outside by its Outside flag; XmasGlow builds its
        // lights under Inside.
        var inside = new GameObject("Inside").transform;
        inside.SetParent(root.transform, false);
        var outside = new GameObject("Outside").transform;
        outside.SetParent(root.transform, false);
        // On root, so the animator dies with the decorations.
        var twinkle = root.AddComponent<XmasTwinkle>();
        // Inside bulbs and trees are also planned as lights, built once after the loop.
        var glow = new XmasGlow.Plan();
        // Set only by a Gift anchor; if there are several, the last one wins.
        GiftSpot = null;
        int pieces = 0;

        foreach (var d in anchors)
        {
            // Every draw for an anchor comes in a fixed order, so adding or reordering a draw
            // changes that anchor's look.
            var R = new System.Random(Seed(d.Name));         // seeded by name: the same ship looks the same each time
            var parent = d.Outside ? outside : inside;
            // Pieces are counted as new direct children: Lights adds its bulbs plus one wire
            // object, and Gift adds none.
            int before = parent.childCount;
            switch (d.Kind)
            {
                case DecoKind.Garland: Garland(d, R, parent); break;
                case DecoKind.Lights: case DecoKind.RoofLights: Lights(d, R, parent, twinkle, glow); break;
                case DecoKind.Icicles: Icicles(d, R, parent); break;
                case DecoKind.Snow: Snow(d, R, parent); break;
                case DecoKind.Tree:
                    Tree(d, R, parent);
                    // Only an inside tree gets a glow, at its first point and sized by the anchor
                    // size.
                    if (!d.Outside) glow.Tree(U(d.Pts[0]), d.Size);
                    break;
                case DecoKind.Presents:
                    foreach (var at in Festive.PresentSpots(d))
                        Present(R, U(at), parent);
                    break;
                case DecoKind.Gift:
                    GiftSpot = U(d.Pts[0]);
                    break;
                case DecoKind.Wreath:
                {
                    float size = Nearest(WreathSizes, d.Size);
                    float s = d.Size / size * J(R, 0.92f, 1.08f);
                    // The ":000" format turns 0.45 into "045"; Flip mirrors the wreath on X, and
                    // the roll jitter is in radians (Frame converts it).
                    Tint(Put($"wreath_{Mathf.RoundToInt(size * 100):000}_{(R.Next(2) == 0 ? "a" : "b")}", parent, U(d.Pts[0]),
                        Frame(U(d.Out), J(R, -0.2f, 0.2f)), new Vector3(Flip(R) * s, s, s)), R, 0.06f);
                    break;
                }
                case DecoKind.Stockings:
                {
                    // Four distinct stockings before any repeats.
                    var shuffled = new List<string> { "a", "b", "c", "d" };
                    // A Fisher–Yates shuffle; with more than four points the shuffled order
                    // repeats through i % 4.
                    for (int k = shuffled.Count - 1; k > 0; k--) { int j = R.Next(k + 1); (shuffled[k], shuffled[j]) = (shuffled[j], shuffled[k]); }
                    for (int i = 0; i < d.Pts.Length; i++)
                    {
                        float s = J(R, 0.92f, 1.06f);
                        Tint(Put("stocking_" + shuffled[i % 4], parent, U(d.Pts[i]), Frame(U(d.Out), J(R, -0.09f, 0.09f)),
                            new Vector3(Flip(R) * s, s, s)), R, 0.06f);
                    }
                    break;
                }
                case DecoKind.CandyCane:
                {
                    float s = J(R, 0.9f, 1.1f);
                    Tint(Put("candy_cane", parent, U(d.Pts[0]), Frame(U(d.Out), J(R, -0.14f, 0.14f)),
                        new Vector3(Flip(R) * s, s, s)), R, 0.04f);
                    break;
                }
                // Unknown kinds are skipped before the piece count.
                default: continue;
            }
            pieces += parent.childCount - before;
        }

        // Returns how many lights it made, for the log line.
        int spots = XmasGlow.Build(glow, inside);
        Plugin.Log.LogInfo($"Christmas decorations up on the {Current.Spec?.DisplayName ?? "vanilla ship"}: " +
            $"{anchors.Count} anchors, {pieces} pieces, {twinkle.Count} bulbs, {spots} lights");
    }

    /// <summary>
    /// One swag for each pair of consecutive points and a bow on every second point: five points
    /// give four swags and bows at points 0, 2 and 4.
    /// </summary>
    static void Garland(Deco d, System.Random R, Transform parent)
    {
        var outDir = U(d.Out);
        for (int j = 0; j < d.Pts.Length - 1; j++)
        {
            var a = U(d.Pts[j]); var b = U(d.Pts[j + 1]);
            float span = (b - a).magnitude;
            float sizeLen = Nearest(SwagLengths, span);
            // The prefab's own drop for its length: 2.25 gives 0.365, so a Sag of 0.3 gives a
            // ratio of about 0.82, inside the 0.7–1.4 clamp, before jitter.
            float natural = 0.14f * sizeLen + 0.05f;
            // When Sag is 0 or less, the prefab drop is kept (ratio 1).
            float drop = Mathf.Clamp(d.Sag > 0 ? d.Sag / natural : 1f, 0.7f, 1.4f) * J(R, 0.85f, 1.15f);
            var flip = Flip(R);
            // A negative x scale mirrors the swag; its size still matches the span.
            float len = span / sizeLen * flip;
            // The variant letter is offset by the segment index, so neighbours vary even with the
            // same draw; each swag sits at its segment's midpoint.
            Tint(Put($"swag_{Mathf.RoundToInt(sizeLen * 100):000}_{"abc"[(j + R.Next(3)) % 3]}", parent, (a + b) * 0.5f,
                Along(b - a, outDir), new Vector3(len, drop, 1f)), R, 0.06f);
        }
        for (int i = 0; i < d.Pts.Length; i += 2)
        {
            float s = J(R, 0.85f, 1.15f);
            // Bows sit 0.05 out from the wall so they clear the swag ends.
            Tint(Put("bow_" + "abc"[R.Next(3)], parent, U(d.Pts[i]) + outDir * 0.05f, Frame(outDir, J(R, -0.26f, 0.26f)),
                new Vector3(Flip(R) * s, s, s)), R, 0.06f);
        }
    }

    /// <summary>
    /// Only two tree prefabs: sizes above 2.6 use 3, the rest use 2.2; a size of 2.0 uses 2.2
    /// scaled by about 0.91.
    /// </summary>
    static void Tree(Deco d, System.Random R, Transform parent)
    {
        float size = d.Size > 2.6f ? 3f : 2.2f;
        float s = d.Size / size * J(R, 0.96f, 1.04f);
        var t = Put($"tree_{Mathf.RoundToInt(size * 100):000}_{(R.Next(2) == 0 ? "a" : "b")}", parent, U(d.Pts[0]),
            Quaternion.Euler(0, J(R, 0, 360), 0), Vector3.one * s);
        if (t == null) return;
        Tint(t, R, 0.05f);
        // The collider is in prefab units and scales with the object; for size 3 the centre is 0.6
        // up, the radius 0.279 and the height 1.2, which stays above twice the radius.
        var cap = t.AddComponent<CapsuleCollider>();
        cap.center = new Vector3(0f, 0.2f * size, 0f);
        cap.radius = 0.093f * size;
        cap.height = 0.4f * size;
        t.layer = 8;
    }

    /// <summary>
    /// Shape, paper and ribbon are drawn independently, so any shape can get any paper and ribbon;
    /// the renderer needs two materials, paper at index 0 and ribbon at index 1.
    /// </summary>
    static void Present(System.Random R, Vector3 at, Transform parent)
    {
        int v = R.Next(Presents.Length);
        float s = J(R, 0.85f, 1.15f);
        var g = Put("present_" + Presents[v], parent, at, Quaternion.Euler(0, J(R, 0, 360), 0), Vector3.one * s);
        if (g == null) return;
        var r = g.GetComponent<Renderer>();
        // Example: "flat" (v = 1) drawing paper tile 0 gets (0,0) minus PaperOff[1], which is
        // (0.773438, -0.2617188).
        var paperOff = PaperOff[R.Next(6)] - PaperOff[PresentPaper[v]];
        var ribbonOff = RibbonOff[R.Next(4)] - RibbonOff[PresentRibbon[v]];
        float f = 1f + J(R, -0.08f, 0.08f);
        mpb.Clear();
        mpb.SetColor("_BaseColor", new Color(f, f, f, 1f));
        mpb.SetVector("_BaseColorMap_ST", new Vector4(1, 1, paperOff.x, paperOff.y));
        r.SetPropertyBlock(mpb, 0);
        // Cleared again, so the ribbon gets only its offset and no tint.
        mpb.Clear();
        mpb.SetVector("_BaseColorMap_ST", new Vector4(1, 1, ribbonOff.x, ribbonOff.y));
        r.SetPropertyBlock(mpb, 1);
    }

    /// <summary>
    /// The curve 4u(1−u) is 0 at both ends and 1 at u = 0.5, so the midpoint drops by exactly sag;
    /// n must be at least 2.
    /// </summary>
    static List<Vector3> Sagged(Vector3 a, Vector3 b, float sag, int n)
    {
        var pts = new List<Vector3>(n);
        for (int i = 0; i < n; i++)
        {
            float u = i / (n - 1f);
            pts.Add(Vector3.Lerp(a, b, u) + Vector3.down * (sag * 4f * u * (1f - u)));
        }
        return pts;
    }

    /// <summary>
    /// Each span becomes a 24-point sagged curve with a wire tube, and bulbs are placed by arc
    /// length along it: the first within 0–0.25, then one every 0.25–0.31.
    /// </summary>
    static void Lights(Deco d, System.Random R, Transform parent, XmasTwinkle tw, XmasGlow.Plan glow)
    {
        var bulbPrefab = Prefab("bulb");
        var wire = new MeshBuilder();
        // Kept across spans, so no two adjacent bulbs share a colour even where spans meet.
        int last = -1;
        for (int j = 0; j < d.Pts.Length - 1; j++)
        {
            var a = U(d.Pts[j]); var b = U(d.Pts[j + 1]);
            float span = (b - a).magnitude;
            // Without a set Sag, a span droops 8–12% of its length.
            var pts = Sagged(a, b, d.Sag > 0 ? d.Sag : span * J(R, 0.08f, 0.12f), 24);
            wire.Tube(pts, 0.006f, 4, WireCell);
            float next = J(R, 0f, 0.25f), acc = 0f;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                float seg = (pts[i + 1] - pts[i]).magnitude;
                // acc is the length walked before segment i; every bulb target that falls inside
                // this segment is placed before moving on. With no bulb prefab, only the wire is
                // built.
                while (acc + seg > next && bulbPrefab != null)
                {
                    var pt = Vector3.Lerp(pts[i], pts[i + 1], (next - acc) / seg);
                    // Needs at least two palette colours, or this loop never ends.
                    int colour; do colour = R.Next(BulbColours.Length); while (colour == last);  // never two alike in a row
                    last = colour;
                    var bulb = UnityEngine.Object.Instantiate(bulbPrefab, parent, false);
                    bulb.transform.localPosition = pt;
                    bulb.transform.localRotation = Quaternion.Euler(J(R, -14f, 14f), J(R, 0f, 360f), 0f);
                    // A period of 2.5–6 s and a phase across a full turn keep the bulbs out of
                    // step.
                    tw.Add(bulb.GetComponent<Renderer>(), BulbColours[colour], J(R, 2.5f, 6f), J(R, 0f, 6.2832f), !d.Outside);
                    if (!d.Outside) glow.Bulb(pt, BulbColours[colour]);
                    next += J(R, 0.25f, 0.31f);
                }
                acc += seg;
            }
        }
        // One wire mesh per anchor, holding every span.
        wire.Make(d.Name + "_wire", parent, atlas, false);
    }

    /// <summary>
    /// Uses only the first two points; icicles sit every 0.05–0.22 along the edge, 0.03 out from
    /// it.
    /// </summary>
    static void Icicles(Deco d, System.Random R, Transform parent)
    {
        var a = U(d.Pts[0]); var b = U(d.Pts[1]);
        var outDir = U(d.Out); outDir.y = 0; outDir.Normalize();
        var step = (b - a).normalized;
        float span = (b - a).magnitude;
        var m = new MeshBuilder();
        for (float t = J(R, 0f, 0.05f); t < span; t += J(R, 0.05f, 0.22f))
        {
            float len = J(R, 0.06f, 0.38f) * (R.NextDouble() < 0.3 ? 0.35f : 1f);    // mostly fingers, some daggers
            // Thicker as they get longer: a length of 0.2 gives a radius of 0.035. The tip leans
            // along the edge by up to ±4% of its length.
            float r = 0.025f + 0.05f * len;
            var root = Vector3.Lerp(a, b, t / span) + outDir * 0.03f;
            var tip = root + Vector3.down * len + step * (J(R, -0.04f, 0.04f) * len);
            // UV is picked inside the middle 60% of the ice cell, and each cone spans 15% of the
            // cell's width and 30% of its height.
            var cell = new Vector2(Mathf.Lerp(IceCell.x, IceCell.z, J(R, 0.2f, 0.8f)),
                                   Mathf.Lerp(IceCell.y, IceCell.w, J(R, 0.2f, 0.8f)));
            m.Cone(root, tip, r, 6, cell, new Vector2((IceCell.z - IceCell.x) * 0.15f, (IceCell.w - IceCell.y) * 0.3f));
        }
        m.Make(d.Name, parent, atlas, false);
    }

    // A heightfield over the rectangle the two corners span.
    static void Snow(Deco d, System.Random R, Transform parent)
    {
        var lo = U(d.Pts[0]); var hi = U(d.Pts[1]);
        float w = hi.x - lo.x, h = hi.z - lo.z;
        float overlap = 0.04f;
        float height = 0.12f;
        float cell = w * h > 6 ? 0.25f : 0.12f;
        int nx = Mathf.Max(2, Mathf.CeilToInt((w + 2 * overlap) / cell) + 1);
        int nz = Mathf.Max(2, Mathf.CeilToInt((h + 2 * overlap) / cell) + 1);
        float ox = J(R, 0f, 100f), oz = J(R, 0f, 100f);
        float span = Mathf.Max(w, h) + 2 * overlap;
        var m = new MeshBuilder();
        for (int j = 0; j < nz; j++)
            for (int i = 0; i < nx; i++)
            {
                float x = lo.x - overlap + (w + 2 * overlap) * i / (nx - 1f);
                float z = lo.z - overlap + (h + 2 * overlap) * j / (nz - 1f);
                // Distance to the nearest side of the rectangle; it is negative in the overhang
                // ring outside it.
                float edge = Mathf.Min(Mathf.Min(x - lo.x, hi.x - x), Mathf.Min(z - lo.z, hi.z - z));
                // Ramps from 0 at the outer grid edge to 1 once 0.26 inside, so the bank rises
                // from the rim.
                float roll = Mathf.SmoothStep(0, 1, Mathf.Clamp01((edge + overlap) / 0.3f));
                // two octaves
                float n = Mathf.PerlinNoise(ox + x * 1.7f, oz + z * 1.7f) * 0.7f
                        + Mathf.PerlinNoise(ox + x * 5f, oz + z * 5f) * 0.3f;
                // the overhang dips below the plane, a piling bank behind it
                float drop = edge < 0 ? -0.025f * (-edge / overlap) : height * roll * (0.55f + 0.45f * n);
                // Both axes divide by the longer side, so the texture is not stretched on long
                // strips, and it is inset 5% inside the cell.
                var uv = new Vector2(
                    Mathf.Lerp(SnowCell.x, SnowCell.z, 0.05f + 0.9f * (x - lo.x + overlap) / span),
                    Mathf.Lerp(SnowCell.y, SnowCell.w, 0.05f + 0.9f * (z - lo.z + overlap) / span));
                m.Vert(new Vector3(x, lo.y + 0.005f + drop, z), Vector3.up, uv);
            }
        // k follows the vertex loop's row-major order; each quad becomes two triangles.
        for (int j = 0; j < nz - 1; j++)
            for (int i = 0; i < nx - 1; i++)
            {
                int k = j * nx + i;
                m.Tri(k, k + nx, k + 1);
                m.Tri(k + 1, k + nx, k + nx + 1);
            }
        // The up normals given to Vert are replaced with ones computed from the heightfield.
        m.Make(d.Name, parent, atlas, true);
    }

    // One prefab, posed under the parent; null when the bundle hasn't it.
    static GameObject Put(string id, Transform parent, Vector3 pos, Quaternion rot, Vector3 scale)
    {
        var pfb = Prefab(id);
        if (pfb == null) return null;
        var g = UnityEngine.Object.Instantiate(pfb, parent, false);
        g.transform.localPosition = pos;
        g.transform.localRotation = rot;
        g.transform.localScale = scale;
        return g;
    }

    // +Z along the wall's outward normal, Y world-up, roll about that normal
    static Quaternion Frame(Vector3 out_, float roll)
    {
        // The normal is flattened so pieces hang upright, unless it is nearly vertical; a floor or
        // ceiling normal then uses world forward as the up hint.
        var fwd = out_;
        if (Mathf.Abs(fwd.y) < 0.99f) fwd.y = 0;
        fwd.Normalize();
        var q = Mathf.Abs(fwd.y) < 0.99f ? Quaternion.LookRotation(fwd, Vector3.up)
                                         : Quaternion.LookRotation(fwd, Vector3.forward);
        // Roll comes in radians and is applied about the piece's own Z.
        return q * Quaternion.AngleAxis(roll * Mathf.Rad2Deg, Vector3.forward);
    }

    // Swag: forward is the level part of out with the span's own direction taken off, up is world up.
    static Quaternion Along(Vector3 span, Vector3 out_)
    {
        var x = span; x.y = 0; x.Normalize();
        var z = out_ - Vector3.Dot(out_, x) * x;             // Gram-Schmidt: drop the span's own part
        z.y = 0;                                              // and keep it level
        // When out is parallel to the span, the horizontal perpendicular is used instead.
        if (z.sqrMagnitude < 1e-6f) z = Vector3.Cross(x, Vector3.up);
        return Quaternion.LookRotation(z.normalized, Vector3.up);
    }

    /// <summary>
    /// Scales the base colour by a grey factor of 1 ± amount on every material of the renderer; the
    /// object must have a Renderer.
    /// </summary>
    static void Tint(GameObject go, System.Random R, float amount)
    {
        if (go == null) return;
        float f = 1f + J(R, -amount, amount);
        mpb.Clear();
        mpb.SetColor("_BaseColor", new Color(f, f, f, 1f));
        go.GetComponent<Renderer>().SetPropertyBlock(mpb);
    }

    static Vector3 U(Vec3 v) => new Vector3(v.X, v.Y, v.Z);
    /// <summary>
    /// Uniform in [lo, hi); each call takes one draw from R.
    /// </summary>
    static float J(System.Random R, float lo, float hi) => lo + (float)R.NextDouble() * (hi - lo);
    static float Flip(System.Random R) => R.NextDouble() < 0.5 ? 1f : -1f;
    /// <summary>
    /// a must be non-empty; a tie keeps the earlier entry, because the comparison is strict.
    /// </summary>
    static float Nearest(float[] a, float v)
    {
        float best = a[0];
        foreach (float x in a)
            if (Mathf.Abs(x - v) < Mathf.Abs(best - v)) best = x;
        return best;
    }
    /// <summary>
    /// A ×31 polynomial hash that wraps on overflow; "ab" gives ((1225·31 + 97)·31 + 98) = 1180330.
    /// </summary>
    static int Seed(string s) { unchecked { int h = 1225; foreach (char c in s) h = h * 31 + c; return h; } }

    /// <summary>
    /// Four parallel lists: Vert returns the index that Tri refers to, and Make turns the lists
    /// into one Mesh on a new child object.
    /// </summary>
    sealed class MeshBuilder
    {
        readonly List<Vector3> v = new List<Vector3>();
        readonly List<Vector3> n = new List<Vector3>();
        readonly List<Vector2> uv = new List<Vector2>();
        readonly List<int> tri = new List<int>();

        internal int Vert(Vector3 p, Vector3 nrm, Vector2 t)
        {
            v.Add(p);
            n.Add(nrm);
            uv.Add(t);
            return v.Count - 1;
        }

        internal void Tri(int a, int b, int c)
        {
            tri.Add(a);
            tri.Add(b);
            tri.Add(c);
        }

        // A tube along the points, all of it sampling the middle of one atlas cell.
        internal void Tube(List<Vector3> pts, float r, int sides, Vector4 cell)
        {
            var mid = new Vector2((cell.x + cell.z) * 0.5f, (cell.y + cell.w) * 0.5f);
            int start = v.Count;
            for (int i = 0; i < pts.Count; i++)
            {
                var dir = (pts[Mathf.Min(i + 1, pts.Count - 1)] - pts[Mathf.Max(i - 1, 0)]).normalized;
                var side = Vector3.Cross(dir, Vector3.up);
                // A vertical run has no cross product with up, so right is used as the side.
                if (side.sqrMagnitude < 1e-6f) side = Vector3.right;
                side.Normalize();
                var up = Vector3.Cross(side, dir);
                for (int s = 0; s < sides; s++)
                {
                    float ang = s * Mathf.PI * 2f / sides;
                    var nrm = side * Mathf.Cos(ang) + up * Mathf.Sin(ang);
                    Vert(pts[i] + nrm * r, nrm, mid);
                }
            }
            for (int i = 0; i < pts.Count - 1; i++)
                for (int s = 0; s < sides; s++)
                {
                    int p = start + i * sides + s;
                    int q = start + i * sides + (s + 1) % sides;
                    // Joins ring i to ring i+1, two triangles per side, wrapping the last side to
                    // the first.
                    Tri(p, p + sides, q);
                    Tri(q, p + sides, q + sides);
                }
        }

        // An open cone from a ring at top down to the tip.
        internal void Cone(Vector3 top, Vector3 tip, float r, int sides, Vector2 t, Vector2 du)
        {
            int start = v.Count;
            var axis = (tip - top).normalized;
            // The reference is world forward, so near-vertical icicles get a stable ring; right is
            // the fallback when the axis runs along forward.
            var side = Vector3.Cross(axis, Vector3.forward);
            if (side.sqrMagnitude < 1e-6f) side = Vector3.right;
            side.Normalize();
            var up = Vector3.Cross(side, axis);
            for (int s = 0; s < sides; s++)
            {
                float ang = s * Mathf.PI * 2f / sides;
                var rim = side * Mathf.Cos(ang) + up * Mathf.Sin(ang);
                // Normals lean back against the axis by 0.15 for softer shading; u steps across
                // du.x around the ring.
                Vert(top + rim * r, (rim - axis * 0.15f).normalized, t + new Vector2(du.x * s / sides, 0f));
            }
            int apex = Vert(tip, axis, t + new Vector2(0f, du.y));
            for (int s = 0; s < sides; s++)
                Tri(start + s, apex, start + (s + 1) % sides);
        }

        internal void Make(string name, Transform parent, Material mat, bool recalcNormals)
        {
            // An empty builder creates no object at all.
            if (v.Count == 0) return;
            var mesh = new Mesh { name = name };
            // 16-bit indices stop at 65535 vertices, so larger meshes switch to 32-bit.
            if (v.Count > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(v);
            mesh.SetNormals(n);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(tri, 0);
            if (recalcNormals) mesh.RecalculateNormals();
            // Runs after the normals and UVs are final, since tangents are derived from both.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            var g = new GameObject(name);
            g.transform.SetParent(parent, false);
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>().sharedMaterial = mat;
            // Meshes made at runtime are not freed with their GameObject; MeshOwner destroys this
            // one when the object goes.
            g.AddComponent<MeshOwner>().Mesh = mesh;
        }
    }
}

// Destroys a built mesh along with the object that shows it.
internal sealed class MeshOwner : MonoBehaviour
{
    internal Mesh Mesh;

    void OnDestroy()
    {
        if (Mesh != null) UnityEngine.Object.Destroy(Mesh);
    }
}

// Makes the bulbs' emission breathe, each at its own period and phase.
internal sealed class XmasTwinkle : MonoBehaviour
{
    /// <summary>
    /// Emission multiplier at full brightness; the colour is scaled by this times k.
    /// </summary>
    const float Nits = 260f;
    const float Min = 0.35f;                              // never dark

    readonly List<Bulb> bulbs = new List<Bulb>();
    MaterialPropertyBlock mpb;
    /// <summary>
    /// Time.time of the next refresh.
    /// </summary>
    float next;

    internal int Count => bulbs.Count;

    internal void Add(Renderer r, Color c, float period, float phase, bool inside)
    {
        // The period becomes angular speed: 4 s gives about 1.571 rad/s. The colour is stored in
        // linear space.
        if (r != null) bulbs.Add(new Bulb { R = r, C = c.linear, W = 2 * Mathf.PI / period, P = phase, Inside = inside });
    }

    void Update()
    {
        float t = Time.time;
        if (t < next) return;
        next = t + 1f / 15f;                             // a shimmer, not a strobe: 15Hz samples fine
        mpb ??= new MaterialPropertyBlock();
        foreach (var b in bulbs)
        {
            if (b.R == null) continue;                   // the ship went away under us
            // The sine is mapped to 0–1 and then into [Min, 1]: a sine of 0 gives k = 0.675, so
            // emission is the colour × 175.5.
            float k = Mathf.Lerp(Min, 1f, 0.5f + 0.5f * Mathf.Sin(t * b.W + b.P));
            mpb.SetColor("_EmissiveColor", b.C * (Nits * k));
            // Only material index 1 of each bulb gets the emissive colour.
            b.R.SetPropertyBlock(mpb, 1);
        }
    }

    struct Bulb { public Renderer R; public Color C; public float W, P; public bool Inside; }
}
