/*
 * Fetches the messages published on the message server (Config.MessagesEndpoint) once per process
 * on a pool thread, and keeps them for MivoraPriority, which shows each one once in a
 * ModalMessageDialog and then marks it dismissed. The server answers with a JSON array of objects
 * {"id", "title", "body"}. A failed request or an unreadable answer leaves the list empty, and
 * WaitForFetch returns as soon as the fetch has ended either way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Mivora
{
    internal static class ModalMessageState
    {
        private static readonly object _lock = new object();
        private static bool _fetchStarted;
        private static readonly ManualResetEvent _fetchDone = new ManualResetEvent(false);
        private static readonly List<ModalMessage> _messages = new List<ModalMessage>();
        private static readonly HashSet<string> _dismissed = new HashSet<string>();

        internal static void FetchInBackground()
        {
            lock (_lock)
            {
                // Later calls never queue another fetch, even if the first one fails.
                if (_fetchStarted) return;
                _fetchStarted = true;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { Fetch(); }
                finally { _fetchDone.Set(); }
            });
        }

        internal static void WaitForFetch(int timeoutMs)
        {
            _fetchDone.WaitOne(timeoutMs);
        }

        internal static List<ModalMessage> GetUndismissed()
        {
            lock (_lock)
            {
                var result = new List<ModalMessage>();
                foreach (ModalMessage msg in _messages)
                    if (!_dismissed.Contains(msg.Id)) result.Add(msg);
                return result;
            }
        }

        internal static void MarkDismissed(string id)
        {
            lock (_lock) { _dismissed.Add(id ?? ""); }
        }

        private static void Fetch()
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(new Uri(Config.MessagesEndpoint));
                req.Method = "GET";
                req.Timeout = 10000;
                req.ReadWriteTimeout = 10000;

                string json;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }

                JsonValue root = JsonValue.Parse(json);
                var fetched = new List<ModalMessage>();
                for (int i = 0; i < root.Count; i++)
                {
                    JsonValue item = root[i];
                    if (item == null || !item.IsObject) continue;
                    string id = item["id"]?.AsString();
                    if (string.IsNullOrEmpty(id)) continue;
                    fetched.Add(new ModalMessage
                    {
                        Id = id,
                        Title = item["title"]?.AsString() ?? "",
                        Body = item["body"]?.AsString() ?? "",
                    });
                }
                lock (_lock) { _messages.AddRange(fetched); }
            }
            catch (Exception ex)
            {
                // The server is optional: no messages are shown when it cannot be reached.
                Trace.WriteLine("Soltanix 3: message fetch failed: " + ex.Message);
            }
        }
    }
}
