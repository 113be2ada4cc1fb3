// Stand-in for ModMenu (a separate BepInEx plug-in with an in-game settings menu): MenuApi keeps
// every entry other plug-ins add, so the host program can list them and press them.
using System;
using System.Collections.Generic;
using BepInEx;

namespace ModMenu
{
    [BepInPlugin("zenlebex.lethalcompany.modmenu", "ModMenu", "1.0.0")]
    public class ModMenuPlugin : BaseUnityPlugin
    {
    }

    public enum EntryKind { Button, Toggle, Choice }

    public sealed class Entry
    {
        public string Tab, Label, Description;
        public EntryKind Kind;
        public string[] Options;
        /// <summary>A host-only setting; the caller's disabled() greys it on clients.</summary>
        public bool Host;
        public bool Testing;
        public Func<string> OnClick, Disabled;
        public Func<bool> Get;
        public Func<bool, string> Set;
        public Func<int, string> OnPick;

        /// <summary>Null when usable, else why it is greyed out.</summary>
        public string DisabledReason => Disabled?.Invoke();

        /// <summary>"on"/"off" for a toggle, the options for a choice, null for a button.</summary>
        public string State => Kind == EntryKind.Toggle ? (Get() ? "on" : "off") : Kind == EntryKind.Choice ? string.Join(" | ", Options) : null;

        /// <summary>
        /// Runs the handler and returns its status line, or the disabled reason without running it.
        /// A toggle flips, or takes "on"/"off"; a choice takes an option's text or its 0-based index.
        /// </summary>
        public string Press(string option = null)
        {
            string why = DisabledReason;
            if (why != null) return why;
            switch (Kind)
            {
                case EntryKind.Button:
                    return OnClick();
                case EntryKind.Toggle:
                    return Set(option == null ? !Get() : option == "on" || option == "true");
                default:
                    int i = Array.FindIndex(Options, o => string.Equals(o, option, StringComparison.OrdinalIgnoreCase));
                    if (i < 0 && !int.TryParse(option, out i) || i < 0 || i >= Options.Length) return "pick one of: " + string.Join(", ", Options);
                    return OnPick(i);
            }
        }
    }

    public static class MenuApi
    {
        private static readonly List<Entry> entries = new List<Entry>();

        /// <summary>Every entry in the order added.</summary>
        public static IReadOnlyList<Entry> Entries => entries;

        public static void Button(string tab, string label, Func<string> onClick, Func<string> disabled = null, string description = null, bool host = false, bool testing = false)
        {
            entries.Add(new Entry { Tab = tab, Label = label, Kind = EntryKind.Button, OnClick = onClick, Disabled = disabled, Description = description, Host = host, Testing = testing });
        }

        public static void Toggle(string tab, string label, Func<bool> get, Func<bool, string> set, Func<string> disabled = null, string description = null, bool host = false, bool testing = false)
        {
            entries.Add(new Entry { Tab = tab, Label = label, Kind = EntryKind.Toggle, Get = get, Set = set, Disabled = disabled, Description = description, Host = host, Testing = testing });
        }

        public static void Choice(string tab, string label, string[] options, Func<int, string> onPick, Func<string> disabled = null, string description = null, bool host = false, bool testing = false)
        {
            entries.Add(new Entry { Tab = tab, Label = label, Kind = EntryKind.Choice, Options = options, OnPick = onPick, Disabled = disabled, Description = description, Host = host, Testing = testing });
        }
    }
}
