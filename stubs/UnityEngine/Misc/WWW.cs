// Part of the engine stand-in (UnityEngine): WWW, a real HTTP request (GET, or POST when there is data to send) made on
// a background task (a file:// URL is read from disk); a coroutine waits on it until isDone. An HTTP error status gives error "<code> <reason>" and the
// response body as text, as the engine does.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        volatile bool m_IsDone;

        public WWW(string url)
            : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form)
            : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData)
            : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Task.Run(() => Send(url, postData, headers));
        }

        /// <summary>
        /// Version, CRC and hash are ignored and nothing is cached here, so every call downloads
        /// the URL again, unlike the engine, which keeps and reuses a cached copy for the same
        /// version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) => new WWW(url);

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) => new WWW(url);

        public bool isDone => m_IsDone;

        /// <summary>
        /// Progress jumps straight from 0 to 1 when the request ends; the engine reports the
        /// fraction downloaded so far.
        /// </summary>
        public float progress => m_IsDone ? 1f : 0f;

        public string error => m_IsDone ? m_Error : null;

        public byte[] bytes => m_IsDone ? m_Bytes : new byte[0];

        public string text => Encoding.UTF8.GetString(bytes);

        public Dictionary<string, string> responseHeaders => m_IsDone ? m_Headers : new Dictionary<string, string>();

        // A new texture from the downloaded image each time it is asked for.
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public AssetBundle assetBundle => null;

        public override bool keepWaiting => !m_IsDone;

        public void Dispose() => cancel.Cancel();

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    m_Bytes = await File.ReadAllBytesAsync(new Uri(url).LocalPath, cancel.Token);
                    m_Headers = new Dictionary<string, string>();
                    m_IsDone = true;
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
                {
                    m_Bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    Dictionary<string, string> received = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                    {
                        received[h.Key] = string.Join(", ", h.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                    {
                        received[h.Key] = string.Join(", ", h.Value);
                    }
                    m_Headers = received;
                    if (!response.IsSuccessStatusCode)
                    {
                        m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                // A failed read or send, or one cancelled by Dispose, leaves the .NET exception's
                // message as the error, so its wording is not the engine's.
                m_Error = e.Message;
            }
            m_IsDone = true;
        }
    }

    // A form to post; nothing in the game fills one, so its data is empty.
    public sealed class WWWForm
    {
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public byte[] data => new byte[0];
    }
}
