/*
 * Drives the example host through Peer and checks what it prints: the ships menu, standing down
 * beside another ship plug-in, falling back to vanilla for an unbuilt configured hull, and a
 * picked hull's full layout. The layout test runs two Peers on one working folder: the first picks
 * the hull while landed and leaves the config behind, and the second starts with that hull and
 * dumps the object tree. Tree turns a dump into lines keyed by path, and Vecs and Solids read
 * positions and collider boxes from those lines. The results are compared against Core's Catalog,
 * Audit, Mothership and layout helpers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using NewShip.Core;
using Xunit;

namespace NewShip.Tests
{
    /// <summary>A ship plug-in NewShip must make way for, dropped beside it in the tests' run.</summary>
    [BepInPlugin("test.widership", "WiderShip", "1.0.0")]
    public sealed class WiderShip : BaseUnityPlugin { }

    public class PluginTests
    {
        [Fact]
        public void PluginLoadsAndRegistersTheShipsMenu()
        {
            // Finish returns everything the run printed, including the load line from startup, not
            // only the menu's output.
            var o = Peer.Run($"--port {Peer.FreePort()}", "menu");
            Assert.Contains("NewShip 1.0.0 loaded", o);
            // Assert.Equal on the two bools checks both ways: a hull must be listed exactly when
            // Built is true. The trailing " - " matches only the plain entry form, so a greyed
            // entry, which goes on with " [disabled", does not count.
            foreach (var h in Catalog.All) Assert.Equal(h.Built, o.Contains("[Ships] Hull: " + h.DisplayName + " - "));
            // A fresh folder has no config, so vanilla is the current pick and its entry is
            // greyed.
            Assert.Contains("[Ships] Hull: Vanilla ship [disabled: picked, flying it now]", o);
        }

        [Fact]
        public void StandsDownBesideAnotherShipPlugin()
        {
            // The host loads plug-ins from beside Example.dll. Copying the whole build output and
            // then this test assembly, which carries WiderShip's BepInPlugin attribute, puts a
            // second ship plug-in there.
            var dir = Directory.CreateTempSubdirectory("newship-plugins").FullName;
            foreach (var f in Directory.GetFiles(Peer.ExampleDir)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            File.Copy(typeof(WiderShip).Assembly.Location, Path.Combine(dir, Path.GetFileName(typeof(WiderShip).Assembly.Location)));
            using var p = new Peer($"--port {Peer.FreePort()}", null, exampleDir: dir);
            var o = p.Finish("menu");
            Assert.Contains("test.widership already changes the ship; NewShip stands down and patches nothing", o);
            // No "[Ships]" text at all means the menu was never registered.
            Assert.DoesNotContain("[Ships]", o);
            Assert.DoesNotContain("Flying the", o);
        }

        [Fact]
        public void AnUnbuiltHullInTheConfigFliesVanilla()
        {
            // The config is written before the host starts, so it is read at load; Finish with no
            // commands only starts the host and quits.
            var work = Directory.CreateTempSubdirectory("newship").FullName;
            Directory.CreateDirectory(Path.Combine(work, "BepInEx/config"));
            File.WriteAllText(Path.Combine(work, "BepInEx/config/newship.cfg"), "[Ship]\nHull = BattleBus\n");
            using var p = new Peer($"--port {Peer.FreePort()}", work);
            Assert.Contains("Flying the vanilla ship (host config)", p.Finish());
        }

        /// <summary>Pick in the menu while landed (greyed until orbit), restart on the same folder: the hull flies from
        /// round start with everything on Core's spots; picking vanilla then puts the stock ship back.</summary>
        [Theory]
        [InlineData(HullId.Haulback)]
        [InlineData(HullId.Lantern)]
        [InlineData(HullId.Mothership)]
        public void PickedHullFliesFromRoundStart(HullId id)
        {
            var spec = Catalog.Get(id);
            var work = Directory.CreateTempSubdirectory("newship").FullName;
            string label = "Hull: " + spec.DisplayName;
            Dictionary<string, string> before;
            // Both runs share work, so the second run reads the config and save that the first
            // leaves behind.
            using (var p = new Peer($"--port {Peer.FreePort()}", work))
            {
                var menu = p.Send("menu");
                // Menu numbers come from the first menu print and are reused below. Buying the
                // horn, lights and both teleporters while still on vanilla puts the bought pieces
                // into the baseline dump.
                p.Send($"press {Entry(menu, "Christmas")} off", "deliver Loud horn", "deliver Cozy lights", "deliver Teleporter",
                    "deliver Inverse Teleporter", "save");
                // The vanilla baseline: it feeds the Mothership's grown positions and the final
                // check that picking vanilla restores every stock piece.
                before = Tree(p.Send("dump"));
                p.Send("land", $"press {Entry(menu, label)}");
                Assert.Contains($"{label} [disabled: picked, swaps in once the ship is in orbit]", p.Send("menu"));
                // Picking while landed only records the choice; this run must never fly the hull.
                Assert.DoesNotContain($"Flying the {spec.DisplayName}", p.Finish());
            }
            // The pick is stored under its enum name.
            Assert.Contains($"Hull = {id}", File.ReadAllText(Path.Combine(work, "BepInEx/config/newship.cfg")));

            using var q = new Peer($"--port {Peer.FreePort()}", work);
            var start = q.Send("menu");
            Assert.Contains($"Flying the {spec.DisplayName} (host config)", start);
            Assert.Contains($"{label} [disabled: picked, flying it now]", start);
            Assert.DoesNotContain("expected one rack offset", start);
            // A second suit is delivered so that rack index 1 can be checked further down.
            var ship = Tree(q.Send("deliver Green suit", "dump"));
            var bad = new List<string>();
            // At reads the first vector on the path's line, which is its position, and allows 0.02
            // on each axis. A failure goes into bad instead of asserting, so one run reports every
            // mismatch.
            void At(string path, Vec3 want)
            {
                if (!ship.TryGetValue(path, out var line)) bad.Add($"{path} missing");
                else if (!Vecs(line)[0].Near(want, 0.02f)) bad.Add($"{path} at {Vecs(line)[0]}, want {want}");
            }
            // Passes if any collider or trigger on the line has that centre, and also that size
            // unless anySize is set. A missing path yields an empty line, which has no boxes, so
            // it fails.
            void Solid(string path, Box3 want, bool anySize = false)
            {
                var line = ship.GetValueOrDefault(path, "");
                if (!Solids(line).Any(b => b.Center.Near(want.Center, 0.02f) && (anySize || b.Size.Near(want.Size, 0.02f))))
                    bad.Add($"{path}: no collider {want.Center} {want.Size} in {line}");
            }

            // Five round nodes. On the other hulls they pair index by index with fields.
            string[] nodes = { "PositionNodes/ShipMiddle", "PositionNodes/DoorPos", "GiantCylinderMagnet/MagnetPoint", "Nodes/Spawn1", "ShipInsidePositions/InsideShipPos (1)" };
            if (id == HullId.Mothership)
            {
                // The shell and the round's nodes grow about the pivot; the kit keeps its size and moves by MoveDeltas.
                var deltas = Mothership.MoveDeltas(path => VanillaBoxes.All.TryGetValue(path, out var o) && o.Parts.Any(x => x.Kind == PartKind.Mesh)
                    ? Mothership.Union(o.Parts.Where(x => x.Kind == PartKind.Mesh).Select(x => x.Box)) : null);
                // MoveDeltas is handed, for each stock path, the union of its mesh boxes, or null
                // when it has no mesh part.
                foreach (var n in nodes) At(n, Mothership.Grow(Vecs(before[n])[0]));
                // Each stock ShipInside collider must come back with its centre grown and its size
                // times 1.5.
                foreach (var w in Solids(before["ShipInside"]))
                    Solid("ShipInside", new Box3(Mothership.Grow(w.Center), w.Size * 1.5f));
                foreach (var d in new[] { "Terminal", "StartGameLever", "StorageCloset", "FileCabinet", "Bunkbeds", "ShipModels2b/MonitorWall" })
                    At(d, Vecs(before[d])[0] + deltas[d]);
                // The lever is read from the new ship, because DeskDelta takes its moved position.
                var lever = Vecs(ship["StartGameLever"])[0];
                // The buttons sit on the stock control panel's top and keep their place on it as the desk moves.
                var panel = VanillaBoxes.All["ControlPanelWTexture"].Parts[0].Box;
                foreach (var b in new[] { "Teleporter", "InverseTeleporter" }.Select(t => t + "(Clone)/ButtonContainer/ButtonAnimContainer"))
                {
                    var was = Vecs(before[b])[0];
                    // A check on the baseline: each button must sit inside the panel's X/Z
                    // footprint and within 0.01 of the panel's top. Otherwise keeping its place on
                    // the moved desk would mean nothing.
                    if (!panel.Contains(new Vec3(was.X, panel.Center.Y, was.Z), 0f) || !was.Near(new Vec3(was.X, panel.Max.Y, was.Z), 0.01f)) bad.Add($"{b} off the panel: {was}");
                    At(b, was + PurchasedFixtures.DeskDelta(lever));
                }
                At("CozyLightsContainer(Clone)/CozyLights", Mothership.Grow(Vecs(before["CozyLightsContainer(Clone)/CozyLights"])[0]));
            }
            else
            {
                // Audit's plan for every stock piece: moved colliders on their boxes, hidden and switched-off pieces gone.
                foreach (var r in Audit.Follow(spec))
                {
                    // A piece missing from the dump reads as an empty line: it passes the Hidden,
                    // Off and CollidersOff checks but fails a Moved one.
                    string path = r.Piece.Path, line = ship.GetValueOrDefault(path, "");
                    // A camera turns by odd angles: the box Audit turns is not the collider's bounds, only its centre.
                    if (r.Fate == Audit.Fate.Moved && r.Piece.Kind != PartKind.Mesh) Solid(path, r.Box, r.Piece.Path.StartsWith("Cameras/"));
                    else if (r.Fate == Audit.Fate.Hidden && line.Contains("| mesh")) bad.Add($"{path} not hidden");
                    else if (r.Fate == Audit.Fate.Off && !line.Contains("[off]")) bad.Add($"{path} not off");
                    else if (r.Fate == Audit.Fate.CollidersOff && (line.Contains("| collider") || line.Contains("| trigger"))) bad.Add($"{path} still solid");
                }
                // Cameras and plain nodes (lights, BackOfShip) stand on their sockets.
                foreach (var s in spec.Sockets.Where(s => before.ContainsKey(s.Drives) && Anchors.For(s.Drives).Kind is AnchorKind.Camera or AnchorKind.Node))
                    At(s.Drives, s.Pos);
                // The socket that drives each node is named "StartOfRound." plus its field; Single
                // requires exactly one such socket.
                string[] fields = { "middleOfShipNode", "shipDoorNode", "magnetPoint", "playerSpawnPositions[0]", "insideShipPositions[0]" };
                for (int i = 0; i < nodes.Length; i++) At(nodes[i], spec.Sockets.Single(s => s.Drives == "StartOfRound." + fields[i]).Pos);
                // Tree strips "HangarShip/", so this key is the hull's path under the ship.
                string hull = $"NewShipHull/{spec.Prefab}(Clone)";
                Assert.True(ship.ContainsKey(hull), hull);
                foreach (var part in Catwalk.Fixed(Catwalk.For(id)))
                    if (!ship.ContainsKey($"{hull}/Catwalk/{part.Name}")) bad.Add($"catwalk {part.Name} missing");
                At("Teleporter(Clone)/ButtonContainer/ButtonAnimContainer", PurchasedFixtures.ConsoleButton(spec, false));
                At("InverseTeleporter(Clone)/ButtonContainer/ButtonAnimContainer", PurchasedFixtures.ConsoleButton(spec, true));
                At("CozyLightsContainer(Clone)/CozyLights", PurchasedFixtures.CozyStrand(spec, false));
                At("CozyLightsContainer(Clone)/CozyLights (1)", PurchasedFixtures.CozyStrand(spec, true));
            }
            // These three bounds are checked for every hull, the Mothership included.
            Solid(Vanilla.InnerRoomBoundsPath, spec.Room);
            Solid(Vanilla.StrictRoomBoundsPath, spec.StrictRoom);
            Solid(Vanilla.ShipBoundsPath, spec.Bounds);
            // The suit rack runs along +X, with index 0 for the Orange suit and 1 for the Green
            // one.
            At("RightmostSuitPlacement", spec.SuitRackStart);
            At("OrangeSuit(Clone)", SuitRack.Offset(spec, new Vec3(1, 0, 0), 0));
            At("GreenSuit(Clone)", SuitRack.Offset(spec, new Vec3(1, 0, 0), 1));
            At("ShipHorn(Clone)/HornMesh", HornLayout.MeshPivot(id));
            At("ShipHorn(Clone)/HornCord", HornLayout.CordPivot(id));
            // One assert carries every mismatch that was gathered.
            Assert.True(bad.Count == 0, string.Join("\n", bad));
            if (id != HullId.Mothership)
            {
                // Landed on the sample moon's ground, where the stock ship's lowest boxes end: the stairs reach it, and
                // the take-off hides them.
                float depth = -VanillaBoxes.Inventory.Min(x => x.Box.Min.Y);
                // The ground lies depth below the ship's origin; for example, a lowest stock Min.Y
                // of -3 gives 3. Both sides use that depth at every (x, y).
                var walk = Catwalk.For(id);
                // Verbose log must be on for the catwalk line to print; "land" unfolds the stairs.
                Assert.Contains($"catwalk: stairs unfolded, {Catwalk.StairSteps(walk, -1, (x, y) => depth)} treads on the terminal side, " +
                                $"{Catwalk.StairSteps(walk, 1, (x, y) => depth)} on the far side", q.Send($"press {Entry(start, "Verbose log")} on", "land"));
                // After take-off the stairs stay in the dump but marked off.
                Assert.Contains("CatwalkStairs [off]", q.Send("leave", "dump"));
            }

            // Extra frames give the swap back to vanilla time to finish before the dump.
            q.Send($"press {Entry(start, "Hull: Vanilla ship")}", "frames 3");
            // The stock ship's pieces and the bought ones back as they were; other mods' objects and the new suit aside.
            var stock = VanillaBoxes.Paths.Select(x => x.Split('/')[0]).ToHashSet();
            // The && binds first: a key counts if its top object is a stock root, or if it is a
            // clone other than the Green suit, which was delivered after the baseline.
            bool Stock(string key) => stock.Contains(key.Split('/')[0]) || key.Split('/')[0].EndsWith("(Clone)") && !key.StartsWith("GreenSuit");
            var after = Tree(q.Send("dump")).Where(kv => Stock(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value);
            var moved = before.Where(kv => Stock(kv.Key) && after.GetValueOrDefault(kv.Key) != kv.Value).Select(kv => $"{kv.Value} -> {after.GetValueOrDefault(kv.Key)}");
            // Every stock line must equal its baseline text, and no stock key may be new.
            Assert.True(!moved.Any() && after.Keys.All(before.ContainsKey), string.Join("\n", moved));
            q.Finish();
        }

        /// <summary>The number of the menu entry whose label starts so.</summary>
        private static int Entry(string menu, string label) =>
            int.Parse(Regex.Match(menu, @"^\s*(\d+) \[Ships\] " + Regex.Escape(label), RegexOptions.Multiline).Groups[1].Value);

        /// <summary>The dump's lines by path: in ship space under the ship, else from their top object.</summary>
        private static Dictionary<string, string> Tree(string dump)
        {
            var tree = new Dictionary<string, string>();
            var stack = new List<string>();
            // Reads the lines between the first "> dump" echo and the next "> " echo. Send returns
            // only what was printed since it was called, so that is this command's dump.
            foreach (var raw in dump.Split('\n').SkipWhile(l => !l.StartsWith("> dump")).Skip(1).TakeWhile(l => !l.StartsWith("> ")))
            {
                // Each level of nesting is two spaces of indent. Only lines holding " @(" are
                // objects; any other line is skipped.
                int depth = (raw.Length - raw.TrimStart(' ').Length) / 2, at = raw.IndexOf(" @(");
                if (at < 0) continue;
                // " [off]" is removed so that a switched-off object keeps the same path.
                string name = raw.Substring(depth * 2, at - depth * 2).Replace(" [off]", "");
                // Cutting the stack to depth before pushing keeps only the parent chain. For
                // example, stack [HangarShip, A] and a depth 1 line "B" give HangarShip/B, which
                // is keyed as "B".
                stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(name);
                // TryAdd keeps the first of any repeated paths.
                tree.TryAdd(string.Join("/", stack).Replace("HangarShip/", ""), raw.TrimStart());
            }
            return tree;
        }

        /// <summary>Every (x, y, z) in the text, in order.</summary>
        private static List<Vec3> Vecs(string s) => Regex.Matches(s, @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)")
            .Select(m => new Vec3(F(m, 1), F(m, 2), F(m, 3))).ToList();

        /// <summary>The line's colliders and triggers as boxes.</summary>
        private static IEnumerable<Box3> Solids(string line) => Regex.Matches(line, @"\| (?:collider|trigger) (\(.*?\)) (\(.*?\))")
            .Select(m => new Box3(Vecs(m.Groups[1].Value)[0], Vecs(m.Groups[2].Value)[0]));

        /// <summary>
        /// Invariant culture makes the dump's '.' decimals parse whatever the machine's locale.
        /// </summary>
        private static float F(Match m, int i) => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
    }
}
