/*
 * Each fact calls static methods of the core library and asserts on fixed numbers, names and enum
 * values; together they cover the hull catalog, audit plans, horn placement, festive decorations,
 * catwalk stairs, fitting, plugin conflicts, the suit rack, the handshake and picker, the bus rig
 * and the layout maths. No test-class field is shared between facts; the only helper is V, which
 * builds Vec3 values. Several Vec3 results are compared through ToString(), so those checks hold
 * only to the precision of the printed text, not exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NewShip.Core;
using Xunit;

namespace NewShip.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Shorthand for Vec3 construction, used throughout the asserts below.
        /// </summary>
        static Vec3 V(float x, float y, float z) => new Vec3(x, y, z);

        [Fact]
        public void CatalogSpecsAreWhole()
        {
            // Vanilla is left out of the loop because Catalog.Get(HullId.Vanilla) must give null,
            // as the assert after the loop checks.
            foreach (var id in new[] { HullId.BattleBus, HullId.Haulback, HullId.Lantern, HullId.Mule, HullId.Mothership })
            {
                var s = Catalog.Get(id);
                Assert.Equal(id, s.Id);
                // The strict room lies inside the room, and the suit rack inside the room too.
                Assert.True(s.Room.Contains(s.StrictRoom.Min, 0.01f) && s.Room.Contains(s.StrictRoom.Max, 0.01f), id + " strict room");
                Assert.True(s.Room.Contains(s.SuitRackStart, 0.01f), id + " rack");
                // Every listed hull must hang at least one suit.
                Assert.True(s.SuitCapacity >= 1);
                // The bounds hold every solid, the porch's too.
                Assert.All(s.Interior, o => Assert.True(s.Bounds.Contains(o.Box.Min, 0.01f) && s.Bounds.Contains(o.Box.Max, 0.01f), id + " " + o.Name));
            }
            // The stock ship has no spec; BattleBus has a spec but is not built, which later makes
            // the handshake and the picker fall back to Vanilla for it.
            Assert.Null(Catalog.Get(HullId.Vanilla));
            Assert.False(Catalog.Get(HullId.BattleBus).Built);
            Assert.True(Catalog.Get(HullId.Mothership).Built);
            // The bus ceiling profile: 4.45 over the centreline, the wall height at the side.
            var bus = Catalog.Get(HullId.BattleBus);
            // The third argument of Assert.Equal here is a number of decimal places, so 4.45 must
            // match to 3 places; 3.55 off the centreline the ceiling drops to 3.21.
            Assert.Equal(4.45f, bus.CeilingAt(Catalog.RoomCentreZ), 3);
            Assert.Equal(3.21f, bus.CeilingAt(Catalog.RoomCentreZ + 3.55f), 3);
            // At z -6 the Haulback's ceiling equals its room's top, so its profile is flat there.
            Assert.Equal(Catalog.Get(HullId.Haulback).Room.Max.Y, Catalog.Get(HullId.Haulback).CeilingAt(-6f), 3);
            // An unknown socket name gives null rather than throwing.
            Assert.Null(bus.Socket("NoSuchSocket"));
        }

        [Fact]
        public void AuditFollowMovesTheKitOntoEverySocket()
        {
            // Only hulls with at least one socket are audited. Each plan must have exactly as many
            // rows as VanillaBoxes.Inventory, and every Moved row must have its box centre within
            // 0.5 of the hull bounds.
            foreach (var s in Catalog.All.Where(h => h.Sockets.Count > 0))
            {
                var plan = Audit.Follow(s);
                Assert.Equal(VanillaBoxes.Inventory.Count(), plan.Count);
                // The terminal is moved by its floor socket: its box ends up centred over the socket in x and z.
                var term = plan.First(r => r.Piece.Path == "Terminal" && r.Fate == Audit.Fate.Moved);
                Assert.Equal("Terminal", term.By);
                Assert.Contains(plan, r => r.Fate == Audit.Fate.Hidden && r.Piece.Path == "ShipInside");
                Assert.Contains(plan, r => r.Fate == Audit.Fate.Off);
                // Nothing moved ends up outside the hull's bounds.
                foreach (var r in plan.Where(r => r.Fate == Audit.Fate.Moved))
                    Assert.True(s.Bounds.Contains(r.Box.Center, 0.5f), $"{s.Id} {r}");
            }
        }

        [Fact]
        public void HornTouchesItsPanelOnEveryHull()
        {
            // This covers every HullId, Vanilla included, each at its own mesh pivot.
            foreach (HullId id in Enum.GetValues(typeof(HullId)))
                Assert.True(Audit.HornTouchesPanel(id, HornLayout.MeshPivot(id)), id.ToString());
            // Shifting the Haulback horn 0.5 along x must break contact, so the check is not true
            // for any point.
            Assert.False(Audit.HornTouchesPanel(HullId.Haulback, HornLayout.MeshPivot(HullId.Haulback) + V(0.5f, 0, 0)));
            // For the stock ship, MeshPivot(Vanilla) touches its panel but VanillaFace does not.
            Assert.False(Audit.HornTouchesPanel(HullId.Vanilla, HornLayout.VanillaFace));
        }

        [Fact]
        public void FestivePlacesDecorationsOnEveryHullAndTheStockShip()
        {
            foreach (HullId id in Enum.GetValues(typeof(HullId)))
            {
                var d = Festive.For(id);
                Assert.Contains(d, x => x.Kind == DecoKind.Tree);
                Assert.Contains(d, x => x.Kind == DecoKind.Garland);
                // A second call must return the very same object, so the decorations are built
                // once per hull and then reused.
                Assert.Same(d, Festive.For(id));
                // Every decoration stays clear of the stock ship's or hull's room ceiling.
                var room = Festive.RoomOf(id);
                // Only indoor trees are checked, by their first point, to lie inside the room
                // within 0.05.
                foreach (var x in d.Where(x => !x.Outside && x.Kind == DecoKind.Tree))
                    Assert.True(room.Inside.Contains(x.Pts[0], 0.05f), $"{id} {x}");
            }
        }

        [Fact]
        public void CatwalkStairMeetsTheGround()
        {
            var s = Catwalk.For(HullId.Haulback);
            var deck = Catwalk.Fixed(s);
            Assert.NotEmpty(deck);
            Assert.Contains(deck, p => p.Kind == CatwalkKind.Deck);
            // Ground 1.0 below the deck: the stair takes the treads until one is within StepOff of it.
            int n = Catwalk.StairSteps(s, 1, (x, y) => 1.0f);
            Assert.Equal(4, n);
            Assert.Equal(0, Catwalk.StairSteps(s, 1, (x, y) => 0f));
            // One probe missing means no step counts: the stair runs out to MaxSteps.
            Assert.Equal(Catwalk.MaxSteps, Catwalk.StairSteps(s, 1, (x, y) => y > 4.5f ? (float?)null : 1.0f));
            var stair = Catwalk.Stair(s, -1, n);
            // Stair must emit one TreadT piece per requested step, and none when asked for 0.
            Assert.Equal(n, stair.Count(p => p.Name.StartsWith("TreadT")));
            Assert.Empty(Catwalk.Stair(s, 1, 0));
            // The stock ship has no catwalk spec.
            Assert.Null(Catwalk.For(HullId.Vanilla));
        }

        [Fact]
        public void FitFindsNearestCandidatesInsideTheRoom()
        {
            var room = Box3.FromMinMax(V(0, 0, 0), V(2, 3, 2));
            // The room is 2 by 3 by 2 with the target at its (2, 0, 2) corner. Nine candidates
            // come back, and the nearest is 0.55 in from both walls, at (1.45, 0, 1.45).
            var c = Fit.Candidates(room, V(2, 0, 2));
            Assert.Equal(9, c.Count);
            Assert.Equal(V(1.45f, 0, 1.45f).ToString(), c[0].ToString());
            // A room only 0.8 wide gives no candidate at all.
            Assert.Empty(Fit.Candidates(Box3.FromMinMax(V(0, 0, 0), V(0.8f, 3, 2)), V(0, 0, 0)));
            // At centre 1 the 0.5 box stays inside either way, spanning 0.5 to 1.5 or 0.75 to
            // 1.25. At 1.8 it reaches 2.3 or 2.05, past the room's max x of 2, whether 0.5 is a
            // half size or a full size.
            Assert.True(Fit.InsideRoom(room, V(1, 1, 1), V(0.5f, 0.5f, 0.5f)));
            Assert.False(Fit.InsideRoom(room, V(1.8f, 1, 1), V(0.5f, 0.5f, 0.5f)));
        }

        [Fact]
        public void StandDownNamesTheConflictingPlugin()
        {
            // A null entry and the mod's own id "newship" are passed over, and the conflicting
            // name comes back verbatim.
            Assert.Equal("Ship Windows", StandDown.Conflict(new[] { "newship", null, "Ship Windows" }));
            Assert.Equal("mod.wider_ship", StandDown.Conflict(new[] { "mod.wider_ship" }));
            // No conflicting name, or a null list, gives null.
            Assert.Null(StandDown.Conflict(new[] { "newship", "ModMenu" }));
            Assert.Null(StandDown.Conflict(null));
        }

        [Fact]
        public void SuitRackUsesTheHullsRack()
        {
            var fwd = V(1, 0, 0);
            // A null hull means the stock ship, whose rack starts at Vanilla.SuitRackOffset; index
            // 3 along fwd (1, 0, 0) lies 0.54 further in x.
            Assert.Equal(Vanilla.SuitRackOffset.ToString(), SuitRack.Origin(null).ToString());
            Assert.Equal((Vanilla.SuitRackOffset + V(0.54f, 0, 0)).ToString(), SuitRack.Offset(null, fwd, 3).ToString());
            var mule = Catalog.Get(HullId.Mule);
            Assert.Equal(mule.SuitRackStart.ToString(), SuitRack.Origin(mule).ToString());
            // The stock ship puts no limit on suits, while the BattleBus rack holds 13.
            Assert.Equal(int.MaxValue, SuitRack.Capacity(null));
            Assert.Equal(13, SuitRack.Capacity(Catalog.Get(HullId.BattleBus)));
        }

        [Fact]
        public void HelloHandshakeAndPicker()
        {
            // A hello survives an encode/decode round trip with its hull and version intact.
            Assert.True(Hello.TryDecode(new Hello("1.0.0", HullId.Lantern, 1).Encode(), out var h));
            Assert.Equal(HullId.Lantern, h.Hull);
            Assert.Equal("1.0.0", h.ModVersion);
            Assert.False(Hello.TryDecode("garbled", out _));
            // A message whose last field is not a number is rejected, as is free text.
            Assert.False(Hello.TryDecode("NewShip;1;1.0.0;x", out _));

            // Catalog.Get gives null for Vanilla, so ?. yields null and == true turns that into
            // false; unbuilt hulls also give false.
            Func<HullId, bool> built = id => Catalog.Get(id)?.Built == true;
            Assert.Equal(HandshakeResult.Ok, Handshake.Check(h, "1.0.0", built, out var fly));
            Assert.Equal(HullId.Lantern, fly);
            // A version mismatch is reported but the host's pick is still flown.
            Assert.Equal(HandshakeResult.VersionDiffers, Handshake.Check(h, "0.9.0", built, out fly));
            Assert.Equal(HullId.Lantern, fly);
            // BattleBus is not built, so the client flies Vanilla instead.
            Assert.Equal(HandshakeResult.FallBackToVanilla, Handshake.Check(new Hello("1.0.0", HullId.BattleBus, 1), "1.0.0", built, out fly));
            Assert.Equal(HullId.Vanilla, fly);

            // A Vanilla host hull never warns. With a null second argument the warning waits out
            // Handshake.Grace. A differing hull warns at once, even at 1 s, and a matching hull
            // never does, even at 99 s.
            Assert.False(Handshake.NeedsWarning(HullId.Vanilla, null, 999f));
            Assert.False(Handshake.NeedsWarning(HullId.Lantern, null, 1f));
            Assert.True(Handshake.NeedsWarning(HullId.Lantern, null, Handshake.Grace + 1f));
            Assert.True(Handshake.NeedsWarning(HullId.Lantern, HullId.Vanilla, 1f));
            Assert.False(Handshake.NeedsWarning(HullId.Lantern, HullId.Lantern, 99f));

            // Parse ignores case for names and maps an unknown name or a number such as "7" to
            // Vanilla.
            Assert.Equal(HullId.Haulback, Picker.Parse("haulback"));
            Assert.Equal(HullId.Vanilla, Picker.Parse("Spaceship"));
            Assert.Equal(HullId.Vanilla, Picker.Parse("7"));
            // Resolve replaces a hull that is not built with Vanilla and keeps a built one.
            Assert.Equal(HullId.Vanilla, Picker.Resolve(HullId.BattleBus));
            Assert.Equal(HullId.Mothership, Picker.Resolve(HullId.Mothership));
        }

        [Fact]
        public void BusRigFoldsEasesAndSpins()
        {
            // With both flags true the target is 0; with only the first true it is 100.
            Assert.Equal(100f, Rig.Target(true, false));
            Assert.Equal(0f, Rig.Target(true, true));
            // From 0 toward 100 over 1 s the step gives 50. From 90 it lands exactly on 100, so it
            // does not overshoot.
            Assert.Equal(50f, Rig.Step(0f, 100f, 1f));
            Assert.Equal(100f, Rig.Step(90f, 100f, 1f));
            // The flame is full at 0 and out at 100.
            Assert.Equal(1f, Rig.Flame(0f));
            Assert.Equal(0f, Rig.Flame(100f));
            // The prop advances only while on; off, it returns 0 even from 10.
            Assert.True(Rig.PropStep(0f, true, 0.5f) > 0f);
            Assert.Equal(0f, Rig.PropStep(10f, false, 1f));
        }

        [Fact]
        public void LayoutOverlapAndSegment()
        {
            var a = Box3.FromMinMax(V(0, 0, 0), V(1, 1, 1));
            // Unit boxes sharing x 0.5 to 1 overlap by 0.5; disjoint boxes give 0 or less.
            Assert.Equal(0.5f, Layout.Overlap(a, Box3.FromMinMax(V(0.5f, 0, 0), V(2, 1, 1))), 3);
            Assert.True(Layout.Overlap(a, Box3.FromMinMax(V(2, 0, 0), V(3, 1, 1))) <= 0f);
            Assert.True(Layout.SegmentHits(V(-1, 0.5f, 0.5f), V(2, 0.5f, 0.5f), a, 0f));
            // With margin 0.5 the box reaches up to y 1.5, so a segment at y 2 misses and one at y
            // 1.4 hits.
            Assert.False(Layout.SegmentHits(V(-1, 2, 0.5f), V(2, 2, 0.5f), a, 0.5f));
            Assert.True(Layout.SegmentHits(V(-1, 1.4f, 0.5f), V(2, 1.4f, 0.5f), a, 0.5f));
            // An uncaptured name has no vanilla pivot.
            Assert.Null(Layout.VanillaPivot("NotCaptured"));
            // A box moved onto a socket keeps its size at scale 1 and doubles it at scale 2.
            var m = Layout.Move(a, V(0, 0, 0), V(5, 0, 5), 90, 2);
            Assert.Equal(2f, m.Size.X, 3);
            Assert.Equal(2f, m.Size.Z, 3);
            // Five suits on the Mule give five placements.
            Assert.Equal(5, Layout.Suits(Catalog.Get(HullId.Mule), 5).Count);
            // A point 2 along x from the pivot ends 3 along, a factor of 1.5, and y 2 becomes 3.
            var grown = Mothership.Grow(V(Mothership.Pivot.X + 2, 2, Mothership.Pivot.Z));
            Assert.Equal(Mothership.Pivot.X + 3, grown.X, 3);
            Assert.Equal(3f, grown.Y, 3);
        }
    }
}
