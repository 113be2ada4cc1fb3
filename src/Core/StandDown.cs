/*
 * Returns the first non-empty plugin id or name whose lowercase letters and digits contain any key
 * in Conflicts. It returns null when the input is null or nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewShip.Core
{
    // Finds another loaded mod that already changes the ship.
    public static class StandDown
    {
        static readonly string[] Conflicts = { "shipwindows", "2storyship", "twostoryship", "widership", "biggership" };
        public static string Conflict(IEnumerable<string> pluginIdsAndNames)
        {
            if (pluginIdsAndNames == null) return null;
            foreach (var s in pluginIdsAndNames)
            {
                if (string.IsNullOrEmpty(s)) continue;
                // Stripping spaces and punctuation turns "Wider Ship" into widership, which
                // matches.
                var k = new string(s.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
                if (Conflicts.Any(c => k.Contains(c))) return s;
            }
            return null;
        }
    }
}
