namespace Obrotec.Device.Model.Extensions
{
    /// <summary>
    /// Utilities for SDK sessions.
    /// </summary>
    public static class SdkSessionExtension
    {
        /// <summary>
        /// Session ID as a single 8 character string.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static string GetShortId(this SdkSession session) => session.SessionIdString[0..8];

        /// <summary>
        /// Human readable string with the client and the session id.
        /// </summary>
        /// <returns>Client info for logging.</returns>
        public static string GetSessionInfo(this SdkSession session) => $"'{session.GetClientName()}' (session='{session.GetShortId()}')";

        /// <summary>
        /// Human readable string with all session details.
        /// </summary>
        /// <returns>Session details for logging.</returns>
        public static string GetSessionDetails(this SdkSession session, string additionalDetails = "")
        {
            // An empty OS version is left out of the output entirely.
            var osInfo = string.IsNullOrWhiteSpace(session.OsVersion) ? "" : $", os='{session.OsVersion}'";
            // additionalDetails is inserted as-is before the closing parenthesis, so callers
            // supply their own leading separator.
            return $"{session.GetClientNameAndVersion()} (session='{session.SessionIdString}', sdk='v{session.SdkVersion}'{osInfo}{additionalDetails})";
        }

        /// <summary>
        /// Falls back to "Unnamed" for a blank name.
        /// </summary>
        static string GetClientName(this SdkSession session) => !string.IsNullOrWhiteSpace(session.ClientName) ? session.ClientName : "Unnamed";

        static string GetClientNameAndVersion(this SdkSession session)
        {
            var info = $"'{session.GetClientName()}'";
            if (!string.IsNullOrWhiteSpace(session.ClientVersion)) info += $" v{session.ClientVersion}";
            return info;
        }
    }
}
