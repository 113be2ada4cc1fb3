using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace NewShip;

// Purely visual: one plain point light per cluster of decoration bulbs, and one under each
// decorated tree. The bulbs stay lit either way; the lamps are extra light for the room they're in.

internal sealed class XmasGlow : MonoBehaviour
{
    /// <summary>
    /// One pass over the ship's decorations. A bulb joins the nearest non-tree cluster whose
    /// centre is within Join of it, otherwise it starts a new one. A decorated tree gets a
    /// cluster of its own under the canopy.
    /// </summary>
    internal sealed class Plan
    {
        internal readonly List<Cluster> Clusters = new();

        /// <summary>Class, not struct: cluster bounds move after bulbs join.</summary>
        internal sealed class Cluster
        {
            public Vector3 Sum;
            public Color Col;
            public int N;
            public bool Tree;
            public Vector3 Mid => Sum / Mathf.Max(1, N);
        }

        internal void Bulb(Vector3 at, Color c)
        {
            Cluster best = null;
            // Starting at Join means only clusters strictly closer than 2.6 qualify; if none does,
            // the bulb starts a new cluster.
            float bd = Join;
            foreach (var k in Clusters)
            {
                // Bulbs never join a tree's cluster, so a tree lamp stays at the canopy point set
                // in Tree.
                if (k.Tree)
                    continue;
                float d = (k.Mid - at).magnitude;
                if (d < bd)
                {
                    bd = d;
                    best = k;
                }
            }
            if (best == null)
            {
                best = new Cluster();
                Clusters.Add(best);
            }
            // Mid is Sum / N, so each join moves the centre toward the new bulb. Later bulbs are
            // measured from the moved centre, so the grouping depends on call order.
            best.Sum += at;
            // Colours are summed here and averaged in Build. A red (1,0,0) and a white (1,1,1)
            // bulb give (2,1,1), with a mean of (1,0.5,0.5).
            best.Col += c;
            best.N++;
        }

        internal void Tree(Vector3 foot, float height)
        {
            // The lamp sits at 60% of the height, never less than 1. A height of 2.5 puts it 1.5
            // above the foot; a height of 0 puts it 0.6 above.
            float h = Mathf.Max(1, height);
            Clusters.Add(
                new Cluster
                {
                    Sum = foot + Vector3.up * (h * 0.6f),
                    N = 1,
                    Col = Warm,
                    Tree = true,
                }
            );
        }
    }

    static readonly Color Warm = new(1f, 0.82f, 0.62f);

    // at most this many lamps in all
    const int Max = 6;

    // a bulb within this distance of a cluster's centre joins it
    const float Join = 2.6f;
    const float Range = 5f;

    // cluster brightness: so many lumens per bulb, clamped
    const float LumenPerBulb = 14f;
    const float MinLumen = 120f;
    const float MaxLumen = 420f;

    // a tree's lamp
    const float TreeLumen = 320f;
    readonly List<Lamp> lamps = new();
    bool shownOn;
    float next;

    // last written brightness; -1 so the first comparison never matches
    float shownK = -1f;

    internal static int Build(Plan plan, Transform parent)
    {
        // Trees first, then the largest bulb clusters (three bulbs or more), up to Max lamps.
        var picked = new List<Plan.Cluster>();
        foreach (var k in plan.Clusters)
        {
            // Trees go in first, in list order, so enough trees can fill every slot and leave no
            // bulb lamps.
            if (k.Tree && picked.Count < Max)
            {
                picked.Add(k);
            }
        }

        var big = new List<Plan.Cluster>();
        foreach (var k in plan.Clusters)
        {
            // Clusters of one or two bulbs never get a lamp.
            if (!k.Tree && k.N >= 3)
            {
                big.Add(k);
            }
        }
        // Largest first; clusters of equal size have no fixed order.
        big.Sort((a, b) => b.N.CompareTo(a.N));
        foreach (var k in big)
        {
            if (picked.Count >= Max)
                break;
            picked.Add(k);
        }
        if (picked.Count == 0)
            return 0;

        var go = new GameObject("DecoLights");
        go.transform.SetParent(parent, false);
        var g = go.AddComponent<XmasGlow>();
        int li = 0;
        foreach (var k in picked)
        {
            var holder = new GameObject("DecoLight" + li++);
            holder.transform.SetParent(go.transform, false);
            holder.transform.localPosition = k.Tree ? k.Mid : k.Mid + Vector3.down / 4f;
            var c = k.Tree ? Warm : Color.Lerp(k.Col / Mathf.Max(1, k.N), Warm, 0.45f);
            // The averaged colour carries the bulbs' mean alpha, so the light is given full alpha
            // here.
            c.a = 1f;
            // 10 bulbs give 140 lm; 5 give 70, raised to 120; 40 give 560, cut to 420.
            float lum = k.Tree ? TreeLumen : Mathf.Clamp(LumenPerBulb * k.N, MinLumen, MaxLumen);
            var light = holder.AddComponent<Light>();
            light.type = LightType.Point;
            light.shadows = LightShadows.None;
            light.color = c;
            light.range = Range;
            var hd = holder.AddComponent<HDAdditionalLightData>();
            hd.SetIntensity(lum, LightUnit.Lumen);
            hd.SetRange(Range);
            hd.SetColor(c);
            hd.EnableShadows(false);
            hd.affectsVolumetric = false;
            // Lumen keeps the unscaled value, so brightness changes scale from it rather than
            // compounding.
            g.lamps.Add(new Lamp { Hd = hd, L = light, Lumen = lum });
        }
        // Pushes the current settings at once instead of waiting for the first Update.
        g.Apply(true);
        return g.lamps.Count;
    }

    void Update()
    {
        // Settings are polled four times a second. next starts at 0, so the first Update checks at
        // once.
        if (Time.time < next)
            return;
        next = Time.time + 0.25f;
        Apply(false);
    }

    /// <summary>Config binding: off switches them off, brightness scales them in place.</summary>
    void Apply(bool force)
    {
        // A missing config entry counts as on, with brightness 1.
        bool on = Plugin.DecoLights == null || Plugin.DecoLights.Value;
        float k = Plugin.DecoBrightness != null ? Mathf.Clamp(Plugin.DecoBrightness.Value, 0.25f, 3f) : 1f;
        // Nothing is rewritten unless the on state or the clamped brightness has changed.
        if (!force && on == shownOn && Mathf.Approximately(k, shownK))
            return;
        shownOn = on;
        shownK = k;
        foreach (var l in lamps)
        {
            // A destroyed light is skipped but stays in the list.
            if (l.L == null)
                continue;
            l.L.enabled = on;
            // Switching off leaves the intensity as it is. Switching back on rewrites it at the
            // current scale; for example, 320 lm at 3 becomes 960.
            if (on)
                l.Hd.SetIntensity(l.Lumen * k, LightUnit.Lumen);
        }
    }

    struct Lamp
    {
        public HDAdditionalLightData Hd;
        public Light L;
        public float Lumen;
    }
}
