// Stand-in for HolidayShared (a holiday library shared by mods): one holiday's on/off state, its
// field in a lobby's hello message, and its toggle in ModMenu.
using System;
using BepInEx.Configuration;
using ModMenu;
using Unity.Netcode;

namespace HolidayShared
{
    public class Holiday
    {
        public string Name { get; }
        private readonly int month;
        private readonly ConfigEntry<string> saved;
        private bool? choice;
        private bool? hostOn;

        /// <summary>Raised whenever On changes.</summary>
        public event Action Changed;

        /// <summary>
        /// On by the date in the given month unless the player chose; the choice is kept in the
        /// config ("auto", "on" or "off").
        /// </summary>
        public Holiday(string name, int month, ConfigFile config)
        {
            Name = name;
            this.month = month;
            saved = config.Bind("Holidays", name, "auto", $"{name}: on, off, or auto (on in month {month})");
            choice = saved.Value == "on" ? true : saved.Value == "off" ? false : (bool?)null;
        }

        public bool IsClient
        {
            get
            {
                var nm = NetworkManager.Singleton;
                return nm != null && nm.IsConnectedClient && !nm.IsServer;
            }
        }

        /// <summary>On a client, the host's value once read; otherwise the player's choice, else the date.</summary>
        public bool On => IsClient && hostOn.HasValue ? hostOn.Value : choice ?? DateTime.Now.Month == month;

        /// <summary>The player's choice; null follows the date.</summary>
        public bool? Choice
        {
            get => choice;
            set => Changing(() =>
            {
                choice = value;
                saved.Value = value == null ? "auto" : value.Value ? "on" : "off";
            });
        }

        public void WriteField(FastBufferWriter writer) => writer.WriteValueSafe(On);

        public void ReadField(FastBufferReader reader)
        {
            reader.ReadValueSafe(out bool on);
            Changing(() => hostOn = on);
        }

        private void Changing(Action change)
        {
            bool was = On;
            change();
            if (On != was) Changed?.Invoke();
        }
    }

    public static class HolidayMenu
    {
        /// <summary>The holiday's own on/off toggle; clients see it greyed out.</summary>
        public static void Register(string tab, Holiday holiday)
        {
            MenuApi.Toggle(tab, holiday.Name, () => holiday.On, on =>
            {
                holiday.Choice = on;
                return $"{holiday.Name} {(on ? "on" : "off")}";
            },
            disabled: () => holiday.IsClient ? "the host decides" : null,
            description: $"{holiday.Name} decorations and extras; the host's choice counts for everyone",
            host: true);
        }
    }
}
