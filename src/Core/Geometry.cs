using System.Globalization;

namespace NewShip.Core
{
    /// <summary>An engine-free point or direction in ship space.</summary>
    public readonly struct Vec3
    {
        public float X { get; }
        public float Y { get; }
        public float Z { get; }
        public Vec3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vec3 operator *(Vec3 a, float k) => new Vec3(a.X * k, a.Y * k, a.Z * k);

        /// <summary>True when the two points lie within tolerance of each other (straight-line distance).</summary>
        public bool Near(Vec3 other, float tolerance)
        {
            float dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return dx * dx + dy * dy + dz * dz <= tolerance * tolerance;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", X, Y, Z);
    }

    /// <summary>An axis-aligned box, made from its centre and full size.</summary>
    public readonly struct Box3
    {
        public Vec3 Center { get; }
        public Vec3 Size { get; }
        public Box3(Vec3 center, Vec3 size) { Center = center; Size = size; }

        /// <summary>Takes the corners as given: a swapped pair gives a negative size (an inside-out box).</summary>
        public static Box3 FromMinMax(Vec3 min, Vec3 max) => new Box3((min + max) * 0.5f, max - min);

        public Vec3 Min => Center - Size * 0.5f;
        public Vec3 Max => Center + Size * 0.5f;

        /// <summary>A positive margin loosens the test by that much on every side, a negative one insets it.</summary>
        public bool Contains(Vec3 p, float margin)
        {
            Vec3 lo = Min, hi = Max;
            return p.X >= lo.X - margin && p.X <= hi.X + margin
                && p.Y >= lo.Y - margin && p.Y <= hi.Y + margin
                && p.Z >= lo.Z - margin && p.Z <= hi.Z + margin;
        }
    }

    /// <summary>The hulls. The numbers travel in saves and over the wire, so they never change.</summary>
    public enum HullId { Vanilla = 0, BattleBus = 1, Haulback = 2, Lantern = 3, Mule = 4, Mothership = 5 }

    public enum HullPart { Body, Undercarriage, Rig, Balloon }

    public enum PartKind { Mesh, Solid, Interact, Trigger, Body }

    public enum DecoKind { Garland, Lights, RoofLights, Icicles, Snow, Tree, Presents, Wreath, Stockings, CandyCane, Gift }

    public enum AnchorKind { Node, Floor, Mount, Camera }

    /// <summary>Deck is the zero value: CatwalkRig draws and collides the default kind.</summary>
    public enum CatwalkKind { Deck = 0, Grate, Block, Metal, Ramp }

    public enum HandshakeResult { Ok, VersionDiffers, FallBackToVanilla }
}
