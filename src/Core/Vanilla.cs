/*
 * Holds fixed stock-ship numbers and lists of object names as constants and read-only fields, with
 * no logic of its own. SuitRack reads SuitSpacing and SuitRackOffset from here to place suits on
 * the stock hull.
 */
namespace NewShip.Core
{
    // Stock ship data. The room is an inner box, not the full hull.
    public static class Vanilla
    {
        public static readonly Box3 ShipBounds = new Box3(new Vec3(1.49f, 4.17f, -6.36f), new Vec3(23.76f, 10.11f, 12.46f));
        /// <summary>
        /// Y runs from 1.78 to 5.34. Given to Fit.Candidates, x would run from 1.89 in 0.5 steps to
        /// 16.89, giving 31 columns. Z would run from -6.22 to 6.28, giving 26 rows.
        /// </summary>
        public static readonly Box3 InnerRoom  = new Box3(new Vec3(1.44f, 1.78f, -6.67f), new Vec3(17.52f, 5.34f, 7f));

        public const string MonitorWallPath = "ShipModels2b/MonitorWall";
        public const string ConsoleHelmetPath = "ScavengerModelSuitParts/Circle.001";
        public const string InnerRoomBoundsPath = "ShipInnerRoomBoundsTrigger";
        public const string StrictRoomBoundsPath = "ShipStrictInnerRoomBounds";
        public const string ShipBoundsPath = "ShipBoundsTrigger";

        /// <summary>
        /// SuitRack.Offset multiplies this by the suit index, so suit 3 sits 0.54 from the origin
        /// along the rack's forward direction.
        /// </summary>
        public const float SuitSpacing = 0.18f;
        /// <summary>
        /// SuitRack uses this as the rack origin whenever the hull is null or has the Vanilla id.
        /// </summary>
        public static readonly Vec3 SuitRackOffset = new Vec3(-2.45f, 2.75f, -8.41f);
        public static readonly Vec3 OutsideDoorPoint = new Vec3(-8.48f, 0f, -6.69f);
        public static readonly Vec3 MagnetPoint = new Vec3(2.2f, 2.5f, -10f);

        /// <summary>
        /// Each copy with a .001 or (1) suffix is listed as its own entry.
        /// </summary>
        public static readonly string[] HideVisual =
        {
            "ShipInside", "ShipInside.001", "ShipHull", "ShipSupportBeams", "ShipSupportBeams.001",
            "ControlDesk", "ControlDesk.001", "CatwalkShip", "CatwalkRailLining", "CatwalkRailLiningB",
            "CatwalkUnderneathSupports", "ShipRails", "ShipRailPosts", "Railing", "ClimbOntoCatwalkHelper",
            "ThrusterBackLeft", "ThrusterBackRight", "ThrusterFrontLeft", "ThrusterFrontRight",
            "UnderbellyMachineParts", "LadderShort", "LadderShort (1)", "warningStickers", "warningStickers.001", "warningStickers.003",
            "Cube", "Cube.004", "Cube.005", "Cube.006", "Cube.007", "Cube.008",
            "NurbsPath", "NurbsPath.001", "NurbsPath.002", "NurbsPath.004", "BezierCurve",
            "Cylinder.002", "Pipework2.002", "SideMachineryLeft", "SideMachineryRight",
            "WallInsulator", "WallInsulator2", "WallCords", "Plane.001", "MeterBoxDevice.001",
            "DoorGenerator", "VaultDoor", "HangingLamp", "SmallDetails", "ShipBottomColliders",
            "ShipModels2b/AirFilterThing", "ShipModels2b/Light", "ShipModels2b/Light (1)",
            "ShipModels2b/Light (2)", "ShipModels2b/Light (3)", "ShipModels2b/Cube.005 (1)",
            "ShipModels2b/Cube.005 (2)", "ShipModels2b/ShipLightsPost",
            "GiantCylinderMagnet", "StickyNoteItem", "ScavengerModelSuitParts"
        };

        /// <summary>
        /// Every entry here also appears in HideVisual.
        /// </summary>
        public static readonly string[] CollidersOff =
        {
            "ShipInside", "ShipRails", "ShipRailPosts", "Railing", "WallInsulator", "WallInsulator2", "CatwalkShip",
            "ClimbOntoCatwalkHelper", "SideMachineryLeft", "SideMachineryRight", "ControlDesk", "ControlDesk.001",
            "VaultDoor", "ShipModels2b/Cube.005 (2)", "ShipModels2b/ShipLightsPost",
            "GiantCylinderMagnet", "ShipModels2b/AirFilterThing", "StickyNoteItem"
        };

        public static readonly string[] Deactivate =
        {
            "OutsideShipRoom/Ladder",
        };

        /// <summary>
        /// LadderShort (1) is also listed in HideVisual.
        /// </summary>
        public static readonly string[] PorchOff = { "LadderShort (1)" };

        /// <summary>
        /// Cube and ShipBottomColliders appear both here and in HideVisual.
        /// </summary>
        public static readonly string[] KeptOnPurpose =
        {
            "AnimatedShipDoor/HangarDoorLeft (1)", "AnimatedShipDoor/HangarDoorRight (1)", "AnimatedShipDoor/Cube",
            "Cube", "ShipBottomColliders"
        };

        public const float LadderShortY = -2.58f;
        public const float DoorX = -7.3f, DoorWidth = 3.7f, DoorHeight = 3.8f;
    }
}
