// Stand-in for the Proyecto26 REST client: JSON over the engine stand-in's UnityWebRequest, with a
// promise settled on the frame loop's thread when the request completes.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri;
        public object Body;
        public int? Timeout;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
    }

    public class RequestException : Exception
    {
        public RequestException(string message) : base(message)
        {
        }
    }

    public class Promise<T>
    {
        readonly List<Action> handlers = new List<Action>();
        bool settled;
        T value;
        Exception error;

        public Promise<T> Then(Action<T> onResolved) => Chain(next =>
        {
            if (error != null) next.Reject(error);
            else Settle(next, () => onResolved(value));
        });

        public Promise<T> Catch(Action<Exception> onRejected) => Chain(next =>
        {
            if (error == null) next.Resolve(value);
            else Settle(next, () => onRejected(error));
        });

        Promise<T> Chain(Action<Promise<T>> handler)
        {
            var next = new Promise<T>();
            if (settled) handler(next);
            else handlers.Add(() => handler(next));
            return next;
        }

        void Settle(Promise<T> next, Action callback)
        {
            try { callback(); }
            catch (Exception e)
            {
                next.Reject(e);
                return;
            }
            next.Resolve(value);
        }

        internal void Resolve(T result)
        {
            value = result;
            settled = true;
            foreach (Action handler in handlers) handler();
        }

        internal void Reject(Exception e)
        {
            error = e;
            settled = true;
            if (handlers.Count == 0) Debug.Log("Unhandled rejection: " + e.Message);
            foreach (Action handler in handlers) handler();
        }
    }

    public static class RestClient
    {
        public static Promise<T> Get<T>(string url) => Request<T>("GET", new RequestHelper { Uri = url });
        public static Promise<T[]> GetArray<T>(string url) => Request<T[]>("GET", new RequestHelper { Uri = url });
        public static Promise<T> Post<T>(string url, object body) => Request<T>("POST", new RequestHelper { Uri = url, Body = body });
        public static Promise<T> Post<T>(RequestHelper options) => Request<T>("POST", options);
        public static Promise<T> Put<T>(string url, object body) => Request<T>("PUT", new RequestHelper { Uri = url, Body = body });
        public static Promise<T> Put<T>(RequestHelper options) => Request<T>("PUT", options);
        public static Promise<object> Delete(string url) => Request<object>("DELETE", new RequestHelper { Uri = url });

        static Promise<T> Request<T>(string method, RequestHelper options)
        {
            var request = new UnityWebRequest(options.Uri, method) { downloadHandler = new DownloadHandlerBuffer(), timeout = options.Timeout ?? 0 };
            if (options.Body != null)
            {
                // Bodies, and the responses read below, go through Newtonsoft.Json here, while the
                // real RestClient uses Unity's JsonUtility. A type can therefore map differently:
                // properties, for instance, are written here but skipped by JsonUtility.
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(options.Body)));
                request.SetRequestHeader("Content-Type", "application/json");
            }
            foreach (var header in options.Headers) request.SetRequestHeader(header.Key, header.Value);
            var promise = new Promise<T>();
            request.SendWebRequest().completed += _ =>
            {
                if (request.result != UnityWebRequest.Result.Success)
                {
                    promise.Reject(new RequestException(request.error));
                    return;
                }
                T result;
                try { result = JsonConvert.DeserializeObject<T>(request.downloadHandler.text); }
                catch (JsonException e)
                {
                    promise.Reject(e);
                    return;
                }
                promise.Resolve(result);
            };
            return promise;
        }
    }
}
