// Stand-in for UnityEngine.Networking.UnityWebRequest and its download handler: there is no network here, so a
// request that is sent ends on the next frame as a network error, as it would on a device that is offline.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        AsyncOperation operation;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest();

        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest();

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => false;
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value) { }

        public AsyncOperation Send() => SendWebRequest();

        public AsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be modified");
            operation = new AsyncOperation();
            StandIn.PlayerLoop.Enqueue(operation, () =>
            {
                isDone = true;
                isNetworkError = true;
                error = "Cannot resolve destination host";
            });
            return operation;
        }

        public void Dispose() { }
    }

    public class DownloadHandler
    {
        public string text => "";
    }
}
