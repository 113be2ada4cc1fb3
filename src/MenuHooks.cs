/*
 * Builds the mod's ModMenu tab: one hull entry per built hull plus the vanilla ship, then re-seat,
 * object snapping, the Christmas options and verbose logging. Each hull entry writes the pick into
 * the Hull config value through Pick, and its disabled callback, Blocked, turns that value and the
 * hull now flying into a status line. The other entries read and write their Plugin config values,
 * and several are marked host-only or testing. Register has to run once ModMenu is present;
 * everything after that happens inside the menu's own callbacks.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using ModMenu;
using Unity.Netcode;
using UnityEngine;
using NewShip.Core;

namespace NewShip
{
    // One entry per built hull under the ModMenu tab, plus the vanilla ship, and the mod's other
    // settings.
    internal static class MenuHooks
    {
        internal const string ModMenuGuid = "zenlebex.lethalcompany.modmenu";
        private const string Tab = "Ships";

        /// <summary>
        /// Kept out of any caller's body, so the ModMenu calls are compiled only when this method
        /// itself is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Register()
        {
            // Built hulls in this fixed order, with vanilla always last. For example, if only the
            // Haulback and the Mule are built, ids is [Haulback, Mule, Vanilla].
            var ids = new[] { HullId.BattleBus, HullId.Haulback, HullId.Lantern, HullId.Mule, HullId.Mothership }
                .Where(h => Catalog.Get(h)?.Built == true)
                .Append(HullId.Vanilla).ToArray();
            // Parallel to ids. Any hull whose catalog entry or display name is null is labelled
            // "Vanilla ship".
            var names = ids.Select(h => Catalog.Get(h)?.DisplayName ?? "Vanilla ship").ToArray();
            for (int i = 0; i < ids.Length; i++)
            {
                // Copied into locals first: the lambdas below run long after the loop, when the
                // shared loop variable i already equals ids.Length and ids[i] would be out of
                // range.
                var id = ids[i];
                var name = names[i];
                // The disabled callback returns a reason string, which disables the entry, or
                // null, which leaves it enabled. Because of that the picked entry is always
                // disabled and shows its own status.
                MenuApi.Button(Tab, "Hull: " + name,
                    onClick: () => Pick(id, name),
                    disabled: () => Blocked(id),
                    description: id == HullId.Vanilla ? "the game's own ship" : Catalog.Get(id)?.Summary);
            }
            // Disabled outside a game, since it needs StartOfRound.Instance.
            MenuApi.Button(Tab, "Re-seat everything now", Reseat.Now,
                disabled: () => StartOfRound.Instance == null ? "in a game only" : null,
                description: "puts furniture, scrap and other mods' objects back inside the ship, on the floor and clear of walls; the host's press does it for everyone");
            // The toggle's callback stores the new value and returns the line to show for it.
            MenuApi.Toggle(Tab, "Snap other mods' objects inside", () => Plugin.SnapOthers.Value, on =>
            {
                Plugin.SnapOthers.Value = on;
                return on ? "other mods' objects left outside a new ship move inside it" : "other mods' objects stay where their mod put them";
            }, description: "objects other mods add to the ship that a new hull leaves outside or in a wall move inside; your own view, saved in the config");
            HolidayShared.HolidayMenu.Register(Tab, Plugin.Xmas);
            // The host decides this one, so on a client the entry is disabled.
            MenuApi.Toggle(Tab, "Christmas Gift box", () => Plugin.GiftBox.Value,
                on => { Plugin.GiftBox.Value = on; return on ? "a Gift box under the tree at the first moon of each quota" : "no Christmas Gift box"; },
                host: true,
                disabled: () => Plugin.Xmas.IsClient ? "the host decides" : null,
                description: "Christmas only: one vanilla Gift box under the ship's tree, the first landing on a moon each quota");
            MenuApi.Button(Tab, "Drop a Christmas Gift box now", () => XmasGift.Drop(force: true),
                host: true, testing: true,
                disabled: XmasGift.Blocked, description: "testing: puts a Gift box under the tree now (Christmas on, landed on a moon)");
            MenuApi.Toggle(Tab, "Christmas sleigh bells", () => Plugin.SleighBells.Value,
                on => { Plugin.SleighBells.Value = on; return on ? "sleigh bells on the first landing each day" : "no sleigh bells"; },
                host: false,
                description: "Christmas only: a quiet sleigh-bell sting from the ship on its first landing each day; your own setting");
            MenuApi.Toggle(Tab, "Christmas record player carol", () => Plugin.RecordCarol.Value,
                on => { Plugin.RecordCarol.Value = on; return on ? "the record player plays a music-box Deck the Halls" : "the record player plays its usual song"; },
                host: false,
                description: "Christmas only: the record player swaps its song for our music-box carol; your own setting");
            MenuApi.Toggle(Tab, "Christmas decoration lights", () => Plugin.DecoLights.Value,
                on => { Plugin.DecoLights.Value = on; return on ? "the string lights and the tree light up the ship" : "the decorations glow but cast no light"; },
                host: false,
                description: "Christmas only: the string lights and the tree cast real light into the ship and stay on when the light switch is off; your own setting");
            // The chosen index picks the multiplier from the array below. For example, "bright" is
            // index 2, which gives 1.6 and shows "decoration lights at 1.6x"; the "0.#" format
            // shows 1 as "1x" and 0.5 as "0.5x".
            MenuApi.Choice(Tab, "Decoration light brightness", new[] { "dim", "normal", "bright", "very bright" },
                i =>
                {
                    float value = new[] { 0.5f, 1f, 1.6f, 2.4f }[i];
                    Plugin.DecoBrightness.Value = value;
                    return $"decoration lights at {value:0.#}x";
                },
                disabled: () => Plugin.DecoLights.Value ? null : "decoration lights are off",
                description: "Christmas only: how bright the decoration lights are; your own setting");
            MenuApi.Button(Tab, "Play the sleigh bells now", XmasSound.Sting,
                testing: true, description: "testing: rings the landing sting from the ship now, only for you");
            MenuApi.Toggle(Tab, "Verbose log", () => Plugin.Verbose.Value, on =>
            {
                Plugin.Verbose.Value = on;
                return on ? "NewShip logs every hello and socket move" : "NewShip verbose log off";
            }, description: "extra lines in your own BepInEx log for bug reports; saved in the config");
        }

        // The picked entry says where it stands; hulls not built yet can't be picked.
        private static string Blocked(HullId id)
        {
            // The picked hull reports one of three states: flying it now, waiting for orbit while
            // hosting, or waiting for the next hosted game.
            if (Picker.Parse(Plugin.Hull.Value) == id)
                return Current.Hull != id ? (Hosting ? "picked, swaps in once the ship is in orbit" : "picked, from the next game you host") : "picked, flying it now";
            // An entry that isn't picked is blocked only when it is a non-vanilla hull the catalog
            // doesn't mark as built.
            return id != HullId.Vanilla && Catalog.Get(id)?.Built != true ? "not built yet" : null;
        }

        /// <summary>
        /// Stores the pick as the enum name in the config; the hull that is actually flying isn't
        /// touched here.
        /// </summary>
        private static string Pick(HullId id, string name)
        {
            Plugin.Hull.Value = id.ToString();
            if (Current.Hull != id)
            {
                if (!Hosting) return "picked the " + name + ": you fly it from the next game you host";
                return "picked the " + name + ": every player's ship swaps to it once the ship is in orbit";
            }
            return "picked the " + name + ", which you're flying now";
        }

        /// <summary>
        /// True only while this machine is the server and a round is loaded.
        /// </summary>
        private static bool Hosting => StartOfRound.Instance != null && NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
    }
}
