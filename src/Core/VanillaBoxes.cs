/*
 * Holds fixed ship geometry as static, read-only tables that other code looks up rather than
 * computes. All maps 16 root object keys to an Obj built from a world-space centre and an array of
 * Part entries, each with a leaf name, a PartKind and a box. Inventory is a flat array of Piece
 * records whose Path is relative to the ship root and which also carries an integer layer. Cameras
 * gives two camera positions with a yaw, and Paths lists hierarchy path strings with no geometry.
 * All boxes come from the private helper B, and every table is built once, during static
 * initialization of the class.
 */
using System.Collections.Generic;

namespace NewShip.Core
{
    /// <summary>
    /// Geometry captured from a pristine vanilla ship (dump/hierarchy.txt). Box min..max per
    /// object, so an exact pre-pass can runtime-disable exactly what the loose pass hid.
    /// </summary>
    public static class VanillaBoxes
    {
        /// <summary>
        /// Packs six floats into a box: the first three become the minimum corner and the last
        /// three the maximum corner, both passed to Box3.FromMinMax. For example, B(5.071f,
        /// -0.053f, -9.924f, 7.357f, 3.337f, -7.946f) gives min (5.071, -0.053, -9.924) and max
        /// (7.357, 3.337, -7.946). No call here swaps or sorts the arguments, so a new entry must
        /// keep every min value at or below its matching max value. Every box in All and Inventory
        /// goes through this helper, so a change here affects every table at once.
        /// </summary>
        private static Box3 B(float x0, float y0, float z0, float x1, float y1, float z1)
            => Box3.FromMinMax(new Vec3(x0, y0, z0), new Vec3(x1, y1, z1));

        /// <summary>The 16 root objects (world-space centre).</summary>
        public static readonly Dictionary<string, Obj> All = new Dictionary<string, Obj>
        {
            ["Terminal"] = new Obj(new Vec3(6.176f, 1.015f, -9.141f), new[]
            {
                new Part("Terminal", PartKind.Mesh, B(5.071f, -0.053f, -9.924f, 7.357f, 3.337f, -7.946f)),
                new Part("Terminal", PartKind.Solid, B(5.101f, -0.053f, -9.924f, 7.286f, 3.337f, -8.398f)),
                new Part("Terminal", PartKind.Solid, B(5.071f, 1.331f, -9.924f, 7.357f, 1.48f, -7.946f)),
                new Part("TerminalScript", PartKind.Interact, B(5.318f, 1.387f, -8.405f, 6.211f, 1.616f, -8.037f)),
                new Part("TerminalScript", PartKind.Interact, B(5.318f, 1.937f, -8.782f, 6.211f, 2.846f, -8.523f)),
                new Part("PlacementCollider", PartKind.Solid, B(5.07f, -0.006f, -9.942f, 7.3f, 3.397f, -8.473f)),
                new Part("ScanNode", PartKind.Solid, B(5.672f, 1.41f, -8.308f, 5.891f, 1.629f, -8.089f)),
                new Part("BezierCurve.001", PartKind.Mesh, B(4.938f, -0.164f, -9.734f, 5.969f, 1.844f, -8.187f)),
                new Part("Terminal.003", PartKind.Mesh, B(5.322f, 1.421f, -8.382f, 6.176f, 1.623f, -8.056f)),
            }),
            ["StartGameLever"] = new Obj(new Vec3(8.564f, 1.479f, -7.077f), new[]
            {
                new Part("StartGameLever", PartKind.Interact, B(8.394f, 1.31f, -7.246f, 8.733f, 1.648f, -6.907f)),
                new Part("ScanNode", PartKind.Solid, B(8.152f, 1.362f, -7.186f, 8.372f, 1.582f, -6.967f)),
                new Part("ScanNode (1)", PartKind.Solid, B(9.108f, 3.346f, -6.807f, 9.328f, 3.565f, -6.587f)),
            }),
            ["HangarDoorLever"] = new Obj(new Vec3(8.587f, 1.396f, -7.175f), new[]
            {
                new Part("HangarDoorLever", PartKind.Mesh, B(8.597f, 1.414f, -7.221f, 8.784f, 1.641f, -7.13f)),
            }),
            ["ControlPanelWTexture"] = new Obj(new Vec3(8.866f, 1.411f, -7.076f), new[]
            {
                new Part("ControlPanelWTexture", PartKind.Mesh, B(8.24f, 1.201f, -7.855f, 9.447f, 1.685f, -6.3f)),
            }),
            ["ClipboardManual"] = new Obj(new Vec3(8.4f, 1.162f, -6.005f), new[]
            {
                new Part("ClipboardManual", PartKind.Solid, B(8.082f, 1.134f, -6.156f, 8.713f, 1.19f, -5.609f)),
                new Part("ScanNode", PartKind.Solid, B(8.207f, 1.043f, -6.06f, 8.512f, 1.28f, -5.755f)),
                new Part("Cube", PartKind.Mesh, B(8.089f, 1.156f, -6.147f, 8.708f, 1.175f, -5.612f)),
            }),
            ["ShipModels2b/MonitorWall"] = new Obj(new Vec3(9.673f, 4.483f, -6.25f), new[]
            {
                new Part("Cube", PartKind.Mesh, B(8.201f, 2.997f, -9.53f, 10.039f, 4.766f, -6.246f)),
                new Part("Cube.001", PartKind.Mesh, B(8.676f, 1.318f, -9.695f, 10.485f, 3.059f, -6.178f)),
                new Part("CameraMonitorSwitchButton", PartKind.Mesh, B(9.344f, 1.976f, -6.334f, 9.417f, 2.067f, -6.244f)),
                new Part("Cube (2)", PartKind.Interact, B(9.345f, 1.924f, -6.407f, 9.43f, 2.11f, -6.172f)),
                new Part("CameraMonitorOnButton", PartKind.Mesh, B(9.331f, 1.791f, -6.333f, 9.405f, 1.882f, -6.243f)),
                new Part("Cube (2)", PartKind.Interact, B(9.333f, 1.747f, -6.411f, 9.418f, 1.914f, -6.18f)),
                new Part("SingleScreen", PartKind.Mesh, B(-5.673f, 2.572f, -9.046f, -4.905f, 3.317f, -8.533f)),
            }),
            ["MagnetLever"] = new Obj(new Vec3(10.499f, 1.614f, -10.033f), new[]
            {
                new Part("MagnetLever", PartKind.Mesh, B(10.186f, 1.239f, -10.344f, 10.816f, 1.989f, -9.729f)),
                new Part("MagnetLever", PartKind.Interact, B(10.25f, 1.239f, -10.344f, 10.816f, 1.989f, -9.83f)),
                new Part("LeverSwitchHandle", PartKind.Mesh, B(10.443f, 1.216f, -10.233f, 10.68f, 1.641f, -10.045f)),
            }),
            ["AnimatedShipDoor/HangarDoorButtonPanel"] = new Obj(new Vec3(-5.548f, 2.188f, -8.823f), new[]
            {
                new Part("HangarDoorButtonPanel", PartKind.Mesh, B(-5.731f, 1.77f, -8.856f, -4.841f, 2.494f, -8.812f)),
                new Part("DoorButtonLight (1)", PartKind.Mesh, B(-5.597f, 2.022f, -8.843f, -5.556f, 2.065f, -8.801f)),
                new Part("DoorButtonLight", PartKind.Mesh, B(-5.597f, 2.231f, -8.843f, -5.556f, 2.274f, -8.801f)),
                new Part("StartButton", PartKind.Mesh, B(-5.525f, 2.183f, -8.835f, -5.38f, 2.328f, -8.781f)),
                new Part("Cube (2)", PartKind.Interact, B(-5.662f, 2.156f, -8.845f, -5.204f, 2.499f, -8.782f)),
                new Part("ScanNode (2)", PartKind.Solid, B(-5.322f, 2.175f, -8.91f, -5.103f, 2.394f, -8.69f)),
                new Part("StopButton", PartKind.Mesh, B(-5.526f, 1.942f, -8.835f, -5.381f, 2.087f, -8.781f)),
                new Part("Cube (3)", PartKind.Interact, B(-5.656f, 1.783f, -8.845f, -5.238f, 2.123f, -8.782f)),
            }),
            ["LightSwitchContainer"] = new Obj(new Vec3(0.994f, 1.417f, -4.236f), new[]
            {
                new Part("PlacementCollider", PartKind.Solid, B(0.854f, 1.227f, -4.266f, 1.134f, 1.607f, -4.206f)),
                new Part("LightSwitch", PartKind.Mesh, B(0.899f, 1.267f, -4.260f, 1.088f, 1.567f, -4.227f)),
                new Part("LightSwitch", PartKind.Interact, B(0.672f, 1.006f, -4.307f, 1.331f, 1.749f, -4.192f)),
                new Part("Switch", PartKind.Mesh, B(0.977f, 1.374f, -4.278f, 1.009f, 1.470f, -4.247f)),
            }),
            ["StorageCloset"] = new Obj(new Vec3(-3.281f, -0.044f, -4.579f), new[]
            {
                new Part("StorageCloset", PartKind.Mesh, B(-5.504f, -0.057f, -5.595f, -3.281f, 2.783f, -4.579f)),
                new Part("PlacementCollider", PartKind.Solid, B(-5.479f, 0.006f, -5.584f, -3.269f, 2.786f, -4.574f)),
                new Part("Cube (1)", PartKind.Interact, B(-5.274f, 1.003f, -5.381f, -3.591f, 1.048f, -4.691f)),
                new Part("Cube", PartKind.Interact, B(-5.274f, 0.306f, -5.543f, -3.591f, 0.351f, -4.643f)),
                new Part("Cube (3)", PartKind.Interact, B(-5.274f, 2.178f, -5.473f, -3.591f, 2.223f, -4.858f)),
                new Part("PlacementBounds", PartKind.Trigger, B(-5.223f, 0.294f, -5.228f, -3.536f, 2.481f, -4.868f)),
                new Part("Cube (2)", PartKind.Interact, B(-5.274f, 1.492f, -5.381f, -3.591f, 1.537f, -4.717f)),
                new Part("Cube.002", PartKind.Mesh, B(-3.511f, 0.116f, -5.854f, -2.587f, 2.651f, -5.559f)),
                new Part("Cube", PartKind.Interact, B(-3.621f, -0.03f, -5.797f, -2.563f, 2.656f, -5.563f)),
                new Part("Cube.000", PartKind.Mesh, B(-6.007f, 0.116f, -6.315f, -5.193f, 2.651f, -5.561f)),
                new Part("Cube", PartKind.Interact, B(-6.016f, -0.03f, -6.287f, -5.145f, 2.656f, -5.496f)),
            }),
            ["FileCabinet"] = new Obj(new Vec3(5.946f, 0.838f, -3.746f), new[]
            {
                new Part("FileCabinet", PartKind.Mesh, B(5.277f, -0.048f, -4.185f, 6.614f, 1.725f, -3.329f)),
                new Part("FileCabinet", PartKind.Solid, B(5.277f, -0.048f, -4.185f, 6.614f, 1.725f, -3.329f)),
                new Part("Cube (2)", PartKind.Solid, B(5.255f, -0.032f, -4.165f, 6.765f, 1.708f, -3.335f)),
            }),
            ["Bunkbeds"] = new Obj(new Vec3(9.048f, 1.461f, -4.769f), new[]
            {
                new Part("Bunkbeds", PartKind.Mesh, B(6.604f, -0.048f, -4.861f, 9.818f, 4.482f, -3.263f)),
                new Part("Collider", PartKind.Solid, B(6.652f, -0.047f, -4.76f, 9.763f, 0.589f, -3.324f)),
                new Part("Collider", PartKind.Solid, B(6.652f, 1.416f, -4.76f, 9.763f, 1.581f, -3.324f)),
                new Part("Collider", PartKind.Solid, B(6.652f, 2.414f, -4.76f, 9.763f, 2.58f, -3.324f)),
                new Part("Collider", PartKind.Solid, B(6.652f, 3.419f, -4.76f, 9.763f, 3.585f, -3.324f)),
                new Part("Collider", PartKind.Solid, B(6.652f, 4.29f, -4.76f, 9.763f, 4.456f, -3.324f)),
                new Part("Collider", PartKind.Solid, B(6.636f, 0.191f, -4.76f, 6.792f, 4.294f, -3.324f)),
                new Part("Collider", PartKind.Solid, B(9.654f, 0.191f, -4.76f, 9.81f, 4.294f, -3.324f)),
                new Part("PlacementCollider", PartKind.Solid, B(6.653f, -0.036f, -4.76f, 9.749f, 4.368f, -3.33f)),
            }),
            ["ShipModels2b/ChargeStation"] = new Obj(new Vec3(1.48f, 2.217f, -8.918f), new[]
            {
                new Part("ChargeStation", PartKind.Mesh, B(1.069f, 1.753f, -9.164f, 1.892f, 2.868f, -8.861f)),
                new Part("Trigger", PartKind.Interact, B(0.961f, 1.637f, -9.17f, 2.034f, 4.293f, -8.84f)),
                new Part("ScanNode (1)", PartKind.Solid, B(1.35f, 2.338f, -9.115f, 1.613f, 2.602f, -8.851f)),
                new Part("ChargeProng1", PartKind.Mesh, B(1.117f, 2.359f, -8.999f, 1.341f, 2.397f, -8.991f)),
                new Part("ChargeProng2", PartKind.Mesh, B(1.622f, 2.359f, -8.999f, 1.846f, 2.397f, -8.991f)),
                new Part("ChargeProng4", PartKind.Mesh, B(1.622f, 2.045f, -8.999f, 1.846f, 2.084f, -8.991f)),
                new Part("ChargeProng3", PartKind.Mesh, B(1.117f, 2.045f, -8.999f, 1.341f, 2.084f, -8.991f)),
                new Part("ChargeInductiveCoil", PartKind.Mesh, B(1.373f, 1.884f, -9.091f, 1.587f, 2.324f, -9.04f)),
            }),
            ["VentEntrance"] = new Obj(new Vec3(1.499f, 0.693f, -9.173f), new[]
            {
                new Part("VentCover", PartKind.Mesh, B(1.037f, 0.444f, -9.169f, 1.968f, 0.949f, -9.106f)),
            }),
            ["ShipModels2b/MonitorWall/SingleScreen"] = new Obj(new Vec3(-4.945f, 3.019f, -8.704f), new[]
            {
                new Part("SingleScreen", PartKind.Mesh, B(-5.673f, 2.572f, -9.046f, -4.905f, 3.317f, -8.533f)),
            }),
            ["ShipElectricLights"] = new Obj(new Vec3(-0.207f, 4.58f, -6.75f), new[]
            {
                new Part("HangingLamp (4)", PartKind.Mesh, B(-5.657f, 3.675f, -6.989f, -5.184f, 4.58f, -6.509f)),
                new Part("HangingLamp (3)", PartKind.Mesh, B(-0.446f, 3.675f, -6.989f, 0.027f, 4.58f, -6.509f)),
                new Part("HangingLamp (2)", PartKind.Mesh, B(7.381f, 4.031f, -7.169f, 7.854f, 4.936f, -6.689f)),
            }),
        };

        /// <summary>
        /// One entry of the Inventory array. Paths are not unique: "Terminal" appears three times
        /// and "Bunkbeds/Collider" seven times, each with its own box, and many paths appear once
        /// as Mesh and once as Solid with the same box. Code that matches pieces must therefore
        /// compare Kind and Box as well as Path, or it must be written to handle every piece that
        /// shares a path. The class is sealed, and all its fields are readonly, so a Piece cannot
        /// be changed after it is built.
        /// </summary>
        public sealed class Piece
        {
            /// <summary>
            /// Slash-separated, relative to the ship root, with no leading slash, and written
            /// exactly as the hierarchy names it, including spaces and suffixes such as " (1)" or
            /// ".001". These are full paths, while Part names in All are leaf names only: the same
            /// trigger is "TerminalScript" in All but "Terminal/TerminalTrigger/TerminalScript"
            /// here. The constructor does no checks, so null or empty paths are accepted.
            /// </summary>
            public readonly string Path;   // relative to the ship root, e.g. "Cube" or "SmallDetails/BatterySingle"
            /// <summary>
            /// The same geometry can have a different kind in the two tables. The terminal trigger
            /// boxes are PartKind.Interact in All but PartKind.Solid here, so a filter on Kind must
            /// be written for the table it reads.
            /// </summary>
            public readonly PartKind Kind;
            /// <summary>
            /// Kept as the plain integer from the data, with no range check. Values in the table
            /// include 0, 6, 8, 9, 11, 22, 24, 26, 27, 28 and 29, and a piece with the same path
            /// can use a different layer per kind, as with "Terminal" at 29 and its children at 0,
            /// 9, 22 or 26.
            /// </summary>
            public readonly int Layer;
            /// <summary>
            /// Some boxes have zero size: the warningStickers entries use the same point for min
            /// and max. A test that needs a non-empty volume will treat those entries as empty.
            /// </summary>
            public readonly Box3 Box;      // clean vanilla baked box (restored before runtime-disabling it)
            /// <summary>
            /// Takes all four values as given and does nothing else. It does not check the path for
            /// null, does not compare the kind with the layer, and does not look up the path in
            /// Paths, so a Piece may refer to a path that is not listed there.
            /// </summary>
            public Piece(string path, PartKind kind, int layer, Box3 box)
            {
                // The four fields are set only here, and because they are readonly, the
                // constructor is the one place that can set them.
                Path = path; Kind = kind; Layer = layer; Box = box;
            }
        }

        /// <summary>Every part of the inventory set-pieces, from the SAME hierarchy dump — one source.</summary>
        public static readonly Piece[] Inventory = new[]
        {
            new Piece("PlacementBlockers/PlacementBlocker (5)", PartKind.Solid, 27, B(1.145f, 1.824f, -9.206f, 1.865f, 2.656f, -9.070f)),
            new Piece("PlacementBlockers/PlacementBlocker (4)", PartKind.Solid, 27, B(8.765f, 1.243f, -9.990f, 9.839f, 4.337f, -9.087f)),
            new Piece("PlacementBlockers/PlacementBlocker (6)", PartKind.Solid, 27, B(0.808f, 3.223f, -4.356f, 1.337f, 4.048f, -4.222f)),
            new Piece("PlacementBlockers/PlacementBlocker (1)", PartKind.Solid, 27, B(-6.174f, 3.180f, -4.428f, -5.530f, 4.090f, -3.682f)),
            new Piece("PlacementBlockers/PlacementBlocker (3)", PartKind.Solid, 27, B(-6.483f, -0.057f, -9.032f, -5.333f, 0.667f, -8.367f)),
            new Piece("PlacementBlockers/PlacementBlocker", PartKind.Solid, 27, B(-7.525f, -0.5f, -8.79f, -6.759f, 4.518f, -4.474f)),
            new Piece("PlacementBlockers/PlacementBlocker (2)", PartKind.Solid, 27, B(-5.675f, 1.8f, -9.07f, -4.895f, 3.337f, -8.733f)),
            new Piece("Cube", PartKind.Solid, 11, B(-7.840f, -1.730f, -8.578f, 7.825f, -1.203f, -8.137f)),
            new Piece("AnimatedShipDoor/HangarDoorLeft (1)", PartKind.Mesh, 8, B(-7.113f, -0.009f, -8.551f, -6.795f, 4.053f, -6.270f)),
            new Piece("AnimatedShipDoor/HangarDoorLeft (1)", PartKind.Solid, 8, B(-7.113f, -0.009f, -8.551f, -6.795f, 4.053f, -6.27f)),
            new Piece("AnimatedShipDoor/Cube", PartKind.Solid, 0, B(-7.192f, 0.032f, -8.461f, -6.86f, 3.797f, -4.77f)),
            new Piece("AnimatedShipDoor/HangarDoorRight (1)", PartKind.Mesh, 8, B(-7.113f, -0.009f, -7.006f, -6.795f, 4.053f, -4.732f)),
            new Piece("AnimatedShipDoor/HangarDoorRight (1)", PartKind.Solid, 8, B(-7.113f, -0.009f, -7.006f, -6.795f, 4.053f, -4.732f)),
            new Piece("AnimatedShipDoor/HangarDoorButtonPanel", PartKind.Mesh, 0, B(-5.731f, 1.77f, -8.856f, -4.841f, 2.494f, -8.812f)),
            new Piece("AnimatedShipDoor/HangarDoorButtonPanel/ButtonLights/DoorButtonLight (1)", PartKind.Mesh, 0, B(-5.597f, 2.022f, -8.843f, -5.556f, 2.065f, -8.801f)),
            new Piece("AnimatedShipDoor/HangarDoorButtonPanel/ButtonLights/DoorButtonLight", PartKind.Mesh, 0, B(-5.597f, 2.231f, -8.843f, -5.556f, 2.274f, -8.801f)),
            new Piece("AnimatedShipDoor/HangarDoorButtonPanel/StartButton", PartKind.Mesh, 0, B(-5.525f, 2.183f, -8.835f, -5.38f, 2.328f, -8.781f)),
            new Piece("AnimatedShipDoor/HangarDoorButtonPanel/StartButton/Cube (2)", PartKind.Solid, 9, B(-5.662f, 2.156f, -8.845f, -5.204f, 2.499f, -8.782f)),
            new Piece("AnimatedShipDoor/HangarDoorButtonPanel/ScanNode (2)", PartKind.Solid, 22, B(-5.322f, 2.175f, -8.91f, -5.103f, 2.394f, -8.69f)),
            new Piece("AnimatedShipDoor/HangarDoorButtonPanel/StopButton", PartKind.Mesh, 0, B(-5.526f, 1.942f, -8.835f, -5.381f, 2.087f, -8.781f)),
            new Piece("AnimatedShipDoor/HangarDoorButtonPanel/StopButton/Cube (3)", PartKind.Solid, 9, B(-5.656f, 1.783f, -8.845f, -5.238f, 2.123f, -8.782f)),
            new Piece("LightSwitchContainer/PlacementCollider", PartKind.Solid, 26, B(0.854f, 1.227f, -4.266f, 1.134f, 1.607f, -4.206f)),
            new Piece("LightSwitchContainer/LightSwitch", PartKind.Mesh, 9, B(0.899f, 1.267f, -4.260f, 1.088f, 1.567f, -4.227f)),
            new Piece("LightSwitchContainer/LightSwitch", PartKind.Solid, 9, B(0.672f, 1.006f, -4.307f, 1.331f, 1.749f, -4.192f)),
            new Piece("LightSwitchContainer/LightSwitch/Switch", PartKind.Mesh, 0, B(0.977f, 1.374f, -4.278f, 1.009f, 1.470f, -4.247f)),
            new Piece("MagnetLever", PartKind.Mesh, 9, B(10.186f, 1.239f, -10.344f, 10.816f, 1.989f, -9.729f)),
            new Piece("MagnetLever", PartKind.Solid, 9, B(10.25f, 1.239f, -10.344f, 10.816f, 1.989f, -9.83f)),
            new Piece("MagnetLever/LeverSwitchHandle", PartKind.Mesh, 0, B(10.443f, 1.216f, -10.233f, 10.68f, 1.641f, -10.045f)),
            new Piece("Railing/Cube (11)", PartKind.Solid, 28, B(9.384f, -0.045f, -12.571f, 10.631f, 1.324f, -10.510f)),
            new Piece("Railing/Cube (7)", PartKind.Solid, 28, B(6.87f, -0.045f, -0.679f, 10.33f, 1.324f, -0.555f)),
            new Piece("Railing/Cube (1)", PartKind.Solid, 28, B(-10.246f, -0.045f, -11.181f, -7.074f, 1.324f, -11.057f)),
            new Piece("Railing/Cube (3)", PartKind.Solid, 28, B(-5.322f, -0.045f, -11.161f, -5.198f, 1.324f, -9.635f)),
            new Piece("Railing/Cube (6)", PartKind.Solid, 28, B(3.743f, -0.045f, -0.679f, 5.564f, 1.324f, -0.555f)),
            new Piece("Railing/Cube (8)", PartKind.Solid, 28, B(10.379f, -0.045f, -2.533f, 13.082f, 1.324f, -0.613f)),
            new Piece("Railing/Cube (10)", PartKind.Solid, 28, B(10.568f, -0.045f, -12.537f, 13.084f, 1.324f, -10.824f)),
            new Piece("Railing/Cube (9)", PartKind.Solid, 28, B(12.968f, -0.045f, -10.8f, 13.092f, 1.324f, -2.453f)),
            new Piece("Railing/Cube", PartKind.Solid, 28, B(-10.293f, -0.045f, -11.127f, -10.132f, 1.324f, -1.85f)),
            new Piece("Railing/Cube (2)", PartKind.Solid, 28, B(-6.137f, -0.045f, -11.181f, -5.194f, 1.324f, -11.057f)),
            new Piece("Railing/Cube (4)", PartKind.Solid, 28, B(-10.213f, -0.045f, -1.822f, 1.405f, 1.324f, -1.698f)),
            new Piece("Railing/Cube (5)", PartKind.Solid, 28, B(1.286f, -0.045f, -1.811f, 3.798f, 1.324f, -0.563f)),
            new Piece("Cameras/ShipCamera/VolumeMain (1)", PartKind.Solid, 8, B(7.477f, 3.625f, -8.975f, 9.205f, 5.035f, -7.373f)),
            new Piece("Cameras/FrontDoorSecurityCam", PartKind.Mesh, 0, B(-7.995f, 3.949f, -4.464f, -7.347f, 4.548f, -3.825f)),
            new Piece("Cameras/FrontDoorSecurityCam/SecurityCamera/VolumeMain (1)", PartKind.Solid, 8, B(-8.261f, 4.000f, -4.717f, -7.481f, 4.629f, -3.947f)),
            new Piece("WallInsulator2", PartKind.Solid, 8, B(-7.274f, 0.057f, -9.570f, 2.055f, 4.441f, -9.145f)),
            new Piece("StartGameLever", PartKind.Solid, 9, B(8.394f, 1.31f, -7.246f, 8.733f, 1.648f, -6.907f)),
            new Piece("StartGameLever/ScanNode", PartKind.Solid, 22, B(8.152f, 1.362f, -7.186f, 8.372f, 1.582f, -6.967f)),
            new Piece("StartGameLever/ScanNode (1)", PartKind.Solid, 22, B(9.108f, 3.346f, -6.807f, 9.328f, 3.565f, -6.587f)),
            new Piece("SmallDetails/BatterySingle (1)", PartKind.Mesh, 0, B(9.058f, 1.319f, -9.081f, 9.188f, 1.361f, -9.037f)),
            new Piece("SmallDetails/BatterySingle (2)", PartKind.Mesh, 0, B(8.969f, 1.324f, -8.785f, 9.094f, 1.37f, -8.665f)),
            new Piece("SmallDetails/Cameras/TinyCamera (1)", PartKind.Mesh, 0, B(-6.526f, 3.813f, -4.877f, -6.408f, 3.957f, -4.733f)),
            new Piece("SmallDetails/Cameras/TinyCamera", PartKind.Mesh, 0, B(8.205f, 4.435f, -8.265f, 8.415f, 4.609f, -8.055f)),
            new Piece("SmallDetails/BatteryPack", PartKind.Mesh, 0, B(9.011f, 1.301f, -8.743f, 9.387f, 1.346f, -8.353f)),
            new Piece("SmallDetails/BatterySingle", PartKind.Mesh, 0, B(8.862f, 1.318f, -8.819f, 9.002f, 1.376f, -8.697f)),
            new Piece("WallInsulator", PartKind.Solid, 8, B(-7.274f, 0.057f, -4.204f, 2.055f, 4.441f, -3.764f)),
            new Piece("OutsideShipRoom/Ladder", PartKind.Mesh, 0, B(-2.318f, -0.146f, -3.647f, -1.384f, 5.104f, -3.402f)),
            new Piece("OutsideShipRoom/Ladder/LadderTrigger", PartKind.Solid, 9, B(-2.292f, -0.16f, -3.642f, -1.42f, 5.747f, -3.44f)),
            new Piece("ShipBottomColliders/Cube (1)", PartKind.Solid, 11, B(-7.840f, -1.699f, -5.221f, 7.825f, -1.183f, -4.779f)),
            new Piece("ShipBottomColliders/Cube (3)", PartKind.Solid, 11, B(4.786f, -2.346f, -8.222f, 5.454f, -1.183f, -4.779f)),
            new Piece("ShipBottomColliders/Cube (7)", PartKind.Solid, 11, B(6.243f, -4.039f, -4.682f, 8.017f, -0.55f, -1.3f)),
            new Piece("ShipBottomColliders/Cube (6)", PartKind.Solid, 11, B(-3.187f, -4.039f, -5.307f, -1.413f, -0.55f, -1.925f)),
            new Piece("ShipBottomColliders/Cube (8)", PartKind.Solid, 11, B(-6.436f, -2.005f, -3.601f, -4.441f, -0.744f, -1.605f)),
            new Piece("ShipBottomColliders/Cube (5)", PartKind.Solid, 11, B(-3.187f, -4.039f, -11.092f, -1.413f, -0.55f, -7.71f)),
            new Piece("ShipBottomColliders/Cube (4)", PartKind.Solid, 11, B(6.549f, -3.991f, -11.727f, 8.324f, -0.502f, -8.345f)),
            new Piece("ShipElectricLights/HangingLamp (4)", PartKind.Mesh, 0, B(-5.657f, 3.675f, -6.989f, -5.184f, 4.58f, -6.509f)),
            new Piece("ShipElectricLights/HangingLamp (3)", PartKind.Mesh, 0, B(-0.446f, 3.675f, -6.989f, 0.027f, 4.58f, -6.509f)),
            new Piece("ShipElectricLights/HangingLamp (2)", PartKind.Mesh, 0, B(7.381f, 4.031f, -7.169f, 7.854f, 4.936f, -6.689f)),
            new Piece("SideMachineryRight", PartKind.Mesh, 8, B(-6.246f, -0.075f, -3.966f, -2.809f, 3.022f, -3.291f)),
            new Piece("SideMachineryRight", PartKind.Solid, 8, B(-6.246f, -0.075f, -3.966f, -2.809f, 3.022f, -3.291f)),
            new Piece("ShipModels2b/Light (2)", PartKind.Mesh, 24, B(-5.003f, 4.022f, -4.412f, -4.322f, 4.399f, -4.165f)),
            new Piece("ShipModels2b/Cube.005 (2)", PartKind.Mesh, 0, B(0.798f, 3.228f, -4.391f, 1.353f, 3.964f, -4.177f)),
            new Piece("ShipModels2b/Cube.005 (2)/Cube", PartKind.Solid, 9, B(0.789f, 3.218f, -4.395f, 1.376f, 3.941f, -4.177f)),
            new Piece("ShipModels2b/ShipLightsPost/Cube.004", PartKind.Mesh, 0, B(-1.336f, 6.964f, -6.104f, -0.436f, 8.431f, -5.181f)),
            new Piece("ShipModels2b/ShipLightsPost/Cube.002", PartKind.Mesh, 0, B(-1.177f, 6.063f, -7.182f, 0.162f, 10.599f, -5.961f)),
            new Piece("ShipModels2b/ShipLightsPost/Cube.002", PartKind.Solid, 0, B(-1.034f, 6.063f, -7.051f, -0.115f, 10.599f, -6.148f)),
            new Piece("ShipModels2b/ShipLightsPost/Floodlight1", PartKind.Mesh, 0, B(-1.517f, 10.419f, -7.976f, -0.125f, 11.544f, -6.550f)),
            new Piece("ShipModels2b/ShipLightsPost/Floodlight2", PartKind.Mesh, 0, B(-1.546f, 10.439f, -6.629f, -0.119f, 11.564f, -5.254f)),
            new Piece("ShipModels2b/ShipLightsPost/Cube.006", PartKind.Mesh, 0, B(-0.63f, 10.506f, -7.116f, -0.489f, 10.902f, -6.064f)),
            new Piece("ShipModels2b/ShipLightsPost/Cube.003", PartKind.Mesh, 0, B(-0.766f, 6.969f, -8.013f, 0.202f, 8.446f, -7.076f)),
            new Piece("ShipModels2b/Light (1)", PartKind.Mesh, 24, B(-5.002f, 4.022f, -9.17f, -4.322f, 4.399f, -8.923f)),
            new Piece("ShipModels2b/Light", PartKind.Mesh, 24, B(2.812f, 3.902f, -4.243f, 3.535f, 4.279f, -3.765f)),
            new Piece("ShipModels2b/Light (3)", PartKind.Mesh, 24, B(2.805f, 3.902f, -9.574f, 3.528f, 4.279f, -9.097f)),
            new Piece("ShipModels2b/Cube.005 (1)", PartKind.Mesh, 0, B(-6.108f, 3.225f, -4.389f, -5.553f, 3.961f, -4.175f)),
            new Piece("ShipModels2b/MonitorWall/Cube", PartKind.Mesh, 0, B(8.201f, 2.997f, -9.53f, 10.039f, 4.766f, -6.246f)),
            new Piece("ShipModels2b/MonitorWall/Cube", PartKind.Solid, 0, B(8.201f, 2.997f, -9.53f, 10.039f, 4.766f, -6.246f)),
            new Piece("ShipModels2b/MonitorWall/Cube.001", PartKind.Mesh, 0, B(8.676f, 1.318f, -9.695f, 10.485f, 3.059f, -6.178f)),
            new Piece("ShipModels2b/MonitorWall/Cube.001", PartKind.Solid, 0, B(8.676f, 1.318f, -9.695f, 10.485f, 3.059f, -6.178f)),
            new Piece("ShipModels2b/MonitorWall/Cube.001/CameraMonitorSwitchButton", PartKind.Mesh, 0, B(9.344f, 1.976f, -6.334f, 9.417f, 2.067f, -6.244f)),
            new Piece("ShipModels2b/MonitorWall/Cube.001/CameraMonitorSwitchButton/Cube (2)", PartKind.Solid, 9, B(9.345f, 1.924f, -6.407f, 9.43f, 2.11f, -6.172f)),
            new Piece("ShipModels2b/MonitorWall/Cube.001/CameraMonitorOnButton", PartKind.Mesh, 0, B(9.331f, 1.791f, -6.333f, 9.405f, 1.882f, -6.243f)),
            new Piece("ShipModels2b/MonitorWall/Cube.001/CameraMonitorOnButton/Cube (2)", PartKind.Solid, 9, B(9.333f, 1.747f, -6.411f, 9.418f, 1.914f, -6.18f)),
            new Piece("ShipModels2b/MonitorWall/SingleScreen", PartKind.Mesh, 0, B(-5.673f, 2.572f, -9.046f, -4.905f, 3.317f, -8.533f)),
            new Piece("ShipModels2b/AirFilterThing", PartKind.Mesh, 0, B(7.414f, 1.967f, -10.068f, 8.461f, 4.030f, -8.996f)),
            new Piece("ShipModels2b/AirFilterThing", PartKind.Solid, 0, B(7.414f, 1.967f, -10.068f, 8.461f, 4.030f, -8.996f)),
            new Piece("ShipModels2b/ChargeStation", PartKind.Mesh, 0, B(1.069f, 1.753f, -9.164f, 1.892f, 2.868f, -8.861f)),
            new Piece("ShipModels2b/ChargeStation/ChargeStationTrigger/Trigger", PartKind.Solid, 9, B(0.961f, 1.637f, -9.17f, 2.034f, 4.293f, -8.84f)),
            new Piece("ShipModels2b/ChargeStation/ScanNode (1)", PartKind.Solid, 22, B(1.35f, 2.338f, -9.115f, 1.613f, 2.602f, -8.851f)),
            new Piece("ShipModels2b/ChargeStation/ChargeProng1", PartKind.Mesh, 0, B(1.117f, 2.359f, -8.999f, 1.341f, 2.397f, -8.991f)),
            new Piece("ShipModels2b/ChargeStation/ChargeProng2", PartKind.Mesh, 0, B(1.622f, 2.359f, -8.999f, 1.846f, 2.397f, -8.991f)),
            new Piece("ShipModels2b/ChargeStation/ChargeProng4", PartKind.Mesh, 0, B(1.622f, 2.045f, -8.999f, 1.846f, 2.084f, -8.991f)),
            new Piece("ShipModels2b/ChargeStation/ChargeProng3", PartKind.Mesh, 0, B(1.117f, 2.045f, -8.999f, 1.341f, 2.084f, -8.991f)),
            new Piece("ShipModels2b/ChargeStation/ChargeInductiveCoil", PartKind.Mesh, 0, B(1.373f, 1.884f, -9.091f, 1.587f, 2.324f, -9.04f)),
            new Piece("ShipSupportBeams", PartKind.Mesh, 0, B(-10.106f, -3.204f, -9.237f, 2.213f, 1.172f, -4.253f)),
            new Piece("ControlDesk", PartKind.Mesh, 8, B(8.161f, -0.096f, -7.904f, 9.909f, 1.479f, -5.147f)),
            new Piece("ControlDesk", PartKind.Solid, 8, B(8.161f, -0.096f, -7.904f, 9.909f, 1.479f, -5.147f)),
            new Piece("NurbsPath.002", PartKind.Mesh, 0, B(-2.710f, -0.049f, -8.750f, -0.166f, 2.840f, -8.018f)),
            new Piece("CatwalkRailLining", PartKind.Mesh, 0, B(-10.156f, -0.545f, -12.503f, 13.057f, -0.244f, -0.633f)),
            new Piece("LadderShort (1)", PartKind.Mesh, 0, B(-7.066f, -1.602f, -11.222f, -6.132f, 0.754f, -10.977f)),
            new Piece("LadderShort (1)/LadderTrigger", PartKind.Solid, 9, B(-7.030f, -1.412f, -11.184f, -6.158f, 0.124f, -10.982f)),
            new Piece("Cube.008", PartKind.Mesh, 0, B(9.197f, -0.1f, -8.769f, 11.638f, 5.297f, -6.854f)),
            new Piece("warningStickers.003", PartKind.Mesh, 0, B(2.653f, -0.19f, 2.148f, 2.653f, -0.19f, 2.148f)),
            new Piece("Plane.001", PartKind.Mesh, 0, B(1.355f, 1.773f, -9.969f, 9.052f, 3.16f, -3.322f)),
            new Piece("LadderShort", PartKind.Mesh, 0, B(5.762f, -1.602f, -0.726f, 6.696f, 0.754f, -0.481f)),
            new Piece("LadderShort/LadderTrigger", PartKind.Solid, 9, B(5.788f, -1.412f, -0.721f, 6.66f, 0.124f, -0.519f)),
            new Piece("ClipboardManual", PartKind.Solid, 6, B(8.082f, 1.134f, -6.156f, 8.713f, 1.19f, -5.609f)),
            new Piece("ClipboardManual/ScanNode", PartKind.Solid, 22, B(8.207f, 1.043f, -6.06f, 8.512f, 1.28f, -5.755f)),
            new Piece("ClipboardManual/Cube", PartKind.Mesh, 6, B(8.089f, 1.156f, -6.147f, 8.708f, 1.175f, -5.612f)),
            new Piece("CatwalkShip", PartKind.Mesh, 0, B(-10.303f, -0.232f, -12.681f, 13.144f, -0.069f, -0.48f)),
            new Piece("CatwalkShip", PartKind.Solid, 0, B(-10.303f, -0.232f, -12.681f, 13.144f, -0.069f, -0.48f)),
            new Piece("StorageCloset", PartKind.Mesh, 8, B(-5.504f, -0.057f, -5.595f, -3.281f, 2.783f, -4.579f)),
            new Piece("StorageCloset", PartKind.Solid, 8, B(-5.504f, -0.057f, -5.595f, -3.281f, 2.783f, -4.579f)),
            new Piece("StorageCloset/PlacementCollider", PartKind.Solid, 26, B(-5.479f, 0.006f, -5.584f, -3.269f, 2.786f, -4.574f)),
            new Piece("StorageCloset/Cube.002", PartKind.Mesh, 9, B(-3.511f, 0.116f, -5.854f, -2.587f, 2.651f, -5.559f)),
            new Piece("StorageCloset/Cube.002/Cube", PartKind.Solid, 9, B(-3.621f, -0.03f, -5.797f, -2.563f, 2.656f, -5.563f)),
            new Piece("StorageCloset/Cube.000", PartKind.Mesh, 0, B(-6.007f, 0.116f, -6.315f, -5.193f, 2.651f, -5.561f)),
            new Piece("StorageCloset/Cube.000/Cube", PartKind.Solid, 9, B(-6.016f, -0.03f, -6.287f, -5.145f, 2.656f, -5.496f)),
            new Piece("CatwalkRailLiningB", PartKind.Mesh, 0, B(-10.156f, -0.158f, -12.526f, 13.057f, 0.057f, -0.633f)),
            new Piece("ThrusterBackLeft", PartKind.Mesh, 0, B(6.044f, -3.960f, -12.039f, 8.605f, 0.975f, -7.214f)),
            new Piece("MeterBoxDevice.001", PartKind.Mesh, 0, B(-4.615f, 0.783f, -3.896f, -4.207f, 1.526f, -3.204f)),
            new Piece("BezierCurve", PartKind.Mesh, 0, B(-5.277f, -0.017f, -8.729f, -1.139f, 0.558f, -4.658f)),
            new Piece("VentEntrance/Hinge/VentCover", PartKind.Mesh, 0, B(1.037f, 0.444f, -9.169f, 1.968f, 0.949f, -9.106f)),
            new Piece("CatwalkUnderneathSupports", PartKind.Mesh, 0, B(-10.1f, -0.193f, -11.857f, 12.45f, -0.125f, -0.714f)),
            new Piece("Cube.005", PartKind.Mesh, 0, B(-0.287f, -0.026f, -5.733f, 1.628f, 5.347f, -3.292f)),
            new Piece("ScavengerModelSuitParts/Circle.001", PartKind.Mesh, 0, B(8.87f, 1.001f, -6.344f, 9.858f, 1.749f, -5.387f)),
            new Piece("ScavengerModelSuitParts/Circle.002", PartKind.Mesh, 0, B(4.305f, -0.135f, -3.997f, 5.124f, 1.003f, -3.088f)),
            new Piece("ScavengerModelSuitParts/Circle.004", PartKind.Mesh, 0, B(-2.254f, -0.057f, -8.688f, -1.447f, 0.184f, -8.133f)),
            new Piece("ControlPanelWTexture", PartKind.Mesh, 8, B(8.240f, 1.201f, -7.855f, 9.447f, 1.685f, -6.300f)),
            new Piece("FileCabinet", PartKind.Mesh, 8, B(5.277f, -0.048f, -4.185f, 6.614f, 1.725f, -3.329f)),
            new Piece("FileCabinet", PartKind.Solid, 8, B(5.277f, -0.048f, -4.185f, 6.614f, 1.725f, -3.329f)),
            new Piece("FileCabinet/Cube (2)", PartKind.Solid, 26, B(5.255f, -0.032f, -4.165f, 6.765f, 1.708f, -3.335f)),
            new Piece("ShipSupportBeams.001", PartKind.Mesh, 0, B(-4.609f, -3.744f, -9.118f, 7.876f, 0.599f, -4.242f)),
            new Piece("Cube.004", PartKind.Mesh, 0, B(-6.372f, -2.17f, -5.512f, -4.548f, 0.712f, -1.385f)),
            new Piece("NurbsPath", PartKind.Mesh, 0, B(-6.954f, 0.197f, -9.025f, -6.388f, 1.868f, -8.299f)),
            new Piece("Terminal", PartKind.Mesh, 29, B(5.071f, -0.053f, -9.924f, 7.357f, 3.337f, -7.946f)),
            new Piece("Terminal", PartKind.Solid, 29, B(5.101f, -0.053f, -9.924f, 7.286f, 3.337f, -8.398f)),
            new Piece("Terminal", PartKind.Solid, 29, B(5.071f, 1.331f, -9.924f, 7.357f, 1.48f, -7.946f)),
            new Piece("Terminal/TerminalTrigger/TerminalScript", PartKind.Solid, 9, B(5.318f, 1.387f, -8.405f, 6.211f, 1.616f, -8.037f)),
            new Piece("Terminal/TerminalTrigger/TerminalScript", PartKind.Solid, 9, B(5.318f, 1.937f, -8.782f, 6.211f, 2.846f, -8.523f)),
            new Piece("Terminal/PlacementCollider", PartKind.Solid, 26, B(5.07f, -0.006f, -9.942f, 7.3f, 3.397f, -8.473f)),
            new Piece("Terminal/ScanNode", PartKind.Solid, 22, B(5.672f, 1.41f, -8.308f, 5.891f, 1.629f, -8.089f)),
            new Piece("Terminal/BezierCurve.001", PartKind.Mesh, 0, B(4.938f, -0.164f, -9.734f, 5.969f, 1.844f, -8.187f)),
            new Piece("Terminal/Terminal.003", PartKind.Mesh, 0, B(5.322f, 1.421f, -8.382f, 6.176f, 1.623f, -8.056f)),
            new Piece("WallCords", PartKind.Mesh, 0, B(8.723f, 0.935f, -10.379f, 10.142f, 4.286f, -8.816f)),
            new Piece("ShipRailPosts", PartKind.Mesh, 0, B(-10.246f, -0.458f, -12.075f, 13.142f, 1.410f, -0.541f)),
            new Piece("NurbsPath.001", PartKind.Mesh, 0, B(-7.127f, -1.452f, -10.134f, 9.093f, -0.201f, -2.573f)),
            new Piece("ThrusterBackRight", PartKind.Mesh, 0, B(5.077f, -4.012f, -6.91f, 10.161f, 3.731f, 0.838f)),
            new Piece("ShipInside", PartKind.Mesh, 8, B(-7.519f, -1.71f, -10.556f, 11.313f, 6.931f, -2.741f)),
            new Piece("ShipInside", PartKind.Solid, 8, B(-7.519f, -1.71f, -10.556f, 11.313f, 6.931f, -2.741f)),
            new Piece("Cube.007", PartKind.Mesh, 0, B(9.197f, -0.1f, -9.127f, 11.638f, 5.297f, -7.212f)),
            new Piece("ThrusterFrontLeft", PartKind.Mesh, 0, B(-3.534f, -3.96f, -11.235f, -0.973f, 0.975f, -6.41f)),
            new Piece("SideMachineryLeft", PartKind.Mesh, 0, B(-2.52f, -1.523f, -10.24f, 6.752f, 2.22f, -8.25f)),
            new Piece("SideMachineryLeft", PartKind.Solid, 0, B(-2.52f, -0.197f, -10.24f, 0.914f, 2.22f, -9.68f)),
            new Piece("ThrusterFrontRight", PartKind.Mesh, 0, B(-3.261f, -3.96f, -6.556f, -0.7f, 0.975f, -1.731f)),
            new Piece("ShipInside.001", PartKind.Mesh, 0, B(-7.645f, -0.089f, -8.876f, -7.240f, 4.102f, -4.391f)),
            new Piece("Cube.006", PartKind.Mesh, 0, B(-0.59f, -0.026f, -5.733f, 1.326f, 5.347f, -3.292f)),
            new Piece("GiantCylinderMagnet", PartKind.Mesh, 0, B(1.179f, 1.469f, -10.170f, 3.161f, 3.451f, -9.448f)),
            new Piece("GiantCylinderMagnet", PartKind.Solid, 0, B(1.179f, 1.469f, -10.17f, 3.161f, 3.451f, -9.448f)),
            new Piece("GiantCylinderMagnet/UMagnet", PartKind.Mesh, 8, B(1.939f, 1.657f, -11.007f, 2.341f, 3.283f, -9.989f)),
            new Piece("GiantCylinderMagnet/UMagnet", PartKind.Solid, 8, B(1.939f, 1.657f, -10.838f, 2.341f, 3.283f, -9.989f)),
            new Piece("UnderbellyMachineParts", PartKind.Mesh, 0, B(2.252f, -0.924f, -7.994f, 5.794f, -0.43f, -5.811f)),
            new Piece("Pipework2.002", PartKind.Mesh, 0, B(-0.544f, -0.007f, -10.207f, 0.679f, 0.371f, -9.679f)),
            new Piece("warningStickers.001", PartKind.Mesh, 0, B(3.717f, -0.190f, 2.631f, 3.717f, -0.190f, 2.631f)),
            new Piece("ShipRails", PartKind.Mesh, 8, B(-10.23f, 0.139f, -12.419f, 13.133f, 1.48f, -0.519f)),
            new Piece("ShipRails", PartKind.Solid, 8, B(-10.23f, 0.139f, -12.419f, 13.133f, 1.48f, -0.519f)),
            new Piece("Bunkbeds", PartKind.Mesh, 0, B(6.604f, -0.048f, -4.861f, 9.818f, 4.482f, -3.263f)),
            new Piece("Bunkbeds/Collider", PartKind.Solid, 11, B(6.652f, -0.047f, -4.76f, 9.763f, 0.589f, -3.324f)),
            new Piece("Bunkbeds/Collider", PartKind.Solid, 11, B(6.652f, 1.416f, -4.76f, 9.763f, 1.581f, -3.324f)),
            new Piece("Bunkbeds/Collider", PartKind.Solid, 11, B(6.652f, 2.414f, -4.76f, 9.763f, 2.58f, -3.324f)),
            new Piece("Bunkbeds/Collider", PartKind.Solid, 11, B(6.652f, 3.419f, -4.76f, 9.763f, 3.585f, -3.324f)),
            new Piece("Bunkbeds/Collider", PartKind.Solid, 11, B(6.652f, 4.29f, -4.76f, 9.763f, 4.456f, -3.324f)),
            new Piece("Bunkbeds/Collider", PartKind.Solid, 11, B(6.636f, 0.191f, -4.76f, 6.792f, 4.294f, -3.324f)),
            new Piece("Bunkbeds/Collider", PartKind.Solid, 11, B(9.654f, 0.191f, -4.76f, 9.81f, 4.294f, -3.324f)),
            new Piece("Bunkbeds/PlacementCollider", PartKind.Solid, 26, B(6.653f, -0.036f, -4.76f, 9.749f, 4.368f, -3.33f)),
            new Piece("HangarDoorLever", PartKind.Mesh, 0, B(8.597f, 1.414f, -7.221f, 8.784f, 1.641f, -7.13f)),
            new Piece("ControlDesk.001", PartKind.Mesh, 8, B(8.82f, -0.077f, -9.975f, 9.705f, 1.312f, -7.809f)),
            new Piece("ControlDesk.001", PartKind.Solid, 8, B(8.82f, -0.077f, -9.975f, 9.705f, 1.312f, -7.809f)),
            new Piece("StickyNoteItem", PartKind.Mesh, 6, B(7.394f, 1.854f, -10.002f, 7.639f, 2.12f, -9.891f)),
            new Piece("StickyNoteItem", PartKind.Solid, 6, B(7.394f, 1.854f, -10.002f, 7.639f, 2.12f, -9.891f)),
            new Piece("DoorGenerator", PartKind.Mesh, 0, B(-6.495f, -0.048f, -8.878f, -5.222f, 0.806f, -8.195f)),
        };

        /// <summary>The two vanilla EyeOfShip cameras, by world obj path (root cameraRender).</summary>
        public static readonly Dictionary<string, (Vec3 Pos, float YawDeg)> Cameras = new Dictionary<string, (Vec3, float)>
        {
            // Each value is a tuple of a world position and a yaw. The dictionary is declared with
            // an unnamed (Vec3, float) type, but the field type names the elements Pos and YawDeg,
            // and because tuple element names exist only at compile time, callers read entry.Pos
            // and entry.YawDeg. Both keys also appear in Paths. Both yaws fall between -180 and
            // 180 (-147.36 and 137.70), so code that compares yaws must allow for the wrap at
            // ±180. The collection initializer uses indexer assignment, so a repeated key would
            // overwrite the earlier value without error instead of throwing.
            ["Cameras/ShipCamera"] = (new Vec3(8.341f, 4.330f, -8.174f), -147.36f),
            ["Cameras/FrontDoorSecurityCam"] = (new Vec3(-7.508f, 3.949f, -3.980f), 137.70f),
        };

        /// <summary>Every known world path (from hierarchy.txt).</summary>
        public static readonly string[] Paths =
        {
            "ShipLandingTurbulence", "ShipInnerRoomBoundsTrigger", "PlacementBlockers",
            "PlacementBlockers/PlacementBlocker (5)", "PlacementBlockers/PlacementBlocker (4)",
            "PlacementBlockers/PlacementBlocker (6)", "PlacementBlockers/PlacementBlocker (1)",
            "PlacementBlockers/PlacementBlocker (3)", "PlacementBlockers/PlacementBlocker",
            "PlacementBlockers/PlacementBlocker (2)", "ClimbOntoCatwalkHelper", "Cube",
            "WindParticle (1)", "AnimatedShipDoor", "AnimatedShipDoor/NavMeshObstacle",
            "AnimatedShipDoor/HangarDoorLeft (1)", "AnimatedShipDoor/Cube",
            "AnimatedShipDoor/NavMeshObstacle (1)", "AnimatedShipDoor/WindParticle",
            "AnimatedShipDoor/SparkParticle (2)", "AnimatedShipDoor/SparkParticle (2)/Point Light",
            "AnimatedShipDoor/HangarDoorRight (1)", "AnimatedShipDoor/WindParticleStrong",
            "AnimatedShipDoor/HangarDoorButtonPanel", "AnimatedShipDoor/HangarDoorButtonPanel/ButtonLights",
            "AnimatedShipDoor/HangarDoorButtonPanel/ButtonLights/DoorButtonLight (1)",
            "AnimatedShipDoor/HangarDoorButtonPanel/ButtonLights/DoorButtonLight",
            "AnimatedShipDoor/HangarDoorButtonPanel/StartButton",
            "AnimatedShipDoor/HangarDoorButtonPanel/StartButton/Cube (2)",
            "AnimatedShipDoor/HangarDoorButtonPanel/ScanNode (2)",
            "AnimatedShipDoor/HangarDoorButtonPanel/Audio",
            "AnimatedShipDoor/HangarDoorButtonPanel/StopButton",
            "AnimatedShipDoor/HangarDoorButtonPanel/StopButton/Cube (3)",
            "AnimatedShipDoor/OutsideDoorPoint", "KillTrigger", "KillTrigger/Cube",
            "ThrusterAmbientAudio", "LightSwitchContainer", "LightSwitchContainer/PlacementCollider",
            "LightSwitchContainer/LightSwitch", "LightSwitchContainer/LightSwitch/Switch",
            "Square", "MagnetLever", "MagnetLever/LeverSwitchHandle", "Railing",
            "Railing/Cube (11)", "Railing/Cube (7)", "Railing/Cube (1)", "Railing/Cube (3)",
            "Railing/Cube (6)", "Railing/Cube (8)", "Railing/Cube (10)", "Railing/Cube (9)",
            "Railing/Cube", "Railing/Cube (2)", "Railing/Cube (4)", "Railing/Cube (5)",
            "FogExclusionZone", "damageTrigger", "damageTrigger/Cube",
            "LandingShipNavObstacle", "Cameras", "Cameras/ShipCamera",
            "Cameras/ShipCamera/VolumeMain (1)", "Cameras/FrontDoorSecurityCam",
            "Cameras/FrontDoorSecurityCam/SecurityCamera",
            "Cameras/FrontDoorSecurityCam/SecurityCamera/VolumeMain (1)",
            "ShipStrictInnerRoomBounds", "ShipCamera", "PositionNodes", "PositionNodes/ShipMiddle",
            "PositionNodes/DoorPos", "PositionNodes/BackOfShip", "PositionNodes/MiddleOfSpace",
            "RightmostSuitPlacement", "ShipDoorsCloseJingle", "WallInsulator2", "Nodes",
            "Nodes/outsideShipSpawn", "Nodes/groundOutsideShipSpawn", "Nodes/Spawn1",
            "Nodes/Spawn2", "Nodes/Spawn3", "Nodes/Spawn4", "LampSqueakAudio", "StartGameLever",
            "StartGameLever/playerPos", "StartGameLever/ScanNode", "StartGameLever/ScanNode (1)",
            "SmallDetails", "SmallDetails/BatterySingle (1)", "SmallDetails/BatterySingle (2)",
            "SmallDetails/Cameras", "SmallDetails/Cameras/TinyCamera (1)",
            "SmallDetails/Cameras/TinyCamera", "SmallDetails/BatteryPack",
            "SmallDetails/BatterySingle", "WallInsulator", "ShipBoundsTrigger", "OutOfBounds",
            "HangarDoorAudioSource", "OutsideShipRoom", "OutsideShipRoom/Ladder",
            "OutsideShipRoom/Ladder/LadderTrigger", "OutsideShipRoom/Ladder/LadderTrigger/TopPos",
            "OutsideShipRoom/Ladder/LadderTrigger/PlayerPositionNode",
            "OutsideShipRoom/Ladder/LadderTrigger/HorizontalPosition",
            "OutsideShipRoom/Ladder/LadderTrigger/BottomPos", "ShipInsidePositions",
            "ShipInsidePositions/InsideShipPos (8)", "ShipInsidePositions/InsideShipPos (11)",
            "ShipInsidePositions/InsideShipPos (10)", "ShipInsidePositions/InsideShipPos (1)",
            "ShipInsidePositions/InsideShipPos (4)", "ShipInsidePositions/InsideShipPos (9)",
            "ShipInsidePositions/InsideShipPos (3)", "ShipInsidePositions/InsideShipPos (2)",
            "ShipInsidePositions/InsideShipPos (5)", "ShipInsidePositions/InsideShipPos (7)",
            "ShipInsidePositions/InsideShipPos (6)", "ShipBottomColliders",
            "ShipBottomColliders/Cube (1)", "ShipBottomColliders/Cube (3)",
            "ShipBottomColliders/Cube (7)", "ShipBottomColliders/Cube (2)",
            "ShipBottomColliders/Cube (6)", "ShipBottomColliders/Cube (8)",
            "ShipBottomColliders/Cube (5)", "ShipBottomColliders/Cube (4)", "ShipElectricLights",
            "ShipElectricLights/Area Light (7)", "ShipElectricLights/HangingLamp (4)",
            "ShipElectricLights/Area Light (4)", "ShipElectricLights/Area Light (3)",
            "ShipElectricLights/Area Light (8)", "ShipElectricLights/Area Light (9)",
            "ShipElectricLights/HangingLamp (3)", "ShipElectricLights/Area Light (5)",
            "ShipElectricLights/HangingLamp (2)", "ShipLandingTurbulenceScrap", "SideMachineryRight",
            "ShipModels2b", "ShipModels2b/Light (2)", "ShipModels2b/Light (2)/RedLight",
            "ShipModels2b/Cube.005 (2)", "ShipModels2b/Cube.005 (2)/SpeakerAudio",
            "ShipModels2b/Cube.005 (2)/Cube", "ShipModels2b/ShipLightsPost",
            "ShipModels2b/ShipLightsPost/Cube.004", "ShipModels2b/ShipLightsPost/Cube.002",
            "ShipModels2b/ShipLightsPost/Floodlight1", "ShipModels2b/ShipLightsPost/Floodlight1/Floodlight1Light",
            "ShipModels2b/ShipLightsPost/Floodlight2", "ShipModels2b/ShipLightsPost/Floodlight2/Floodlight2Light",
            "ShipModels2b/ShipLightsPost/Cube.006", "ShipModels2b/ShipLightsPost/Cube.003",
            "ShipModels2b/Light (1)", "ShipModels2b/Light (1)/RedLight", "ShipModels2b/Light",
            "ShipModels2b/Light/RedLight", "ShipModels2b/Light (3)", "ShipModels2b/Light (3)/RedLight",
            "ShipModels2b/Cube.005 (1)", "ShipModels2b/MonitorWall", "ShipModels2b/MonitorWall/Cube",
            "ShipModels2b/MonitorWall/Cube.001", "ShipModels2b/MonitorWall/Cube.001/CameraMonitorSwitchButton",
            "ShipModels2b/MonitorWall/Cube.001/CameraMonitorSwitchButton/Cube (2)",
            "ShipModels2b/MonitorWall/Cube.001/CameraMonitorScript",
            "ShipModels2b/MonitorWall/Cube.001/CameraMonitorOnButton",
            "ShipModels2b/MonitorWall/Cube.001/CameraMonitorOnButton/Cube (2)",
            "ShipModels2b/MonitorWall/Cube.001/Point Light", "ShipModels2b/MonitorWall/SingleScreen",
            "ShipModels2b/MonitorWall/SingleScreen/Point Light", "ShipModels2b/AirFilterThing",
            "ShipModels2b/ChargeStation", "ShipModels2b/ChargeStation/ChargeStationTrigger",
            "ShipModels2b/ChargeStation/ChargeStationTrigger/Trigger",
            "ShipModels2b/ChargeStation/ChargeStationTrigger/Trigger/playerPos",
            "ShipModels2b/ChargeStation/ScanNode (1)", "ShipModels2b/ChargeStation/ZapLight",
            "ShipModels2b/ChargeStation/ZapParticle", "ShipModels2b/ChargeStation/ChargeProng1",
            "ShipModels2b/ChargeStation/ChargeProng2", "ShipModels2b/ChargeStation/ChargeProng4",
            "ShipModels2b/ChargeStation/ChargeProng3", "ShipModels2b/ChargeStation/ChargeInductiveCoil",
            "ReverbTriggers", "ReverbTriggers/OutsideShip (2)", "ReverbTriggers/OutsideShip (3)",
            "ReverbTriggers/OutsideShip (4)", "ReverbTriggers/ShipDoorOpened", "ReverbTriggers/Ship3dSFX",
            "ReverbTriggers/ShipBumpSFX", "ReverbTriggers/OutsideShip (1)", "ReverbTriggers/LeavingShipTriggers",
            "ReverbTriggers/LeavingShipTriggers/FallOffShip", "ReverbTriggers/LeavingShipTriggers/HorizontalTriggers",
            "ReverbTriggers/LeavingShipTriggers/HorizontalTriggers/LeavingShip (2)",
            "ReverbTriggers/LeavingShipTriggers/HorizontalTriggers/LeavingShip (4)",
            "ReverbTriggers/LeavingShipTriggers/HorizontalTriggers/LeavingShip (1)",
            "ReverbTriggers/LeavingShipTriggers/HorizontalTriggers/LeavingShip (7)",
            "ReverbTriggers/LeavingShipTriggers/HorizontalTriggers/LeavingShip (5)",
            "ReverbTriggers/LeavingShipTriggers/HorizontalTriggers/LeavingShip (3)",
            "ReverbTriggers/LeavingShipTriggers/HorizontalTriggers/LeavingShip (6)",
            "ReverbTriggers/OutsideShip", "ReverbTriggers/ShipDoorClosed", "ShipSupportBeams",
            "ControlDesk", "NurbsPath.002", "CatwalkRailLining", "LadderShort (1)",
            "LadderShort (1)/LadderTrigger", "LadderShort (1)/LadderTrigger/BottomPos",
            "LadderShort (1)/LadderTrigger/HorizontalPosition", "LadderShort (1)/LadderTrigger/PlayerPositionNode",
            "LadderShort (1)/LadderTrigger/TopPos", "Cube.008", "warningStickers.003", "Plane.001",
            "LadderShort", "LadderShort/LadderTrigger", "LadderShort/LadderTrigger/BottomPos",
            "LadderShort/LadderTrigger/TopPos", "LadderShort/LadderTrigger/PlayerPositionNode",
            "LadderShort/LadderTrigger/HorizontalPosition", "ClipboardManual", "ClipboardManual/ScanNode",
            "ClipboardManual/Plane.001", "ClipboardManual/Paper4", "ClipboardManual/Paper4/Bone",
            "ClipboardManual/Paper4/Bone/Bone.001", "ClipboardManual/Paper4/Bone/Bone.001/Bone.002",
            "ClipboardManual/Paper4/Bone/Bone.001/Bone.002/Bone.003",
            "ClipboardManual/Paper4/Bone/Bone.001/Bone.002/Bone.003/Bone.004",
            "ClipboardManual/Paper4/Bone/Bone.001/Bone.002/Bone.003/Bone.004/Bone.005",
            "ClipboardManual/Paper4/Bone/Bone.001/Bone.002/Bone.003/Bone.004/Bone.005/Bone.005_end",
            "ClipboardManual/Paper1", "ClipboardManual/Paper1/Bone", "ClipboardManual/Paper1/Bone/Bone.001",
            "ClipboardManual/Paper1/Bone/Bone.001/Bone.002", "ClipboardManual/Paper1/Bone/Bone.001/Bone.002/Bone.003",
            "ClipboardManual/Paper1/Bone/Bone.001/Bone.002/Bone.003/Bone.004",
            "ClipboardManual/Paper1/Bone/Bone.001/Bone.002/Bone.003/Bone.004/Bone.005",
            "ClipboardManual/Paper1/Bone/Bone.001/Bone.002/Bone.003/Bone.004/Bone.005/Bone.005_end",
            "ClipboardManual/Paper2", "ClipboardManual/Paper2/Bone", "ClipboardManual/Paper2/Bone/Bone.001",
            "ClipboardManual/Paper2/Bone/Bone.001/Bone.002", "ClipboardManual/Paper2/Bone/Bone.001/Bone.002/Bone.003",
            "ClipboardManual/Paper2/Bone/Bone.001/Bone.002/Bone.003/Bone.004",
            "ClipboardManual/Paper2/Bone/Bone.001/Bone.002/Bone.003/Bone.004/Bone.005",
            "ClipboardManual/Paper2/Bone/Bone.001/Bone.002/Bone.003/Bone.004/Bone.005/Bone.005_end",
            "ClipboardManual/Cube", "ClipboardManual/Plane.003", "ClipboardManual/Paper3",
            "ClipboardManual/Paper3/Bone", "ClipboardManual/Paper3/Bone/Bone.001",
            "ClipboardManual/Paper3/Bone/Bone.001/Bone.002", "ClipboardManual/Paper3/Bone/Bone.001/Bone.002/Bone.003",
            "ClipboardManual/Paper3/Bone/Bone.001/Bone.002/Bone.003/Bone.004",
            "ClipboardManual/Paper3/Bone/Bone.001/Bone.002/Bone.003/Bone.004/Bone.005",
            "ClipboardManual/Paper3/Bone/Bone.001/Bone.002/Bone.003/Bone.004/Bone.005/Bone.005_end",
            "ClipboardManual/Plane", "ClipboardManual/Plane.002", "CatwalkShip", "HangingLamp",
            "HangingLamp/Area Light (2)", "StorageCloset", "StorageCloset/PlacementCollider",
            "StorageCloset/LockerAudio", "StorageCloset/ObjectPlacements", "StorageCloset/ObjectPlacements/Cube (1)",
            "StorageCloset/ObjectPlacements/Cube", "StorageCloset/ObjectPlacements/Cube (3)",
            "StorageCloset/ObjectPlacements/PlacementBounds", "StorageCloset/ObjectPlacements/Cube (2)",
            "StorageCloset/Cube.002", "StorageCloset/Cube.002/Cube", "StorageCloset/Cube.000",
            "StorageCloset/Cube.000/Cube", "CatwalkRailLiningB", "warningStickers", "ThrusterBackLeft",
            "ThrusterBackLeft/Flame (2)", "ThrusterBackLeft/Flame (2)/ThrusterFlame",
            "ThrusterBackLeft/Flame (2)/ThrusterCloseAudio (2)", "ThrusterBackLeft/Flame (2)/flameAxis",
            "ThrusterBackLeft/Flame (2)/ThrusterLight", "MeterBoxDevice.001", "BezierCurve",
            "NurbsPath.004", "VentEntrance", "VentEntrance/ventTunnel", "VentEntrance/BloodDecal (1)",
            "VentEntrance/BloodDecal", "VentEntrance/FloorNode", "VentEntrance/Hinge",
            "VentEntrance/Hinge/VentCover", "Cylinder.002", "CatwalkUnderneathSupports", "VaultDoor",
            "VaultDoor/CenterValve", "VaultDoor/Cylinder.004", "VaultDoor/Cylinder.003",
            "VaultDoor/Cylinder.005", "VaultDoor/Cylinder.006", "VaultDoor/Cylinder.008", "Cube.005",
            "ScavengerModelSuitParts", "ScavengerModelSuitParts/Circle.001", "ScavengerModelSuitParts/Circle.002",
            "ScavengerModelSuitParts/Circle.004", "ControlPanelWTexture", "FileCabinet", "FileCabinet/Cube (2)",
            "ShipSupportBeams.001", "Cube.004", "NurbsPath", "Terminal", "Terminal/TerminalTrigger",
            "Terminal/TerminalTrigger/TerminalScript", "Terminal/TerminalTrigger/TerminalScript/TerminalAudio",
            "Terminal/TerminalTrigger/playerPos", "Terminal/PlacementCollider", "Terminal/terminalLight",
            "Terminal/ScanNode", "Terminal/BezierCurve.001", "Terminal/Terminal.003", "WallCords",
            "ShipRailPosts", "NurbsPath.001", "ThrusterBackRight", "ThrusterBackRight/Flame (3)",
            "ThrusterBackRight/Flame (3)/ThrusterLight", "ThrusterBackRight/Flame (3)/flameAxis",
            "ThrusterBackRight/Flame (3)/ThrusterFlame", "ThrusterBackRight/Flame (3)/ThrusterCloseAudio (1)",
            "ShipInside", "HangarDoorLeft", "ShipHull", "Cube.007", "SpawnRoom", "ThrusterFrontLeft",
            "ThrusterFrontLeft/Flame (1)", "ThrusterFrontLeft/Flame (1)/ThrusterCloseAudio (3)",
            "ThrusterFrontLeft/Flame (1)/ThrusterFlame", "ThrusterFrontLeft/Flame (1)/ThrusterLight",
            "ThrusterFrontLeft/Flame (1)/flameAxis", "SideMachineryLeft", "ThrusterFrontRight",
            "ThrusterFrontRight/Flame", "ThrusterFrontRight/Flame/ThrusterCloseAudio",
            "ThrusterFrontRight/Flame/flameAxis", "ThrusterFrontRight/Flame/ThrusterFlame",
            "ThrusterFrontRight/Flame/ThrusterLight", "ShipInside.001", "Cube.006", "GiantCylinderMagnet",
            "GiantCylinderMagnet/MagnetAudio", "GiantCylinderMagnet/MagnetPoint",
            "GiantCylinderMagnet/MagnetParticle", "GiantCylinderMagnet/MagnetParticle/MagnetParticle (1)",
            "GiantCylinderMagnet/MagnetParticle/MagnetParticle (2)", "GiantCylinderMagnet/UMagnet",
            "HangarDoorRight", "UnderbellyMachineParts", "Pipework2.002", "warningStickers.001",
            "ShipRails", "Bunkbeds", "Bunkbeds/Collider", "Bunkbeds/PlacementCollider", "HangarDoorLever",
            "ControlDesk.001", "StickyNoteItem", "DoorGenerator"
        };
    }
}
