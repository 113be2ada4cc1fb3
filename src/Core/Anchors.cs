using System;
using System.Collections.Generic;
using System.Linq;

namespace NewShip.Core;

/// <summary>
/// How a vanilla kit part is treated when the socket that drives it is moved on this ship.
/// </summary>
public static class Anchors
{
    public sealed class Entry
    {
        public readonly AnchorKind Kind;
        public readonly float VanillaYaw;
        /// <summary>
        /// Paths that move with the same socket as the driven node, using its anchor and turn.
        /// </summary>
        public readonly string[] Companions;
        public Entry(AnchorKind kind, float yaw, params string[] companions) { Kind = kind; VanillaYaw = yaw; Companions = companions; }
    }

    // A rider follows another node's socket instead of its own, shifted by a fixed delta first.
    public static readonly Dictionary<string, (string Drives, Vec3 Delta)> Riders = new Dictionary<string, (string Drives, Vec3 Delta)>
    {
        // The screen is first shifted 0.22 along z in its stock place. It then moves with the
        // button panel's socket, not the monitor wall's.
        ["ShipModels2b/MonitorWall/SingleScreen"] = ("AnimatedShipDoor/HangarDoorButtonPanel", new Vec3(0, 0, 0.22f)),
    };

    static readonly Dictionary<string, Entry> table = new Dictionary<string, Entry>
    {
        ["Terminal"]                      = new(AnchorKind.Floor, -90),
        ["StartGameLever"]                = new(AnchorKind.Mount, 180, "HangarDoorLever", "ControlPanelWTexture"),
        ["ClipboardManual"]               = new(AnchorKind.Mount, 180),
        ["ShipModels2b/MonitorWall"]      = new(AnchorKind.Mount, 180),
        ["Cameras/ShipCamera"]            = new(AnchorKind.Camera, 0),
        ["Cameras/FrontDoorSecurityCam"]  = new(AnchorKind.Camera, 0),
        ["MagnetLever"]                   = new(AnchorKind.Mount, -90),
        ["AnimatedShipDoor/HangarDoorButtonPanel"] = new(AnchorKind.Mount, -90),
        ["LightSwitchContainer"]          = new(AnchorKind.Mount, 90),
        ["StorageCloset"]                 = new(AnchorKind.Floor, 90),
        ["FileCabinet"]                   = new(AnchorKind.Floor, 90),
        ["Bunkbeds"]                      = new(AnchorKind.Floor, 90),
        ["ShipModels2b/ChargeStation"]    = new(AnchorKind.Mount, -90),
        ["VentEntrance"]                  = new(AnchorKind.Floor, -90),
    };

    /// <summary>The entry for a driven node; an unknown or missing node is a plain Node with no turn.</summary>
    public static Entry For(string drives) =>
        drives != null && table.TryGetValue(drives, out var e) ? e : new Entry(AnchorKind.Node, 0);

    // The turn from the node's vanilla yaw to the socket's, normalized to (-180, 180].
    public static float Turn(float vanillaYaw, float socketYaw)
    {
        // C# % keeps the dividend's sign, so d lands in (-360, 360), and the two folds bring it
        // into (-180, 180]. Example: vanilla 180 and socket -90 give -270, folded to 90.
        float d = (socketYaw - vanillaYaw) % 360;
        if (d > 180) d -= 360;
        if (d <= -180) d += 360;
        return d;
    }

    /// <summary>
    /// Turns v about +y by deg. With deg 90, (1,0,0) becomes (0,0,-1), whose YawOf is 90, so this
    /// and YawOf agree on direction.
    /// </summary>
    public static Vec3 TurnY(Vec3 v, float deg)
    {
        double r = deg * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
        return new Vec3((float)(c * v.X + s * v.Z), v.Y, (float)(-s * v.X + c * v.Z));
    }

    /// <summary>Where a panel's piece goes: its offset from the anchor, turned, placed at the socket.</summary>
    public static Vec3 Move(Vec3 p, Vec3 anchor, Vec3 socket, float turnDeg) =>
        socket + TurnY(p - anchor, turnDeg);

    // The fixed offset applied to a rider (Riders, above) before it moves with its mount; zero for anything else.
    public static Vec3 Push(string path) => Riders.TryGetValue(path, out var r) ? r.Delta : new Vec3(0, 0, 0);

    /// <summary>Which way a direction points, read off its own x and z (the same frame the game turns factors on).</summary>
    public static float YawOf(Vec3 dir) =>
        Math.Abs(dir.X) < 1e-4f && Math.Abs(dir.Z) < 1e-4f ? float.NaN
            : (float)(Math.Atan2(-dir.Z, dir.X) * 180 / Math.PI);

    /// <summary>
    /// Only table keys; riders are not listed.
    /// </summary>
    public static IEnumerable<string> Driven => table.Keys;
    /// <summary>Every Mount rider attached to <paramref name="drives"/> (one Mount, several riders).</summary>
    public static IEnumerable<string> RidersOf(string drives) =>
        Riders.Where(r => r.Value.Drives == drives).Select(r => r.Key);
}
