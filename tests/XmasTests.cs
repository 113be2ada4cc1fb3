/*
 * Drives an example host through Christmas scenarios by sending text commands to a Peer and
 * checking its printed output, object dumps and recorded WAV files. Host resolves menu entries by
 * label so tests press options by name rather than fixed numbers. At, Near and Anchor compare
 * dumped positions against where Festive places each decoration. The output of each Finish call
 * includes earlier commands of the run, so counts there cover the whole session. The gift test
 * reuses one work folder across two hosts to check that the save keeps gift state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NewShip.Core;
using Xunit;

namespace NewShip.Tests
{
    /// <summary>Christmas through the example host: decorations, their lights, the Gift box, bells, carol, verbose log.</summary>
    public class XmasTests
    {
        /// <summary>A host on a free port whose menu is read; n(label) is the entry's number.</summary>
        static Peer Host(out Func<string, int> n, string work = null, int port = 0)
        {
            // A port of zero or less means pick a free one, so independent tests do not collide.
            // The gift test passes a fixed port so a client can join the same host.
            var p = new Peer($"--port {(port > 0 ? port : Peer.FreePort())}", work);
            var menu = p.Send("menu");
            // The menu is read once, so the numbers stay valid only while the menu does not
            // change. The required suffix (" =", " (", " [" or " -") stops "Christmas" from
            // matching "Christmas decoration lights", where a letter follows the label.
            n = label => int.Parse(Regex.Match(menu, $@"(\d+) \[Ships\] {Regex.Escape(label)}( =| \(| \[| -)").Groups[1].Value);
            return p;
        }

        /// <summary>
        /// Leading whitespace is ignored, so indented children in a dump tree still match by their
        /// name prefix.
        /// </summary>
        static string[] Lines(string o, string start) => o.Split('\n').Where(l => l.TrimStart().StartsWith(start)).ToArray();
        /// <summary>
        /// The text is escaped, so brackets and dots in names such as "[audio] NewShip.SleighBells"
        /// count literally.
        /// </summary>
        static int Count(string o, string text) => Regex.Matches(o, Regex.Escape(text)).Count;

        static float[] At(string line)
        {
            // Expects "@(x, y, z)" with comma-space separators. Each coordinate is parsed with the
            // invariant culture, so "0.60" reads the same under any locale.
            var m = Regex.Match(line, @"@\((\S+), (\S+), (\S+)\)");
            return Enumerable.Range(1, 3).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        static void Near(Vec3 want, string line)
        {
            var a = At(line);
            // Each axis may differ by less than 0.02, so small rounding in the printed two-decimal
            // values still passes.
            Assert.True(Math.Abs(a[0] - want.X) < 0.02f && Math.Abs(a[1] - want.Y) < 0.02f && Math.Abs(a[2] - want.Z) < 0.02f, $"{want.X} {want.Y} {want.Z} vs {line}");
        }

        /// <summary>
        /// Inside pieces are the reference points; the first matching kind in Festive's list is
        /// taken as the anchor.
        /// </summary>
        static Deco Anchor(HullId hull, DecoKind kind) => Festive.For(hull).First(d => d.Kind == kind && !d.Outside);

        [Fact]
        public void DecorationsGoUpForTheHullTwinkleAndComeDown()
        {
            using var p = Host(out var n);
            var vanilla = p.Send($"press {n("Christmas")} on", "dump NewShipXmas");
            foreach (var piece in new[] { "Xmas_swag_", "Xmas_bow_", "Xmas_bulb", "Xmas_tree_", "Xmas_present_", "Xmas_wreath_", "Xmas_stocking_", "Xmas_candy_cane", "icicles_", "snow_", "lights_" })
                Assert.Contains(piece, vanilla);
            // Exactly one tree object is expected, and its dumped position must match Festive's
            // first point for the vanilla hull.
            Near(Anchor(HullId.Vanilla, DecoKind.Tree).Pts[0], Lines(vanilla, "Xmas_tree_").Single());

            // A new hull rebuilds them where Festive puts them on it; the bulbs' glow moves with time
            var haul = p.Send($"press {n("Hull: Haulback")}", "dump NewShipXmas");
            Assert.Contains("Christmas decorations up on the Haulback", haul);
            // A single NewShipXmas line shows the hull change replaced the root instead of adding
            // a second one.
            Assert.Single(Lines(haul, "NewShipXmas"));
            Near(Anchor(HullId.Haulback, DecoKind.Tree).Pts[0], Lines(haul, "Xmas_tree_").Single());
            var later = p.Send("frames 20", "dump NewShipXmas");
            var glow = Lines(haul, "Xmas_bulb").Select(l => l.Substring(l.IndexOf(" glow ")));
            // The text after " glow " is compared before and after 20 frames; equal sequences
            // would mean the bulbs are static.
            Assert.NotEqual(glow, Lines(later, "Xmas_bulb").Select(l => l.Substring(l.IndexOf(" glow "))));

            var off = p.Send($"press {n("Christmas")} off", "dump NewShipXmas");
            Assert.Contains("Christmas decorations down (Christmas off)", off);
            Assert.Contains("no object NewShipXmas", off);
            // Back on after the bundle was unloaded: it loads again
            var again = p.Finish($"press {n("Christmas")} on", "dump NewShipXmas");
            // Two messages come from the run so far: the hull change and this re-enable.
            Assert.Equal(2, Count(again, "Christmas decorations up on the Haulback"));
            Assert.Equal(4, Lines(again, "Xmas_tree_").Length);                 // in every dump while up
            Assert.DoesNotContain("decorations failed", again);
            Assert.DoesNotContain("has no Xmas_", again);
        }

        [Fact]
        public void DecorationLightsTreeFirstSwitchOffAndScaleInPlace()
        {
            using var p = Host(out var n);
            const string dump = "dump NewShipXmas/Inside/DecoLights";
            var first = Lines(p.Send($"press {n("Christmas")} on", $"press {n("Christmas decoration lights")} on",
                $"press {n("Decoration light brightness")} normal", "frames 20", dump), "DecoLight").Skip(1).ToArray();
            Assert.InRange(first.Length, 2, 6);
            var tree = Anchor(HullId.Vanilla, DecoKind.Tree);
            // The first light sits above the tree base by 0.6 of its size, with size floored at 1.
            // For example, a size of 0.5 gives 1 × 0.6 = 0.6 up.
            Near(tree.Pts[0] + new Vec3(0f, Math.Max(1f, tree.Size) * 0.6f, 0f), first[0]);
            Assert.EndsWith("| light 320 Lumen", first[0]);
            float Lm(string l) => float.Parse(Regex.Match(l, @"light (\S+) Lumen").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.All(first.Skip(1), l => Assert.InRange(Lm(l), 120f, 420f));

            var bright = Lines(p.Send($"press {n("Decoration light brightness")} very bright", "frames 20", dump), "DecoLight").Skip(1).ToArray();
            Assert.Equal(first.Length, bright.Length);
            // Very bright must be exactly 2.4 times normal per light, within 0.05 lumen. For the
            // tree, 320 × 2.4 = 768.
            Assert.All(first.Zip(bright), f => Assert.InRange(Lm(f.Second) - Lm(f.First) * 2.4f, -0.05f, 0.05f));

            var off = p.Send($"press {n("Christmas decoration lights")} off", "frames 20", dump, $"press {n("Decoration light brightness")} dim");
            // The lights stay in the dump while switched off; only their "| light" suffix
            // disappears.
            Assert.Equal(first.Length, Lines(off, "DecoLight").Length - 1);
            Assert.DoesNotContain("| light", off);
            Assert.Contains("Decoration light brightness: decoration lights are off", off);
            var on = p.Finish($"press {n("Christmas decoration lights")} on", "frames 20", dump);
            // 768 is 320 × 2.4, so the dim press made while the lights were off was refused, and
            // very bright still applies after turning them back on. Last() picks this dump's line
            // out of the whole run.
            Assert.EndsWith("| light 768 Lumen", Lines(on, "DecoLight0").Last());
        }

        [Fact]
        public void GiftBoxOncePerQuotaRememberedByTheSaveAndTheButtonSaysWhyNot()
        {
            // The port is fixed in advance so the joining client below can reach this host.
            int port = Peer.FreePort();
            string work;
            using (var p = Host(out var n, port: port))
            {
                work = p.Work;
                string now = $"press {n("Drop a Christmas Gift box now")}";
                var orbit = p.Send($"press {n("Christmas")} on", $"press {n("Christmas Gift box")} on", now);
                Assert.Contains("Drop a Christmas Gift box now: land on a moon first", orbit);
                var landed = p.Send("land", "frames 10", "dump");
                var value = Regex.Match(landed, @"SyncScrapValues: Gift\(Clone\) \(#\d+\) = (\d+)");
                // The value 16 to 79 is scaled by 0.4 and truncated, giving 6.4 → 6 up to 31.6 →
                // 31.
                Assert.InRange(int.Parse(value.Groups[1].Value), 6, 31);       // 16 to 79, times 0.4
                Assert.Contains("Christmas Gift box under the tree (quota 1)", landed);
                var spot = Anchor(HullId.Vanilla, DecoKind.Gift).Pts[0];
                // The box appears 0.15 above the Gift anchor, resting under the tree.
                Near(spot + new Vec3(0f, 0.15f, 0f), Lines(landed, "Gift(Clone)").Single());

                // A second press in the same quota is refused because a box is already placed.
                Assert.Contains("a Gift box is under the tree", p.Send(now));
                Assert.Contains("Drop a Christmas Gift box now: Christmas is off", p.Send($"press {n("Christmas")} off", now));
                var client = new Peer($"--join --port {port}");
                // A joined client sees the button refused, since only the host may drop a box.
                Assert.Contains("Drop a Christmas Gift box now: only the host", client.Finish("menu", now));
                client.Dispose();
                var nextDay = p.Finish($"press {n("Christmas")} on", "leave", "land", "leave", "save");
                Assert.Equal(2, Count(nextDay, "Christmas Gift box under the tree"));   // the auto one and the button's
            }
            // Reloaded: nothing more this quota, one on the first landing of the next
            using var again = Host(out var m, work, Peer.FreePort());
            var o = again.Finish($"press {m("Christmas")} on", "land", "leave", "land", "leave", "land");
            Assert.Equal(1, Count(o, "Christmas Gift box under the tree"));
            // The save counted quota 1's box, so the single drop after reload is for quota 2.
            Assert.Contains("Christmas Gift box under the tree (quota 2)", o);
        }

        [Fact]
        public void SleighBellsOnTheFirstLandingEachDayFromAboveTheShip()
        {
            using var p = Host(out var n);
            const string bells = "[audio] NewShip.SleighBells";
            Assert.Equal(1, Count(p.Send($"press {n("Christmas")} on", $"press {n("Christmas sleigh bells")} on", "land", "frames 30"), bells));
            // Leaving and landing again plays the bells once more.
            Assert.Equal(1, Count(p.Send("leave", "land", "frames 30"), bells));
            Assert.Equal(0, Count(p.Send("leave", $"press {n("Christmas sleigh bells")} off", "land"), bells));
            // The bells stay silent when Christmas itself is off, even with the bells option on.
            Assert.Equal(0, Count(p.Send("leave", $"press {n("Christmas sleigh bells")} on", $"press {n("Christmas")} off", "land"), bells));
            var now = p.Finish($"press {n("Play the sleigh bells now")}", "dump NewShip.XmasBells");
            Assert.Equal(3, Count(now, bells));   // the whole run: two landings and the button
            // The bells emitter sits 3 units straight above the ship origin.
            Assert.Contains("NewShip.XmasBells @(0.00, 3.00, 0.00)", now);
            var wavs = Directory.GetFiles(Path.Combine(p.Work, "played"), "*SleighBells.wav");
            Assert.Equal(3, wavs.Length);
            // A 44-byte header plus 2 bytes per sample. 74970 samples / 1.7 s = 44100 per second.
            Assert.All(wavs, w => Assert.Equal(44 + 74970 * 2, new FileInfo(w).Length));   // 1.7 s, mono 16-bit
        }

        [Fact]
        public void RecordPlayerPlaysTheCarolAndSwapsInPlace()
        {
            using var p = Host(out var n);
            string carol = $"press {n("Christmas record player carol")}";
            var on = p.Send($"press {n("Christmas")} on", $"{carol} on", "deliver record player", "play record");
            Assert.Contains("record player on, playing NewShip.MusicBoxCarol", on);
            Assert.Contains("[audio] NewShip.MusicBoxCarol", on);
            Assert.Contains("[audio] RecordPlayerSong", p.Send($"{carol} off"));
            Assert.Contains("[audio] NewShip.MusicBoxCarol", p.Send($"{carol} on"));
            // 1800 frames at 60 per second is 30 s. Toggling still swaps the song, so the record
            // is still playing.
            Assert.Contains("[audio] RecordPlayerSong", p.Send("frames 1800", $"{carol} off"));   // 30 s: the record plays on
            // The first "play record" stops the player. After Christmas is turned off, playing
            // again uses the stock song.
            var off = p.Finish("play record", $"press {n("Christmas")} off", "play record");
            Assert.Contains("record player off", off);
            Assert.Contains("record player on, playing RecordPlayerSong", off);
            var wav = Directory.GetFiles(Path.Combine(p.Work, "played"), "*MusicBoxCarol.wav").First();
            // 64 × 0.46 s = 29.44 s, and 29.44 × 44100 = 1298304 samples, each 2 bytes after the
            // 44-byte header.
            Assert.Equal(44 + 1298304 * 2, new FileInfo(wav).Length);   // 64 beats at 0.46 s, mono 16-bit
        }

        [Fact]
        public void VerboseLogAddsItsLines()
        {
            using var p = Host(out var n);
            var quiet = p.Send($"press {n("Verbose log")} off", $"press {n("Hull: Lantern")}");
            Assert.Contains("Flying the Lantern", quiet);
            // With verbose logging off, the hull change prints its main line but not the
            // moved-object count.
            Assert.DoesNotContain("stock objects moved", quiet);
            var loud = p.Finish($"press {n("Verbose log")} on", $"press {n("Hull: Haulback")}");
            Assert.Matches(@"Haulback: \d+ stock objects moved", loud);
        }
    }
}
