/*
 * Uploads bytes or UTF-8 text by HTTP PUT to a public file-hosting service under the given name.
 * The response body, which holds the file's address, is delivered through a coroutine-style
 * enumerator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

namespace PuzzleCore
{
    public static class Uploader
    {
        /// <summary>
        /// The enumerator yields null on each step while the request runs, then yields the response
        /// text, or null on failure, as its final value. The caller must step it to the end and
        /// read the last Current.
        /// </summary>
        public static IEnumerator<string> UploadAndGetUrl(byte[] bytes, string name)
        {
            string result = null;
            string url = string.Format("https://transfer.sh/{0}", name);
            using (var webRequest = UnityWebRequest.Put(url, bytes))
            {
                // This header sets the maximum number of downloads the host allows for the
                // uploaded file.
                webRequest.SetRequestHeader("Max-Downloads", "999");

                webRequest.Send();

                while (!webRequest.isDone)
                {
                    yield return null;
                }

                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    Debug.LogError("Failed to create a gist: " + webRequest.error);
                }
                else
                {
                    result = webRequest.downloadHandler.text;
                }
            }
            // result is an already-copied string, so it is still valid after the request has been
            // disposed.
            yield return result;
        }

        /// <summary>
        /// This overload is not an iterator. The text is encoded when the method is called, and the
        /// upload starts only when the returned enumerator is stepped.
        /// </summary>
        public static IEnumerator<string> UploadAndGetUrl(string text, string name)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return UploadAndGetUrl(bytes, name);
        }
    }
}
