/*
 * Keeps an in-memory, lock-guarded copy of the registration fields from LicenseStore. Every change
 * is written back to the store inside the same lock, so memory and store stay in step. Init loads
 * the copy once, and the setters and the server update change it afterwards. CheckGate combines
 * these fields with agreement and licence-type checks to decide whether a component must stop.
 */
using Grasshopper.Kernel;

namespace Mivora
{
    /// <summary>
    /// Thin adapter over LicenseStore's registration fields.
    /// </summary>
    internal static class RegistrationState
    {
        private static readonly object _lock = new object();
        private static bool _initialized;
        private static bool _requireRegistration;
        private static bool _loggedOut;
        private static string _registeredEmail;

        /// <summary>
        /// Only the first call loads the snapshot. Until then the cached fields hold false and
        /// null, so registration is not treated as required.
        /// </summary>
        internal static void Init()
        {
            lock (_lock)
            {
                if (_initialized) return;
                _initialized = true;
                var snap = LicenseStore.GetRegistration();
                _requireRegistration = snap.Required;
                _registeredEmail = snap.Email;
                _loggedOut = snap.LoggedOut;
            }
        }

        /// <summary>
        /// Reads the store directly, not the cached fields, and returns true once a check time
        /// later than DateTime.MinValue has been recorded.
        /// </summary>
        internal static bool HasCachedFlag()
        {
            var snap = LicenseStore.GetRegistration();
            return snap.LastChecked > System.DateTime.MinValue;
        }

        internal static bool IsRegistrationRequired()
        {
            lock (_lock)
            {
                if (!_requireRegistration) return false;
                if (!string.IsNullOrEmpty(_registeredEmail)) return false;
                return true;
            }
        }

        internal static bool CheckGate(GH_ActiveObject component)
        {
            // The rate-limit check comes first. When it trips, the agreement check is skipped and
            // only the activation-limit message is shown.
            bool eulaGate = LicenseState.IsEulaRateExceeded();
            bool eulaNotAccepted = !eulaGate && !LicenseStore.IsEulaAccepted();
            // This runs before the licence type is read, so the expired test sees the outcome of
            // any revalidation.
            LicenseState.RevalidateIfExpired();
            bool licenseExpired = LicenseState.GetLicenseType() == "expired";
            bool isLoggedOut;
            // This blocks after an explicit logout, or while registration is required and no email
            // is stored. For example, required with an empty email and an accepted, unexpired
            // licence yields exactly one registration error.
            lock (_lock) { isLoggedOut = _loggedOut || (_requireRegistration && string.IsNullOrEmpty(_registeredEmail)); }

            // Returning false lets the caller run normally; returning true means outputs were
            // cleared and errors posted.
            if (!eulaGate && !eulaNotAccepted && !isLoggedOut && !licenseExpired) return false;

            component.ClearRuntimeMessages();
            if (component is GH_Component gh)
                foreach (var param in gh.Params.Output)
                    param.ClearData();
            if (eulaGate)
            {
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Activation limit reached for this device. Please wait a few hours and restart Rhino.");
            }
            else
            {
                if (eulaNotAccepted)
                    component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "LICENSE AGREEMENT not accepted. Right-click → License Agreement.");
                if (licenseExpired)
                    component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "License validation expired. Connect to the internet and restart Rhino.");
                if (isLoggedOut)
                    component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "REGISTRATION required. Right-click → Log in to Soltanix.");
            }
            return true;
        }

        internal static string GetRegisteredEmail()
        {
            lock (_lock) { return _registeredEmail ?? ""; }
        }

        internal static string GetEmailForValidation()
        {
            lock (_lock)
            {
                // Falls back to the literal "anonymous" when no email is registered, so the result
                // is never empty.
                if (!string.IsNullOrEmpty(_registeredEmail)) return _registeredEmail;
                return "anonymous";
            }
        }

        internal static void SetRegisteredEmail(string email)
        {
            lock (_lock)
            {
                // A value such as " Ab@Cd " is stored as "ab@cd", and null becomes an empty
                // string.
                _registeredEmail = (email ?? "").Trim().ToLowerInvariant();
                _loggedOut = false;
                LicenseStore.SetRegisteredEmail(_registeredEmail);
            }
        }

        internal static void ClearRegistration()
        {
            lock (_lock)
            {
                _registeredEmail = null;
                // Setting the logged-out flag makes CheckGate block even when registration is not
                // required.
                _loggedOut = true;
                LicenseStore.ClearRegistration();
            }
        }

        internal static void UpdateFromServer(bool requireRegistration)
        {
            lock (_lock)
            {
                // Only the requirement flag changes; a stored email or logout state is left as it
                // is.
                _requireRegistration = requireRegistration;
                LicenseStore.SetRegistrationFromServer(requireRegistration);
            }
        }
    }
}
