using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using NewShip.Core;
using Xunit;

namespace NewShip.Tests
{
    /// <summary>The lobby (Net.cs) between example processes, or between one and the test speaking the stand-in's frames.</summary>
    public class LobbyTests
    {
        static readonly int Haul = (int)HullId.Haulback;

        [Fact]
        public void TwoPeersShakeHandsSwapLiveAndReseat()
        {
            int port = Peer.FreePort();
            using var h = new Peer($"--host --port {port}");
            var hm = Menu(h);
            h.Send($"press {hm("Verbose log")} on", $"press {hm("Christmas")} on", "deliver Table", "move Table 6 0 -8");
            using var c = new Peer($"--join --port {port}", Work("[Debug]\nVerbose = True\n[Holidays]\nChristmas = off\n"));
            var cm = Menu(c);
            c.Send("deliver Table", "move Table 6 0 -8");
            Until(h, "client 1 flies Vanilla", h, c);
            c.Send("frames 240"); h.Send("frames 5"); c.Send("frames 5");
            Assert.Contains("Flying the vanilla ship (the host's pick)", c.Output);
            Assert.Contains("Christmas decorations up", c.Output);              // the host's Christmas field; its own says off
            Assert.DoesNotContain("the host changed it", c.Output);             // asks stop once a hello came

            // Picked on a moon: waits for orbit; the client, still landed, holds the hello until it is back too.
            c.Send("land");
            Assert.Contains("swaps to it once the ship is in orbit", h.Send("land", $"press {hm("Hull: Haulback")}", "frames 60"));
            Assert.DoesNotContain("Flying the Haulback", h.Output);
            var suit = SuitRack.Origin(Catalog.Get(HullId.Haulback));
            string hung = $"OrangeSuit(Clone) @({suit.X:0.00}, {suit.Y:0.00}, {suit.Z:0.00})";
            var o = h.Send("leave", "dump OrangeSuit(Clone)");
            Assert.Contains("Flying the Haulback (the host changed it)", o);
            Assert.Contains("Haulback (was Vanilla): 1 moved pieces reset", o);
            Assert.Contains("Told 1 client(s) the lobby now flies Haulback", o);
            Assert.Contains(hung, o);
            Assert.DoesNotContain("Flying the Haulback", c.Send("frames 60"));
            o = c.Send("leave", "dump OrangeSuit(Clone)");
            Assert.Contains("Flying the Haulback (the host changed it)", o);
            Assert.Contains("Haulback (was Vanilla): 1 moved pieces reset", o);
            Assert.Contains(hung, o);
            Assert.Contains("client 1 flies Haulback", h.Send("frames 10"));

            // Re-seat now: a client's press moves only its own strays; the host's moves its scrap and the client's.
            Assert.Contains("other objects on your screen; the host moves furniture and scrap", c.Send("scrap 0 1 20", $"press {cm("Re-seat everything now")}"));
            Assert.Contains("1 scrap for everyone", h.Send("scrap 0 1 20", $"press {hm("Re-seat everything now")}"));
            Assert.Contains("The host re-seated the ship: 0 other objects, 1 scrap", c.Send("frames 5"));

            // The host's Christmas switch reaches the client as a hello naming the hull it already flies: the
            // decorations follow, the furniture stays.
            c.Send("move Table 3 0 -5");
            int up = Count(c.Output, "Christmas decorations up");
            h.Send($"press {hm("Christmas")} off");
            Until(c, "Christmas decorations down", h, c);
            h.Send($"press {hm("Christmas")} on");
            Until(() => Count(c.Output, "Christmas decorations up") > up, h, c);
            Assert.Contains("Christmas decorations up on the Haulback", c.Output.Substring(c.Output.LastIndexOf("decorations down")));
            Assert.Contains("Table(Clone) @(3.00, 0.00, -5.00)", c.Send("dump Table(Clone)"));
            Assert.Equal(1, Count(c.Output, "moved pieces reset"));

            // A new round on the client asks afresh.
            c.Send("round");
            Until(c, "Flying the Haulback (the host's pick)", h, c);
            Assert.Equal(2, Count(c.Output, "(try 1)"));

            // Back to vanilla in orbit: the host puts the Table back where it stood on vanilla; clients follow.
            h.Send($"press {hm("Hull: Vanilla ship")}", "frames 150");
            c.Send("frames 5");
            Assert.Contains("vanilla ship: 1 piece(s) back where players put them on this ship", h.Output);
            Assert.Contains("Flying the vanilla ship (the host changed it)", c.Output);
            Assert.DoesNotContain("piece(s) back", c.Output);
            Assert.DoesNotContain("[tip] New Ship", h.Output);
        }

        [Fact]
        public void ClientAsksEveryThreeSecondsAndFliesWhatItCan()
        {
            int port = Peer.FreePort();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using var c = new Peer($"--join --port {port}", Work("[Holidays]\nChristmas = on\n"));
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(60_000), c.Output);
            using var host = new Wire(accept.Result);
            listener.Stop();
            host.Write("\0id", 1, new byte[0]);
            c.Send("frames 640");   // 10.7 s
            Assert.Equal(new[] { "NewShip.Ask", "NewShip.Ask", "NewShip.Ask", "NewShip.Ask" }, host.Pending());

            host.Write("NewShip.Hello", 1, Hello("NewShip;2", false));
            var o = c.Send("frames 200");
            Assert.Contains("Unreadable hello from the host: NewShip;2", o);
            Assert.Contains("Flying the vanilla ship (unreadable hello)", o);
            Assert.Contains("Christmas decorations down", o);
            Assert.Equal(new[] { "NewShip.Ack 0" }, host.Pending());   // and no more asks

            host.Write("NewShip.Hello", 1, Hello("NewShip;1;1.0.0;99", true));
            Assert.Contains("Can't fly the host's 99; flying vanilla", c.Send("frames 5"));
            host.Write("NewShip.Hello", 1, Hello($"NewShip;1;0.9.0;{Haul}", true));
            o = c.Send("frames 5");
            Assert.Contains("The host has NewShip 0.9.0, you have 1.0.0", o);
            Assert.Contains("Flying the Haulback (the host changed it)", o);
            Assert.Equal(new[] { "NewShip.Ack 0", $"NewShip.Ack {Haul}" }, host.Pending());
        }

        [Fact]
        public void HostWarnsOnceAboutEachClientNotFlyingItsHull()
        {
            int port = Peer.FreePort();
            using var h = new Peer($"--host --port {port}");
            var hm = Menu(h);
            h.Send($"press {hm("Verbose log")} on", $"press {hm("Christmas")} on");
            using var n = new Peer($"--join --port {port} --no-newship");
            n.WaitFor("round started");
            for (int i = 0; i < 50 && !h.Output.Contains("Client 1 connected"); i++) h.Send("frames 10");
            using var a = new Wire(new TcpClient("127.0.0.1", port));
            h.Send("frames 5");
            Assert.Equal(2ul, a.Read().To);
            using (var gone = new Wire(new TcpClient("127.0.0.1", port))) { h.Send("frames 5"); gone.Read(); }
            var o = h.Send("frames 960");   // 16 s, past the grace, in a vanilla lobby
            Assert.Contains("Client 3 disconnected", o);
            Assert.DoesNotContain("[tip]", o);

            Assert.Contains("Told 2 client(s) the lobby now flies Haulback", h.Send($"press {hm("Hull: Haulback")}"));
            var hello = a.Read();
            Assert.Equal("NewShip.Hello", hello.Name);
            Assert.Equal($"NewShip;1;1.0.0;{Haul} True", Read(hello.Payload));
            a.Write("NewShip.Ack", 0, BitConverter.GetBytes(0));
            o = h.Send("frames 5");
            Assert.Contains("client 2 flies Vanilla", o);
            Assert.Contains("Client 2 can't fly the Haulback", o);
            Assert.Contains("[tip] New Ship: A player can't fly the Haulback", o);
            Assert.DoesNotContain("Client 1", o);   // its grace runs again from the swap

            h.Send("frames 960");
            Assert.Equal(1, Count(h.Output, "Client 1 doesn't have NewShip"));
            Assert.Equal(1, Count(h.Output, "Client 2 can't fly"));
            Assert.Equal(2, Count(h.Output, "[tip] New Ship"));
            Assert.DoesNotContain("Client 3 doesn't", h.Output);   // forgotten on leaving
        }

        /// The menu's entry number by label
        static Func<string, int> Menu(Peer p)
        {
            string menu = p.Send("menu");
            return label => int.Parse(Regex.Match(menu, $@"(?m)^\s*(\d+) \[Ships\] {Regex.Escape(label)}(?= =| \(| \[| -)").Groups[1].Value);
        }

        /// Runs the peers a few frames each in turn until `who` has printed `text`
        static void Until(Peer who, string text, params Peer[] peers)
        {
            Until(() => who.Output.Contains(text), peers);
            Assert.Contains(text, who.Output);
        }

        /// Runs the peers a few frames each in turn until done holds (or 100 rounds)
        static void Until(Func<bool> done, params Peer[] peers)
        {
            for (int i = 0; i < 100 && !done(); i++) foreach (var p in peers) p.Send("frames 5");
        }

        static int Count(string text, string what) => Regex.Matches(text, Regex.Escape(what)).Count;

        static string Work(string cfg)
        {
            var work = Directory.CreateTempSubdirectory("newship").FullName;
            Directory.CreateDirectory(Path.Combine(work, "BepInEx/config"));
            File.WriteAllText(Path.Combine(work, "BepInEx/config/newship.cfg"), cfg);
            return work;
        }

        /// A hello's payload as Net.SendHello writes it: the text, then the Christmas field
        static byte[] Hello(string text, bool xmas)
        {
            var t = Encoding.UTF8.GetBytes(text);
            var b = new List<byte>(BitConverter.GetBytes(t.Length));
            b.AddRange(t);
            b.Add((byte)(xmas ? 1 : 0));
            return b.ToArray();
        }

        static string Read(byte[] p) => Encoding.UTF8.GetString(p, 4, BitConverter.ToInt32(p, 0)) + " " + (p[^1] != 0);

        /// The test as a peer, speaking the Netcode stand-in's TCP frames (length, name, sender, target, payload)
        sealed class Wire : IDisposable
        {
            readonly TcpClient tcp;
            readonly BinaryReader r;

            internal Wire(TcpClient t)
            {
                tcp = t;
                t.NoDelay = true;
                t.GetStream().ReadTimeout = 10000;
                r = new BinaryReader(t.GetStream());
            }

            internal void Write(string name, ulong to, byte[] payload)
            {
                var ms = new MemoryStream();
                var b = new BinaryWriter(ms);
                b.Write(0); b.Write(name); b.Write(0ul); b.Write(to); b.Write(payload.Length); b.Write(payload);
                ms.Position = 0;
                b.Write((int)ms.Length - 4);
                tcp.GetStream().Write(ms.ToArray());   // one write: no Nagle wait between the length and the rest
            }

            internal (string Name, ulong To, byte[] Payload) Read()
            {
                r.ReadInt32();
                string name = r.ReadString();
                r.ReadUInt64();
                ulong to = r.ReadUInt64();
                return (name, to, r.ReadBytes(r.ReadInt32()));
            }

            /// What has arrived: each message's name, an ack with the hull it carries
            internal List<string> Pending()
            {
                var got = new List<string>();
                while (tcp.Available > 0)
                {
                    var m = Read();
                    got.Add(m.Payload.Length == 4 ? $"{m.Name} {BitConverter.ToInt32(m.Payload, 0)}" : m.Name);
                }
                return got;
            }

            public void Dispose() => tcp.Dispose();
        }
    }
}
