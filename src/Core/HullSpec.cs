using System;
using System.Collections.Generic;

namespace NewShip.Core
{
    /// <summary>One hull's geometry in ship space, filled in by Catalog.</summary>
    public sealed class HullSpec
    {
        public HullId Id;
        public string DisplayName, Summary;
        public bool NoBundle;
        /// <summary>False for a hull whose bundle is not made yet; Picker turns it into vanilla.</summary>
        public bool Built = true;
        public string BundleFile, Prefab;
        public Box3 Room, StrictRoom, Bounds;
        public Vec3 SuitRackStart, SuitRackDir;
        public float SuitRackLength;
        public string[] StoredByDefault;
        public List<Socket> Sockets = new List<Socket>();
        public List<Proxy> Proxies = new List<Proxy>();
        public List<Solid> Interior = new List<Solid>();
        /// <summary>The ceiling cross-profile: (design y across the hull, height), sorted by the first.</summary>
        public List<(float, float)> Ceiling = new List<(float, float)>();

        /// <summary>Suits hang Vanilla.SuitSpacing apart from the rack's start, so this many fit its length.</summary>
        public int SuitCapacity => (int)Math.Floor(SuitRackLength / Vanilla.SuitSpacing + 1e-3f) + 1;

        /// <summary>The ceiling height over ship z, read off the profile (design y = z - RoomCentreZ), else the room's top.</summary>
        public float CeilingAt(float z)
        {
            if (Ceiling.Count == 0) return Room.Max.Y;
            float y = z - Catalog.RoomCentreZ;
            if (y <= Ceiling[0].Item1) return Ceiling[0].Item2;
            for (int i = 1; i < Ceiling.Count; i++)
                if (y <= Ceiling[i].Item1)
                {
                    var (y0, h0) = Ceiling[i - 1]; var (y1, h1) = Ceiling[i];
                    return h0 + (h1 - h0) * (y - y0) / (y1 - y0);
                }
            return Ceiling[Ceiling.Count - 1].Item2;
        }

        public Socket Socket(string name) => Sockets.Find(s => s.Name == name);
    }

    /// <summary>Where a stock object goes on a hull: position, yaw, scale and the object it drives.</summary>
    public sealed class Socket
    {
        public readonly string Name, Drives;
        public readonly Vec3 Pos;
        public readonly float Yaw, Scale;
        public Socket(string name, Vec3 pos, float yaw, string drives, float scale)
        { Name = name; Pos = pos; Yaw = yaw; Drives = drives; Scale = scale; }

        /// <summary>The way the socket faces: yaw 0 is +x, 90 is -z (as Anchors.TurnY and YawOf agree).</summary>
        public Vec3 Facing => Anchors.TurnY(new Vec3(1, 0, 0), Yaw);
    }

    /// <summary>A coarse outer collision shape of a hull.</summary>
    public sealed class Proxy
    {
        public readonly string Name;
        public readonly HullPart Part;
        /// <summary>Axis-aligned bounds, also for a capsule.</summary>
        public readonly Box3 Bounds;
        Proxy(string name, HullPart part, Box3 bounds) { Name = name; Part = part; Bounds = bounds; }

        public static Proxy Box(string name, HullPart part, Box3 box) => new Proxy(name, part, box);

        public static Proxy Capsule(string name, HullPart part, Vec3 a, Vec3 b, float radius) =>
            new Proxy(name, part, Box3.FromMinMax(
                new Vec3(Math.Min(a.X, b.X) - radius, Math.Min(a.Y, b.Y) - radius, Math.Min(a.Z, b.Z) - radius),
                new Vec3(Math.Max(a.X, b.X) + radius, Math.Max(a.Y, b.Y) + radius, Math.Max(a.Z, b.Z) + radius)));
    }

    /// <summary>A named interior solid (wall, floor, fitting) of a hull.</summary>
    public sealed class Solid
    {
        public readonly string Name;
        public readonly Box3 Box;
        public Solid(string name, Box3 box) { Name = name; Box = box; }
    }
}
