// Stand-in for the framework's local storage over the SBS client's base-path storage: the player's data, key by
// key, in files under Application.persistentDataPath (sbs/, or sbs/<user or device id>/ when user specific).
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    public interface ILocalStorage
    {
        void Save(string key, IFormatVersionedData data);
        IFormatVersionedData Load(string key);
        void Delete(string key);
    }

    public class SbsLocalStorage : ILocalStorage
    {
        readonly bool userSpecific;

        public SbsLocalStorage(bool userSpecific) { this.userSpecific = userSpecific; }

        sealed class Stored
        {
            public string data;
            public int formatVersion;
        }

        string PathOf(string key)
        {
            var folder = Path.Combine(Application.persistentDataPath, "sbs");
            if (userSpecific)
            {
                var user = Alsanor.Services.SBS.Authentication.GetUserContext();
                folder = Path.Combine(folder, user.user_id ?? user.device_id);
            }
            return Path.Combine(folder, key + ".json");
        }

        public void Save(string key, IFormatVersionedData data)
        {
            var file = PathOf(key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(new Stored { data = data.Data, formatVersion = data.FormatVersion }));
        }

        public IFormatVersionedData Load(string key)
        {
            var file = PathOf(key);
            if (!File.Exists(file)) return null;
            var stored = JsonConvert.DeserializeObject<Stored>(File.ReadAllText(file));
            return new FormatVersionedData(stored.data, stored.formatVersion);
        }

        public void Delete(string key) => File.Delete(PathOf(key));
    }
}
