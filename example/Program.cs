// The example host: does the game's and BepInEx's part around the plug-in. It builds the scene, starts the network,
// loads the plug-ins found beside it, starts the round and runs frames, then takes typed commands one a line from
// stdin (EOF quits). Usage: dotnet run --project example -- [--host|--join] [--port N] [--save NAME] [--no-newship]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BepInEx.Bootstrap;
using ModMenu;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

internal static class Program
{
    private const string Help = "commands: menu | press N [option] | frames N | land | leave | deliver NAME | move NAME x y z | scrap x y z | play record | save | round | dump [path] | quit";
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private static int Main(string[] args)
    {
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = Inv;
        bool join = false, newShip = true;
        int port = 7777;
        string save = "LCSaveFile1";
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--host": join = false; break;
                case "--join": join = true; break;
                case "--port" when i + 1 < args.Length: port = int.Parse(args[++i], Inv); break;
                case "--save" when i + 1 < args.Length: save = args[++i]; break;
                case "--no-newship": newShip = false; break;
                default: Console.WriteLine("usage: [--host|--join] [--port N] [--save NAME] [--no-newship]"); return 2;
            }

        Scene.Build(save, !join);
        Console.WriteLine($"[example] scene built: {HostLoop.Objects.Count} objects, save {save}");
        var nm = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        nm.Port = (ushort)port;
        if (!(join ? nm.StartClient() : nm.StartHost())) return 1;
        Console.WriteLine($"[example] {(join ? "joining" : "hosting")} on 127.0.0.1:{port}");
        Scene.SpawnSceneObjects();
        string folder = PluginFolder(newShip);
        Chainloader.LoadPlugins(folder);
        Console.WriteLine($"[example] plug-ins: {string.Join(", ", Chainloader.PluginInfos.Values.Select(p => p.Metadata.Name))}");
        Frames(3);   // StartOfRound.Start runs on the first frame
        Console.WriteLine("[example] round started; the ship is in orbit");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            if (cmd == "quit") break;
            try { Run(cmd, rest); }
            catch (Exception e) { Console.WriteLine($"error: {e.Message}"); }
            Frames(3);
        }
        nm.Shutdown();
        if (folder != AppContext.BaseDirectory) try { Directory.Delete(folder, true); } catch (IOException) { }
        Console.WriteLine("[example] bye");
        return 0;
    }

    private static void Run(string cmd, string rest)
    {
        var sor = Scene.Sor;
        var ship = Scene.Ship;
        string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (cmd)
        {
            case "menu":
                var entries = MenuApi.Entries;
                for (int i = 0; i < entries.Count; i++)
                {
                    var e = entries[i];
                    string state = e.State != null ? " = " + e.State : "", why = e.DisabledReason;
                    Console.WriteLine($"{i,2} [{e.Tab}] {e.Label}{state}{(e.Host ? " (host)" : "")}{(e.Testing ? " (testing)" : "")}" +
                                      $"{(why != null ? " [disabled: " + why + "]" : "")} - {e.Description}");
                }
                if (entries.Count == 0) Console.WriteLine("the menu is empty");
                break;
            case "press":
                int n = int.Parse(words[0], Inv);
                if (n < 0 || n >= MenuApi.Entries.Count) { Console.WriteLine($"no entry {n}"); break; }
                string option = words.Length > 1 ? rest.Substring(rest.IndexOf(' ') + 1).Trim() : null;
                Console.WriteLine($"{MenuApi.Entries[n].Label}: {MenuApi.Entries[n].Press(option) ?? "(no status)"}");
                break;
            case "frames":
                Frames(int.Parse(words[0], Inv));
                Console.WriteLine($"ran {words[0]} frames, t = {Time.time:0.00}s");
                break;
            case "land":
                if (sor.shipHasLanded) { Console.WriteLine("already landed"); break; }
                Scene.Ground.SetActive(true);
                sor.LandOnMoon();
                Console.WriteLine($"landed on {RoundManager.Instance.currentLevel.PlanetName}");
                break;
            case "leave":
                if (!sor.shipHasLanded) { Console.WriteLine("not landed"); break; }
                sor.LeaveMoon();
                for (int i = 0; i < 600 && sor.shipHasLanded; i++) Frames(1);
                Scene.Ground.SetActive(sor.shipHasLanded);
                Console.WriteLine(sor.shipHasLanded ? "still leaving" : $"back in orbit, day {sor.gameStats.daysSpent}");
                break;
            case "deliver":
                int id = Unlockable(rest);
                if (id < 0) break;
                string name = sor.unlockablesList.unlockables[id].unlockableName;
                Console.WriteLine(sor.BuyUnlockable(name) ? $"delivered {name} (#{id})" : $"{name} is already aboard or can't be bought");
                break;
            case "move":
                if (words.Length < 4) { Console.WriteLine("move NAME x y z"); break; }
                var to = Point(words.Skip(words.Length - 3).ToArray());
                int which = Unlockable(string.Join(" ", words.Take(words.Length - 3)));
                if (which < 0) break;
                var piece = Object.FindObjectsOfType<PlaceableShipObject>().FirstOrDefault(p => p.unlockableID == which);
                if (piece == null) { Console.WriteLine("that piece is not aboard"); break; }
                ShipBuildModeManager.Instance.PlaceShipObject(ship.TransformPoint(to), piece.mainMesh.transform.eulerAngles, piece);
                Console.WriteLine($"placed {sor.unlockablesList.unlockables[which].unlockableName} at {to}");
                break;
            case "scrap":
                var at = Point(words);
                var go = Object.Instantiate(Scene.Scrap.spawnPrefab, ship.TransformPoint(at), ship.rotation, ship);
                var g = go.GetComponent<GrabbableObject>();
                g.isInShipRoom = g.isInElevator = true;
                g.SetScrapValue(UnityEngine.Random.Range(Scene.Scrap.minValue, Scene.Scrap.maxValue));
                var net = go.GetComponent<NetworkObject>();
                net.Spawn();
                Console.WriteLine($"scrap {go.name} #{net.NetworkObjectId} worth {g.scrapValue} at {at}");
                break;
            case "play":
                if (rest != "record") { Console.WriteLine("play record"); break; }
                var trigger = Object.FindObjectsOfType<AnimatedObjectTrigger>()
                    .FirstOrDefault(t => t.GetComponentInParent<PlaceableShipObject>() is { } p && sor.unlockablesList.unlockables[p.unlockableID].unlockableName == "Record player");
                if (trigger == null) { Console.WriteLine("no record player aboard"); break; }
                trigger.TriggerAnimation(GameNetworkManager.Instance.localPlayerController);
                Console.WriteLine($"record player {(trigger.boolValue ? "on" : "off")}, playing {(trigger.boolValue ? trigger.playWhileTrue?.name : "nothing")}");
                break;
            case "round":   // the next round, as a new lobby starts one: StartOfRound.Start again
                typeof(StartOfRound).GetMethod("Start", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(sor, null);
                Console.WriteLine("a new round started");
                break;
            case "save":
                var gnm = GameNetworkManager.Instance;
                if (!gnm.isHostingGame) { Console.WriteLine("only the host saves"); break; }
                gnm.SaveGame();
                Console.WriteLine($"saved {gnm.currentSaveFileName}");
                break;
            case "dump":
                var root = rest.Length == 0 ? ship : ship.Find(rest) ??
                    HostLoop.Objects.FirstOrDefault(o => o.transform.parent == null && o.name == rest)?.transform;
                if (root == null) { Console.WriteLine($"no object {rest}"); break; }
                Dump(root, 0);
                if (rest.Length == 0)
                    foreach (var kv in sor.SpawnedShipUnlockables.OrderBy(kv => kv.Key))
                        if (kv.Value != null) Dump(kv.Value.transform, 0);
                break;
            default:
                Console.WriteLine(Help);
                break;
        }
    }

    /// Runs frames as the engine does, a millisecond of real time each so the sockets keep up
    private static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            HostLoop.Frame();
            Thread.Sleep(1);
        }
    }

    private static Vector3 Point(string[] w) => new Vector3(float.Parse(w[0], Inv), float.Parse(w[1], Inv), float.Parse(w[2], Inv));

    /// The unlockable's index by name (any case), or -1 after saying there is none
    private static int Unlockable(string name)
    {
        int id = Scene.Sor.unlockablesList.unlockables.FindIndex(u => string.Equals(u.unlockableName, name, StringComparison.OrdinalIgnoreCase));
        if (id < 0) Console.WriteLine($"no unlockable named {name}; there are: {string.Join(", ", Scene.Sor.unlockablesList.unlockables.Select(u => u.unlockableName))}");
        return id;
    }

    /// One line an object (name, active, world position, scale, enabled renderers and their glow, colliders and lights), then its children
    private static void Dump(Transform t, int depth)
    {
        var go = t.gameObject;
        var line = new StringBuilder().Append(' ', depth * 2).Append(t.name);
        if (!go.activeSelf) line.Append(" [off]");
        line.Append(" @").Append(t.position);
        if (t.lossyScale != Vector3.one) line.Append(" scale ").Append(t.lossyScale);
        foreach (var c in go.GetComponents<Component>())
            switch (c)
            {
                case Renderer r when r.enabled:
                    line.Append(" | mesh ").Append(r.bounds.size);
                    var block = new MaterialPropertyBlock();
                    r.GetPropertyBlock(block, 1);   // a bulb's lit glass
                    if (block.GetColor("_EmissiveColor") is var glow && glow.r + glow.g + glow.b > 0f) line.Append(" glow ").Append(glow);
                    break;
                case Collider col when col.enabled:
                    line.Append(col.isTrigger ? " | trigger " : " | collider ").Append(col.bounds.center).Append(' ').Append(col.bounds.size).Append(" L").Append(go.layer);
                    break;
                case Light l when l.enabled:
                    var hd = go.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
                    line.Append(" | light ").Append(hd != null ? $"{hd.intensity:0.##} {hd.lightUnit}" : l.intensity.ToString("0.##", Inv));
                    break;
            }
        Console.WriteLine(line.ToString());
        foreach (Transform child in t) Dump(child, depth + 1);
    }

    /// The folder of the example's own dll, or with --no-newship a copy of its dlls without NewShip.dll
    private static string PluginFolder(bool newShip)
    {
        string here = AppContext.BaseDirectory;
        if (newShip) return here;
        string dir = Path.Combine(Path.GetTempPath(), $"newship-example-{Environment.ProcessId}");
        Directory.CreateDirectory(dir);
        foreach (var f in Directory.GetFiles(here, "*.dll"))
            if (Path.GetFileName(f) != "NewShip.dll") File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
        return dir;
    }
}
