/*
 * Builds JSON HTTP requests with BestHTTP and sends them from one lazily created shared instance.
 * SendHttp creates a request with keep-alive off, encodes any body as UTF-8 JSON and sends it.
 * OnRequestCallBack then attaches a handler that decodes the response text and passes it to the
 * caller. SendBuryReq wraps a caller's list of events with common player and device fields, posts
 * it and hooks the callback, so every tracking event shares one payload shape.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using BestHTTP.JSON;
using Core.Utilities;
using UnityEngine;

namespace Http
{
    public class HttpManager
    {
        static private HttpManager m_instance;

        /// <summary>
        /// Created on first access with no locking, so there is a single instance only while every
        /// access comes from one thread.
        /// </summary>
        static public HttpManager instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new HttpManager();
                }

                return m_instance;
            }
        }

        public string baseUrl
        {
            get { return m_BaseUrl; }
            set { m_BaseUrl = value; }
        }

        private string m_BaseUrl = "";

        /// <summary>
        /// baseUrl is added only to a non-empty path; an empty path stays empty instead of becoming
        /// the bare base URL.
        /// </summary>
        public HTTPRequest BaseHttp(string url, object body, HTTPMethods method)
        {
            if (url != "")
            {
                url = baseUrl + url;
            }
            else
            {
                url = "";
            }

            return SendHttp(url, body, method);
        }

        public HTTPRequest SendHttp(string url, object body, HTTPMethods method = HTTPMethods.Get)
        {
            var request = new HTTPRequest(new Uri(url), method);
            request.IsKeepAlive = false;
            request.AddHeader("Content-Type", "application/json; charset=UTF-8");
            // A null body sends no payload, but the JSON content type header is still set.
            if (body != null)
            {
                var jsonStr = Json.Encode(body);

                request.RawData = Encoding.UTF8.GetBytes(jsonStr);
                Debug.Log("---->>SendBuryReq" + jsonStr);
            }

            return request.Send();
        }

        /// <summary>
        /// Replaces any callback already on the request. The handler does nothing when no callback
        /// was given or the response is null, so in those cases the caller is never notified.
        /// </summary>
        public void OnRequestCallBack(HTTPRequest httpRequest, OnRequestFinishedCallback callback = null)
        {
            httpRequest.Callback = (req, resp) =>
            {
                if (callback != null && resp != null)
                {
                    object jsonObj = Json.Decode(resp.DataAsText);
                    callback.Invoke(jsonObj);
                }

                return;
            };
        }

        public void SendBuryReq(List<object> typeParamList, OnRequestFinishedCallback callback = null)
        {
            // ANALYTICS_URL points the events at another server, such as a local one.
            var url = Environment.GetEnvironmentVariable("ANALYTICS_URL") ?? "http://203.0.113.10:7001/bury";

            // The first array element holds the fields common to every event; for example, a new
            // player on version 1.0 gives is_new 1 and v "1.0".
            Dictionary<string, object> paramDic = new Dictionary<string, object>();
            paramDic.Add("uid", DataMgr.instance.userId);
            paramDic.Add("game_id", 2);
            int isNewInt = 0;
            if (DataMgr.instance.isNew)
                isNewInt = 1;
            paramDic.Add("is_new", isNewInt);
            int device = (int)ToolUtils.GetPlatformType();
            paramDic.Add("device", device);
            paramDic.Add("pf", Common.ChannelType.Braterel);
            string v = Application.version;
            paramDic.Add("v", v);
            // The body is a two-element JSON array, the common field object followed by the
            // caller's event list, so the server receives [{uid,...},[{type,data},...]].
            List<object> list = new List<object>();
            list.Add(paramDic);
            list.Add(typeParamList);

            var httpRequest = SendHttp(url, list, HTTPMethods.Post);
            OnRequestCallBack(httpRequest, callback);
        }
    }
}
