using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace NewShip;

/// <summary>
/// Sleigh bells on landing and the record player's Christmas carol (Plugin.RecordCarol).
/// The record player is an AnimatedObjectTrigger whose loop is playWhileTrue; the patch
/// swaps that one field before its PlayAudio runs, so the stock pause and cooldown act on
/// the carol, and the vanilla loop comes back when the setting is off.
/// The bells go off when the ship lands, at most once per in-game day, counted off
/// TimeOfDay.
/// </summary>
internal static class XmasSound
{
    const int Rate = 44100;
    /// <summary>
    /// int.MinValue never equals a real key, so the first qualifying landing always rings.
    /// </summary>
    static int lastDayKey = int.MinValue;
    static AudioClip _bells, _carol;
    static AudioSource _src;
    static bool wasLanded;
    internal static int StingsPlayed;

    /// <summary>
    /// Built on first use and cached from then on.
    /// </summary>
    internal static AudioClip BellsClip => _bells != null ? _bells : (_bells = MakeBells());
    internal static AudioClip CarolClip => _carol != null ? _carol : (_carol = MakeCarol());

    static bool On => Plugin.Xmas != null && Plugin.Xmas.On;

    /// <summary>
    /// Landing tick, every frame from the StartOfRound.Update postfix (Net): the bells go off once
    /// when a landing lands in a new in-game day. Client-side; TimeOfDay is synced by the server.
    /// </summary>
    internal static void Tick()
    {
        var start = StartOfRound.Instance;
        if (start == null)
        {
            wasLanded = false;
            return;
        }
        bool landed = start.shipHasLanded;
        if (landed && !wasLanded && On && Plugin.SleighBells.Value)
        {
            var tod = TimeOfDay.Instance;
            // One key per quota and day: quota 2 with 3 days left gives 203. Without TimeOfDay the
            // key is 0, so only the first such landing rings.
            int key = tod != null ? tod.timesFulfilledQuota * 100 + tod.daysUntilDeadline : 0;
            if (key != lastDayKey)
            {
                lastDayKey = key;
                Sting();
            }
        }
        wasLanded = landed;
        // The record player follows the settings from here, landed or not, but only once
        // StartOfRound exists.
        RecordPlayer.Tick();
    }

    /// <summary>
    /// Patch: the carol replaces the record player's loop while Christmas is on and the
    /// record setting is on, the player's own clip otherwise.
    /// </summary>
    [HarmonyPatch(typeof(AnimatedObjectTrigger))]
    internal static class RecordPlayer
    {
        // every trigger we took over, with its own vanilla loop
        static readonly Dictionary<AnimatedObjectTrigger, AudioClip> vanilla = new();
        static readonly AccessTools.FieldRef<AnimatedObjectTrigger, float> audioTime =
            AccessTools.FieldRefAccess<AnimatedObjectTrigger, float>("audioTime");

        static bool IsRecordPlayer(AnimatedObjectTrigger t)
        {
            // A trigger with no loop is not a record player unless it has already been taken over.
            if (t == null || (t.playWhileTrue == null && !vanilla.ContainsKey(t)))
                return false;
            // a trigger counts when it sits under the placeable ship object of the
            // "Record player" unlockable
            var obj = t.GetComponentInParent<PlaceableShipObject>();
            var start = StartOfRound.Instance;
            if (obj == null || start == null || start.unlockablesList == null)
                return false;
            var list = start.unlockablesList.unlockables;
            // The ID is range-checked before indexing, and the unlockable name must match exactly.
            return obj.unlockableID >= 0 && obj.unlockableID < list.Count
                && list[obj.unlockableID].unlockableName == "Record player";
        }

        /// <summary>
        /// vanilla[t] throws for a trigger not in the map; callers only pass keys already added.
        /// </summary>
        static AudioClip Wanted(AnimatedObjectTrigger t)
            => XmasSound.On && Plugin.RecordCarol.Value ? CarolClip : vanilla[t];

        [HarmonyPrefix]
        [HarmonyPatch("PlayAudio")]
        static void Before(AnimatedObjectTrigger __instance)
        {
            // Only triggers we took over carry a vanilla entry; anything new that is a record
            // player joins here, the rest are left untouched.
            if (!vanilla.ContainsKey(__instance))
            {
                if (!IsRecordPlayer(__instance))
                    return;
                // Recorded before any swap, so the map holds the stock loop.
                vanilla[__instance] = __instance.playWhileTrue;
            }
            var wanted = Wanted(__instance);
            // The clip and audioTime change only when the wanted clip differs, so repeated
            // PlayAudio calls on the same clip keep their place.
            if (__instance.playWhileTrue != wanted)
            {
                __instance.playWhileTrue = wanted;
                audioTime(__instance) = 0f;
            }
        }

        /// <summary>
        /// Follows the settings while a record plays: swaps the loop in place, restarting it
        /// from zero, and drops triggers that were destroyed.
        /// </summary>
        internal static void Tick()
        {
            if (vanilla.Count == 0)
                return;
            List<AnimatedObjectTrigger> gone = null;
            foreach (var kv in vanilla)
            {
                var t = kv.Key;
                // A destroyed trigger compares equal to null yet remains a valid key. It is
                // collected here and removed after the loop, since removing during foreach throws.
                if (t == null)
                {
                    (gone ??= new()).Add(t);
                    continue;
                }
                var wanted = Wanted(t);
                if (t.playWhileTrue == wanted)
                    continue;
                t.playWhileTrue = wanted;
                audioTime(t) = 0f;
                var a = t.thisAudioSource;
                // Only a playing source is restarted; a silent one picks up the new loop through
                // playWhileTrue at its next PlayAudio.
                if (a != null && a.isPlaying)
                {
                    a.clip = wanted;
                    a.time = 0f; // clip swap keeps the old clip's playhead
                    a.Play();
                }
            }
            if (gone != null)
                foreach (var t in gone)
                    vanilla.Remove(t);
        }
    }

    /// <summary>
    /// Bells played on landing, from one AudioSource kept above the ship, routed through the
    /// ship speaker's mixer group when there is one. Client-side direct play.
    /// </summary>
    internal static string Sting()
    {
        var ship = Applier.Ship;
        var start = StartOfRound.Instance;
        if (ship == null || start == null)
            return "no ship yet";
        if (_src == null)
        {
            var srcgo = new GameObject("NewShip.XmasBells");
            // One source is kept across scene loads and rebuilt only if destroyed.
            Object.DontDestroyOnLoad(srcgo);
            _src = srcgo.AddComponent<AudioSource>();
            _src.playOnAwake = false;
            _src.spatialBlend = 1f;
            _src.rolloffMode = AudioRolloffMode.Linear;
            _src.minDistance = 6f;
            _src.maxDistance = 45f;
            _src.dopplerLevel = 0f;
        }
        // The mixer group is read again on each sting; without a speaker the previous group stays.
        if (start.speakerAudioSource != null)
            _src.outputAudioMixerGroup = start.speakerAudioSource.outputAudioMixerGroup;
        // Three units above the ship. Linear rolloff from 6 to 45 makes it silent beyond 45.
        _src.transform.position = ship.position + Vector3.up * 3f;
        _src.PlayOneShot(BellsClip, 0.55f);
        StingsPlayed++;
        return "sleigh bells";
    }

    /// <summary>
    /// Synthesised sleigh bells: strokes of three partial stacks each, with inharmonic
    /// overtones damped faster than the one below and a short click, then high-passed.
    /// </summary>
    static AudioClip MakeBells()
    {
        // Fixed seed: the clip comes out the same every run.
        var rnd = new System.Random(1225);
        float dur = 1.7f;
        // 1.7 s at 44100 Hz is 74970 samples.
        var buf = new float[(int)(dur * Rate)];
        float t0 = 0f;
        int ringLen = 15435; // 350 ms of ring per stroke
        for (int n = 0; n < 13; n++)
        {
            // Gaps of 70 to 130 ms, each stroke's gap 4 ms longer than the last.
            t0 += 0.07f + 0.06f * (float)rnd.NextDouble() + n * 0.004f;
            // No stroke starts after 1.3 s, which leaves 400 ms for its 350 ms ring plus up to 12
            // ms of offset. There are at most 13 strokes.
            if (t0 > dur - 0.40f)
                break;
            // Strokes fade: the first peaks at 0.7 and the ninth at 0.35, each scaled by 0.7 to 1.
            float vel = 0.7f * (1f - n / 16f) * (0.7f + 0.3f * (float)rnd.NextDouble());
            for (int hit = 0; hit < 3; hit++)
            {
                // three stacks per stroke
                float f0 = 2300f + 1000f * (float)rnd.NextDouble();
                float p = 6f * (float)rnd.NextDouble();
                float p2 = 6f * (float)rnd.NextDouble();
                float p3 = 6f * (float)rnd.NextDouble();
                float p4 = 6f * (float)rnd.NextDouble();
                // Each stack lands up to 12 ms after the stroke time.
                int i0 = (int)((t0 + 0.012f * (float)rnd.NextDouble()) * Rate);
                for (int i = 0; i < ringLen && i0 + i < buf.Length; i++)
                {
                    float tt = i / (float)Rate;
                    float ph = 2 * Mathf.PI * f0 * tt;
                    float s = Mathf.Sin(ph + p) * Mathf.Exp(-tt * 26f)
                        + 0.6f * Mathf.Sin(1.63f * ph + p2) * Mathf.Exp(-tt * 34f)
                        + 0.45f * Mathf.Sin(2.31f * ph + p3) * Mathf.Exp(-tt * 40f)
                        + 0.3f * Mathf.Sin(3.07f * ph + p4) * Mathf.Exp(-tt * 55f)
                        + 0.25f * ((float)rnd.NextDouble() * 2f - 1f) * Mathf.Exp(-tt * 90f);  // skin/beater click
                    // Divided by 3 because three stacks are summed.
                    buf[i0 + i] += vel * s / 3f;
                }
            }
        }
        HighPass(buf, 1500f); // bell ringing is upper mids and up
        return Finish("NewShip.SleighBells", buf, 0.8f, false);
    }

    /// <summary>
    /// Note name ("C5", "F#4") to Hz, equal temperament, A4 = 440.
    /// </summary>
    static float Hz(string s)
    {
        // Letter offsets from A: C is -9, E is -5, B is 2. "C5" is 3 semitones above A4, about
        // 523.25 Hz; "F#4" is -3, about 369.99 Hz. Only upper-case letters and a single octave
        // digit are read.
        int st = "C D EF G A B".IndexOf(s[0]) - 9;
        int i = 1;
        if (s[i] == '#') { st++; i++; }
        else if (s[i] == 'b') { st--; i++; }
        int oct = s[i] - '0';
        return 440f * Mathf.Pow(2f, (st + 12 * (oct - 4)) / 12f);
    }

    /// <summary>
    /// The record player's carol as a music box: the melody as tines at 0.46 s a beat,
    /// the bass roots on every second beat, looped.
    /// </summary>
    static AudioClip MakeCarol()
    {
        const float Beat = 0.46f;
        var rnd = new System.Random(1224);
        float beats = 0f;
        foreach (var note in Melody)
            beats += note.b;
        // The melody is 64 beats, which is 29.44 s or 1298304 samples. The 32 bass roots at two
        // beats each cover the same 64.
        var buf = new float[(int)(beats * Beat * Rate)];
        float at = 0f;
        foreach (var note in Melody)
        {
            // Each note is nudged up to 8 ms either way; a negative start is clamped in Tine.
            Tine(buf, at * Beat + Jit(rnd), Hz(note.n), 0.5f * (0.85f + 0.15f * (float)rnd.NextDouble()), rnd);
            at += note.b;
        }
        for (int k = 0; k < Bass.Length; k++)
            Tine(buf, k * 2f * Beat + Jit(rnd) + 0.004f, Hz(Bass[k]), 0.3f * (0.85f + 0.15f * (float)rnd.NextDouble()), rnd);
        return Finish("NewShip.MusicBoxCarol", buf, 0.75f, true);
    }

    static readonly (string n, float b)[] Melody =
    {
        ("G5", 1.5f), ("F5", .5f), ("E5", 1f), ("D5", 1f), ("C5", 1f),
        ("D5", 1f), ("E5", 1f), ("C5", 1f), ("D5", .5f), ("E5", .5f),
        ("F5", .5f), ("D5", .5f), ("E5", 1.5f), ("D5", .5f), ("C5", 1f),
        ("B4", 1f), ("C5", 2f),
        ("G5", 1.5f), ("F5", .5f), ("E5", 1f), ("D5", 1f), ("C5", 1f),
        ("D5", 1f), ("E5", 1f), ("C5", 1f), ("D5", .5f), ("E5", .5f),
        ("F5", .5f), ("D5", .5f), ("E5", 1.5f), ("D5", .5f), ("C5", 1f),
        ("B4", 1f), ("C5", 2f),
        ("D5", 1.5f), ("E5", .5f), ("F5", 1f), ("D5", 1f),
        ("E5", 1.5f), ("F5", .5f), ("G5", 1f), ("D5", 1f),
        ("E5", .5f), ("F#5", .5f), ("G5", 1f), ("A5", .5f), ("B5", .5f),
        ("C6", 1f), ("B5", 1f), ("A5", 1f), ("G5", 2f),
        ("G5", 1.5f), ("F5", .5f), ("E5", 1f), ("D5", 1f), ("C5", 1f),
        ("D5", 1f), ("E5", 1f), ("C5", 1f), ("A5", .5f), ("A5", .5f),
        ("A5", .5f), ("A5", .5f), ("G5", 1.5f), ("F5", .5f),
        ("E5", 1f), ("D5", 1f), ("C5", 2f),
    };

    static readonly string[] Bass =
    {
        "C4", "G4", "C4", "G4", "G3", "C4", "G3", "C4",
        "C4", "G4", "C4", "G4", "G3", "C4", "G3", "C4",
        "G3", "D4", "C4", "G3",
        "C4", "D4", "G3", "D4", "C4", "G4", "C4", "G4",
        "F3", "C4", "G3", "C4",
    };

    static float Jit(System.Random R) => 0.008f * ((float)R.NextDouble() * 2f - 1f);

    /// <summary>
    /// Additive tine: bright strike transient that dies quickly, long pure decay; the
    /// tail wraps around the end of the buffer so the loop is seamless.
    /// </summary>
    static void Tine(float[] buf, float start, float f, float amp, System.Random R)
    {
        const int L = 97020; // 2.2 s
        int i0 = Mathf.Max(0, (int)(start * Rate));
        // Higher notes die faster: 523 Hz decays at about 2.18 per second, 262 Hz at about 1.89.
        float decay = 1.6f + f / 900f;
        float p = 6f * (float)R.NextDouble();
        for (int i = 0; i < L; i++)
        {
            float tt = i / (float)Rate;
            float ph = 2 * Mathf.PI * f * tt + p;
            float s = Mathf.Sin(ph) * Mathf.Exp(-tt * decay)
                + 0.35f * Mathf.Sin(2f * ph) * Mathf.Exp(-tt * decay * 2.2f)
                + 0.18f * Mathf.Sin(5.4f * ph) * Mathf.Exp(-tt * 18f)
                + 0.08f * Mathf.Sin(8.9f * ph) * Mathf.Exp(-tt * 40f);
            // A 1.5 ms linear attack, about 66 samples, ramps the onset up from zero.
            s *= Mathf.Min(1f, tt / 1.5e-3f);
            // 220 samples, about 5 ms, of fading noise form the strike.
            if (i < 220)
                s += 0.12f * ((float)R.NextDouble() * 2f - 1f) * (1f - i / 220f);
            // Writes past the end wrap to the start. A buffer shorter than 2.2 s would be written
            // over more than once.
            buf[(i0 + i) % buf.Length] += amp * s;
        }
    }

    /// <summary>
    /// One-pole high-pass: subtracts a low-passed copy of the signal.
    /// </summary>
    static void HighPass(float[] x, float fc)
    {
        // At 1500 Hz, a = exp(-2π·1500/44100), which is about 0.81.
        float a = Mathf.Exp(-2 * Mathf.PI * fc / Rate);
        float lp = 0f;
        for (int i = 0; i < x.Length; i++)
        {
            // Filters in place; lp starts at zero, so the first sample is treated as rising from
            // silence.
            lp = (1f - a) * x[i] + a * lp;
            x[i] -= lp;
        }
    }

    /// <summary>
    /// Shared tail: normalises to peakTo; one-shots get a 20 ms fade to zero so
    /// back-to-back plays don't click.
    /// </summary>
    static AudioClip Finish(string name, float[] buf, float peakTo, bool loop)
    {
        float peak = 0f;
        foreach (float v in buf)
            peak = Mathf.Max(peak, Mathf.Abs(v));
        // An all-silent buffer is left unscaled instead of dividing by zero.
        if (peak > 0f)
            for (int i = 0; i < buf.Length; i++)
                buf[i] *= peakTo / peak;
        if (!loop)
        {
            const int fade = 882; // 20 ms
            for (int i = 0; i < fade && i < buf.Length; i++)
                buf[buf.Length - 1 - i] *= i / (float)fade;
        }
        // Mono, 44100 Hz, not streamed.
        var clip = AudioClip.Create(name, buf.Length, 1, Rate, false);
        clip.SetData(buf, 0);
        return clip;
    }
}
