using System;
using System.Globalization;

namespace NewShip.Core
{
    /// <summary>What the host tells a joining client: its mod version, the hull it flies and the message format.</summary>
    public sealed class Hello
    {
        public readonly string ModVersion;
        public readonly HullId Hull;
        public readonly int Format;
        public Hello(string modVersion, HullId hull, int format) { ModVersion = modVersion; Hull = hull; Format = format; }

        public string Encode() => $"NewShip;{Format};{ModVersion};{(int)Hull}";

        /// <summary>False on garbled text. A hull number this side doesn't know still decodes; Handshake turns it down.</summary>
        public static bool TryDecode(string text, out Hello hello)
        {
            hello = null;
            var f = text?.Split(';');
            if (f == null || f.Length != 4 || f[0] != "NewShip" || f[2].Length == 0
                || !int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int format)
                || !int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int hull)) return false;
            hello = new Hello(f[2], (HullId)hull, format);
            return true;
        }
    }

    public static class Handshake
    {
        /// <summary>Seconds a client has to answer the hello before the host warns about it.</summary>
        public const float Grace = 15f;

        /// <summary>Flies the host's hull where this side can, else vanilla; says when versions differ.</summary>
        public static HandshakeResult Check(Hello host, string mine, Func<HullId, bool> canFly, out HullId fly)
        {
            fly = host.Hull == HullId.Vanilla || canFly(host.Hull) ? host.Hull : HullId.Vanilla;
            if (fly != host.Hull) return HandshakeResult.FallBackToVanilla;
            return host.ModVersion != mine ? HandshakeResult.VersionDiffers : HandshakeResult.Ok;
        }

        /// <summary>A client that hasn't answered within the grace time, or flies another hull; never in a vanilla lobby.</summary>
        public static bool NeedsWarning(HullId hostHull, HullId? clientAnswer, float secondsSinceJoin)
        {
            if (hostHull == HullId.Vanilla) return false;
            return clientAnswer == null ? secondsSinceJoin >= Grace : clientAnswer.Value != hostHull;
        }
    }

    public static class Picker
    {
        /// <summary>The config text (a HullId name) to a hull; unknown text is vanilla.</summary>
        public static HullId Parse(string configValue) =>
            Enum.TryParse(configValue?.Trim(), true, out HullId id) && Enum.IsDefined(typeof(HullId), id) ? id : HullId.Vanilla;

        /// <summary>A hull that isn't built yet can't be flown: vanilla instead.</summary>
        public static HullId Resolve(HullId picked) => Catalog.Get(picked)?.Built == false ? HullId.Vanilla : picked;
    }

    /// <summary>The Battle Bus rig's motion, as plain numbers: the balloon fold (a blend-shape weight), the burner and the propeller.</summary>
    public static class Rig
    {
        /// <summary>Fold weight units a second.</summary>
        public const float FoldRate = 50f;
        public const float PropMax = 360f, PropAccel = 180f;

        /// <summary>Folded (100) while standing on a moon, filled (0) from take-off on.</summary>
        public static float Target(bool shipHasLanded, bool shipIsLeaving) => shipHasLanded && !shipIsLeaving ? 100f : 0f;

        /// <summary>Eases the fold towards the target at FoldRate, never past it.</summary>
        public static float Step(float current, float target, float deltaTime)
        {
            float d = target - current, max = FoldRate * deltaTime;
            return Math.Abs(d) <= max ? target : current + Math.Sign(d) * max;
        }

        /// <summary>The burner flame's scale: full with the balloon filled, none folded.</summary>
        public static float Flame(float fold) => 1f - Math.Max(0f, Math.Min(100f, fold)) / 100f;

        /// <summary>Degrees a second: spins up to PropMax while landed, winds down otherwise.</summary>
        public static float PropStep(float speed, bool landed, float deltaTime) =>
            landed ? Math.Min(PropMax, speed + PropAccel * deltaTime) : Math.Max(0f, speed - PropAccel * deltaTime);
    }
}
