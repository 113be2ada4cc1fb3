using System.IO;
using BepInEx;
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
            var o = Peer.Run($"--port {Peer.FreePort()}", "menu");
            Assert.Contains("NewShip 1.0.0 loaded", o);
            Assert.Contains("[Ships] Hull: Haulback", o);
            Assert.Contains("[Ships] Hull: Vanilla ship [disabled: picked, flying it now]", o);
            Assert.DoesNotContain("Hull: Battle Bus", o);
        }
    }
}
