// Stand-in for the game's player controller (GameNetcodeStuff.PlayerControllerB): who a player is.
using Unity.Netcode;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong playerClientId;
        public string playerUsername;
    }
}
