// Stand-in for the maker's backend client, SBS (Alsanor.Services.SBS, .KeyValueStore, Alsanor.Core.Data,
// Alsanor.Core.Exceptions.Network): start-up, sign-in and the key-value store of player data. The backend server
// is not here: every request goes out through UnityWebRequest, which fails as offline on a later frame, and ends
// in SbsNetworkingRequestFailedException. Sign-in succeeds only when a test sets Authentication.serverUserId.
using System;
using System.Collections.Generic;
using System.Text;
using Alsanor.Core.Data;
using Alsanor.Core.Exceptions.Network;
using Alsanor.Services.KeyValueStore;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Alsanor.Core.Data
{
    public interface ISbsData
    {
        string Data { get; }
        int FormatVersion { get; }
    }
}

namespace Alsanor.Core.Exceptions.Network
{
    public class SbsNetworkingRequestFailedException : Exception
    {
        public SbsNetworkingRequestFailedException(string message) : base(message) { }
    }
}

namespace Alsanor.Services.SBS
{
    public static class SBS
    {
        public static string EnvironmentId { get; private set; }
        public static string AppVersion { get; private set; }

        public static SbsNetworking Networking { get; } = new SbsNetworking();
        public static ISbsKeyValueStore KeyValueStore { get; } = new SbsKeyValueStore();

        public static void Init(string environmentId, string appVersion)
        {
            EnvironmentId = environmentId;
            AppVersion = appVersion;
        }
    }

    /// <summary>Sends the client's requests to the backend of the environment SBS was started with.</summary>
    public sealed class SbsNetworking
    {
        internal UnityWebRequest Send(string path, string body = null)
        {
            var url = "https://sbs.backend.example/" + SBS.EnvironmentId + "/" + path;
            var request = body == null ? UnityWebRequest.Get(url) : UnityWebRequest.Put(url, Encoding.UTF8.GetBytes(body));
            request.SetRequestHeader("X-App-Version", SBS.AppVersion);
            request.SendWebRequest();
            return request;
        }

        internal static SbsNetworkingRequestFailedException Failure(UnityWebRequest request) =>
            request.isNetworkError || request.isHttpError ? new SbsNetworkingRequestFailedException(request.error) : null;
    }

    public sealed class UserContext
    {
        public string user_id;
        public string device_id;
    }

    public static class Authentication
    {
        /// <summary>For tests: the user id the backend gives at sign-in. Null (the default): sign-in fails as offline.</summary>
        public static string serverUserId;

        static string userId;

        public static UserContext GetUserContext() =>
            new UserContext { user_id = userId, device_id = Core.DeviceInfo.DeviceId.uniqueIdentifier };

        /// <summary>Signs the device in, trying again up to maxRetries times; its result is the user context.</summary>
        public static IEnumerator<UserContext> Authenticate(int maxRetries)
        {
            for (int attempt = 0; ; attempt++)
            {
                using (var request = SBS.Networking.Send("auth", JsonConvert.SerializeObject(GetUserContext())))
                {
                    while (!request.isDone) yield return null;
                    var failure = SbsNetworking.Failure(request);
                    if (failure == null || serverUserId != null)
                    {
                        userId = serverUserId ?? JsonConvert.DeserializeObject<UserContext>(request.downloadHandler.text).user_id;
                        yield return GetUserContext();
                        yield break;
                    }
                    if (attempt >= maxRetries) throw failure;
                }
            }
        }

        public static void Logout() => userId = null;
    }
}

namespace Alsanor.Services.KeyValueStore
{
    public sealed class SbsReadResult
    {
        public SbsStoredData Data;
    }

    public sealed class SbsWriteResult { }

    public sealed class SbsStoredData : ISbsData
    {
        public string Data { get; set; }
        public int FormatVersion { get; set; }
    }

    public interface ISbsKeyValueStore
    {
        IEnumerator<SbsReadResult> ReadFromBucket(string bucket);
        IEnumerator<SbsWriteResult> WriteJsonToBucket(string bucket, string json, int formatVersion, Func<ISbsData, ISbsData, ISbsData> mergeHandler);
    }

    /// <summary>The player's data in the backend, bucket by bucket. A write that meets newer data on the server
    /// merges it with the handler and writes the merge.</summary>
    sealed class SbsKeyValueStore : ISbsKeyValueStore
    {
        public IEnumerator<SbsReadResult> ReadFromBucket(string bucket)
        {
            using (var request = Services.SBS.SBS.Networking.Send("kvs/" + bucket))
            {
                while (!request.isDone) yield return null;
                var failure = Services.SBS.SbsNetworking.Failure(request);
                if (failure != null) throw failure;
                yield return new SbsReadResult { Data = JsonConvert.DeserializeObject<SbsStoredData>(request.downloadHandler.text) };
            }
        }

        public IEnumerator<SbsWriteResult> WriteJsonToBucket(string bucket, string json, int formatVersion, Func<ISbsData, ISbsData, ISbsData> mergeHandler)
        {
            SbsReadResult server = null;
            var read = ReadFromBucket(bucket);
            while (read.MoveNext())
            {
                server = read.Current;
                yield return null;
            }
            ISbsData mine = new SbsStoredData { Data = json, FormatVersion = formatVersion };
            if (server?.Data?.Data != null) mine = mergeHandler(mine, server.Data);
            var stored = new SbsStoredData { Data = mine.Data, FormatVersion = mine.FormatVersion };
            using (var request = Services.SBS.SBS.Networking.Send("kvs/" + bucket, JsonConvert.SerializeObject(stored)))
            {
                while (!request.isDone) yield return null;
                var failure = Services.SBS.SbsNetworking.Failure(request);
                if (failure != null) throw failure;
                yield return new SbsWriteResult();
            }
        }
    }
}
