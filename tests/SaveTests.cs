using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NewShip.Core;
using Xunit;

namespace NewShip.Tests
{
    /// <summary>Saves and furniture through the example host. The stock ship and the Mothership (its shell grown) have a
    /// deck and a ceiling; the other hulls' blank placeholders have no collider.</summary>
    public class SaveTests
    {
        [Fact]
        public void SaveKeepsTheHullAndLayoutsAndLoadPutsThemBack()
        {
            var p = new Peer($"--port {Peer.FreePort()}");
            int id;
            using (p)
            {
                var menu = p.Send("menu");
                p.Send($"press {Entry(menu, "Christmas")} off", "save");
                Assert.DoesNotContain("NewShip_", SaveFile(p));   // vanilla, on a save that never had the key
                id = Id(p.Send($"press {Entry(menu, "Hull: Mothership")}", "deliver Table"));
                // The Television's Mothership spot is where the Bed stands by default.
                p.Send("deliver Television", "move Table 0 0 -5", "move Television -3.5 0 -8.3", "save");
                p.Send($"press {Entry(menu, "Hull: Vanilla")}", "move Table 2 0 -7", "deliver Bed", "move Bed 5 0 -5", "save");
                var save = SaveFile(p);
                Assert.Contains("NewShip_Hull\tInt32\t0", save);
                Assert.Contains($"5,{id},0,0,-5,0,0,0", save);
                Assert.Contains($"0,{id},2,0,-7,0,0,0", save);
                Assert.DoesNotContain("NewShip_DefaultStored", save);   // this session loaded vanilla
                p.Send($"press {Entry(menu, "Hull: Mothership")}");     // the host's pick for the next start, unsaved
                Assert.DoesNotContain("save last flew", p.Finish());    // an unchanged vanilla ship logs nothing
            }
            // Main path (the grown stock deck): the moved Table and Bed are reset and their vanilla spots remembered; the
            // Table's Mothership spot comes back, the Television's is taken by the Bed.
            using var q = new Peer($"--port {Peer.FreePort()}", p.Work);
            var ship = Tree(q.Send("save", "dump"));
            Assert.Contains("Mothership: save last flew Vanilla; 0 pieces put in storage, 2 moved pieces reset, " +
                            "1 put back where players had them on this ship, 0 pieces re-seated", q.Output);
            Assert.True(Pos(ship["Table(Clone)"]).Near(new Vec3(0, 0, -5), 0.01f), ship["Table(Clone)"]);
            Assert.True(Pos(ship["Bed(Clone)"]).Near(new Vec3(-3.5f, 0, -8.3f), 0.01f), ship["Bed(Clone)"]);
            Assert.True(Pos(ship["Television(Clone)"]).Near(new Vec3(3.6f, 0, -8.9f), 0.01f), ship["Television(Clone)"]);
            var again = SaveFile(q);
            Assert.Contains("NewShip_Hull\tInt32\t5", again);
            Assert.Contains($"0,{id},2,0,-7,0,0,0", again);
            Assert.Contains("NewShip_DefaultStored\tBoolean\tTrue", again);
            q.Finish("move Cupboard -2 0 -4.5", "save");
            // The same hull again: the game's load puts the pieces back, the ship's own Cupboard as well as spawned ones.
            using var r = new Peer($"--port {Peer.FreePort()}", p.Work);
            ship = Tree(r.Send("dump"));
            Assert.Contains("Mothership: save last flew Mothership; 0 pieces put in storage, 0 moved pieces reset", r.Output);
            Assert.True(Pos(ship["HangarShip/StorageCloset"]).Near(new Vec3(-2, 0, -4.5f), 0.01f), ship["HangarShip/StorageCloset"]);
            Assert.True(Pos(ship["Table(Clone)"]).Near(new Vec3(0, 0, -5), 0.01f), ship["Table(Clone)"]);
            r.Finish();
        }

        [Fact]
        public void DeliveredFurnitureGoesOnAClearSpot()
        {
            using var p = new Peer($"--port {Peer.FreePort()}");
            var menu = p.Send("menu");
            // On the stock ship the game places what it delivers, even onto another piece.
            var o = p.Send($"press {Entry(menu, "Christmas")} off", "deliver Table", "move Table 3.6 0 -8.9", "deliver Television", "frames 2");
            Assert.DoesNotContain("[rpc] PlaceShipObject", o);
            // The Mothership's grown deck and ceiling: the floor and ceiling searches, not their fallbacks.
            o = p.Send($"press {Entry(menu, "Hull: Mothership")}", "move Table -3.5 0 -8.3", "deliver Bed", "deliver Disco Ball", "frames 2");
            Assert.Contains("[rpc] PlaceShipObject Bed(Clone)", o);
            Assert.Contains("[rpc] PlaceShipObject DiscoBall(Clone)", o);
            var ship = Tree(p.Send("dump"));
            var bed = Solid(ship["Bed(Clone)/PlacementCollider"]);
            Assert.True(Clear(bed, Solid(ship["Table(Clone)/PlacementCollider"])), ship["Bed(Clone)"]);
            Assert.Equal(0f, bed.Min.Y, 2);
            Assert.True(Mothership.StrictRoom.Contains(new Vec3(bed.Center.X, 1, bed.Center.Z), 0f), ship["Bed(Clone)"]);
            Assert.InRange(Solid(ship["DiscoBall(Clone)/PlacementCollider"]).Max.Y, Mothership.Room.Max.Y - 0.01f, Mothership.Room.Max.Y);   // from the ceiling
        }

        [Fact]
        public void ReseatPutsFurnitureScrapAndOtherModsObjectsInside()
        {
            using var p = new Peer($"--port {Peer.FreePort()}");
            var menu = p.Send("menu");
            p.Send($"press {Entry(menu, "Christmas")} off", "deliver Bed");
            int far = Id(p.Send("scrap 20 0 -6", "scrap 2 0 -6"));   // one outside the room, one in it
            Assert.Contains("1 scrap moved inside", p.Send($"press {Entry(menu, "Hull: Mothership")}"));
            var ship = Tree(p.Send("dump"));
            var spot = Pos(ship[$"HangarShip/ShipInsidePositions/InsideShipPos ({far % 11 + 1})"]);
            Assert.True(Pos(ship["HangarShip/Brass bell(Clone)"]).Near(new Vec3(spot.X, 0, spot.Z), 0.01f));   // dropped onto the deck

            // A piece left off the ship comes back inside, on the deck and out of the doorway (the Mothership's floor search).
            p.Send("move Bed -20 0 -6.63");
            Assert.Contains("Re-seat now: 1 furniture moved (0 with no clear spot)", p.Send($"press {Entry(menu, "Re-seat everything now")}"));
            ship = Tree(p.Send("dump"));
            var bed = Solid(ship["Bed(Clone)/PlacementCollider"]);
            var door = Pos(ship["HangarShip/PositionNodes/DoorPos"]);
            Assert.True(Mothership.StrictRoom.Contains(new Vec3(bed.Center.X, 1, bed.Center.Z), 0f), ship["Bed(Clone)"]);
            Assert.True(Clear(bed, new Box3(door + new Vec3(0, 1, 0), new Vec3(2.2f, 2, 2.2f))), ship["Bed(Clone)"]);
            Assert.Equal(0f, bed.Min.Y, 2);

            // The poster another mod hangs by the stock front wall is outside the Haulback's room. Its placeholder has no
            // collider (no wall check) and the poster is off the floor (no floor ray): moved straight to its mapped spot.
            Assert.Contains("moved 1 other object(s) inside: ModPoster", p.Send($"press {Entry(menu, "Hull: Haulback")}", "frames 3"));
            var strict = Catalog.Get(HullId.Haulback).StrictRoom;
            Assert.True(strict.Contains(Pos(Tree(p.Send("dump ModPoster"))["ModPoster"]), 0f));
            var stock = new Vec3(10, 2, -5.5f);
            var back = p.Send($"press {Entry(menu, "Hull: Vanilla")}", "dump ModPoster");
            Assert.True(Pos(Tree(back)["ModPoster"]).Near(stock, 0.01f), back);
            var off = p.Send($"press {Entry(menu, "Snap other mods'")} off", $"press {Entry(menu, "Hull: Haulback")}", "frames 3", "dump ModPoster");
            Assert.DoesNotContain("other object(s) inside", off);
            Assert.True(Pos(Tree(off)["ModPoster"]).Near(stock, 0.01f));
        }

        [Fact]
        public void HornCordFollowsTheHullUntilAPlayerMovesIt()
        {
            var p = new Peer($"--port {Peer.FreePort()}");
            var moved = new Vec3(5, 3.5f, -5);
            using (p)
            {
                var menu = p.Send("menu");
                p.Send($"press {Entry(menu, "Christmas")} off", "deliver Loud horn", $"press {Entry(menu, "Hull: Mothership")}");
                Assert.True(Pos(Tree(p.Send("dump"))["ShipHorn(Clone)/HornCord"]).Near(HornLayout.CordPivot(HullId.Mothership), 0.01f));
                // A new round applies the hull again, and a restart loads the save: the moved cord stays both times (the
                // Mothership's re-seat finds it inside the room; a hanging cord needs no floor).
                var ship = Tree(p.Send("move Loud horn 5 3.5 -5", "save", "round", "dump"));
                Assert.True(Pos(ship["ShipHorn(Clone)/HornCord"]).Near(moved, 0.01f), ship["ShipHorn(Clone)/HornCord"]);
                p.Finish();
            }
            using var q = new Peer($"--port {Peer.FreePort()}", p.Work);
            Assert.True(Pos(Tree(q.Send("dump"))["ShipHorn(Clone)/HornCord"]).Near(moved, 0.01f));
            q.Finish();
        }

        private static string SaveFile(Peer p) => File.ReadAllText(Path.Combine(p.Work, "LCSaveFile1"));

        /// <summary>The number after '#' in what a command printed (an unlockable or a network object).</summary>
        private static int Id(string printed) => int.Parse(Regex.Match(printed, @"#(\d+)").Groups[1].Value);

        private static int Entry(string menu, string label) =>
            int.Parse(Regex.Match(menu, @"^\s*(\d+) \[Ships\] " + Regex.Escape(label), RegexOptions.Multiline).Groups[1].Value);

        /// <summary>The last dump's lines by slash path from their top object (the first of a repeated name).</summary>
        private static Dictionary<string, string> Tree(string output)
        {
            var tree = new Dictionary<string, string>();
            var stack = new List<string>();
            var dump = output.Split('\n').Reverse().TakeWhile(l => !l.StartsWith("> dump")).Reverse();
            foreach (var raw in dump.TakeWhile(l => !l.StartsWith("> ")))
            {
                int depth = (raw.Length - raw.TrimStart(' ').Length) / 2, at = raw.IndexOf(" @(");
                if (at < 0) continue;
                stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(raw.Substring(depth * 2, at - depth * 2).Replace(" [off]", ""));
                tree.TryAdd(string.Join("/", stack), raw);
            }
            return tree;
        }

        private static List<Vec3> Vecs(string s) => Regex.Matches(s, @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)")
            .Select(m => new Vec3(F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value))).ToList();

        private static Vec3 Pos(string line) => Vecs(line)[0];

        /// <summary>The line's first collider.</summary>
        private static Box3 Solid(string line)
        {
            var v = Vecs(line.Substring(line.IndexOf("| collider")));
            return new Box3(v[0], v[1]);
        }

        /// <summary>No overlap on the floor plan once each box loses a tenth of its width on each side.</summary>
        private static bool Clear(Box3 a, Box3 b) =>
            a.Max.X - a.Size.X * 0.1f <= b.Min.X + b.Size.X * 0.1f || b.Max.X - b.Size.X * 0.1f <= a.Min.X + a.Size.X * 0.1f ||
            a.Max.Z - a.Size.Z * 0.1f <= b.Min.Z + b.Size.Z * 0.1f || b.Max.Z - b.Size.Z * 0.1f <= a.Min.Z + a.Size.Z * 0.1f;

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
