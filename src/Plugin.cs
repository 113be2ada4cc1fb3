/*
 * Binds the settings, then looks through every loaded plug-in's GUID and name for another ship mod
 * and, on a match, logs a warning and returns before anything is patched. Otherwise it creates the
 * Christmas holiday, applies every Harmony patch in this assembly and adds the Ships menu when the
 * mod-menu plug-in is loaded. Last it wires two changes to Net: a new Hull setting and a change of
 * the holiday.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using NewShip.Core;

namespace NewShip
{
    // The plug-in: binds the config, stands down next to another ship mod, else patches the game,
    // adds the Ships menu and hands on the changes nothing else watches.
    [BepInPlugin(Guid, "NewShip", Version)]
    [BepInDependency(MenuHooks.ModMenuGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also names the Harmony instance in Awake.
        /// </summary>
        public const string Guid = "newship";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log;
        internal static ConfigEntry<string> Hull;
        internal static ConfigEntry<bool> SnapOthers, GiftBox, SleighBells, RecordCarol, DecoLights, Verbose;
        internal static ConfigEntry<float> DecoBrightness;
        internal static HolidayShared.Holiday Xmas;

        /// <summary>A log line only when Verbose is on.</summary>
        internal static void V(string line)
        {
            // Before Awake has bound Verbose, and while Log is still null, V writes nothing.
            if (Verbose != null && Verbose.Value) Log?.LogInfo(line);
        }

        private void Awake()
        {
            Log = Logger;
            Hull = Config.Bind("Ship", "Hull", "Vanilla", "the hull the host flies: Vanilla or a built hull's name");
            SnapOthers = Config.Bind("Ship", "SnapOthers", true, "move other mods' objects that a new hull leaves outside or in a wall inside");
            GiftBox = Config.Bind("Christmas", "GiftBox", true, "a Gift box under the tree on the first landing each quota (host)");
            SleighBells = Config.Bind("Christmas", "SleighBells", true, "sleigh bells on the first landing each day");
            RecordCarol = Config.Bind("Christmas", "RecordCarol", true, "the record player plays a carol");
            DecoLights = Config.Bind("Christmas", "DecoLights", true, "the decorations cast light");
            DecoBrightness = Config.Bind("Christmas", "DecoBrightness", 1f, "how bright the decoration lights are (0.25 to 3)");
            Verbose = Config.Bind("Debug", "Verbose", false, "extra log lines for bug reports");

            // Each plug-in gives both its GUID and its name, so StandDown.Conflict can match
            // either one; it gives back the clashing label, or null when there is none.
            string clash = StandDown.Conflict(Chainloader.PluginInfos.Values.SelectMany(p => new[] { p.Metadata.GUID, p.Metadata.Name }));
            if (clash != null)
            {
                Log.LogWarning($"{clash} already changes the ship; NewShip stands down and patches nothing");
                // Standing down leaves the settings bound but Xmas null, with no patches and no
                // handlers wired, so changing Hull here never reaches Net.
                return;
            }

            Xmas = new HolidayShared.Holiday("Christmas", 12, Config);
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            // The dependency on the menu mod is soft, so it may be missing; MenuHooks.Register
            // runs only when its GUID is among the loaded plug-ins.
            if (Chainloader.PluginInfos.ContainsKey(MenuHooks.ModMenuGuid)) MenuHooks.Register();
            // The handler ignores its arguments: any change to Hull goes to Net.HostPickChanged.
            Hull.SettingChanged += (_, _) => Net.HostPickChanged();
            Xmas.Changed += Net.BroadcastHello;
            Log.LogInfo($"NewShip {Version} loaded");
        }
    }
}
