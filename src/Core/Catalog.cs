/*
 * Holds the fixed geometry for every selectable hull: a design-space layout per hull is turned
 * into ship-space HullSpec objects once, when the class is first used. Each builder fills one spec
 * through a small by-ref struct and matching overloads of AddSocket, AddBox, AddCapsule and
 * AddSolid. Sockets place the game's furniture and control objects, proxies give coarse outer
 * collision shapes, and interior solids and the ceiling list describe the walkable inside. Design
 * coordinates use x along the hull, y across it and z as height; D converts them to ship space.
 * Callers read the finished specs through Get and All.
 */
using System;
using System.Collections.Generic;

namespace NewShip.Core
{
    public static class Catalog
    {
        /// <summary>
        /// Added to design x in D, so design x 0 lands at ship x 1.3.
        /// </summary>
        public const float DesignToShipX = 1.3f;
        /// <summary>
        /// Added to design y in D, so the design centreline lands at ship z -6.67.
        /// </summary>
        public const float RoomCentreZ = -6.67f;

        /// <summary>
        /// Battle Bus cabin extent in design units: 17.2 long and 7.1 wide inside, with walls that
        /// make the outer half-width 3.7.
        /// </summary>
        public const float BusX0 = -8.6f, BusX1 = 8.6f, BusHalfWidth = 3.55f;
        public const float BusWall = 0.15f, BusWallH = 3.35f, BusRoofRise = 1.25f;
        public const float RigLift = 0.5f;
        /// <summary>
        /// Balloon and rig sizes for the Battle Bus; BalloonZ and RingZ are design heights,
        /// BalloonR is the balloon capsule radius.
        /// </summary>
        public const float BalloonZ = 12.9f, RingZ = 7.0f, BalloonR = 5.2f, BalloonTall = 1.1f, BalloonX = 0.4f;
        public const float MagnetOut = 0.45f;

        public const float PorchX0 = -11.0f, PorchX1 = -8.75f, PorchHalfWidth = 2.4f;
        public const float PorchTop = -0.07f, PorchDeck = 0.12f, PorchRailH = 1.05f, PorchRailW = 0.06f;
        public const float PorchGap = 0.6f, PorchPostGap = 1.1f, LadderInset = 0.13f;

        public const float MonitorScale = 0.66f, BunkScale = 0.65f;

        public const float WheelR = 0.55f, UndersideLift = 0.45f, WheelZ = 0.099999994f;

        public const float HbX0 = -8.6f, HbX1 = 8.4f, HbHalfWidth = 3.5f, HbWall = 0.3f, HbCeiling = 4.2f, HbRoof = 0.3f;
        public const float HbAirlockX = -6.1f, HbAirlockT = 0.2f, HbInnerDoorY0 = 1.0f, HbInnerDoorY1 = 3.2f, HbInnerDoorH = 3.0f;
        public const float HbBridgeX = 4.5f, HbBridgeZ = 0.6f, HbStepHalf = 1.5f, HbMagnetOut = 0.55f;
        public const float HbMonitorScale = 0.8f, HbBunkScale = 0.9f, HbRiserX = -1.3f;
        public const float HbPodTX0 = 3.9f, HbPodTX1 = 7.9f, HbPodFX0 = 1.9f, HbPodFX1 = 7.9f, HbPodR = 0.85f, HbPodZ = 2.9f;

        public const float LtX0 = -8.6f, LtX1 = 7.4f, LtHalfWidth = 4.0f, LtWall = 0.28f, LtDoorFaceHalf = 3.0f;
        public const float LtCornerAft = -7.6f, LtNoseHalf = 1.8f, LtCornerFwd = 5.2f, LtDoorHalf = 1.85f, LtDoorH = 3.8f;
        public const float LtDeckH = 3.6f, LtRoof = 0.3f, LtBeamZ = 3.42f, LtSillZ = 1.09f, LtSillTop = 1.14f, LtSillD = 0.12f, LtWinTop = 2.55f;
        public const float LtLoftZ = 3.9f, LtLoftH = 2.7f, LtLoftX0 = -1.1f, LtLoftX1 = 5.8f, LtLoftHalf = 3.2f, LtLoftWall = 0.22f;
        public const float LtDormerX1 = 3.9f, LtCupolaX = 2.4f, LtCupolaR = 1.5f;
        /// <summary>
        /// Stair flight for the Lantern: each going is 0.28 along x and each rise is 0.24375, so 16
        /// risers climb 3.9, which is LtLoftZ.
        /// </summary>
        public const float LtStairX0 = -1.4f, LtStairGoing = 0.28f, LtStairRise = 0.24375f, LtStairY0 = -3.95f, LtStairY1 = -2.75f;
        public const float LtHoleX0 = -0.8f, LtHoleY1 = -2.7f;
        public const int LtStairRisers = 16;
        public const float LtMagnetOut = 1.03f, LtMonitorScale = 0.8f, LtBunkScale = 0.57f;

        public const float MuX0 = -8.6f, MuX1 = 9.4f, MuHalfWidth = 4.4f, MuWall = 0.25f, MuCeiling = 4.0f, MuRoof = 0.3f;
        public const float MuDoorHalf = 2.2f, MuDoorH = 3.9f, MuHatchHalf = 1.4f, MuHatchH = 3.0f;
        public const float MuBoothX = 5.6f, MuBoothT = 0.12f, MuBoothDoorHalf = 0.75f, MuBoothDoorH = 2.7f;
        public const float MuTrussY = 4.87f, MuTrussHalf = 0.13f, MuTrussTop = 4.65f, MuTrussFoot = -0.3f;
        public const float MuShelfD = 0.75f, MuShelfTop = 2.75f, MuShelfTX0 = -3.0f, MuShelfTX1 = 3.8f, MuShelfFX0 = -3.6f, MuShelfFX1 = 4.4f;
        public const float MuConsoleX0 = 8.45f, MuConsoleY0 = 1.5f, MuConsoleTop = 1.05f;
        public const float MuMagnetOut = 1.75f, MuMonitorScale = 0.75f, MuBunkScale = 0.85f;

        /// <summary>
        /// Maps a design point to ship space. Design height z becomes ship Y, and design y moves to
        /// ship Z after the offset. Example: D(0, 0, 0) gives (1.3, 0, -6.67), and D(1, 2, 3) gives
        /// (2.3, 3, -4.67).
        /// </summary>
        public static Vec3 D(float x, float y, float z)
        {
            return new Vec3(x + DesignToShipX, z, y + RoomCentreZ);
        }

        /// <summary>
        /// Returns null, not an exception, when the id has no entry in the table.
        /// </summary>
        public static HullSpec Get(HullId id)
        {
            HullSpec s;
            return all.TryGetValue(id, out s) ? s : null;
        }

        /// <summary>
        /// Exposes the live dictionary values; enumeration order is the dictionary's, not the
        /// HullId order.
        /// </summary>
        public static IEnumerable<HullSpec> All { get { return all.Values; } }

        /// <summary>
        /// Carries the spec under construction plus the outer half-width that RoofHeight needs. It
        /// is passed by ref so every helper works on the same copy. Each hull has its own builder
        /// struct, and the overloads below are picked by that struct's type.
        /// </summary>
        struct BusBuild
        {
            public HullSpec s;
            public float outer;
        }

        /// <summary>
        /// Must stay above `all`: static field initializers run in textual order, so BattleBus
        /// would otherwise read null here.
        /// </summary>
        public static readonly string[] StoredByDefault = new[] { "FileCabinet", "Bunkbeds" };

        /// <summary>
        /// Built once by the static initializer, which runs every builder below. An exception in
        /// any builder fails the type initializer and makes the whole Catalog unusable.
        /// </summary>
        private static readonly Dictionary<HullId, HullSpec> all = new Dictionary<HullId, HullSpec>
        {
            {HullId.BattleBus, BattleBus()},
            {HullId.Haulback, Haulback()},
            {HullId.Lantern, Lantern()},
            {HullId.Mule, Mule()},
            {HullId.Mothership, MothershipSpec()},
        };

        /// <summary>
        /// Sets no sockets, proxies or solids; the room, strict room, suit rack and grown bounds
        /// all come from the Mothership and Vanilla helpers.
        /// </summary>
        private static HullSpec MothershipSpec()
        {
            return new HullSpec
            {
                Id = HullId.Mothership, DisplayName = "Mothership", NoBundle = true,
                Summary = "the vanilla ship, 1.5x larger; controls and furniture at their normal size",
                Room = Mothership.Room, StrictRoom = Mothership.StrictRoom,
                Bounds = Box3.FromMinMax(Mothership.Grow(Vanilla.ShipBounds.Min), Mothership.Grow(Vanilla.ShipBounds.Max)),
                SuitRackStart = Mothership.SuitRack,
                SuitRackDir = new Vec3(1, 0, 0), SuitRackLength = 4.0f,
            };
        }

        /// <summary>
        /// Returns a new array on each call.
        /// </summary>
        public static float[] AxleX { get { return new[] { -4.45f, 5.6f }; } }

        private static void AddSocket(string name, Vec3 p, float yaw, string drives, float scale, ref BusBuild a)
        {
            a.s.Sockets.Add(new Socket(name, p, yaw, drives, scale));
        }

        /// <summary>
        /// Takes ship-space corners already converted by the caller. They are sorted per axis
        /// first, so the two corners may come in any order.
        /// </summary>
        private static void AddBox(string n, HullPart part, Vec3 lo, Vec3 hi, ref BusBuild a)
        {
            a.s.Proxies.Add(Proxy.Box(n, part, Box3.FromMinMax(Min(lo, hi), Max(lo, hi))));
        }

        private static void AddCapsule(string n, HullPart part, Vec3 p, Vec3 q, float r, ref BusBuild a)
        {
            a.s.Proxies.Add(Proxy.Capsule(n, part, p, q, r));
        }

        /// <summary>
        /// Gives the Battle Bus roof height at cross position y as a half-ellipse over the walls.
        /// The result is BusWallH + BusRoofRise·√(1 − (y/outer)²), clamped so that |y| &gt; outer
        /// gives the bare wall height instead of NaN. With outer 3.7: y = 0 gives 4.6, and y = ±1
        /// gives about 4.55.
        /// </summary>
        private static float RoofHeight(float y, ref BusBuild a)
        {
            return BusWallH + BusRoofRise * (float)Math.Sqrt(Math.Max(0f, 1f - y / a.outer * (y / a.outer)));
        }

        /// <summary>
        /// Takes design coordinates, unlike AddBox. Both corners go through D before the per-axis
        /// min/max, because D swaps y and z.
        /// </summary>
        private static void AddSolid(string n, float x0, float y0, float z0, float x1, float y1, float z1, ref BusBuild a)
        {
            a.s.Interior.Add(new Solid(n, Box3.FromMinMax(Min(D(x0, y0, z0), D(x1, y1, z1)), Max(D(x0, y0, z0), D(x1, y1, z1)))));
        }

        /// <summary>
        /// Builds the balloon-carried bus. Sockets come first and then proxies, because the proxies
        /// call RoofHeight, which reads b.outer. The order of interior solids only affects their
        /// order in the list.
        /// </summary>
        private static HullSpec BattleBus()
        {
            // outer is 3.55 + 0.15 = 3.7 and is stored in the builder for RoofHeight.
            float outer = BusHalfWidth + BusWall;
            var b = new BusBuild { outer = outer };
            b.s = new HullSpec
            {
                Id = HullId.BattleBus, DisplayName = "Battle Bus", Built = false,
                BundleFile = "newship_battlebus", Prefab = "NewShip_BattleBus",
                Summary = "blue bus under an azure and white balloon",
                Room = Box3.FromMinMax(D(BusX0, -BusHalfWidth, -0.9f), D(BusX1, BusHalfWidth, 4.6f)),
                Bounds = Box3.FromMinMax(D(-11.1f, -outer - 2.5f, -0.9f), D(10f, outer + 2.5f, 18.62f)),
                SuitRackStart = D(-7.3f, -BusHalfWidth + 0.09f + 0.39f + 0.02f, 2.75f),
                SuitRackDir = new Vec3(1, 0, 0), SuitRackLength = 2.16f, StoredByDefault = StoredByDefault,
            };
            // Set after the initializer and inset from Room: 0.6 at the back and sides, 0.9 at the
            // front, with the top lowered to 3.95.
            b.s.StrictRoom = Box3.FromMinMax(D(BusX0 + 0.6f, -BusHalfWidth + 0.6f, -0.4f), D(BusX1 - 0.9f, BusHalfWidth - 0.6f, 3.95f));

            AddSocket("MonitorWall", D(7.81f, 2.27f, 2.2f), 180, "ShipModels2b/MonitorWall", MonitorScale, ref b);
            AddSocket("Lever", D(7.69f, 0f, 1.34f), 180, "StartGameLever", 1f, ref b);
            AddSocket("Clipboard", D(8.15f, -1.55f, 1.07f), 180, "ClipboardManual", 1f, ref b);
            AddSocket("Terminal", D(3.91f, -2.24f, 0f), 180, "Terminal", 1f, ref b);
            // The y offset places the lever 0.42 in from the far wall: 3.55 − 0.11 − 0.31 = 3.13.
            AddSocket("MagnetLever", D(6.35f, BusHalfWidth - 0.11f - 0.31f, 1.6f), 90, "MagnetLever", 1f, ref b);
            AddSocket("Plaque", D(3.0f, BusHalfWidth, 2.0f), 90, "CrewAwards plaque wall", 1f, ref b);
            AddSocket("ShipCamera", D(8.2f, -BusHalfWidth + 0.4f, 2.8f), -160, "Cameras/ShipCamera", 1f, ref b);
            AddSocket("DoorCamera", D(PorchX0 + 2.0f, -BusHalfWidth, 3.2f), 180, "Cameras/FrontDoorSecurityCam", 1f, ref b);
            AddSocket("DoorPanel", D(PorchX0 + 2.55f, -2.33f, 1.5f), 0, "AnimatedShipDoor/HangarDoorButtonPanel", 1f, ref b);
            AddSocket("LightSwitch", D(PorchX0 + 2.55f, 1.9f, 1.4f), 0, "LightSwitchContainer", 1f, ref b);
            AddSocket("Closet", D(-7.25f, BusHalfWidth - 0.1f - 0.51f, 0f), 90, "StorageCloset", 1f, ref b);
            AddSocket("Charger", D(-5.55f, BusHalfWidth - 0.25f, 2.05f), 90, "ShipModels2b/ChargeStation", 1f, ref b);
            AddSocket("SuitRack", b.s.SuitRackStart, 0f, "StartOfRound.rightmostSuitPosition", 1f, ref b);
            AddSocket("FileCabinet", D(-2.98f, -BusHalfWidth + 0.55f, 0f), -90, "FileCabinet", 1f, ref b);
            AddSocket("Bunks", D(3.88f, BusHalfWidth - 0.1f - 0.52f, 0f), 90, "Bunkbeds", BunkScale, ref b);
            AddSocket("Vent", D(-2.35f, BusHalfWidth - 0.3f, 0f), 90, "VentEntrance", 1f, ref b);
            AddSocket("CeilingLights", D(-1.5f, 0f, 3.9f), 0, "ShipElectricLights", 1f, ref b);
            AddSocket("ShipMiddle", D(0f, 0f, 0.5f), 0, "StartOfRound.middleOfShipNode", 1f, ref b);
            AddSocket("DoorPos", D(-8.1f, 0f, 0f), 0, "StartOfRound.shipDoorNode", 1f, ref b);
            AddSocket("BackOfShip", D(BusX1 - 1.0f, 0f, 0f), 0, "PositionNodes/BackOfShip", 1f, ref b);
            // Reused as is from the stock ship without passing through D, like the magnet point
            // below.
            AddSocket("OutsideDoorPoint", Vanilla.OutsideDoorPoint, 0, "AnimatedShipDoor/OutsideDoorPoint (unchanged)", 1f, ref b);
            // Offsets are in ship space: moving ship Z by −0.45 moves the magnet point 0.45 along
            // ship Z.
            AddSocket("Magnet", Vanilla.MagnetPoint + new Vec3(0f, 0f, -MagnetOut), 0, "StartOfRound.magnetPoint", 1f, ref b);
            // Integer i / 2 pairs the spawns: i 0 and 1 sit at x −6.8, i 2 and 3 at x −5.8, and
            // even i sit at y −0.5, odd i at y +0.5.
            for (int i = 0; i < 4; i++)
                AddSocket("Spawn" + (i + 1), D(-6.8f + (i / 2) * 1.0f, i % 2 == 0 ? -0.5f : 0.5f, 0f), 0, "StartOfRound.playerSpawnPositions[" + i + "]", 1f, ref b);
            // Steps along the aisle 1.35 apart from x −7.0 to 6.5 (i = 10), zig-zagging ±0.35
            // across it.
            for (int i = 0; i < 11; i++)
                AddSocket("InsidePos" + (i + 1), D(-7.0f + i * 1.35f, i % 2 == 0 ? -0.35f : 0.35f, 0.1f), 0, "StartOfRound.insideShipPositions[" + i + "]", 1f, ref b);

            // The shell proxy spans from the porch edge to the nose and from −0.3 up to the wall
            // tops; the curved roof is covered by the narrower roof box on top of it.
            AddBox("body", HullPart.Body, D(PorchX1, -outer, -0.3f), D(8.75f, outer, BusWallH), ref b);
            AddBox("roof", HullPart.Body, D(PorchX1, -outer * 0.8f, BusWallH), D(8.75f, outer * 0.8f, 4.72f), ref b);
            AddBox("nose", HullPart.Body, D(8.75f, -outer, -0.3f), D(9.8f, outer, 1.0f), ref b);
            AddBox("rear_bumper", HullPart.Body, D(PorchX1 - 0.4f, -outer, -0.45f), D(PorchX1, outer, -0.1f), ref b);
            AddBox("roof_units", HullPart.Body, D(BusX0 + 1.5f, -1.6f, 4.6f), D(BusX1 - 1.0f, 1.6f, 5.2f), ref b);
            // Inset from the outer sides by 0.9, giving a belly 5.6 wide.
            AddBox("belly", HullPart.Undercarriage, D(-6.8f, -outer + 0.9f, -0.3f), D(7.8f, outer - 0.9f, 0.15f), ref b);

            // Adds four wheel boxes, one per axle and side. Wheels at negative x are named rear
            // and the one at 5.6 front; side −1 is named terminal and +1 far.
            foreach (float ax in AxleX)
                foreach (float side in new[] { -1f, 1f })
                {
                    // Wheels sit 0.25 inside the cabin wall: ±(3.55 − 0.25) = ±3.3.
                    float y = side * (BusHalfWidth - 0.25f);
                    AddBox("wheel_" + (ax < 0 ? "rear" : "front") + "_" + (side < 0 ? "terminal" : "far"), HullPart.Undercarriage,
                       D(ax - WheelR, y - 0.38f, -UndersideLift), D(ax + WheelR, y + 0.38f, 0.65f), ref b);
                }

            int k = 0;
            // Four rig arms run from the ring down to the roof. tx −6.4 is the aft pair and 6.4 the
            // forward pair; side ±1 picks the cross position. Each arm is two capsules that meet
            // at a hip point.
            foreach (var (tx, side) in new[] { (-6.4f, -1f), (-6.4f, 1f), (6.4f, -1f), (6.4f, 1f) })
            {
                // The upper end sits 55% of the way from the balloon axis to tx. For tx −6.4 that
                // is 0.4 + (−6.8)(0.55) = −3.34 at height 6.95.
                Vec3 mid = D(BalloonX + (tx - BalloonX) * 0.55f, side * 2.0f, 6.95f);
                // The hip height is the midpoint of the roof and the ring, plus 0.6.
                // RoofHeight(±1) ≈ 4.55 gives (4.55 + 7.0)/2 + 0.6 ≈ 6.38.
                Vec3 hip = D(tx * 0.82f, side * 2.6f, (RoofHeight(side, ref b) + RingZ) / 2.0f + 0.6f);
                // The feet stand 0.35 above the roof at cross position ±1, the same y that
                // RoofHeight is given.
                Vec3 foot = D(tx, side, RoofHeight(side, ref b) + 0.35f);
                AddCapsule("arm" + k + "_upper", HullPart.Rig, mid, hip, 0.30f, ref b);
                AddCapsule("arm" + k + "_lower", HullPart.Rig, hip, foot, 0.30f, ref b);
                k++;
            }
            // The ring box sits from 0.75 below to 0.6 above RingZ: heights 6.25 to 7.6.
            AddBox("ring", HullPart.Rig, D(-4.45f, -2.8f, RingZ - 0.75f), D(5.25f, 2.8f, RingZ + 0.6f), ref b);
            float proX = -4.68f;
            AddBox("propeller", HullPart.Rig, D(proX - 1.0f, -1.9f, 5.1f), D(proX + 0.6f, 1.9f, 8.9f), ref b);
            const float h = 0.52f;
            // A vertical capsule centred at BalloonZ with half-length 0.52 and radius 5.2 reaches
            // 12.9 + 0.52 + 5.2 = 18.62, the top of Bounds.
            AddCapsule("balloon", HullPart.Balloon, D(BalloonX, 0, BalloonZ - h), D(BalloonX, 0, BalloonZ + h), BalloonR, ref b);

            AddSolid("COL_dash_ext", 7.27f, -1.1f, 0f, 7.75f, BusHalfWidth, 1.05f, ref b);
            AddSolid("COL_dashboard", 7.7f, -BusHalfWidth, 0f, BusX1, BusHalfWidth, 1.05f, ref b);
            AddSolid("COL_front", BusX1, -outer, 0f, 8.75f, outer, 4.6f, ref b);
            AddSolid("COL_nose", 8.75f, -outer, -0.3f, 9.8f, outer, 1.0f, ref b);
            AddSolid("COL_porch_back_F", PorchX0, 0.6f, PorchTop, PorchX0 + PorchRailW, PorchHalfWidth, 0.98f, ref b);
            AddSolid("COL_porch_back_T", PorchX0, -PorchHalfWidth, PorchTop, PorchX0 + PorchRailW, -0.6f, 0.98f, ref b);
            AddSolid("COL_porch_deck", PorchX0, -PorchHalfWidth, PorchTop - PorchDeck, PorchX1, PorchHalfWidth, PorchTop, ref b);
            AddSolid("COL_porch_rail_F", -10.97f, PorchHalfWidth - PorchRailW, PorchTop, PorchX1, PorchHalfWidth, 0.98f, ref b);
            AddSolid("COL_porch_rail_T", -10.97f, -PorchHalfWidth, PorchTop, PorchX1, -(PorchHalfWidth - PorchRailW), 0.98f, ref b);
            // The rear wall is built as two jambs and a lintel, leaving a doorway ±1.85 wide and
            // 3.8 tall.
            AddSolid("COL_rear_F", PorchX1, 1.85f, 0f, BusX0, outer, 4.6f, ref b);
            AddSolid("COL_rear_T", PorchX1, -outer, 0f, BusX0, -1.85f, 4.6f, ref b);
            AddSolid("COL_rear_top", PorchX1, -1.85f, 3.8f, BusX0, 1.85f, 4.6f, ref b);

            // Seat rows: a 1.2 pitch, 0.64 long, reaching from 1.95 out to 3.45 from the
            // centreline.
            const float st = 1.2f, sw = 0.64f, sr = 1.95f, so = BusHalfWidth - 0.1f;
            for (int i = 0; i < 4; i++)
            {
                // Seat starts fall at −1.76, −0.56, 0.64 and 1.84, with the same x on both sides.
                float xa = -1.76f + i * st;
                AddSolid("COL_seat_F" + i, xa, sr, 0f, xa + sw, so, 1.15f, ref b);
            }
            for (int i = 0; i < 4; i++)
            {
                float xa = -1.76f + i * st;
                AddSolid("COL_seat_T" + i, xa, -so, 0f, xa + sw, -sr, 1.15f, ref b);
            }
            AddSolid("COL_side_F", PorchX1, BusHalfWidth, 0f, 8.75f, outer, BusWallH, ref b);
            AddSolid("COL_side_T", PorchX1, -outer, 0f, 8.75f, -BusHalfWidth, BusWallH, ref b);
            AddSolid("COL_well_FF", 4.98f, 2.85f, 0f, 6.22f, BusHalfWidth, 0.75f, ref b);
            AddSolid("COL_well_FT", 4.98f, -BusHalfWidth, 0f, 6.22f, -2.85f, 0.75f, ref b);
            AddSolid("COL_well_RF", -5.07f, 2.85f, 0f, -3.83f, BusHalfWidth, 0.75f, ref b);
            AddSolid("COL_well_RT", -5.07f, -BusHalfWidth, 0f, -3.83f, -2.85f, 0.75f, ref b);
            AddSolid("Dashboard", 7.75f, -BusHalfWidth, 0f, BusX1, BusHalfWidth, 1.0f, ref b);
            AddSolid("DashExtension", 7.27f, -1.1f, 0f, 7.75f, 3.52f, 1.05f, ref b);
            AddSolid("DashTop", 7.7f, -BusHalfWidth, 1.0f, BusX1, BusHalfWidth, 1.05f, ref b);

            AddSolid("GrabRail_F", -2.0f, 1.925f, 2.926f, 2.8f, 1.975f, 2.974f, ref b);
            AddSolid("GrabRail_T", -2.0f, -1.975f, 2.926f, 2.8f, -1.925f, 2.974f, ref b);
            // Each pole is 0.058 thick in x and reaches from 1.79 to 1.85 across, mirrored on the
            // terminal side.
            float[] poles = { -1.95f, 0.1f, 2.75f };
            for (int i = 0; i < 3; i++)
                AddSolid("Pole_F" + i, poles[i] - 0.029f, 1.79f, 0f, poles[i] + 0.029f, 1.85f, 2.95f, ref b);
            for (int i = 0; i < 3; i++)
                AddSolid("Pole_T" + i, poles[i] - 0.029f, -1.85f, 0f, poles[i] + 0.029f, -1.79f, 2.95f, ref b);
            AddSolid("RearLadder", -8.855f, -3.095f, 1.133f, -8.527f, -2.605f, 4.389f, ref b);
            AddSolid("RouteSign", 8.4f, -1.2f, 3.18f, 8.55f, 1.2f, 3.42f, ref b);
            AddSolid("SeatGrab_F", -1.815f, 1.988f, 1.09f, 1.821f, 3.412f, 1.198f, ref b);
            AddSolid("SeatGrab_T", -1.815f, -3.412f, 1.09f, 1.821f, -1.988f, 1.198f, ref b);
            AddSolid("Sill_F", BusX0, 3.46f, 1.1f, BusX1, BusHalfWidth, 2.8f, ref b);
            AddSolid("Sill_T", BusX0, -BusHalfWidth, 1.1f, BusX1, -3.46f, 2.8f, ref b);
            AddSolid("SteeringColumn", 7.423f, -2.59f, 0.923f, 7.777f, -2.51f, 1.277f, ref b);
            AddSolid("SteeringWheel", 7.299f, -2.775f, 1.064f, 7.561f, -2.325f, 1.476f, ref b);
            AddSolid("UpperLining_F", BusX0, 3.525f, 1.15f, BusX1, BusHalfWidth, BusWallH, ref b);
            AddSolid("UpperLining_T", BusX0, -BusHalfWidth, 1.15f, BusX1, -3.525f, BusWallH, ref b);
            AddSolid("Wainscot_F", BusX0, 3.525f, 0f, 7.75f, BusHalfWidth, 1.15f, ref b);
            AddSolid("Wainscot_T", BusX0, -BusHalfWidth, 0f, 7.75f, -3.525f, 1.15f, ref b);
            AddSolid("WellNosing_FF", 4.961f, 2.816f, 0.009f, 6.239f, 2.86f, 0.784f, ref b);
            AddSolid("WellNosing_FT", 4.961f, -2.86f, 0.009f, 6.239f, -2.816f, 0.784f, ref b);
            AddSolid("WellNosing_RF", -5.089f, 2.816f, 0.009f, -3.811f, 2.86f, 0.784f, ref b);
            AddSolid("WellNosing_RT", -5.089f, -2.86f, 0.009f, -3.811f, -2.816f, 0.784f, ref b);
            AddSolid("WinFrame_F", -4.95f, 3.48f, 1.1f, 8.35f, outer, 2.8f, ref b);
            AddSolid("WinFrame_T", -1.7f, -outer, 1.1f, 8.35f, -3.48f, 2.8f, ref b);

            // Half of the ceiling cross-profile as (across offset, height) pairs, from the wall at
            // 3.55 (3.21 high) to the centre (4.45 high). Offsets are design y values and do not
            // go through D.
            foreach (var (x, top) in new[] { (BusHalfWidth, 3.21f), (3.3f, 3.64f), (3.1f, 3.81f), (2.9f, 3.93f),
                                             (2.7f, 4.03f), (2.4f, 4.11f), (2.0f, 4.23f), (1.6f, 4.32f), (1.1f, 4.39f), (0.7f, 4.43f), (0.0f, 4.45f) })
            {
                // Mirrors each point; the centre point x = 0 is added only once, so the 11 pairs
                // give 21 points.
                b.s.Ceiling.Add((-x, top));
                if (x > 0) b.s.Ceiling.Add((x, top));
            }
            // Sorting leaves the profile running from −3.55 up to +3.55; no two points share an
            // offset.
            b.s.Ceiling.Sort((a, c) => a.Item1.CompareTo(c.Item1));
            return b.s;
        }

        /// <summary>
        /// Same role as BusBuild, without the roof width, which this hull does not need.
        /// </summary>
        struct HaulBuild { public HullSpec s; }

        private static void AddSocket(string name, Vec3 p, float yaw, string drives, float scale, ref HaulBuild a)
        {
            a.s.Sockets.Add(new Socket(name, p, yaw, drives, scale));
        }

        private static void AddBox(string n, HullPart part, Vec3 lo, Vec3 hi, ref HaulBuild a)
        {
            a.s.Proxies.Add(Proxy.Box(n, part, Box3.FromMinMax(Min(lo, hi), Max(lo, hi))));
        }

        private static void AddCapsule(string n, HullPart part, Vec3 p, Vec3 q, float r, ref HaulBuild a)
        {
            a.s.Proxies.Add(Proxy.Capsule(n, part, p, q, r));
        }

        private static void AddSolid(string n, float x0, float y0, float z0, float x1, float y1, float z1, ref HaulBuild a)
        {
            a.s.Interior.Add(new Solid(n, Box3.FromMinMax(Min(D(x0, y0, z0), D(x1, y1, z1)), Max(D(x0, y0, z0), D(x1, y1, z1)))));
        }

        /// <summary>
        /// Builds the tug: an aft airlock partition, a main hold and a bridge deck raised 0.6 at
        /// the nose with three steps up to it.
        /// </summary>
        private static HullSpec Haulback()
        {
            // halfw 3.5 and outer 3.8; bridge is the deck height that every bridge socket is
            // lifted by.
            const float halfw = HbHalfWidth, outer = HbHalfWidth + HbWall, bridge = HbBridgeZ;
            var a = new HaulBuild { s = new HullSpec
            {
                Id = HullId.Haulback, DisplayName = "Haulback", Built = true,
                BundleFile = "newship_haulback", Prefab = "NewShip_Haulback",
                Summary = "armoured salvage tug with an airlock and a raised bridge",
                Room = Box3.FromMinMax(D(HbX0, -halfw, -0.9f), D(HbX1, halfw, HbCeiling)),
                Bounds = Box3.FromMinMax(D(-11.1f, -6.2f, -0.9f), D(10.4f, 6.2f, 8.6f)),
                SuitRackStart = D(-5.55f, -halfw + 0.39f + 0.03f, 2.75f),
                SuitRackDir = new Vec3(1, 0, 0), SuitRackLength = 2.6f,
            }};
            // Covers only the hold between the airlock (−6.1) and the steps (from 3.6), inset 0.6
            // from the sides.
            a.s.StrictRoom = Box3.FromMinMax(D(-5.5f, -halfw + 0.6f, -0.4f), D(3.3f, halfw - 0.6f, 3.9f));

            // Offsets such as −halfw + 0.99 + 0.04 put a fixture's back 0.04 clear of the wall.
            AddSocket("Terminal", D(5.95f, -halfw + 0.99f + 0.04f, bridge), -90, "Terminal", 1f, ref a);
            AddSocket("MonitorWall", D(6.0f, halfw - 0.91f - 0.04f, bridge + 1.95f), 90, "ShipModels2b/MonitorWall", HbMonitorScale, ref a);
            AddSocket("Lever", D(7.52f, 0.9f, bridge + 1.02f + 0.3f), 180, "StartGameLever", 1f, ref a);
            AddSocket("Clipboard", D(7.95f, -1.45f, bridge + 1.05f), 180, "ClipboardManual", 1f, ref a);
            AddSocket("MagnetLever", D(7.55f, -halfw + 0.31f + 0.03f, 1.75f), -90, "MagnetLever", 1f, ref a);
            AddSocket("ShipCamera", D(8.0f, -halfw + 0.4f, 3.7f), -160, "Cameras/ShipCamera", 1f, ref a);
            AddSocket("DoorCamera", D(-9.08f, -outer, 3.4f), 180, "Cameras/FrontDoorSecurityCam", 1f, ref a);
            AddSocket("DoorPanel", D(-8.55f, -2.4f, 1.5f), 0, "AnimatedShipDoor/HangarDoorButtonPanel", 1f, ref a);
            AddSocket("LightSwitch", D(-8.55f, 2.35f, 1.4f), 0, "LightSwitchContainer", 1f, ref a);
            AddSocket("Closet", D(-4.2f, halfw - 0.51f - 0.05f, 0f), 90, "StorageCloset", 1f, ref a);
            AddSocket("Vent", D(-2.2f, halfw - 0.3f, 0f), 90, "VentEntrance", 1f, ref a);
            AddSocket("Bunks", D(0.6f, halfw - 0.72f - 0.05f, 0f), 90, "Bunkbeds", HbBunkScale, ref a);
            AddSocket("Plaque", D(2.9f, halfw, 2.0f), 90, "CrewAwards plaque wall", 1f, ref a);
            AddSocket("Charger", D(-1.8f, -halfw + 0.25f, 2.05f), -90, "ShipModels2b/ChargeStation", 1f, ref a);
            AddSocket("FileCabinet", D(1.4f, -halfw + 0.55f, 0f), -90, "FileCabinet", 1f, ref a);
            AddSocket("SuitRack", a.s.SuitRackStart, 0f, "StartOfRound.rightmostSuitPosition", 1f, ref a);
            AddSocket("CeilingLights", D(-1.0f, 0f, 3.85f), 0, "ShipElectricLights", 1f, ref a);
            AddSocket("ShipMiddle", D(-1.0f, 0f, 0.5f), 0, "StartOfRound.middleOfShipNode", 1f, ref a);
            AddSocket("DoorPos", D(-8.1f, 0f, 0f), 0, "StartOfRound.shipDoorNode", 1f, ref a);
            AddSocket("BackOfShip", D(3.0f, 0f, 0f), 0, "PositionNodes/BackOfShip", 1f, ref a);
            AddSocket("OutsideDoorPoint", Vanilla.OutsideDoorPoint, 0f, "AnimatedShipDoor/OutsideDoorPoint (unchanged)", 1f, ref a);
            AddSocket("Magnet", Vanilla.MagnetPoint + new Vec3(0f, 0f, -HbMagnetOut), 0, "StartOfRound.magnetPoint", 1f, ref a);
            for (int i = 0; i < 4; i++)
                AddSocket("Spawn" + (i + 1), D(-4.6f + (i / 2) * 1.0f, i % 2 == 0 ? -0.6f : 0.6f, 0f), 0, "StartOfRound.playerSpawnPositions[" + i + "]", 1f, ref a);
            // Explicit x values: the first two fall aft of the airlock partition, and the rest run
            // through the hold at 1.0 spacing.
            var inside = new[] { -7.7f, -6.9f, -5.0f, -4.0f, -3.0f, -2.0f, -1.0f, 0f, 1.0f, 2.0f, 3.0f };
            for (int i = 0; i < inside.Length; i++)
                AddSocket("InsidePos" + (i + 1), D(inside[i], i % 2 == 0 ? -0.35f : 0.35f, 0.1f), 0, "StartOfRound.insideShipPositions[" + i + "]", 1f, ref a);

            // roof is 4.2 + 0.3 = 4.5. pod is 3.8 + 0.2 + 0.85 = 4.85, so each pod capsule's inner
            // surface sits 0.2 outside the hull.
            const float roof = HbCeiling + HbRoof, pod = outer + 0.2f + HbPodR;
            AddBox("body", HullPart.Body, D(HbX0 - HbWall, -outer, -0.3f), D(HbX1 + HbWall, outer, roof), ref a);
            AddBox("windscreen", HullPart.Body, D(HbX1, -outer, 1.5f), D(9.45f, outer, roof), ref a);
            AddBox("belly", HullPart.Undercarriage, D(-8.1f, -outer + 0.6f, -0.45f), D(7.9f, outer - 0.6f, -0.3f), ref a);
            // The pods differ in length: the terminal pod spans x 3.9 to 7.9, the far pod 1.9 to
            // 7.9.
            AddCapsule("pod_T", HullPart.Body, D(HbPodTX0, -pod, HbPodZ), D(HbPodTX1, -pod, HbPodZ), HbPodR, ref a);
            AddCapsule("pod_F", HullPart.Body, D(HbPodFX0, pod, HbPodZ), D(HbPodFX1, pod, HbPodZ), HbPodR, ref a);
            AddBox("roof_fins", HullPart.Body, D(-3.0f, -2.0f, roof), D(3.0f, 2.0f, roof + 0.6f), ref a);
            AddBox("mast", HullPart.Body, D(-8.4f, -0.3f, roof), D(-7.8f, 0.3f, 8.2f), ref a);

            // Side walls run the full length, including the rear and front wall thickness, so the
            // corners close.
            AddSolid("side_T", HbX0 - HbWall, -outer, 0f, HbX1 + HbWall, -halfw, HbCeiling, ref a);
            AddSolid("side_F", HbX0 - HbWall, halfw, 0f, HbX1 + HbWall, outer, HbCeiling, ref a);
            // The rear door opening is ±1.85 wide and 3.8 tall, with rear_top filling the rest up
            // to the ceiling.
            AddSolid("rear_T", HbX0 - HbWall, -outer, 0f, HbX0, -1.85f, HbCeiling, ref a);
            AddSolid("rear_F", HbX0 - HbWall, 1.85f, 0f, HbX0, outer, HbCeiling, ref a);
            AddSolid("rear_top", HbX0 - HbWall, -1.85f, 3.8f, HbX0, 1.85f, HbCeiling, ref a);
            AddSolid("front", HbX1, -outer, 0f, HbX1 + HbWall, outer, 1.5f, ref a);
            AddSolid("windscreen", HbX1, -outer, 1.5f, 9.45f, outer, HbCeiling, ref a);
            // The airlock wall's doorway is off-centre: y 1.0 to 3.2, which is 2.2 wide, and 3.0
            // tall.
            AddSolid("airlock_T", HbAirlockX, -halfw, 0f, HbAirlockX + HbAirlockT, HbInnerDoorY0, HbCeiling, ref a);
            AddSolid("airlock_F", HbAirlockX, HbInnerDoorY1, 0f, HbAirlockX + HbAirlockT, halfw, HbCeiling, ref a);
            AddSolid("airlock_top", HbAirlockX, HbInnerDoorY0, HbInnerDoorH, HbAirlockX + HbAirlockT, HbInnerDoorY1, HbCeiling, ref a);
            AddSolid("bench", -8.1f, -halfw, 0f, -6.35f, -halfw + 0.5f, 0.48f, ref a);
            // Fills solid from the floor up to bridge height across the full width from x 4.5
            // forward.
            AddSolid("deck_bridge", HbBridgeX, -halfw, 0f, HbX1, halfw, bridge, ref a);
            // The steps overlap and all end at 4.5: i 0 spans 3.6 to 4.5 at 0.2 high, i 1 spans
            // 3.9 at 0.4, and i 2 spans 4.2 at 0.6, meeting the bridge deck.
            for (int i = 0; i < 3; i++)
                AddSolid("step" + i, HbBridgeX - 0.3f * (3 - i), -HbStepHalf, 0f, HbBridgeX, HbStepHalf, 0.2f * (i + 1), ref a);
            // The rails stop at ±1.55, leaving the 3.0-wide step opening clear.
            AddSolid("rail_T", 4.52f, -(halfw - 0.08f), bridge, 4.6f, -1.55f, bridge + 1.05f, ref a);
            AddSolid("rail_F", 4.52f, 1.55f, bridge, 4.6f, halfw - 0.08f, bridge + 1.05f, ref a);
            AddSolid("console", 7.6f, -2.2f, bridge, HbX1, 2.2f, bridge + 1.02f, ref a);
            AddSolid("captain_chair", 6.54f, -0.3f, bridge, 7.18f, 0.3f, bridge + 1.3f, ref a);
            // Two thin floor strips at y ±1.6, each 0.1 wide and 0.012 high.
            foreach (var y in new[] { -1.6f, 1.6f })
                AddSolid("deck_track" + (y < 0 ? "T" : "F"), -5.4f, y - 0.05f, 0f, 3.4f, y + 0.05f, 0.012f, ref a);
            AddSolid("extinguisher", -5.9f, -1.42f, 0.35f, -5.63f, -1.18f, 1.05f, ref a);
            AddSolid("elec_panel", -1.0f, -halfw, 1.3f, 0.6f, -halfw + 0.27f, 2.25f, ref a);
            AddSolid("riser", HbRiserX - 0.07f, halfw - 0.31f, 0f, HbRiserX + 0.07f, halfw, HbCeiling, ref a);
            return a.s;
        }

        /// <summary>
        /// −1.4 + 15 × 0.28 = 2.8: the stair blocks end here, and the landing deck starts here.
        /// </summary>
        public static float LtStairX1 { get { return LtStairX0 + 15 * LtStairGoing; } }
        /// <summary>
        /// Returns a new array on each call; the beam at 0.8 lies over the stair hole and is
        /// shortened in Lantern.
        /// </summary>
        public static float[] LtBeams { get { return new[] { -7.1f, -3.8f, -1.8f, 0.8f, 3.4f, 6.0f }; } }

        struct LanternBuild { public HullSpec s; }

        private static void AddSocket(string name, Vec3 p, float yaw, string drives, float scale, ref LanternBuild a)
        {
            a.s.Sockets.Add(new Socket(name, p, yaw, drives, scale));
        }

        private static void AddBox(string n, HullPart part, Vec3 lo, Vec3 hi, ref LanternBuild a)
        {
            a.s.Proxies.Add(Proxy.Box(n, part, Box3.FromMinMax(Min(lo, hi), Max(lo, hi))));
        }

        private static void AddSolid(string n, float x0, float y0, float z0, float x1, float y1, float z1, ref LanternBuild a)
        {
            a.s.Interior.Add(new Solid(n, Box3.FromMinMax(Min(D(x0, y0, z0), D(x1, y1, z1)), Max(D(x0, y0, z0), D(x1, y1, z1)))));
        }

        /// <summary>
        /// Approximates a slanted corner wall from (xa, ya) to (xb, yb) with five boxes stacked
        /// along y, each the full deck height. xa and xb must share a sign, and xa must be nonzero,
        /// for the outer face to land on the right side.
        /// </summary>
        private static void AddCorner(string n, float xa, float ya, float xb, float yb, ref LanternBuild a)
        {
            const int steps = 5;
            for (int i = 0; i < steps; i++)
            {
                float y0 = ya + (yb - ya) * i / steps, y1 = ya + (yb - ya) * (i + 1) / steps;
                float xm0 = xa + (xb - xa) * i / steps, xm1 = xa + (xb - xa) * (i + 1) / steps;
                // Picks the slice end with the larger |x|, so each box stays behind the slanted
                // line instead of reaching into the room.
                float w0 = Math.Abs(xa) > Math.Abs(xb) ? xm0 : xm1;
                // The outer face sits one wall thickness beyond the outermost end. For corner_aftT
                // it is −(8.6 + 0.28) = −8.88.
                float xo = Math.Sign(xa) * (Math.Max(Math.Abs(xa), Math.Abs(xb)) + LtWall);
                // Example, corner_aftT: slice 0 covers y −3.0 to −3.2 and x −8.88 to −8.6, and
                // slice 4 covers y −3.8 to −4.0 and x −8.88 to −7.8.
                AddSolid(n + i, Math.Min(w0, xo), Math.Min(y0, y1), 0f, Math.Max(w0, xo), Math.Max(y0, y1), LtDeckH, ref a);
            }
        }

        /// <summary>
        /// Builds a one-deck lander with chamfered corners, a loft reached by a stair along the
        /// terminal side, a dormer on that side and a cupola on top.
        /// </summary>
        private static HullSpec Lantern()
        {
            const float halfw = LtHalfWidth, outer = LtHalfWidth + LtWall;
            // top is 3.9 + 2.7 = 6.6, the loft ceiling; cupolaTop stacks further heights on it to
            // 8.605.
            const float top = LtLoftZ + LtLoftH, cupolaTop = top + 0.52f + 0.16f + 1.125f + 0.2f;
            const float loftw = LtLoftWall;
            var a = new LanternBuild { s = new HullSpec
            {
                Id = HullId.Lantern, DisplayName = "Lantern", Built = true,
                BundleFile = "newship_lantern", Prefab = "NewShip_Lantern",
                Summary = "observation lander with windows all round, a loft and a glass cupola",
                Room = Box3.FromMinMax(D(LtX0, -halfw, -0.9f), D(LtX1, halfw, top)),
                Bounds = Box3.FromMinMax(D(-11.1f, -outer - 1.5f, -0.9f), D(9.4f, outer + 1.5f, 9.0f)),
                SuitRackStart = D(-7.3f, -halfw + 0.39f + 0.03f, 2.75f),
                SuitRackDir = new Vec3(1, 0, 0), SuitRackLength = 2.6f,
            }};
            // Stops at 3.3, under the deck beams at 3.42.
            a.s.StrictRoom = Box3.FromMinMax(D(-7.8f, -halfw + 0.8f, -0.4f), D(6.2f, halfw - 0.8f, 3.3f));

            AddSocket("Lever", D(LtX1 - 0.88f, 0f, 1.32f), 180, "StartGameLever", 1f, ref a);
            AddSocket("Clipboard", D(LtX1 - 0.45f, 1.05f, 1.05f), 180, "ClipboardManual", 1f, ref a);
            AddSocket("MagnetLever", D(LtX1 - 1.13f, -1.15f, 0.5f), 180, "MagnetLever", 1f, ref a);
            AddSocket("Terminal", D(4.02f, -halfw + 0.99f + 0.04f, 0), -90, "Terminal", 1f, ref a);
            AddSocket("MonitorWall", D(3.35f, halfw - 0.915f - 0.04f, 1.95f), 90, "ShipModels2b/MonitorWall", LtMonitorScale, ref a);
            AddSocket("Plaque", D(-0.6f, halfw, 2), 90, "CrewAwards plaque wall", 1f, ref a);
            AddSocket("Vent", D(-3.0f, halfw - 0.3f, 0), 90, "VentEntrance", 1f, ref a);
            AddSocket("Charger", D(-4.6f, halfw - 0.25f, 1.6f), 90, "ShipModels2b/ChargeStation", 1f, ref a);
            AddSocket("Closet", D(-6.3f, halfw - 0.51f - 0.05f, 0), 90, "StorageCloset", 1f, ref a);
            AddSocket("SuitRack", a.s.SuitRackStart, 0f, "StartOfRound.rightmostSuitPosition", 1f, ref a);
            AddSocket("FileCabinet", D(-3.1f, -halfw + 0.12f + 0.46f, 0), -90, "FileCabinet", 1f, ref a);
            AddSocket("DoorPanel", D(-8.55f, -2.47f, 1.5f), 0, "AnimatedShipDoor/HangarDoorButtonPanel", 1f, ref a);
            AddSocket("LightSwitch", D(-8.55f, 2.4f, 1.4f), 0, "LightSwitchContainer", 1f, ref a);
            // The bunks stand on the loft floor at LtLoftZ, 2.69 to the far side.
            AddSocket("Bunks", D(0.3f, 1.75f + 0.94f, LtLoftZ), 90, "Bunkbeds", LtBunkScale, ref a);
            AddSocket("CeilingLights", D(-1.0f, 0f, 3.25f), 0, "ShipElectricLights", 1f, ref a);
            AddSocket("ShipCamera", D(LtX1 - 0.5f, -1.5f, 3.25f), -160, "Cameras/ShipCamera", 1f, ref a);
            AddSocket("DoorCamera", D(-9.06f, -2.9f, 3.3f), 180, "Cameras/FrontDoorSecurityCam", 1f, ref a);
            AddSocket("ShipMiddle", D(-1.0f, 0f, 0.5f), 0, "StartOfRound.middleOfShipNode", 1f, ref a);
            AddSocket("DoorPos", D(-8.1f, 0f, 0f), 0, "StartOfRound.shipDoorNode", 1f, ref a);
            AddSocket("BackOfShip", D(BusX1 - 3.6f, 0f, 0f), 0, "PositionNodes/BackOfShip", 1f, ref a);
            AddSocket("OutsideDoorPoint", Vanilla.OutsideDoorPoint, 0f, "AnimatedShipDoor/OutsideDoorPoint (unchanged)", 1f, ref a);
            AddSocket("Magnet", Vanilla.MagnetPoint + new Vec3(0f, 0f, -LtMagnetOut), 0, "StartOfRound.magnetPoint", 1f, ref a);
            for (int i = 0; i < 4; i++)
                AddSocket("Spawn" + (i + 1), D(-6.6f + (i / 2) * 1.0f, i % 2 == 0 ? -0.6f : 0.6f, 0f), 0, "StartOfRound.playerSpawnPositions[" + i + "]", 1f, ref a);
            // Runs from LtCornerAft (−7.6) in steps of 1.3 to 5.4.
            for (int i = 0; i < 11; i++)
                AddSocket("InsidePos" + (i + 1), D(LtCornerAft + i * 1.3f, i % 2 == 0 ? -0.35f : 0.35f, 0.1f), 0, "StartOfRound.insideShipPositions[" + i + "]", 1f, ref a);

            AddBox("body", HullPart.Body, D(LtX0 - LtWall, -outer, -0.3f), D(LtX1 + LtWall, outer, LtLoftZ), ref a);
            AddBox("belly", HullPart.Undercarriage, D(-8.0f, -outer * 0.86f, -0.45f), D(6.8f, outer * 0.86f, -0.3f), ref a);
            AddBox("door_hood", HullPart.Body, D(-9.68f, -2.25f, LtLoftZ), D(LtX0 - LtWall, 2.25f, 4.35f), ref a);
            // Reaches to −outer on the terminal side to cover the dormer, but only to the loft
            // wall plus 0.15 on the far side.
            AddBox("loft", HullPart.Body, D(LtLoftX0 - loftw - 0.15f, -outer, LtLoftZ), D(LtLoftX1 + loftw + 0.15f, LtLoftHalf + loftw + 0.15f, top + 0.52f), ref a);
            // A square 3.24 across, centred on LtCupolaX, from the loft roof up to cupolaTop.
            AddBox("cupola", HullPart.Body, D(LtCupolaX - 1.62f, -1.62f, top + 0.52f), D(LtCupolaX + 1.62f, 1.62f, cupolaTop), ref a);
            AddBox("floodlights", HullPart.Body, D(-8.0f, -2.3f, LtLoftZ), D(-7.5f, 2.3f, 4.5f), ref a);
            AddBox("aerial", HullPart.Body, D(-1.9f, 2.7f, LtLoftZ), D(-1.7f, 2.9f, 7.35f), ref a);

            // The straight side walls run only between the corners; AddCorner fills the four
            // chamfers.
            AddSolid("side_T", LtCornerAft, -outer, 0f, LtCornerFwd, -halfw, LtDeckH, ref a);
            AddSolid("side_F", LtCornerAft, halfw, 0f, LtCornerFwd, outer, LtDeckH, ref a);
            // The door wall is two jambs between ±1.85 and ±3.0 with no lintel, so the opening is
            // open up to the deck height.
            AddSolid("door_T", LtX0 - LtWall, -LtDoorFaceHalf, 0f, LtX0, -LtDoorHalf, LtDeckH, ref a);
            AddSolid("door_F", LtX0 - LtWall, LtDoorHalf, 0f, LtX0, LtDoorFaceHalf, LtDeckH, ref a);
            AddSolid("nose", LtX1, -LtNoseHalf, 0f, LtX1 + LtWall, LtNoseHalf, LtDeckH, ref a);
            AddCorner("corner_aftT", LtX0, -LtDoorFaceHalf, LtCornerAft, -halfw, ref a);
            AddCorner("corner_aftF", LtX0, LtDoorFaceHalf, LtCornerAft, halfw, ref a);
            AddCorner("corner_fwdT", LtX1, -LtNoseHalf, LtCornerFwd, -halfw, ref a);
            AddCorner("corner_fwdF", LtX1, LtNoseHalf, LtCornerFwd, halfw, ref a);

            AddSolid("sill_T", -4.2f, -halfw, LtSillZ, 2.6f, -halfw + LtSillD, LtSillTop, ref a);
            AddSolid("sill_F_aft", -3.9f, halfw - LtSillD, LtSillZ, -1.5f, halfw, LtSillTop, ref a);
            AddSolid("sill_F_mid", 0.3f, halfw - LtSillD, LtSillZ, 1.7f, halfw, LtSillTop, ref a);
            AddSolid("console", 6.6f, -1.6f, 0f, LtX1, 1.6f, 1.02f, ref a);
            // Beams lying strictly between LtHoleX0 (−0.8) and LtStairX1 (2.8) start at LtHoleY1
            // instead of the terminal wall, to leave stair headroom; only 0.8 qualifies. Names use
            // one decimal, for example "beam-3.8" under a culture with a point separator.
            foreach (var bx in LtBeams)
                AddSolid("beam" + bx.ToString("0.0"), bx - 0.1f, bx > LtHoleX0 && bx < LtStairX1 ? LtHoleY1 : -halfw, LtBeamZ, bx + 0.1f, halfw, LtDeckH, ref a);

            // The deck slab between LtDeckH and LtLoftZ is pieced around the loft. These roof
            // parts cover what lies outside the loft walls, and the deck parts below cover the
            // floor inside the loft.
            AddSolid("roof_aft", LtX0, -halfw, LtDeckH, LtLoftX0 - loftw, halfw, LtLoftZ, ref a);
            AddSolid("roof_fwd", LtLoftX1 + loftw, -halfw, LtDeckH, LtX1, halfw, LtLoftZ, ref a);
            AddSolid("roof_F", LtLoftX0 - loftw, LtLoftHalf + loftw, LtDeckH, LtLoftX1 + loftw, halfw, LtLoftZ, ref a);
            AddSolid("roof_T", LtDormerX1 + loftw, -halfw, LtDeckH, LtLoftX1 + loftw, -LtLoftHalf - loftw, LtLoftZ, ref a);
            // The loft floor stops at LtHoleY1 (−2.7) on the terminal side; the strip beyond it is
            // covered piecewise so the stair hole stays open.
            AddSolid("deck_loft", LtLoftX0, LtHoleY1, LtDeckH, LtLoftX1, LtLoftHalf, LtLoftZ, ref a);
            // The landing sits between the stair top (2.8) and the dormer end (3.9) across the
            // terminal strip.
            AddSolid("deck_landing", LtStairX1, -halfw, LtDeckH, LtDormerX1, LtHoleY1, LtLoftZ, ref a);
            AddSolid("deck_loft_T", LtDormerX1, -LtLoftHalf, LtDeckH, LtLoftX1, LtHoleY1, LtLoftZ, ref a);
            // Closes the gap aft of the hole, leaving the hole itself at x −0.8 to 2.8 and y −4.0
            // to −2.7.
            AddSolid("deck_hole_aft", LtLoftX0, -halfw, LtDeckH, LtHoleX0, LtHoleY1, LtLoftZ, ref a);
            // Models the 15 treads as 5 blocks of 3 goings each; every block's top is at its third
            // tread.
            for (int i = 0; i < 5; i++)
            {
                // x0 = −1.4 + 0.84i and x1 = x0 + 0.84, so the blocks run from −1.4 to 2.8.
                float x0 = LtStairX0 + 3 * i * LtStairGoing, x1 = LtStairX0 + (3 * i + 3) * LtStairGoing;
                // The bottom is 0.3 under the first tread of the group, so neighbouring blocks
                // overlap. For i 0 the block spans −0.056 to 0.731; for i 4 it spans 2.869 to
                // 3.656.
                AddSolid("stair" + i, x0, LtStairY0, (3 * i + 1) * LtStairRise - 0.3f, x1, LtStairY1, (3 * i + 3) * LtStairRise, ref a);
            }
            // A thin wall along the stair's inner edge, y −2.75 to −2.7, from 0.3 up to the loft
            // floor.
            AddSolid("stair_rail", LtStairX0, LtStairY1, 0.3f, LtStairX1, LtHoleY1, LtLoftZ, ref a);
            AddSolid("loft_F", LtLoftX0 - loftw, LtLoftHalf, LtLoftZ, LtLoftX1 + loftw, LtLoftHalf + loftw, top, ref a);
            AddSolid("loft_aft", LtLoftX0 - loftw, -halfw, LtLoftZ, LtLoftX0, LtLoftHalf + loftw, top, ref a);
            AddSolid("loft_fwd", LtLoftX1, -LtLoftHalf - loftw, LtLoftZ, LtLoftX1 + loftw, LtLoftHalf + loftw, top, ref a);
            AddSolid("loft_T", LtDormerX1, -LtLoftHalf - loftw, LtLoftZ, LtLoftX1, -LtLoftHalf, top, ref a);
            // The dormer wall follows the hull side from x −1.1 to 3.9, so the loft's terminal
            // side widens to the full hull there.
            AddSolid("dormer_T", LtLoftX0, -outer, LtLoftZ, LtDormerX1 + loftw, -halfw, top, ref a);
            AddSolid("dormer_end", LtDormerX1, -halfw, LtLoftZ, LtDormerX1 + loftw, -LtLoftHalf, top, ref a);
            // A 1.05-high guard around the stair hole on the loft floor: along its inner side and
            // across its aft end.
            AddSolid("hole_rail_side", LtHoleX0, LtHoleY1, LtLoftZ, LtStairX1, LtHoleY1 + 0.06f, LtLoftZ + 1.05f, ref a);
            AddSolid("hole_rail_aft", LtHoleX0 - 0.06f, -halfw, LtLoftZ, LtHoleX0, LtHoleY1 + 0.06f, LtLoftZ + 1.05f, ref a);

            return a.s;
        }

        /// <summary>
        /// Returns a new array on each call; the first and last values lie just outside the hull's
        /// ends.
        /// </summary>
        public static float[] MuTrussX { get { return new[] { -9.05f, -2.6f, 3.4f, 9.849999f }; } }

        struct MuleBuild { public HullSpec s; }

        private static void AddSocket(string name, Vec3 p, float yaw, string drives, float scale, ref MuleBuild a)
        {
            a.s.Sockets.Add(new Socket(name, p, yaw, drives, scale));
        }

        private static void AddBox(string n, HullPart part, Vec3 lo, Vec3 hi, ref MuleBuild a)
        {
            a.s.Proxies.Add(Proxy.Box(n, part, Box3.FromMinMax(Min(lo, hi), Max(lo, hi))));
        }

        private static void AddSolid(string n, float x0, float y0, float z0, float x1, float y1, float z1, ref MuleBuild a)
        {
            a.s.Interior.Add(new Solid(n, Box3.FromMinMax(Min(D(x0, y0, z0), D(x1, y1, z1)), Max(D(x0, y0, z0), D(x1, y1, z1)))));
        }

        /// <summary>
        /// Builds a box-bodied freighter: a wide hold with shelving along both sides, a partition
        /// booth at the nose and a lattice of trusses over the roof.
        /// </summary>
        private static HullSpec Mule()
        {
            const float halfw = MuHalfWidth, outer = MuHalfWidth + MuWall;
            const float ceiling = MuCeiling + MuRoof;
            // Truss geometry: the side rails lie between ±4.74 and ±5.0 across and rise to a
            // height of 4.78.
            const float railIn = 4.74f, railOut = 5.0f, railTop = 4.78f;
            var a = new MuleBuild { s = new HullSpec
            {
                Id = HullId.Mule, DisplayName = "Mule", Built = false,
                BundleFile = "newship_mule", Prefab = "NewShip_Mule",
                Summary = "container freight hauler with scrap shelving and a dispatch booth",
                Room = Box3.FromMinMax(D(MuX0, -halfw, -0.9f), D(MuX1, halfw, MuCeiling)),
                Bounds = Box3.FromMinMax(D(-11.1f, -5.4f, -0.9f), D(10.4f, 5.4f, 5.55f)),
                SuitRackStart = D(-5.6f, -halfw + 0.39f + 0.03f, MuShelfTop),
                SuitRackDir = new Vec3(1, 0, 0), SuitRackLength = 2.6f,
            }};
            // Ends 0.8 short of the booth partition, so the booth is left out.
            a.s.StrictRoom = Box3.FromMinMax(D(-7.8f, -halfw + 0.9f, -0.4f), D(MuBoothX - 0.8f, halfw - 0.9f, 3.7f));

            AddSocket("Terminal", D(7.3f, -halfw + 0.99f + 0.04f, 0), -90, "Terminal", 1f, ref a);
            AddSocket("MonitorWall", D(7.05f, halfw - 0.858f - 0.04f, 1.95f), 90, "ShipModels2b/MonitorWall", MuMonitorScale, ref a);
            AddSocket("Lever", D(8.52f, 2.2f, 1.32f), 180, "StartGameLever", 1f, ref a);
            AddSocket("Clipboard", D(8.95f, 3.7f, 1.0799999f), 180, "ClipboardManual", 1f, ref a);
            AddSocket("MagnetLever", D(8.12f, 1.95f, 0.5f), 180, "MagnetLever", 1f, ref a);
            AddSocket("ShipCamera", D(9.0f, -2.0f, 3.6f), -160, "Cameras/ShipCamera", 1f, ref a);
            AddSocket("DoorCamera", D(-9.3f, -3.0f, 3.6f), 180, "Cameras/FrontDoorSecurityCam", 1f, ref a);
            AddSocket("DoorPanel", D(-8.55f, -2.65f, 1.5f), 0, "AnimatedShipDoor/HangarDoorButtonPanel", 1f, ref a);
            AddSocket("LightSwitch", D(-8.55f, 2.65f, 1.4f), 0, "LightSwitchContainer", 1f, ref a);
            AddSocket("Closet", D(-7.3f, -halfw + 0.51f + 0.05f, 0), -90, "StorageCloset", 1f, ref a);
            AddSocket("SuitRack", a.s.SuitRackStart, 0f, "StartOfRound.rightmostSuitPosition", 1f, ref a);
            AddSocket("FileCabinet", D(4.75f, -halfw + 0.55f, 0), -90, "FileCabinet", 1f, ref a);
            AddSocket("Bunks", D(-7.1f, halfw - 0.68f - 0.05f, 0), 90, "Bunkbeds", MuBunkScale, ref a);
            AddSocket("Charger", D(-4.95f, halfw - MuWall, 1.6f), 90, "ShipModels2b/ChargeStation", 1f, ref a);
            AddSocket("Vent", D(-4.1f, halfw - 0.3f, 0), 90, "VentEntrance", 1f, ref a);
            AddSocket("Plaque", D(5.0f, halfw, 2), 90, "CrewAwards plaque wall", 1f, ref a);
            AddSocket("CeilingLights", D(0f, 0f, 3.65f), 0, "ShipElectricLights", 1f, ref a);
            AddSocket("ShipMiddle", D(0f, 0f, 0.5f), 0, "StartOfRound.middleOfShipNode", 1f, ref a);
            AddSocket("DoorPos", D(-8.1f, 0f, 0f), 0, "StartOfRound.shipDoorNode", 1f, ref a);
            AddSocket("BackOfShip", D(5.0f, 0f, 0f), 0, "PositionNodes/BackOfShip", 1f, ref a);
            AddSocket("OutsideDoorPoint", Vanilla.OutsideDoorPoint, 0f, "AnimatedShipDoor/OutsideDoorPoint (unchanged)", 1f, ref a);
            AddSocket("Magnet", Vanilla.MagnetPoint + new Vec3(0f, 0f, -MuMagnetOut), 0, "StartOfRound.magnetPoint", 1f, ref a);
            for (int i = 0; i < 4; i++)
                AddSocket("Spawn" + (i + 1), D(-6.0f + (i / 2) * 1.0f, i % 2 == 0 ? -0.6f : 0.6f, 0f), 0, "StartOfRound.playerSpawnPositions[" + i + "]", 1f, ref a);
            for (int i = 0; i < 11; i++)
                AddSocket("InsidePos" + (i + 1), D(-7.6f + i * 1.3f, i % 2 == 0 ? -0.35f : 0.35f, 0.1f), 0, "StartOfRound.insideShipPositions[" + i + "]", 1f, ref a);

            var truss = MuTrussX;
            // The body reaches 0.03 above the roof top (4.3).
            AddBox("body", HullPart.Body, D(MuX0 - MuWall, -outer, MuTrussFoot), D(MuX1 + MuWall, outer, ceiling + 0.03f), ref a);
            AddBox("belly", HullPart.Undercarriage, D(-8.55f, -outer + 0.4f, -0.45f), D(9.35f, outer - 0.4f, MuTrussFoot), ref a);
            // Side rails of the roof lattice run the full length from the first to the last truss,
            // plus half a truss width.
            AddBox("truss_T", HullPart.Body, D(truss[0] - MuTrussHalf, -railOut, MuTrussFoot), D(truss[3] + MuTrussHalf, -railIn, railTop), ref a);
            AddBox("truss_F", HullPart.Body, D(truss[0] - MuTrussHalf, railIn, MuTrussFoot), D(truss[3] + MuTrussHalf, railOut, railTop), ref a);
            // Crossbars lie over each truss x from 4.52 to 4.78 high, spanning both side rails.
            for (int i = 0; i < truss.Length; i++)
                AddBox("truss_top" + i, HullPart.Body, D(truss[i] - MuTrussHalf, -railOut, 4.52f), D(truss[i] + MuTrussHalf, railOut, railTop), ref a);
            // A box above the door reaching from 3.65 to 0.2 over the roof.
            AddBox("shutter_box", HullPart.Body, D(-9.6f, -2.7f, 3.65f), D(MuX0 - MuWall, 2.7f, ceiling + 0.2f), ref a);
            AddBox("rear_hatch", HullPart.Body, D(MuX1 + MuWall, -1.5f, 0), D(10.1f, 1.5f, 3.1f), ref a);
            // One floodlight per side at the first truss, 4.47 to 5.27 out and from MuTrussTop up
            // to 5.4.
            foreach (var side in new[] { -1f, 1f })
                AddBox(side < 0 ? "flood_T" : "flood_F", HullPart.Body, D(truss[0] - 0.4f, side * 4.47f, MuTrussTop), D(truss[0] + 0.4f, side * 5.27f, 5.4f), ref a);
            AddBox("beacon", HullPart.Body, D(truss[3] - 0.1f, -0.1f, railTop), D(truss[3] + 0.1f, 0.1f, 5.1f), ref a);

            AddSolid("side_T", MuX0 - MuWall, -outer, 0f, MuX1 + MuWall, -halfw, MuCeiling, ref a);
            AddSolid("side_F", MuX0 - MuWall, halfw, 0f, MuX1 + MuWall, outer, MuCeiling, ref a);
            // The door opening is ±2.2 wide and 3.9 tall inside the rear wall.
            AddSolid("door_T", MuX0 - MuWall, -outer, 0f, MuX0, -MuDoorHalf, MuCeiling, ref a);
            AddSolid("door_F", MuX0 - MuWall, MuDoorHalf, 0f, MuX0, outer, MuCeiling, ref a);
            AddSolid("door_top", MuX0 - MuWall, -MuDoorHalf, MuDoorH, MuX0, MuDoorHalf, MuCeiling, ref a);
            AddSolid("rear", MuX1, -outer, 0f, MuX1 + MuWall, outer, MuCeiling, ref a);
            // The booth partition at x 5.6 has a doorway ±0.75 wide and 2.7 tall.
            AddSolid("booth_T", MuBoothX, -halfw, 0f, MuBoothX + MuBoothT, -MuBoothDoorHalf, MuCeiling, ref a);
            AddSolid("booth_F", MuBoothX, MuBoothDoorHalf, 0f, MuBoothX + MuBoothT, halfw, MuCeiling, ref a);
            AddSolid("booth_top", MuBoothX, -MuBoothDoorHalf, MuBoothDoorH, MuBoothX + MuBoothT, MuBoothDoorHalf, MuCeiling, ref a);
            // Fills the booth corner from x 8.45 to the front wall and from y 1.5 to the far wall,
            // 1.05 high.
            AddSolid("console", MuConsoleX0, MuConsoleY0, 0f, MuX1, halfw, MuConsoleTop, ref a);
            // The shelf runs differ: the terminal run is x −3.0 to 3.8, the far run −3.6 to 4.4,
            // both 0.75 deep and 2.75 high, the suit rack height of every hull.
            AddSolid("shelves_T", MuShelfTX0, -halfw, 0f, MuShelfTX1, -halfw + MuShelfD, MuShelfTop, ref a);
            AddSolid("shelves_F", MuShelfFX0, halfw - MuShelfD, 0f, MuShelfFX1, halfw, MuShelfTop, ref a);
            AddSolid("lamps", -7.9f, -0.17f, 3.925f, 8.8f, 0.17f, MuCeiling, ref a);
            return a.s;
        }

        /// <summary>
        /// Per-axis min and max; used to build boxes from corners given in any order.
        /// </summary>
        private static Vec3 Min(Vec3 a, Vec3 b) { return new Vec3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)); }
        private static Vec3 Max(Vec3 a, Vec3 b) { return new Vec3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)); }
    }
}
