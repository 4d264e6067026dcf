/*
 * Meters the free tier: at most EffectiveRunLimit solver runs within any EffectiveWindowHours
 * window. Config gives the defaults, and a verified licence-server answer may replace them for
 * this process through UpdateLimitsFromServer. Each consumed run is a UTC time stamp. The list
 * is kept in two copies, the primary file in the data folder and the mirror file in the mirror
 * folder (DataPaths), each sealed with StateEnvelope under its own device-bound key and pad range
 * (CryptoLayout). Every read merges both copies with the list in memory, so deleting or altering
 * one copy, or running two Rhino instances side by side, does not give back runs already used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Mivora
{
    internal static class RunRateState
    {
        // Key salts of the two envelopes; the file names come from DataPaths.
        private const string PrimaryKeySalt = "rp-v1-2026-04-15-alnobex-soltanix";
        private const string MirrorKeySalt = "rm-v1-2026-04-15-alnobex-soltanix";
        private const int RecordVersion = 1;

        private static readonly object _lock = new object();
        private static bool _initialized;
        private static readonly List<long> _runTicks = new List<long>();

        private static int _runLimit = Config.FreeRunLimit;
        private static int _windowHours = Config.FreeWindowHours;
        private static int _graceSeconds = Config.FreeRunGraceSeconds;

        internal static int EffectiveRunLimit
        {
            get { lock (_lock) { return _runLimit; } }
        }

        internal static int EffectiveWindowHours
        {
            get { lock (_lock) { return _windowHours; } }
        }

        internal static void Init()
        {
            lock (_lock)
            {
                if (_initialized) return;
                _initialized = true;
                Reload();
            }
        }

        /// <summary>
        /// Only values above zero replace the current ones; a field the answer left out arrives
        /// as 0 and keeps its value.
        /// </summary>
        internal static void UpdateLimitsFromServer(int runLimit, int windowHours, int graceSeconds)
        {
            lock (_lock)
            {
                if (runLimit > 0) _runLimit = runLimit;
                if (windowHours > 0) _windowHours = windowHours;
                if (graceSeconds > 0) _graceSeconds = graceSeconds;
            }
        }

        /// <summary>
        /// Records one run and returns true while fewer than EffectiveRunLimit runs lie within the
        /// window; otherwise records nothing and returns false.
        /// </summary>
        internal static bool TryConsumeRun()
        {
            lock (_lock)
            {
                Reload();
                DateTime now = DateTime.UtcNow;
                if (CountInWindow(now) >= _runLimit) return false;
                _runTicks.Add(now.Ticks);
                Save();
                return true;
            }
        }

        internal static int RunsRemaining()
        {
            lock (_lock)
            {
                return Math.Max(0, _runLimit - CountInWindow(DateTime.UtcNow));
            }
        }

        /// <summary>
        /// The time at which the oldest run still in the window drops out of it, which is when
        /// the next run becomes available; null when no run lies within the window.
        /// </summary>
        internal static DateTime? WindowEndUtc()
        {
            lock (_lock)
            {
                DateTime now = DateTime.UtcNow;
                long oldest = long.MaxValue;
                foreach (long t in _runTicks)
                    if (InWindow(t, now) && t < oldest) oldest = t;
                if (oldest == long.MaxValue) return null;
                return new DateTime(oldest, DateTimeKind.Utc) + WindowSpan();
            }
        }

        internal static string StatusMessage()
        {
            lock (_lock)
            {
                DateTime now = DateTime.UtcNow;
                int remaining = Math.Max(0, _runLimit - CountInWindow(now));
                string window = _windowHours == 1 ? "1 hour" : _windowHours + " hours";
                if (remaining > 0)
                    return "Free tier: " + remaining + " of " + _runLimit + " solver runs left within " + window + ".";
                DateTime? end = WindowEndUtc();
                int minutes = end.HasValue ? (int)Math.Ceiling(Math.Max(0, (end.Value - now).TotalMinutes)) : 0;
                return "Free tier limit reached: " + _runLimit + " solver runs within " + window
                    + ". The next run is available in " + minutes + " min.";
            }
        }

        // A run counts for the window plus the grace period (hours and seconds, converted).
        private static TimeSpan WindowSpan()
        {
            return TimeSpan.FromHours(_windowHours) + TimeSpan.FromSeconds(_graceSeconds);
        }

        // A time stamp later than now (a clock set back) still counts.
        private static bool InWindow(long ticks, DateTime now)
        {
            return ticks > (now - WindowSpan()).Ticks;
        }

        private static int CountInWindow(DateTime now)
        {
            int count = 0;
            foreach (long t in _runTicks)
                if (InWindow(t, now)) count++;
            return count;
        }

        // Caller holds _lock. Merges both files into the list in memory and drops runs that have
        // left the window.
        private static void Reload()
        {
            var merged = new HashSet<long>(_runTicks);
            ReadInto(DataPaths.RunRatePrimaryPath(), PrimaryKeySalt, CryptoLayout.PrimaryPadMin, CryptoLayout.PrimaryPadMax, merged);
            ReadInto(DataPaths.RunRateMirrorPath(), MirrorKeySalt, CryptoLayout.MirrorPadMin, CryptoLayout.MirrorPadMax, merged);
            DateTime now = DateTime.UtcNow;
            _runTicks.Clear();
            foreach (long t in merged)
                if (InWindow(t, now)) _runTicks.Add(t);
            _runTicks.Sort();
        }

        private static void ReadInto(string path, string salt, int padMin, int padMax, HashSet<long> into)
        {
            try
            {
                if (!File.Exists(path)) return;
                byte[] plain = StateEnvelope.Open(File.ReadAllBytes(path), salt, padMin, padMax);
                if (plain == null)
                {
                    Trace.WriteLine("Soltanix 3: run-rate file did not verify: " + Path.GetFileName(path));
                    return;
                }
                using (var reader = new BinaryReader(new MemoryStream(plain)))
                {
                    if (reader.ReadInt32() != RecordVersion) return;
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++) into.Add(reader.ReadInt64());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Soltanix 3: failed to read run-rate file: " + ex.Message);
            }
        }

        // Caller holds _lock.
        private static void Save()
        {
            byte[] plain;
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write(RecordVersion);
                writer.Write(_runTicks.Count);
                foreach (long t in _runTicks) writer.Write(t);
                writer.Flush();
                plain = ms.ToArray();
            }
            Write(DataPaths.DataDir(), DataPaths.RunRatePrimaryPath(),
                StateEnvelope.Seal(plain, PrimaryKeySalt, CryptoLayout.PrimaryPadMin, CryptoLayout.PrimaryPadMax));
            Write(DataPaths.MirrorDir(), DataPaths.RunRateMirrorPath(),
                StateEnvelope.Seal(plain, MirrorKeySalt, CryptoLayout.MirrorPadMin, CryptoLayout.MirrorPadMax));
        }

        private static void Write(string dir, string path, byte[] bytes)
        {
            try
            {
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Soltanix 3: failed to write run-rate file: " + ex.Message);
            }
        }
    }
}
