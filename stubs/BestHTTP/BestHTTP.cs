// A small replacement of BestHTTP over System.Net.Http, written for this project: only what the game's scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    /// <summary>
    /// One HTTP request. Send() runs it off the calling thread and posts every callback to the
    /// SynchronizationContext that was current at Send (the thread pool, one callback at a time,
    /// when there was none). State and Exception are set right before each callback runs.
    /// </summary>
    public sealed class HTTPRequest : IDisposable
    {
        static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.None,
        })
        { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<(string field, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

        readonly object gate = new object();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly OnRequestFinishedDelegate callback;
        SynchronizationContext context;
        Task poolChain = Task.CompletedTask;
        bool sent, aborted, disposed, finalDelivered, processingPending;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            this.callback = callback;
        }

        public Uri Uri { get; set; }
        public HTTPMethods MethodType { get; set; }
        /// <summary>Sends Cache-Control: no-cache and Pragma: no-cache (unless set by SetHeader).</summary>
        public bool DisableCache { get; set; }
        /// <summary>The body as is; takes precedence over AddField/AddBinaryData.</summary>
        public byte[] RawData { get; set; }
        /// <summary>
        /// Whole-request limit; with UseStreaming it limits the wait for the headers and then each
        /// wait between pieces of the body. Zero or negative means no limit.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; } = 4096;
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public Exception Exception { get; private set; }

        /// <summary>Sets (replaces) a header; content headers such as Content-Type go on the body.</summary>
        public void SetHeader(string name, string value) { headers[name] = value; }

        /// <summary>Adds a form field: the body becomes application/x-www-form-urlencoded (multipart once a file is added).</summary>
        public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value ?? "")); }

        /// <summary>Adds a file: the body becomes multipart/form-data with all fields and files.</summary>
        public void AddBinaryData(string fieldName, byte[] data, string fileName, string mimeType)
        {
            files.Add((fieldName, data ?? Array.Empty<byte>(), fileName, mimeType));
        }

        /// <summary>Starts the request; the callback never runs inside Send. A request can be sent once.</summary>
        public void Send()
        {
            lock (gate)
            {
                if (sent) throw new InvalidOperationException("HTTPRequest was already sent.");
                if (disposed) throw new ObjectDisposedException(nameof(HTTPRequest));
                sent = true;
            }
            context = SynchronizationContext.Current;
            State = HTTPRequestStates.Queued;
            HttpRequestMessage message = null;
            Exception error = null;
            try { message = BuildMessage(); }
            catch (Exception e) { error = e; }
            if (message == null)
                Post(HTTPRequestStates.Error, null, error, false);
            else
                Task.Run(() => RunAsync(message));
        }

        /// <summary>
        /// Stops a sent request: the callback then runs once more, with Aborted and a null response,
        /// and nothing after that. No effect before Send or once the final callback has run.
        /// </summary>
        public void Abort()
        {
            lock (gate)
            {
                if (!sent || aborted || disposed || finalDelivered) return;
                aborted = true;
            }
            cancel.Cancel();
            Post(HTTPRequestStates.Aborted, null, null, false);
        }

        /// <summary>Cancels any transfer still running; no callback follows except an Aborted one already asked for.</summary>
        public void Dispose()
        {
            lock (gate)
            {
                if (disposed) return;
                disposed = true;
            }
            cancel.Cancel();
        }

        HttpRequestMessage BuildMessage()
        {
            HttpMethod method;
            switch (MethodType)
            {
                case HTTPMethods.Head: method = HttpMethod.Head; break;
                case HTTPMethods.Post: method = HttpMethod.Post; break;
                case HTTPMethods.Put: method = HttpMethod.Put; break;
                case HTTPMethods.Delete: method = HttpMethod.Delete; break;
                case HTTPMethods.Patch: method = HttpMethod.Patch; break;
                default: method = HttpMethod.Get; break;
            }
            var message = new HttpRequestMessage(method, Uri);

            if (RawData != null)
                message.Content = new ByteArrayContent(RawData);
            else if (files.Count > 0)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var f in fields)
                {
                    var part = new ByteArrayContent(Encoding.UTF8.GetBytes(f.Value));
                    part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = Quote(f.Key) };
                    multipart.Add(part);
                }
                foreach (var f in files)
                {
                    var part = new ByteArrayContent(f.data);
                    part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = Quote(f.field),
                        FileName = Quote(string.IsNullOrEmpty(f.fileName) ? f.field : f.fileName),
                    };
                    part.Headers.TryAddWithoutValidation("Content-Type", string.IsNullOrEmpty(f.mimeType) ? "application/octet-stream" : f.mimeType);
                    multipart.Add(part);
                }
                message.Content = multipart;
            }
            else if (fields.Count > 0)
                message.Content = new FormUrlEncodedContent(fields);

            if (DisableCache)
            {
                if (!headers.ContainsKey("Cache-Control")) message.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
                if (!headers.ContainsKey("Pragma")) message.Headers.TryAddWithoutValidation("Pragma", "no-cache");
            }
            foreach (var h in headers)
            {
                if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue; // the body decides
                if (message.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                // Not a request header, so a content header (or an invalid name, which is skipped).
                if (message.Content == null)
                {
                    if (method == HttpMethod.Get || method == HttpMethod.Head) continue;
                    message.Content = new ByteArrayContent(Array.Empty<byte>());
                }
                try
                {
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                catch (Exception) { }
            }
            return message;
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\"", "\\\"") + "\"";

        async Task RunAsync(HttpRequestMessage message)
        {
            using var timeout = new CancellationTokenSource();
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token, timeout.Token);
            void Arm() { if (Timeout > TimeSpan.Zero) timeout.CancelAfter(Timeout); }
            try
            {
                Arm();
                using (message)
                using (HttpResponseMessage answer = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked.Token).ConfigureAwait(false))
                {
                    var response = new HTTPResponse(answer);
                    if (!UseStreaming || !response.IsSuccess)
                    {
                        // Only a successful body is streamed: an error page is not handed over as fragments.
                        response.Data = await answer.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
                        Post(HTTPRequestStates.Finished, response, null, UseStreaming);
                        return;
                    }
                    response.Data = Array.Empty<byte>();
                    int size = StreamFragmentSize > 0 ? StreamFragmentSize : 4096;
                    using Stream body = await answer.Content.ReadAsStreamAsync(linked.Token).ConfigureAwait(false);
                    byte[] buffer = new byte[size];
                    int filled = 0;
                    while (true)
                    {
                        Arm();
                        int read = await body.ReadAsync(buffer, filled, size - filled, linked.Token).ConfigureAwait(false);
                        if (read > 0) filled += read;
                        if (filled > 0 && (filled == size || read == 0))
                        {
                            byte[] fragment = new byte[filled];
                            Buffer.BlockCopy(buffer, 0, fragment, 0, filled);
                            filled = 0;
                            response.AddFragment(fragment);
                            if (read > 0) // at the end the Finished callback hands over what is left
                            {
                                bool post;
                                lock (gate) { post = !processingPending; processingPending = true; }
                                if (post) Post(HTTPRequestStates.Processing, response, null, false);
                            }
                        }
                        if (read == 0) break;
                    }
                    Post(HTTPRequestStates.Finished, response, null, true);
                }
            }
            catch (Exception e)
            {
                if (cancel.IsCancellationRequested) return; // Abort (which posts its own callback) or Dispose
                if (timeout.IsCancellationRequested)
                    Post(HTTPRequestStates.TimedOut, null, null, false);
                else
                    Post(HTTPRequestStates.Error, null, e, false);
            }
        }

        void Post(HTTPRequestStates state, HTTPResponse response, Exception error, bool streamingFinished)
        {
            SendOrPostCallback run = _ => Deliver(state, response, error, streamingFinished);
            if (context != null)
            {
                context.Post(run, null);
                return;
            }
            lock (gate)
            {
                poolChain = poolChain.ContinueWith(_ =>
                {
                    try { run(null); }
                    catch (Exception e) { Console.Error.WriteLine("BestHTTP callback threw: " + e); }
                }, TaskScheduler.Default);
            }
        }

        void Deliver(HTTPRequestStates state, HTTPResponse response, Exception error, bool streamingFinished)
        {
            lock (gate)
            {
                if (finalDelivered) return;
                if (state == HTTPRequestStates.Processing) processingPending = false;
                if ((aborted || disposed) && state != HTTPRequestStates.Aborted) return;
                if (state != HTTPRequestStates.Processing) finalDelivered = true;
            }
            State = state;
            Exception = error;
            if (response != null) response.IsStreamingFinished = streamingFinished;
            callback?.Invoke(this, response);
        }
    }

    public sealed class HTTPResponse
    {
        readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        readonly object gate = new object();
        List<byte[]> fragments = new List<byte[]>();
        string text;

        internal HTTPResponse(HttpResponseMessage answer)
        {
            StatusCode = (int)answer.StatusCode;
            foreach (var h in answer.Headers) AddHeader(h.Key, h.Value);
            foreach (var h in answer.Content.Headers) AddHeader(h.Key, h.Value);
        }

        void AddHeader(string name, IEnumerable<string> values)
        {
            if (!headers.TryGetValue(name, out List<string> list)) headers[name] = list = new List<string>();
            list.AddRange(values);
        }

        public int StatusCode { get; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        /// <summary>The whole body; empty for a streamed successful response.</summary>
        public byte[] Data { get; internal set; }
        /// <summary>Data as UTF-8 text (a leading byte-order mark is skipped).</summary>
        public string DataAsText
        {
            get
            {
                if (text == null && Data != null)
                {
                    int skip = Data.Length >= 3 && Data[0] == 0xEF && Data[1] == 0xBB && Data[2] == 0xBF ? 3 : 0;
                    text = Encoding.UTF8.GetString(Data, skip, Data.Length - skip);
                }
                return text ?? "";
            }
        }
        /// <summary>True in the final (Finished) callback of a streamed request.</summary>
        public bool IsStreamingFinished { get; internal set; }

        /// <summary>First value of a response or content header (name case-insensitive), or null.</summary>
        public string GetFirstHeaderValue(string name)
        {
            return name != null && headers.TryGetValue(name, out List<string> list) && list.Count > 0 ? list[0] : null;
        }

        /// <summary>The fragments received and not yet handed over (then forgotten); null when none.</summary>
        public List<byte[]> GetStreamedFragments()
        {
            lock (gate)
            {
                if (fragments.Count == 0) return null;
                List<byte[]> taken = fragments;
                fragments = new List<byte[]>();
                return taken;
            }
        }

        internal void AddFragment(byte[] fragment)
        {
            lock (gate) fragments.Add(fragment);
        }
    }
}
