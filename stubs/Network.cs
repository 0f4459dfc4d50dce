// Stand-ins for Unity Netcode's NetworkManager (is this machine hosting, is a session running) and
// for Steam's lobby (Steamworks.Data.Lobby), whose data every copy of one lobby shares.
using System.Collections.Generic;

namespace Unity.Netcode
{
    public class NetworkManager
    {
        public static NetworkManager Singleton { get; set; }

        public bool IsHost { get; set; }

        public bool IsListening { get; set; }
    }
}

namespace Steamworks.Data
{
    public struct Lobby
    {
        private static readonly Dictionary<ulong, Dictionary<string, string>> DataById = new Dictionary<ulong, Dictionary<string, string>>();

        public Lobby(ulong id) => Id = id;

        public ulong Id { get; }

        public string GetData(string key)
        {
            return DataById.TryGetValue(Id, out var data) && data.TryGetValue(key, out var value) ? value : "";
        }

        public bool SetData(string key, string value)
        {
            if (!DataById.TryGetValue(Id, out var data))
                DataById[Id] = data = new Dictionary<string, string>();
            data[key] = value;
            return true;
        }
    }
}
