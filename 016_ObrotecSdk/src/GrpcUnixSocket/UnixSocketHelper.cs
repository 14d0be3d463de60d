using System.Security.AccessControl;
using System.Security.Principal;

namespace Obrotec.Sdk.GrpcUnixSocket;

public static class UnixSocketHelper
{
    /// <summary>
    /// Opens a Unix domain socket file to every local user: read and write for all on Unix, full control for
    /// Everyone on Windows.
    /// </summary>
    public static void SetSystemWidePermissionsToSocket(string socketPath)
    {
        if (OperatingSystem.IsWindows())
        {
            var file = new FileInfo(socketPath);
            var security = file.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.FullControl, AccessControlType.Allow));
            file.SetAccessControl(security);
            return;
        }

        File.SetUnixFileMode(socketPath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead |
            UnixFileMode.GroupWrite | UnixFileMode.OtherRead | UnixFileMode.OtherWrite);
    }
}
