/*
 * Keeps the EULA acceptance, the cached licence and the registration fields in one record, stored
 * in the licence store file that DataPaths names and sealed with StateEnvelope under a key bound
 * to this device. The record is loaded once, on first use, and every setter writes the whole
 * record back inside the same lock. A missing, foreign or altered file reads as an empty record:
 * no EULA accepted, no licence and no registration.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Mivora
{
    internal static class LicenseStore
    {
        internal struct LicenseSnapshot
        {
            internal string Email;
            internal string Type;
            internal bool Valid;
            internal DateTime LastValidated;
        }

        internal struct EulaSnapshot
        {
            internal string AcceptedVersion;
            internal DateTime AcceptedAt;
            internal bool ServerConfirmed;
        }

        internal struct RegistrationSnapshot
        {
            internal bool Required;
            internal string Email;
            internal bool LoggedOut;
            internal DateTime LastChecked;
        }

        // Key salt of the envelope; the file name comes from DataPaths.LicenseStorePath.
        private const string KeySalt = "ls-v1-2026-04-15-alnobex-soltanix";
        private const int RecordVersion = 1;

        private static readonly object _lock = new object();
        private static bool _loaded;
        private static LicenseSnapshot _license;
        private static EulaSnapshot _eula;
        private static RegistrationSnapshot _registration;

        internal static LicenseSnapshot GetLicense()
        {
            lock (_lock) { EnsureLoaded(); return _license; }
        }

        internal static void SetLicense(bool valid, string type, string email, DateTime lastValidated)
        {
            lock (_lock)
            {
                EnsureLoaded();
                _license.Valid = valid;
                _license.Type = type;
                _license.Email = email;
                _license.LastValidated = lastValidated;
                Save();
            }
        }

        /// <summary>
        /// A new email drops the validity and type of the cached licence, as LicenseState.SetEmail
        /// does in memory; the last validation time is kept.
        /// </summary>
        internal static void SetLicenseEmail(string email)
        {
            lock (_lock)
            {
                EnsureLoaded();
                _license.Email = email;
                _license.Valid = false;
                _license.Type = null;
                Save();
            }
        }

        internal static void ClearLicense()
        {
            lock (_lock)
            {
                EnsureLoaded();
                _license = new LicenseSnapshot();
                Save();
            }
        }

        internal static EulaSnapshot GetEula()
        {
            lock (_lock) { EnsureLoaded(); return _eula; }
        }

        /// <summary>
        /// Only an acceptance of the current Config.EulaVersion counts.
        /// </summary>
        internal static bool IsEulaAccepted()
        {
            lock (_lock)
            {
                EnsureLoaded();
                return _eula.AcceptedVersion == Config.EulaVersion;
            }
        }

        /// <summary>
        /// Records acceptance of the current EULA version now. The acceptance is then sent with
        /// every validation until the server confirms it.
        /// </summary>
        internal static void AcceptEula()
        {
            lock (_lock)
            {
                EnsureLoaded();
                _eula.AcceptedVersion = Config.EulaVersion;
                _eula.AcceptedAt = DateTime.UtcNow;
                _eula.ServerConfirmed = false;
                Save();
            }
        }

        internal static void MarkEulaServerConfirmed()
        {
            lock (_lock)
            {
                EnsureLoaded();
                _eula.ServerConfirmed = true;
                Save();
            }
        }

        internal static RegistrationSnapshot GetRegistration()
        {
            lock (_lock) { EnsureLoaded(); return _registration; }
        }

        internal static void SetRegisteredEmail(string email)
        {
            lock (_lock)
            {
                EnsureLoaded();
                _registration.Email = email;
                _registration.LoggedOut = false;
                Save();
            }
        }

        internal static void ClearRegistration()
        {
            lock (_lock)
            {
                EnsureLoaded();
                _registration.Email = null;
                _registration.LoggedOut = true;
                Save();
            }
        }

        /// <summary>
        /// Stores the server's requirement flag and stamps the time of the answer, which
        /// RegistrationState.HasCachedFlag reads as LastChecked.
        /// </summary>
        internal static void SetRegistrationFromServer(bool required)
        {
            lock (_lock)
            {
                EnsureLoaded();
                _registration.Required = required;
                _registration.LastChecked = DateTime.UtcNow;
                Save();
            }
        }

        // Caller holds _lock.
        private static void EnsureLoaded()
        {
            if (_loaded) return;
            _loaded = true;
            try
            {
                string path = DataPaths.LicenseStorePath();
                if (!File.Exists(path)) return;
                byte[] plain = StateEnvelope.Open(File.ReadAllBytes(path), KeySalt,
                    CryptoLayout.PrimaryPadMin, CryptoLayout.PrimaryPadMax);
                if (plain == null)
                {
                    Trace.WriteLine("Soltanix 3: licence store did not verify; starting empty");
                    return;
                }
                using (var reader = new BinaryReader(new MemoryStream(plain)))
                {
                    if (reader.ReadInt32() != RecordVersion) return;
                    var license = new LicenseSnapshot
                    {
                        Email = ReadString(reader),
                        Type = ReadString(reader),
                        Valid = reader.ReadBoolean(),
                        LastValidated = ReadTime(reader),
                    };
                    var eula = new EulaSnapshot
                    {
                        AcceptedVersion = ReadString(reader),
                        AcceptedAt = ReadTime(reader),
                        ServerConfirmed = reader.ReadBoolean(),
                    };
                    var registration = new RegistrationSnapshot
                    {
                        Required = reader.ReadBoolean(),
                        Email = ReadString(reader),
                        LoggedOut = reader.ReadBoolean(),
                        LastChecked = ReadTime(reader),
                    };
                    _license = license;
                    _eula = eula;
                    _registration = registration;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Soltanix 3: failed to read licence store: " + ex.Message);
            }
        }

        // Caller holds _lock. A failed write is traced; the record stays in memory.
        private static void Save()
        {
            try
            {
                byte[] plain;
                using (var ms = new MemoryStream())
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(RecordVersion);
                    writer.Write(_license.Email ?? "");
                    writer.Write(_license.Type ?? "");
                    writer.Write(_license.Valid);
                    writer.Write(_license.LastValidated.Ticks);
                    writer.Write(_eula.AcceptedVersion ?? "");
                    writer.Write(_eula.AcceptedAt.Ticks);
                    writer.Write(_eula.ServerConfirmed);
                    writer.Write(_registration.Required);
                    writer.Write(_registration.Email ?? "");
                    writer.Write(_registration.LoggedOut);
                    writer.Write(_registration.LastChecked.Ticks);
                    writer.Flush();
                    plain = ms.ToArray();
                }
                byte[] sealedBytes = StateEnvelope.Seal(plain, KeySalt,
                    CryptoLayout.PrimaryPadMin, CryptoLayout.PrimaryPadMax);
                Directory.CreateDirectory(DataPaths.DataDir());
                File.WriteAllBytes(DataPaths.LicenseStorePath(), sealedBytes);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Soltanix 3: failed to write licence store: " + ex.Message);
            }
        }

        // Empty strings were written for null and read back as null.
        private static string ReadString(BinaryReader reader)
        {
            string s = reader.ReadString();
            return s.Length == 0 ? null : s;
        }

        private static DateTime ReadTime(BinaryReader reader)
        {
            return new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        }
    }
}
