/*
 * Runs the hull handshake over Netcode named messages, driven each frame by Tick from the
 * StartOfRound Update postfix. A client sends an ask every 3 seconds until the first hello
 * arrives. It flies the hull that hello names, or vanilla if the hello can't be used, and sends an
 * ack with its hull. The host records when each client joined and what it acked, and
 * Handshake.NeedsWarning decides when to warn once about that client. A hull change reaches a
 * client as a later hello and waits until the client's ship is in orbit; a host-side change waits
 * the same way through hostPickChanged. All of this static state is cleared per game by
 * ClearSession.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using NewShip.Core;

namespace NewShip
{
    // Named messages: a client asks, the host says which hull this lobby flies, and the client
    // answers with what it actually got; the host can also tell every client to re-seat. The host
    // warns once about any client that never answers or can't fly the hull.
    internal static class Net
    {
        /// <summary>
        /// These names are the only routing key between host and client, so both sides must use the
        /// same strings.
        /// </summary>
        private const string AskMsg = "NewShip.Ask";
        private const string HelloMsg = "NewShip.Hello";
        private const string AckMsg = "NewShip.Ack";
        private const string ReseatMsg = "NewShip.Reseat";

        /// <summary>
        /// When each client joined, or the last hull swap, in realtimeSinceStartup seconds; the host
        /// never appears here.
        /// </summary>
        private static readonly Dictionary<ulong, float> joinedAt = new Dictionary<ulong, float>();
        /// <summary>
        /// The hull each client reported in its ack, kept only on the host.
        /// </summary>
        private static readonly Dictionary<ulong, HullId> answers = new Dictionary<ulong, HullId>();
        /// <summary>
        /// Clients already warned about; once a client is in here it isn't warned again until a
        /// hull swap or a disconnect clears it.
        /// </summary>
        private static readonly HashSet<ulong> warned = new HashSet<ulong>();
        /// <summary>
        /// Reused each tick to collect the clients to warn; it is cleared first.
        /// </summary>
        private static readonly List<ulong> scratch = new List<ulong>();

        /// <summary>
        /// The managers the handlers and callbacks were last attached to. Register runs every tick,
        /// so comparing against these attaches them once per manager and again when a new manager
        /// shows up.
        /// </summary>
        private static CustomMessagingManager registeredOn;
        private static NetworkManager callbacksOn;
        /// <summary>
        /// gotHello marks that a client has had its first hello; hostPickChanged marks a host pick
        /// still waiting for orbit.
        /// </summary>
        private static bool gotHello, hostPickChanged;
        /// <summary>
        /// The realtime second when the client may send its next ask.
        /// </summary>
        private static float nextAsk;
        private static int asks;
        /// <summary>
        /// The newest hello text received while the ship was out of orbit, or null.
        /// </summary>
        private static string heldHello;

        private static NetworkManager NM => NetworkManager.Singleton;
        private static bool Online => NM != null && NM.IsListening && NM.CustomMessagingManager != null;

        /// <summary>
        /// Safe to call repeatedly. It is called from the Start prefix and from every Tick, so
        /// handlers get attached even if the messaging manager appears after the round starts.
        /// </summary>
        internal static void Register()
        {
            var manager = NM;
            if (manager == null) return;
            // The connect and disconnect callbacks are attached before the messaging-manager
            // check, so they are in place even while CustomMessagingManager is still null.
            if (callbacksOn != manager)
            {
                manager.OnClientConnectedCallback += OnConnected;
                manager.OnClientDisconnectCallback += OnDisconnected;
                callbacksOn = manager;
            }
            if (manager.CustomMessagingManager == null || registeredOn == manager.CustomMessagingManager) return;
            var msg = manager.CustomMessagingManager;
            // Only the host answers an ask, and it replies with a hello to the client that sent
            // it.
            msg.RegisterNamedMessageHandler(AskMsg, (sender, r) => { if (NM.IsServer) SendHello(sender); });
            msg.RegisterNamedMessageHandler(HelloMsg, OnHello);
            msg.RegisterNamedMessageHandler(AckMsg, (sender, r) =>
            {
                if (!NM.IsServer) return;
                // The ack carries the client's hull as an int.
                r.ReadValueSafe(out int v);
                answers[sender] = (HullId)v;
                Plugin.V($"client {sender} flies {(HullId)v}");
            });
            msg.RegisterNamedMessageHandler(ReseatMsg, (sender, r) =>
            {
                // Only clients act on a re-seat. A failure is logged and not allowed to escape the
                // message handler.
                if (NM.IsServer) return;
                try { Reseat.OnHostReseat(); }
                catch (Exception e) { Plugin.Log.LogError($"Re-seat failed: {e}"); }
            });
            registeredOn = msg;
        }

        /// <summary>
        /// The host starts each client's warning clock on connect; the host's own id is never
        /// tracked.
        /// </summary>
        private static void OnConnected(ulong id) { if (NM != null && NM.IsServer && id != NetworkManager.ServerClientId) joinedAt[id] = Time.realtimeSinceStartup; }
        /// <summary>
        /// Dropping the client from all three sets means a reconnect under the same id starts
        /// fresh.
        /// </summary>
        private static void OnDisconnected(ulong id) { joinedAt.Remove(id); answers.Remove(id); warned.Remove(id); }

        private static void OnHello(ulong sender, FastBufferReader r)
        {
            if (NM.IsServer) return;
            // Read order must match SendHello: the hello string first, then the Xmas field.
            r.ReadValueSafe(out string text);
            Plugin.Xmas?.ReadField(r);
            // A later hello changes the hull live, and that swap waits for orbit: hold it until the
            // ship is back in orbit. A newer hello replaces a held one.
            bool reroute = gotHello;
            gotHello = true;
            // The first hello is applied at once, even on a moon; only later ones, which are live
            // swaps, wait for orbit.
            if (reroute && !Current.InOrbit(StartOfRound.Instance))
            {
                heldHello = text;
                return;
            }
            Take(text, reroute);
        }

        // Flies whatever the host said and answers, from the hello itself or from one held while the
        // ship was out of orbit.
        private static void Take(string text, bool live)
        {
            // A hello that won't decode still gets an answer: the client flies vanilla and acks
            // vanilla, so the host warns about it.
            if (!Hello.TryDecode(text, out var theirs))
            {
                Plugin.Log.LogWarning($"Unreadable hello from the host: {text}");
                Current.Set(HullId.Vanilla, "unreadable hello", live);
                SendAck(HullId.Vanilla);
                return;
            }
            // Handshake.Check compares versions and whether the host's hull is built here, then
            // returns through fly the hull to use.
            var result = Handshake.Check(theirs, Plugin.Version, id => Catalog.Get(id)?.Built == true, out var fly);
            if (result == HandshakeResult.VersionDiffers) Plugin.Log.LogWarning($"The host has NewShip {theirs.ModVersion}, you have {Plugin.Version}");
            if (result == HandshakeResult.FallBackToVanilla) Plugin.Log.LogWarning($"Can't fly the host's {theirs.Hull}; flying vanilla");
            // When live is true this is a mid-game swap, not the client's first pick.
            Current.Set(fly, live ? "the host changed it" : "the host's pick", live);
            SendAck(fly);
        }

        /// <summary>
        /// Called from the StartOfRound Start prefix, so every game starts with no answers, no
        /// pending pick and the asking count at zero.
        /// </summary>
        internal static void ClearSession()
        {
            joinedAt.Clear(); answers.Clear(); warned.Clear();
            gotHello = false; hostPickChanged = false; heldHello = null;
            asks = 0; nextAsk = 0f;
        }

        /// <summary>
        /// Only raises a flag, and only on a host in a game; Tick applies the pick once the ship is
        /// in orbit.
        /// </summary>
        internal static void HostPickChanged()
        {
            if (NM != null && NM.IsServer && StartOfRound.Instance != null) hostPickChanged = true;
        }

        // Waits for orbit: the host's Hull entry can change while the ship is on a moon.
        private static void ApplyHostPick(float now)
        {
            // Cleared first, so a pick that throws is dropped and not retried every frame.
            hostPickChanged = false;
            HullId picked;
            try { picked = Picker.Resolve(Picker.Parse(Plugin.Hull.Value)); }
            catch (Exception e) { Plugin.Log.LogError($"The hull pick failed: {e}"); return; }
            if (picked == Current.Hull) return;

            try { Current.Set(picked, "the host changed it", live: true); }
            catch (Exception e) { Plugin.Log.LogError($"The hull swap failed: {e}"); }

            // Old acks and warnings are for the previous hull. Each client's clock restarts at
            // now, so clients get the full grace period to ack the new hull before any warning.
            answers.Clear(); warned.Clear();
            foreach (ulong id in new List<ulong>(joinedAt.Keys)) joinedAt[id] = now;
            int told = 0;
            // These clients already had their first hello, so their OnHello treats this one as a
            // live swap.
            foreach (ulong client in NM.ConnectedClientsIds)
                if (client != NetworkManager.ServerClientId) { SendHello(client); told++; }
            Plugin.Log.LogInfo($"Told {told} client(s) the lobby now flies {Current.Spec?.DisplayName ?? "the vanilla ship"}");
        }

        private static void SendHello(ulong to)
        {
            // Starts at 64 bytes and may grow to 1024.
            using var w = new FastBufferWriter(64, Allocator.Temp, 1024);
            w.WriteValueSafe(new Hello(Plugin.Version, Current.Hull, 1).Encode());
            Plugin.Xmas?.WriteField(w);
            NM.CustomMessagingManager.SendNamedMessage(HelloMsg, to, w, NetworkDelivery.Reliable);
        }

        internal static void BroadcastHello()
        {
            if (!Online || !NM.IsServer) return;
            foreach (ulong client in NM.ConnectedClientsIds)
                if (client != NetworkManager.ServerClientId) SendHello(client);
        }

        internal static void SendReseat()
        {
            if (!Online || !NM.IsServer) return;
            foreach (ulong client in NM.ConnectedClientsIds)
                if (client != NetworkManager.ServerClientId)
                {
                    // The re-seat message has no payload; the name alone is the command.
                    using var w = new FastBufferWriter(4, Allocator.Temp);
                    NM.CustomMessagingManager.SendNamedMessage(ReseatMsg, client, w, NetworkDelivery.Reliable);
                }
        }

        private static void SendAck(HullId fly)
        {
            using var w = new FastBufferWriter(8, Allocator.Temp);
            w.WriteValueSafe((int)fly);
            NM.CustomMessagingManager.SendNamedMessage(AckMsg, NetworkManager.ServerClientId, w, NetworkDelivery.Reliable);
        }

        /// <summary>
        /// Every frame: on the host, pending swaps and warnings; on a client, held hellos and
        /// repeated asks.
        /// </summary>
        internal static void Tick()
        {
            if (!Online) return;
            // Picks up a network or messaging manager that was created after the round started.
            Register();
            float now = Time.realtimeSinceStartup;
            if (NM.IsServer)
            {
                // A hull picked while the ship was away swaps in once it's back in orbit.
                if (hostPickChanged && Current.InOrbit(StartOfRound.Instance)) ApplyHostPick(now);
                scratch.Clear();
                foreach (var kv in joinedAt)
                {
                    bool answered = answers.TryGetValue(kv.Key, out var fly);
                    // A client qualifies once it isn't warned yet and Handshake.NeedsWarning
                    // accepts its acked hull, or null if it never acked, and the seconds since it
                    // joined.
                    if (!warned.Contains(kv.Key) && Handshake.NeedsWarning(Current.Hull, answered ? fly : (HullId?)null, now - kv.Value)) scratch.Add(kv.Key);
                }
                foreach (ulong id in scratch)
                {
                    warned.Add(id);
                    // A client that acked yet still qualifies has the mod but not this hull; one
                    // that never acked is taken as not having NewShip.
                    string why = answers.ContainsKey(id) ? $"can't fly the {Current.Spec?.DisplayName}" : "doesn't have NewShip";
                    Plugin.Log.LogWarning($"Client {id} {why}");
                    HUDManager.Instance?.DisplayTip("New Ship", $"A player {why}. They see the vanilla ship and will walk through walls.", true, false, "LC_Tip1");
                }
                // The host never asks; the rest of Tick is client-only.
                return;
            }
            // A lobby that changed hull while this client was out of orbit: apply the held hello now.
            if (heldHello != null && Current.InOrbit(StartOfRound.Instance)) { string text = heldHello; heldHello = null; Take(text, live: true); }
            // Asking stops for good after the first hello. Until then the client waits out nextAsk
            // and needs to be connected with a round loaded.
            if (gotHello || now < nextAsk || !NM.IsConnectedClient || StartOfRound.Instance == null) return;
            asks++;
            nextAsk = now + 3f;
            // Logs the 1st try and every 10th. At 3 seconds apart, tries 10, 20 and 30 fall about
            // 30 seconds apart.
            if (asks == 1 || asks % 10 == 0) Plugin.Log.LogInfo($"Asking the host which ship this lobby flies (try {asks})");
            var w = new FastBufferWriter(4, Allocator.Temp);
            try { NM.CustomMessagingManager.SendNamedMessage(AskMsg, NetworkManager.ServerClientId, w, NetworkDelivery.Reliable); }
            finally { w.Dispose(); }
        }
    }

    /// <summary>
    /// Hooks the StartOfRound lifecycle to reset, set the hull and tick the mod each frame.
    /// </summary>
    [HarmonyPatch(typeof(StartOfRound))]
    internal static class StartOfRoundHooks
    {
        // Each game starts a fresh session; the host picks the hull from its config.
        [HarmonyPrefix]
        [HarmonyPatch("Start")]
        private static void StartPrefix()
        {
            // All per-game state is cleared before the host sets a hull, so nothing from the last
            // game leaks into this one.
            Net.ClearSession();
            Reseat.ClearSession();
            Current.Reset();
            Applier.ClearScene();
            HideConsoleHelmet();
            Net.Register();
            // Only the host reads its config here; a client gets its hull from the host's hello.
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
            {
                try { Current.Set(Picker.Resolve(Picker.Parse(Plugin.Hull.Value)), "host config"); }
                catch (Exception e) { Plugin.Log.LogError($"The hull swap failed: {e}"); }
            }
        }

        // The suit parts on the console are hidden on Start and again after each landing.
        [HarmonyPostfix]
        [HarmonyPatch("OnShipLandedMiscEvents")]
        private static void HideConsoleHelmet()
        {
            // Also called directly by the Start prefix; turns off every renderer and collider
            // under the part, inactive ones included.
            var part = Applier.Ship?.Find(Vanilla.ConsoleHelmetPath);
            if (part == null) return;
            foreach (var r in part.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            foreach (var c in part.GetComponentsInChildren<Collider>(true)) c.enabled = false;
        }

        [HarmonyPostfix]
        [HarmonyPatch("Start")]
        private static void StartPostfix()
        {
            // Host only; any failure in the old-save check is logged and doesn't stop the round
            // from starting.
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer) return;
            try { SaveFix.AfterLoad(); } catch (Exception e) { Plugin.Log.LogError($"The old-save check failed: {e}"); }
        }

        [HarmonyPostfix]
        [HarmonyPatch("Update")]
        private static void Update()
        {
            // Runs after every StartOfRound Update: the handshake first, then re-seating, then the
            // Christmas features.
            Net.Tick();
            Reseat.Tick();
            XmasDeco.Tick();
            XmasGift.Tick();
            XmasSound.Tick();
        }
    }
}
