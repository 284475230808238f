// BestHTTP replacement (not the BestHTTP library): requests go out for real through HttpClient and
// their Callback runs on the frame loop once the answer is in; Json hands on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public byte[] Data { get; internal set; }
        public string DataAsText => Data == null ? null : Encoding.UTF8.GetString(Data);
    }

    public class HTTPRequest
    {
        /// <summary>
        /// Every request shares this client's fixed 10 s timeout, and this stub has no per-request
        /// Timeout or ConnectTimeout, both of which BestHTTP's HTTPRequest offers; a request that
        /// runs over ends with Exception set and a null Response.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public bool IsKeepAlive = true;
        public byte[] RawData;
        public OnRequestFinishedDelegate Callback;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public HTTPRequest(Uri uri, HTTPMethods method) { Uri = uri; MethodType = method; }
        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback) : this(uri, method) { Callback = callback; }
        public void AddHeader(string name, string value) => headers[name] = value;

        /// <summary>Sends now; the Callback (which may be set after Send) runs on a later frame.</summary>
        public HTTPRequest Send()
        {
            var msg = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            if (RawData != null)
            {
                msg.Content = new ByteArrayContent(RawData);
                if (headers.TryGetValue("Content-Type", out var ct)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
            }
            foreach (var h in headers) if (h.Key != "Content-Type") msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
            msg.Headers.ConnectionClose = !IsKeepAlive;
            Runtime.BeginIO();
            client.SendAsync(msg).ContinueWith(async task =>
            {
                try
                {
                    var r = task.Result;
                    Response = new HTTPResponse { StatusCode = (int)r.StatusCode, Data = await r.Content.ReadAsByteArrayAsync() };
                }
                catch (Exception e) { Exception = e.InnerException ?? e; }
                Runtime.Post(() =>
                {
                    if (Exception != null) Debug.LogWarning("HTTP " + Uri + " failed: " + Exception.Message);
                    Callback?.Invoke(this, Response);
                });
                Runtime.EndIO();
            });
            return this;
        }
    }
}

namespace BestHTTP.JSON
{
    public static class Json
    {
        public static string Encode(object o) => JsonSerializer.Serialize(o, o?.GetType() ?? typeof(object), new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

        /// <summary>Objects become Dictionary&lt;string,object&gt;, arrays List&lt;object&gt;, numbers double; null on bad input.</summary>
        public static object Decode(string json)
        {
            if (json == null) return null;
            try { using (var d = JsonDocument.Parse(json)) return Convert(d.RootElement); }
            catch (JsonException) { return null; }
        }
        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (var i in e.EnumerateArray()) l.Add(Convert(i));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
