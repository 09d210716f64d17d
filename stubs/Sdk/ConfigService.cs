// Stand-in for the maker's remote config client (Alsanor.Services.ConfigServiceV2) and its JSON helper
// (Alsanor.Foundation.Json): the configs shipped with the game (Resources/Config/bundled_configs), the configs
// last fetched (kept in a file under Application.persistentDataPath), and the fetch, which goes out through the
// SBS client and so fails as offline on a later frame.
using System.Collections.Generic;
using System.IO;
using Alsanor.Foundation.Json;
using Alsanor.Services.SBS;
using Newtonsoft.Json;
using UnityEngine;

namespace Alsanor.Foundation.Json
{
    public static class JSON
    {
        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}

namespace Alsanor.Services.ConfigServiceV2
{
    public enum FetchResult { Success, Failed, Unchanged }

    /// <summary>A set of configs as one JSON text, and the A/B test groups they were chosen for.</summary>
    public sealed class ConfigData
    {
        public string json;
        public string abTests;
    }

    public class BundledSource
    {
        public const string ResourcePath = "Config/bundled_configs";

        public ConfigData Read() => new ConfigData { json = Resources.Load<TextAsset>(ResourcePath)?.text };
    }

    public static class SbsConfigService
    {
        public class Result
        {
            public FetchResult result;
        }
    }

    public class SbsConfigService<T>
    {
        readonly SbsNetworking networking;
        readonly string environmentId, trackingId, appVersion;

        public SbsConfigService(SbsNetworking networking, string environmentId, string trackingId, string appVersion, string publicKey)
        {
            this.networking = networking;
            this.environmentId = environmentId;
            this.trackingId = trackingId;
            this.appVersion = appVersion;
        }

        /// <summary>Only the bundled configs, not the fetched ones.</summary>
        public bool BundledOnly { get; set; }

        public string AbTests => Cached()?.abTests;

        string CacheFile => Path.Combine(Application.persistentDataPath, "configs", environmentId + "_" + appVersion + ".json");

        ConfigData Cached() => BundledOnly || !File.Exists(CacheFile) ? null : JsonConvert.DeserializeObject<ConfigData>(File.ReadAllText(CacheFile));

        /// <summary>The configs last fetched, or else the bundled ones.</summary>
        public T GetLatest() => JSON.Deserialize<T>((Cached() ?? new BundledSource().Read()).json);

        public void ClearConfigCache() => File.Delete(CacheFile);

        public IEnumerator<SbsConfigService.Result> Fetch()
        {
            using (var request = networking.Send("configs/" + appVersion + "?tracking_id=" + trackingId))
            {
                while (!request.isDone) yield return null;
                if (SbsNetworking.Failure(request) != null)
                {
                    yield return new SbsConfigService.Result { result = FetchResult.Failed };
                    yield break;
                }
                var fetched = JsonConvert.DeserializeObject<ConfigData>(request.downloadHandler.text);
                var cached = Cached();
                bool unchanged = cached != null && cached.json == fetched.json && cached.abTests == fetched.abTests;
                if (!unchanged)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
                    File.WriteAllText(CacheFile, JsonConvert.SerializeObject(fetched));
                }
                yield return new SbsConfigService.Result { result = unchanged ? FetchResult.Unchanged : FetchResult.Success };
            }
        }
    }
}
