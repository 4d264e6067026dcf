/*
 * Records usage and error events, queues them as JSON lines in a bounded file on disk, and posts
 * them in batches to an analytics endpoint. Analytics.Init builds the session state and the
 * EventLog, and Track stamps each event with common fields before appending it. A five-minute
 * timer and Shutdown both drain the queue through Flush, and a batch is removed only after the
 * server accepts it. EventLog guards the file with a machine-wide named mutex and a local lock, so
 * running instances share one queue. RemoteConfig decides per session whether events are emitted,
 * and TelemetrySanitizer scrubs and fingerprints error text before it is queued.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;

namespace Mivora
{
    /// <summary>
    /// Static entry point; everything stays inert until Init succeeds, because every path checks
    /// _log first.
    /// </summary>
    internal static class Analytics
    {
        private const int MaxQueueSize = 2000;   // FIFO so the file stays bounded
        private const int BatchSize = 100;       // events per POST
        private const int FlushIntervalMs = 300_000; // 5 minutes
        private const int HttpTimeoutMs = 5000;

        /// <summary>
        /// Null means analytics is off for this process, either because the machine opted out or
        /// because Init has not run.
        /// </summary>
        private static EventLog _log;
        private static Timer _flushTimer;
        private static string _sessionId;
        /// <summary>
        /// Counts solver runs in this session; crash and engine_error events read its current value
        /// to tie an error to the run it followed.
        /// </summary>
        private static int _solveIndex;
        /// <summary>
        /// Re-entrancy flag for Flush: 1 while a flush is running, 0 otherwise, switched only
        /// through Interlocked calls.
        /// </summary>
        private static int _flushing;
        private static DateTime _sessionStart;

        internal static void Init()
        {
            // The operator can opt the whole machine out of sending anything.
            // This is checked BEFORE anything else, and the check runs on
            // every load, so it reflects the current state.
            if (AnalyticsState.IsOptedOut()) return;

            // A fresh session id per Init, which also selects this session's sampling bucket in
            // RemoteConfig.
            _sessionId = Guid.NewGuid().ToString();
            _solveIndex = 0;
            _sessionStart = DateTime.UtcNow;
            _log = new EventLog(AnalyticsState.QueueFilePath(), MaxQueueSize);

            // The first tick fires five minutes after Init and then every five minutes on a
            // thread-pool thread; exceptions are caught because an unhandled exception on that
            // thread would end the host process.
            _flushTimer = new Timer(_ =>
            {
                try { Flush(); }
                catch (Exception flushEx) { Debug.WriteLine($"[analytics] flush timer: {flushEx.Message}"); }
            }, null, FlushIntervalMs, FlushIntervalMs);
        }

        /// <summary>
        /// Events are dropped rather than queued when analytics is off, the EULA is not accepted or
        /// this session is sampled out, so nothing is kept for later.
        /// </summary>
        internal static void Track(AnalyticsEvent ev)
        {
            if (_log == null) return;
            if (!LicenseStore.IsEulaAccepted()) return; // No EULA = no tracking
            if (!RemoteConfig.ShouldEmit(_sessionId)) return; // Sample rate / kill switch

            // Common fields are always overwritten here, so values a caller sets in them are lost.
            ev.Uid = AnalyticsState.GetUserId();
            ev.Sid = _sessionId;
            ev.Ts = DateTime.UtcNow.ToString("o");
            ev.V = Config.VersionHint;
            ev.License = LicenseState.GetLicenseType();
            // Every platform other than Windows is reported as "mac".
            ev.Os = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "win" : "mac";
            try { ev.Rhino = Rhino.RhinoApp.Version.ToString(); }
            catch { ev.Rhino = "unknown"; }

            // Serialization happens at enqueue time, so later changes to the event object have no
            // effect on what is sent.
            _log.Append(ev.ToJson());
        }

        /// <summary>
        /// Thread-safe increment; the first call after Init returns 1.
        /// </summary>
        internal static int NextSolveIndex() => Interlocked.Increment(ref _solveIndex);

        internal static void TrackCrash(Exception ex)
        {
            // A null exception still yields an event: kind "unknown", empty message and stack, and
            // a fingerprint of the text "unknown:".
            var kind = ex != null ? ex.GetType().FullName : "unknown";
            // Message and stack are scrubbed and cut separately, to 500 and 2000 characters after
            // redaction.
            var msg  = TelemetrySanitizer.Sanitize(ex?.Message ?? "", TelemetrySanitizer.MaxMessageLength);
            var stack = TelemetrySanitizer.Sanitize(ex?.StackTrace ?? "", TelemetrySanitizer.MaxStackLength);
            Track(new AnalyticsEvent
            {
                Event = "crash", ErrorKind = kind, ErrorMessage = msg, ErrorStack = stack,
                ErrorHash = TelemetrySanitizer.Fingerprint(kind + ":" + msg), SolveIndex = _solveIndex
            });
        }

        /// <summary>
        /// Extension error_result from WFC (e.g. contradiction). Not crash-class.
        /// The raw result is free text and may carry a local path or a username,
        /// so it is scrubbed before it is sent, and fingerprinted on the scrubbed text.
        /// </summary>
        internal static void TrackEngineError(string rawMessage)
        {
            // Fingerprint redacts on its own, so passing the raw text still hashes the scrubbed
            // form.
            Track(new AnalyticsEvent
            {
                Event = "engine_error",
                ErrorMessage = TelemetrySanitizer.Sanitize(rawMessage, TelemetrySanitizer.MaxMessageLength),
                ErrorHash = TelemetrySanitizer.Fingerprint(rawMessage),
                SolveIndex = _solveIndex
            });
        }

        /// <summary>
        /// Queues session_end, stops the timer, then makes one last flush attempt.
        /// </summary>
        internal static void Shutdown()
        {
            if (_log == null) return;
            // Whole minutes, truncated: a session of 89.9 minutes reports 89.
            Track(new AnalyticsEvent
            {
                Event = "session_end",
                SessionDurationMinutes = (long)(DateTime.UtcNow - _sessionStart).TotalMinutes
            });

            if (_flushTimer != null)
            {
                // Dispose(WaitHandle) lets outstanding callbacks finish before tearing down.
                using (var signal = new ManualResetEvent(false))
                {
                    // Waiting for running callbacks matters because Flush returns at once while
                    // another flush holds _flushing, which would make the final flush below send
                    // nothing; Dispose returns false when the timer was already disposed, and then
                    // there is nothing to wait for.
                    if (_flushTimer.Dispose(signal)) signal.WaitOne();
                }
                _flushTimer = null;
            }
            // Runs on the calling thread, so shutdown can block for the HTTP timeouts of each
            // batch.
            Flush();
        }

        private static void Flush()
        {
            // Count reads the in-memory mirror, so an empty mirror skips the mutex and network
            // entirely.
            if (_log == null || _log.Count == 0) return;
            // Only one caller proceeds; a concurrent timer tick or Shutdown returns at once
            // instead of sending the same batch twice.
            if (Interlocked.CompareExchange(ref _flushing, 1, 0) != 0) return;
            try
            {
                // Drains the queue batch by batch until it is empty or a send fails.
                while (true)
                {
                    // Peeks without removing, so a failed send leaves the lines queued.
                    var batch = _log.PeekBatch(BatchSize);
                    var count = batch.Count;
                    if (count == 0) return;

                    // The queued lines are already JSON objects, so joining them with commas
                    // inside brackets gives a JSON array without re-serializing.
                    var sb = new StringBuilder(count * 256 + 4);
                    sb.Append("[");
                    for (int i = 0; i < count; i++)
                    {
                        if (i > 0) sb.Append(",");
                        sb.Append(batch[i]);
                    }
                    sb.Append("]");
                    var json = sb.ToString();

                    var ok = false;
                    var retryWaitMs = 0;
                    // At most two attempts, and the second happens only after an HTTP 429 on the
                    // first.
                    for (int attempt = 0; attempt <= 1; attempt++)
                    {
                        if (retryWaitMs > 0) Thread.Sleep(retryWaitMs);
                        try
                        {
                            var req = (HttpWebRequest)WebRequest.Create(new Uri("https://www.plugin-site.example/analytics/analytics.php"));
                            req.Method = "POST";
                            req.ContentType = "application/json";
                            req.Headers.Add("X-Analytics-Key", "YOUR_ANALYTICS_KEY");
                            req.Timeout = HttpTimeoutMs;
                            req.ReadWriteTimeout = HttpTimeoutMs;
                            req.UserAgent = "Mivora/" + Config.VersionHint;

                            var data = Encoding.UTF8.GetBytes(json);
                            req.ContentLength = data.Length;
                            using (var stream = req.GetRequestStream())
                                stream.Write(data, 0, data.Length);

                            using (var resp = (HttpWebResponse)req.GetResponse())
                            {
                                var code = (int)resp.StatusCode;
                                // Any 2xx counts as accepted; HttpWebRequest raises WebException
                                // for error statuses, so those reach the catch blocks.
                                ok = code >= 200 && code < 300;
                            }
                            // Leaves the retry loop after any completed response, whether or not
                            // it was accepted.
                            break;
                        }
                        catch (WebException webEx) when ((webEx.Response as HttpWebResponse)?.StatusCode == (HttpStatusCode)429 && attempt == 0)
                        {
                            retryWaitMs = MaxQueueSize;
                            using (var resp = (HttpWebResponse)webEx.Response)
                            {
                                if (int.TryParse(resp.Headers["Retry-After"], out var retryAfter))
                                    retryWaitMs = Math.Min(retryAfter * 1000 + 500, MaxQueueSize);
                            }
                        }
                        catch (WebException webEx)
                        {
                            // The error response holds a connection and must be disposed even
                            // though it is not read.
                            webEx.Response?.Dispose();
                            ok = false;
                            break;
                        }
                        catch { ok = false; break; }
                    }

                    // Stopping here preserves order: later batches are not sent past a failed one.
                    if (!ok) return; // Keep the batch; retry on the next flush.
                    // Removes the lines just sent from the head of the file, as far as they are
                    // still there.
                    _log.RemoveHead(count);
                }
            }
            finally
            {
                Interlocked.Exchange(ref _flushing, 0);
            }
        }
    }

    /// <summary>
    /// One telemetry record. Field order/names match the JSON the analytics
    /// API expects. Common fields are set by Analytics.Track.
    /// </summary>
    internal class AnalyticsEvent
    {
        // Common (set by Analytics.Track)
        internal string Uid;
        /// <summary>
        /// Session id from Init, shared by every event of one load.
        /// </summary>
        internal string Sid;
        internal string Event;
        internal string Ts;
        internal string V;
        internal string License;
        internal string Os;
        internal string Rhino;

        // Product fields
        internal string Component;
        internal string Components;
        internal int Count;
        internal string DocumentId;
        internal int Total;
        internal int SoltanixV1;
        internal int SoltanixV2;
        internal int SoltanixV3;
        internal int SoltanixOther;
        internal int Modules;
        internal int Rules;
        internal int Slots;
        internal int AttemptsMax;
        internal long AttemptsUsed;
        internal long Observations;
        internal string Result;
        internal long DurationMs;
        internal bool WeightedEntropy;
        internal bool WeightedObservations;
        internal bool Masking;
        internal bool Indifferent;
        internal bool Rotations;
        /// <summary>
        /// Emitted by solver_executed, crash and engine_error.
        /// </summary>
        internal int SolveIndex;
        internal int RunsUsed;
        internal int RunsLimit;
        internal int WindowHours;
        internal long WaitSeconds;
        /// <summary>
        /// Serialized under the key duration_minutes, not under the field name.
        /// </summary>
        internal long SessionDurationMinutes;
        internal string ErrorComponents;
        internal int ErrorCount;
        internal string ErrorCategory;
        internal string ErrorKind;   // Exception type, e.g. System.NullReferenceException
        internal string ErrorMessage;
        internal string ErrorStack;
        /// <summary>
        /// Sixteen hex characters from TelemetrySanitizer.Fingerprint.
        /// </summary>
        internal string ErrorHash;
        internal string Button;
        internal string MessageId;

        /// <summary>
        /// Writes the nine common keys, then only the keys of the event's own case; events without
        /// a case, such as session_start and eula_accepted, carry only the common keys, and any
        /// field set for another event type is ignored.
        /// </summary>
        internal string ToJson()
        {
            var sb = new StringBuilder(512);
            sb.Append("{");
            // schema_version leads every object so the receiver can parse by version.
            AppendInt(sb, "schema_version", AnalyticsSchema.Version); sb.Append(",");
            AppendString(sb, "uid", Uid); sb.Append(",");
            AppendString(sb, "sid", Sid); sb.Append(",");
            AppendString(sb, "event", Event); sb.Append(",");
            AppendString(sb, "ts", Ts); sb.Append(",");
            AppendString(sb, "v", V); sb.Append(",");
            AppendString(sb, "license", License); sb.Append(",");
            AppendString(sb, "os", Os); sb.Append(",");
            AppendString(sb, "rhino", Rhino);

            // Every case writes the comma that separates it from the common block, so an unlisted
            // event still yields valid JSON.
            switch (Event)
            {
                case "component_placed":
                    sb.Append(",");
                    AppendString(sb, "component", Component);
                    break;

                case "component_loaded":
                    sb.Append(",");
                    AppendString(sb, "components", Components); sb.Append(",");
                    AppendInt(sb, "count", Count); sb.Append(",");
                    AppendString(sb, "document_id", DocumentId); sb.Append(",");
                    AppendInt(sb, "total", Total); sb.Append(",");
                    AppendInt(sb, "soltanix_v1", SoltanixV1); sb.Append(",");
                    AppendInt(sb, "soltanix_v2", SoltanixV2); sb.Append(",");
                    AppendInt(sb, "soltanix_v3", SoltanixV3); sb.Append(",");
                    AppendInt(sb, "soltanix_other", SoltanixOther);
                    break;

                case "solver_executed":
                    sb.Append(",");
                    AppendString(sb, "document_id", DocumentId); sb.Append(",");
                    AppendInt(sb, "modules", Modules); sb.Append(",");
                    AppendInt(sb, "rules", Rules); sb.Append(",");
                    AppendInt(sb, "slots", Slots); sb.Append(",");
                    AppendInt(sb, "attempts_max", AttemptsMax); sb.Append(",");
                    AppendLong(sb, "attempts_used", AttemptsUsed); sb.Append(",");
                    AppendLong(sb, "observations", Observations); sb.Append(",");
                    AppendString(sb, "result", Result); sb.Append(",");
                    AppendLong(sb, "duration_ms", DurationMs); sb.Append(",");
                    AppendBool(sb, "weighted_entropy", WeightedEntropy); sb.Append(",");
                    AppendBool(sb, "weighted_observations", WeightedObservations); sb.Append(",");
                    AppendBool(sb, "masking", Masking); sb.Append(",");
                    AppendBool(sb, "indifferent", Indifferent); sb.Append(",");
                    AppendBool(sb, "rotations", Rotations); sb.Append(",");
                    AppendInt(sb, "solve_index", SolveIndex);
                    break;

                case "solver_rate_limited":
                    sb.Append(",");
                    AppendString(sb, "document_id", DocumentId); sb.Append(",");
                    AppendInt(sb, "runs_used", RunsUsed); sb.Append(",");
                    AppendInt(sb, "runs_limit", RunsLimit); sb.Append(",");
                    AppendInt(sb, "window_hours", WindowHours); sb.Append(",");
                    AppendLong(sb, "wait_seconds", WaitSeconds);
                    break;

                case "session_end":
                    sb.Append(",");
                    AppendLong(sb, "duration_minutes", SessionDurationMinutes);
                    break;

                case "component_error":
                    sb.Append(",");
                    AppendString(sb, "error_components", ErrorComponents); sb.Append(",");
                    AppendInt(sb, "error_count", ErrorCount); sb.Append(",");
                    AppendString(sb, "error_category", ErrorCategory); sb.Append(",");
                    AppendString(sb, "error_hash", ErrorHash);
                    break;

                case "crash":
                    sb.Append(",");
                    AppendString(sb, "error_kind", ErrorKind); sb.Append(",");
                    AppendString(sb, "error_message", ErrorMessage); sb.Append(",");
                    AppendString(sb, "error_stack", ErrorStack); sb.Append(",");
                    AppendString(sb, "error_hash", ErrorHash); sb.Append(",");
                    AppendInt(sb, "solve_index", SolveIndex);
                    break;

                case "engine_error":
                    sb.Append(",");
                    AppendString(sb, "error_message", ErrorMessage); sb.Append(",");
                    AppendString(sb, "error_hash", ErrorHash); sb.Append(",");
                    AppendInt(sb, "solve_index", SolveIndex);
                    break;

                case "button_clicked":
                    sb.Append(",");
                    AppendString(sb, "button", Button);
                    break;

                case "message_viewed":
                    sb.Append(",");
                    AppendString(sb, "message_id", MessageId);
                    break;
            }

            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// A null value is written as an empty string, never as JSON null, so string keys are
        /// always present.
        /// </summary>
        private static void AppendString(StringBuilder b, string key, string value)
        {
            b.Append("\"");
            b.Append(EscapeJsonString(key));
            b.Append("\":\"");
            b.Append(value != null ? EscapeJsonString(value) : "");
            b.Append("\"");
        }

        /// <summary>
        /// The key is written without escaping, which holds only because every key passed here is a
        /// literal without quotes or backslashes.
        /// </summary>
        private static void AppendInt(StringBuilder b, string key, int value)
        {
            b.Append("\"");
            b.Append(key);
            b.Append("\":");
            // Invariant culture keeps digits free of locale group separators, which would make the
            // JSON invalid.
            b.Append(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private static void AppendLong(StringBuilder b, string key, long value)
        {
            b.Append("\"");
            b.Append(key);
            b.Append("\":");
            b.Append(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private static void AppendBool(StringBuilder b, string key, bool value)
        {
            b.Append("\"");
            b.Append(key);
            b.Append("\":");
            b.Append(value ? "true" : "false");
        }

        /// <summary>
        /// Applies JsonStringEscape to both keys and values of string fields.
        /// </summary>
        private static string EscapeJsonString(string s)
        {
            var sb = new StringBuilder(s.Length + 4);
            JsonStringEscape.AppendEscaped(sb, s);
            return sb.ToString();
        }
    }

    /// <summary>
    /// The telemetry schema: every event the plugin can emit, and every field
    /// each one carries. Keep <see cref="AnalyticsEvent.ToJson"/> in agreement
    /// with this table.
    /// </summary>
    internal static class AnalyticsSchema
    {
        /// <summary>The wire schema version this build emits.</summary>
        internal const int Version = 1;

        /// <summary>Fields every event carries (set by Analytics.Track).</summary>
        internal static readonly string[] CommonFields =
        {
            "schema_version", "uid", "sid", "event", "ts", "v", "license", "os", "rhino"
        };

        /// <summary>The events the plugin emits and the fields each adds.</summary>
        internal static readonly (string Event, string[] Fields)[] Events =
        {
            ("session_start",        new string[0]),
            ("eula_accepted",        new string[0]),
            ("component_placed",     new[] { "component" }),
            ("component_loaded",     new[] { "components", "count", "document_id", "total",
                                             "soltanix_v1", "soltanix_v2", "soltanix_v3", "soltanix_other" }),
            ("solver_executed",      new[] { "document_id", "modules", "rules", "slots",
                                             "attempts_max", "attempts_used", "observations",
                                             "result", "duration_ms", "weighted_entropy",
                                             "weighted_observations", "masking", "indifferent",
                                             "rotations", "solve_index" }),
            ("solver_rate_limited",  new[] { "document_id", "runs_used", "runs_limit",
                                             "window_hours", "wait_seconds" }),
            ("session_end",          new[] { "duration_minutes" }),
            ("component_error",      new[] { "error_components", "error_count",
                                             "error_category", "error_hash" }),
            ("crash",                new[] { "error_kind", "error_message", "error_stack",
                                             "error_hash", "solve_index" }),
            ("engine_error",         new[] { "error_message", "error_hash", "solve_index" }),
            ("button_clicked",       new[] { "button" }),
            ("message_viewed",       new[] { "message_id" }),
        };
    }

    /// <summary>
    /// Persistent anonymous user id, queue location and opt-out state.
    /// </summary>
    internal static class AnalyticsState
    {
        /// <summary>
        /// Guards the cached id and the id file against concurrent first calls.
        /// </summary>
        private static readonly object _lock = new object();
        private static string _cachedUserId;

        /// <summary>
        /// The queue file location comes from DataPaths; EventLog creates its directory on first
        /// write.
        /// </summary>
        internal static string QueueFilePath() => DataPaths.AnalyticsQueuePath();

        /// <summary>
        /// Returns one stable id per machine profile, read or created once per process and then
        /// served from memory.
        /// </summary>
        internal static string GetUserId()
        {
            lock (_lock)
            {
            // Later calls skip all file access.
            if (_cachedUserId != null) return _cachedUserId;

            var path = DataPaths.AnalyticsIdPath();
            try
            {
                if (File.Exists(path))
                {
                    _cachedUserId = File.ReadAllText(path).Trim();
                    // A whitespace-only file leaves an empty cache value and falls through to the
                    // legacy files and then to a new id.
                    if (_cachedUserId.Length > 0) return _cachedUserId;
                }

                // Migrate from a legacy id file, if one exists.
                foreach (var legacyPath in new[] { DataPaths.AnalyticsIdLegacyDevicePath(), DataPaths.AnalyticsIdLegacyWellKnownPath() })
                {
                    if (!File.Exists(legacyPath)) continue;
                    var legacy = File.ReadAllText(legacyPath).Trim();
                    if (legacy.Length == 0) continue;
                    // The legacy id is copied into the primary file so later loads find it there;
                    // it is cached before the write, so a failing write still returns it through
                    // the catch.
                    _cachedUserId = legacy;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, _cachedUserId);
                    return _cachedUserId;
                }

                // A new random id is written out so the next process reports the same id.
                _cachedUserId = Guid.NewGuid().ToString();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, _cachedUserId);
                return _cachedUserId;
            }
            catch
            {
                // On any file error an id that exists only in memory is used; it lasts for this
                // process but is not written, so the next process may report a different id.
                if (_cachedUserId == null || _cachedUserId.Length == 0)
                    _cachedUserId = Guid.NewGuid().ToString();
                return _cachedUserId;
            }
            }
        }

        /// <summary>
        /// Returns true when the machine has opted out of usage analytics.
        /// Opting out via env var or marker file prevents Analytics.Init() from
        /// starting the timer and the queue file — nothing is recorded, queued,
        /// or flushed. The operator can re-enable analytics by removing the marker.
        /// </summary>
        internal static bool IsOptedOut()
        {
            // Only the exact value "1" opts out; values such as "true" do not.
            if (Environment.GetEnvironmentVariable("SOLTANIX_NO_ANALYTICS") == "1")
                return true;
            // If checking the marker throws, the machine counts as not opted out.
            try { return File.Exists(DataPaths.AnalyticsOptOutPath()); }
            catch { return false; }
        }
    }

    /// <summary>Append-only queue on disk; bounded by max lines (FIFO trim when over).</summary>
    internal sealed class EventLog
    {
        /// <summary>
        /// One JSON object per line; the file, not the in-memory list, is the shared copy between
        /// instances.
        /// </summary>
        private readonly string _path;
        private readonly int _maxLines;
        private readonly object _lock = new object();
        /// <summary>
        /// In-memory mirror of the file, read by Count without touching the disk and refreshed by
        /// PeekBatch.
        /// </summary>
        private readonly List<string> _lines = new List<string>();
        private List<string> _peeked = new List<string>();

        /// <summary>
        /// The Global prefix makes the mutex visible across user sessions, so all instances on the
        /// machine serialize on one name.
        /// </summary>
        private const string FileMutexName = @"Global\Mivora.AnalyticsQueue";

        internal EventLog(string path, int maxLines)
        {
            _path = path;
            _maxLines = maxLines;
            // The initial load also takes the mutex, so it never reads a file that another
            // instance is in the middle of replacing.
            WithFileMutex(() => LoadUnlocked());
        }

        internal int Count
        {
            get { lock (_lock) return _lines.Count; }
        }

        internal void Append(string line)
        {
            // Empty lines are never written, which keeps each line of the file one event.
            if (string.IsNullOrEmpty(line)) return;
            WithFileMutex(() =>
            {
                // The line goes into the mirror and onto the end of the file; the file is
                // rewritten only once the mirror exceeds the bound.
                _lines.Add(line);
                AppendToFileUnlocked(line);
                if (_lines.Count > _maxLines)
                {
                    // Trimming re-reads the file so lines appended by other instances are counted
                    // too; with a bound of 2000 and 2003 lines on disk, the oldest 3 are dropped
                    // and the mirror is replaced by the file's contents.
                    var all = ReadAllValidLinesUnlocked();
                    if (all == null) return;
                    if (all.Count > _maxLines)
                        all.RemoveRange(0, all.Count - _maxLines);
                    WriteLinesUnlocked(all);
                    SyncMirrorUnlocked(all);
                }
            });
        }

        /// <summary>
        /// Returns a copy of up to max lines from the head of the mirror, so the caller can build
        /// JSON without holding the lock.
        /// </summary>
        internal List<string> PeekBatch(int max)
        {
            List<string> batch = null;
            WithFileMutex(() =>
            {
                // The mirror is refreshed from the file first, so lines another instance has
                // already removed are not returned.
                var all = ReadAllValidLinesUnlocked();
                if (all != null) SyncMirrorUnlocked(all);
                var n = _lines.Count < max ? _lines.Count : max;
                batch = new List<string>(n);
                for (int i = 0; i < n; i++) batch.Add(_lines[i]);
                _peeked = new List<string>(batch);
            });
            return batch;
        }

        internal void RemoveHead(int count)
        {
            // Zero or negative counts do no I/O at all.
            if (count <= 0) return;
            WithFileMutex(() =>
            {
                // Removal acts on the file's current head, and the mirror is then reloaded from
                // the result.
                var all = ReadAllValidLinesUnlocked();
                if (all == null) return;
                // Only leading lines that still match the last peeked batch are removed, never
                // more than count or than the file holds.
                var n = 0;
                while (n < count && n < all.Count && n < _peeked.Count && all[n] == _peeked[n]) n++;
                all.RemoveRange(0, n);
                WriteLinesUnlocked(all);
                SyncMirrorUnlocked(all);
            });
        }

        /// <summary>
        /// Runs an action under the cross-process mutex when it can be had, and always under the
        /// local lock.
        /// </summary>
        private void WithFileMutex(Action action)
        {
            // A new handle to the named mutex is opened and disposed on each call; only the name
            // is shared.
            Mutex mutex = null;
            var lockTaken = false;
            try
            {
                // When Global\ mutex creation is denied, queue I/O is still
                // serialized within this instance by the local lock.
                try { mutex = new Mutex(false, FileMutexName); }
                catch (Exception ex) { Debug.WriteLine($"[analytics] global mutex unavailable: {ex.Message}"); }
                if (mutex != null)
                {
                    // After 5 seconds without the mutex the action still runs, guarded only by the
                    // local lock; an abandoned mutex is owned by the caller, so it counts as
                    // taken.
                    try { lockTaken = mutex.WaitOne(5000); }
                    catch (AbandonedMutexException) { lockTaken = true; }
                }

                // The local lock keeps threads of this instance apart even when the mutex was
                // missing or timed out.
                lock (_lock)
                {
                    action();
                }
            }
            finally
            {
                if (mutex != null)
                {
                    // ReleaseMutex is called only when this thread owns the mutex, since releasing
                    // one it does not own throws.
                    if (lockTaken)
                    {
                        try { mutex.ReleaseMutex(); }
                        catch (Exception ex) { Debug.WriteLine($"[analytics] mutex release: {ex.Message}"); }
                    }
                    mutex.Dispose();
                }
            }
        }

        /// <summary>
        /// Caller must hold the file mutex; seeds the mirror from disk at construction.
        /// </summary>
        private void LoadUnlocked()
        {
            var all = ReadAllValidLinesUnlocked() ?? new List<string>();
            // Over the bound, only the first _maxLines lines go into the mirror; the file itself
            // is not rewritten here.
            if (all.Count > _maxLines)
                all.RemoveRange(_maxLines, all.Count - _maxLines);
            SyncMirrorUnlocked(all);
        }

        /// <summary>
        /// Reads the file fresh each time; a missing file or an access error yields an empty list,
        /// and an I/O error yields null.
        /// </summary>
        private List<string> ReadAllValidLinesUnlocked()
        {
            var all = new List<string>();
            try
            {
                if (!File.Exists(_path)) return all;
                foreach (var line in File.ReadAllLines(_path))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    var t = line.Trim();
                    // Keeps only lines whose trimmed text begins with '{'; other lines are
                    // skipped.
                    if (t[0] != '{') continue;
                    all.Add(t);
                }
            }
            catch (IOException) { /* transient share/lock, or path removed mid-read */ return null; }
            catch (UnauthorizedAccessException) { /* access denied */ }
            return all;
        }

        /// <summary>
        /// Replaces the mirror's whole contents, so it matches the list just read or written.
        /// </summary>
        private void SyncMirrorUnlocked(List<string> lines)
        {
            _lines.Clear();
            _lines.AddRange(lines);
        }

        /// <summary>
        /// Appends one line with a trailing newline; errors are swallowed, so the event may exist
        /// in memory but not on disk.
        /// </summary>
        private void AppendToFileUnlocked(string line)
        {
            try
            {
                var dir = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.AppendAllText(_path, line + "\n", Encoding.UTF8);
            }
            catch (IOException) { /* best effort */ }
            catch (UnauthorizedAccessException) { /* best effort */ }
        }

        /// <summary>
        /// Rewrites the whole queue through a temp file so other readers see either the old file or
        /// the new one, never a half-written one.
        /// </summary>
        private void WriteLinesUnlocked(List<string> lines)
        {
            try
            {
                var dir = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var sb = new StringBuilder(lines.Count * 256);
                foreach (var ln in lines)
                {
                    sb.Append(ln);
                    sb.Append('\n');
                }
                // The temp file sits next to the queue file, so the final swap stays within one
                // directory.
                var tmp = _path + ".tmp";
                File.WriteAllText(tmp, sb.ToString(), Encoding.UTF8);
                // File.Replace swaps an existing file in one step; Move covers the case where the
                // queue file is missing.
                if (File.Exists(_path))
                    File.Replace(tmp, _path, null);
                else
                    File.Move(tmp, _path);
            }
            catch (IOException) { /* best effort */ }
            catch (UnauthorizedAccessException) { /* best effort */ }
        }
    }

    /// <summary>
    /// Emit sample rate and kill switch for analytics. Default: emit everything
    /// (1.0, disabled=false).
    ///
    /// Sample-rate sampling is deterministic per session via SHA-256 of the session
    /// id, so a session is either entirely on or entirely off — never half events.
    /// </summary>
    internal static class RemoteConfig
    {
        /// <summary>
        /// Rate and kill switch travel in one immutable object, so a reader never sees a new rate
        /// with an old switch.
        /// </summary>
        private sealed class Snapshot { internal readonly double Rate; internal readonly bool Disabled;
            internal Snapshot(double rate, bool disabled) { Rate = rate; Disabled = disabled; } }
        /// <summary>
        /// Volatile publication lets any thread read the latest snapshot without a lock; until
        /// Apply runs, every session emits.
        /// </summary>
        private static volatile Snapshot _current = new Snapshot(1.0, false);

        /// <summary>Installs a sample rate (clamped to [0, 1]) and kill switch.</summary>
        internal static void Apply(double sampleRate, bool disabled)
        {
            // NaN and infinity become 1.0 and other values are clamped: -0.5 gives 0, 3 gives 1.
            var r = sampleRate;
            if (double.IsNaN(r) || double.IsInfinity(r)) r = 1.0;
            if (r < 0) r = 0;
            if (r > 1) r = 1;
            _current = new Snapshot(r, disabled);
        }

        internal static double SampleRate => _current.Rate;

        internal static bool ShouldEmit(string sessionId)
        {
            // Kill switch beats everything.
            var c = _current;
            if (c.Disabled) return false;
            // The two ends skip hashing: a rate of 1 emits every session and a rate of 0 emits
            // none.
            if (c.Rate >= 1.0) return true;
            if (c.Rate <= 0.0) return false;
            // Deterministic sample bucket from session id.
            return SessionHashUnit(sessionId) < c.Rate;
        }

        /// <summary>
        /// Maps a session id to a number in [0, 1], the same number every time for the same id.
        /// </summary>
        internal static double SessionHashUnit(string sessionId)
        {
            // An empty id maps to 0.0, so it is emitted whenever the rate is above zero.
            if (string.IsNullOrEmpty(sessionId)) return 0.0;
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var digest = sha.ComputeHash(Encoding.UTF8.GetBytes(sessionId));
                ulong u = 0;
                // The first 8 bytes of the digest form a big-endian 64-bit integer; dividing by
                // ulong.MaxValue scales it to [0, 1], and with a rate of 0.25 a session at 0.1
                // sends every event while one at 0.6 sends none.
                for (int i = 0; i < 8; i++) u = (u << 8) | digest[i];
                return (double)u / (double)ulong.MaxValue;
            }
        }
    }

    /// <summary>
    /// Scrub free-text telemetry (WFC contradiction text, general error messages)
    /// before it leaves the machine.
    ///
    /// Keeping the set of stripped patterns small and identity-only avoids ever
    /// stripping a *component name* or a *user count*.
    /// </summary>
    internal static class TelemetrySanitizer
    {
        /// <summary>
        /// Limits apply to the redacted text, so replacement tokens count toward them.
        /// </summary>
        internal const int MaxMessageLength = 500;
        internal const int MaxStackLength = 2000;

        /// <summary>
        /// A drive letter, colon and slash, then everything up to whitespace, a quote or one of
        /// &lt; &gt; |: "C:\Users\a\b.gh failed" becomes "&lt;path&gt; failed".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex WindowsPath
            = new System.Text.RegularExpressions.Regex(@"[A-Za-z]:[\\/][^\s""'<>|]*", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// A double backslash followed by a non-space run, as in a network share path.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex UncPath
            = new System.Text.RegularExpressions.Regex(@"\\\\[^\s""'<>|]+", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Only paths under common home roots are replaced; other absolute Unix paths are left as
        /// they are.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex UnixHomePath
            = new System.Text.RegularExpressions.Regex(@"/(?:Users|home|var/home|root)/[^\s""'<>:]+", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Matches address-shaped text with a dot and a two-letter or longer top-level part.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex Email
            = new System.Text.RegularExpressions.Regex(@"[A-Za-z0-9._%+\-]+@[A-Za-z0-9.\-]+\.[A-Za-z]{2,}", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Used only in fingerprints, so "Slot 12 has 3 options" and "Slot 7 has 45 options" hash
        /// the same.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex DigitRun
            = new System.Text.RegularExpressions.Regex(@"\d+", System.Text.RegularExpressions.RegexOptions.Compiled);
        private static readonly System.Text.RegularExpressions.Regex WhitespaceRun
            = new System.Text.RegularExpressions.Regex(@"\s+", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Replaces identity-bearing text with fixed tokens; the steps run in order, each on the
        /// previous step's output.
        /// </summary>
        private static string RedactPii(string raw)
        {
            // E-mails are replaced before paths so an address is not cut apart by the path
            // patterns.
            var s = Email.Replace(raw, "<email>");
            s = WindowsPath.Replace(s, "<path>");
            s = UncPath.Replace(s, "<path>");
            s = UnixHomePath.Replace(s, "<path>");
            // The current account name is also replaced case-insensitively wherever it appears;
            // names shorter than 3 characters are skipped so short common substrings are not
            // removed from ordinary text.
            var user = Environment.UserName;
            if (!string.IsNullOrEmpty(user) && user.Length >= 3)
                s = System.Text.RegularExpressions.Regex.Replace(
                        s, System.Text.RegularExpressions.Regex.Escape(user), "<user>",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return s;
        }

        /// <summary>
        /// Null or empty input gives an empty string; otherwise the text is redacted and then cut
        /// to maxLength characters.
        /// </summary>
        internal static string Sanitize(string raw, int maxLength)
        {
            if (string.IsNullOrEmpty(raw)) return "";
            var s = RedactPii(raw);
            if (s.Length > maxLength) s = s.Substring(0, maxLength);
            return s;
        }

        /// <summary>
        /// Fingerprint of an error message: the same logical failure (different
        /// counts, same shape) hashes the same. Hashed from the PII-redacted text
        /// so two users whose messages differ only by their username also
        /// fingerprint together.
        /// </summary>
        internal static string Fingerprint(string raw)
        {
            // Empty input gives an empty fingerprint rather than the hash of an empty string.
            if (string.IsNullOrEmpty(raw)) return "";
            var s = RedactPii(raw);
            s = s.ToLowerInvariant();
            // Case, digit runs and whitespace are normalized after redaction, so messages
            // differing only in counts, spacing or the user's name share one hash.
            s = DigitRun.Replace(s, "#");
            s = WhitespaceRun.Replace(s, " ").Trim();
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var digest = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
                var sb = new StringBuilder(16);
                // The first 8 digest bytes as lowercase hex give a 16-character fingerprint.
                for (int i = 0; i < 8; i++) sb.Append(digest[i].ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
