// Stand-in for UNet's NetworkServer: the host is always the server; Spawn registers the object.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static partial class NetworkServer
    {
        private static readonly List<GameObject> spawned = new List<GameObject>();

        public static bool active => true;
        // Host side: the objects spawned so far.
        public static IReadOnlyList<GameObject> Spawned => spawned;
        public static void Spawn(GameObject obj) => spawned.Add(obj);
    }
}
