using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace LanteDex.WordFrame.Presets.Utils
{
    /// <summary>
    /// Impersonates a Windows user while the instance lives and checks that the user reaches a folder.
    /// Dispose undoes the impersonation.
    /// </summary>
    internal class ImpersonateUserAndCheckFileSystemAccess : IDisposable
    {
        // The credentials are used for network access (shares holding templates or backups).
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        private IntPtr token;
        private WindowsImpersonationContext impersonationContext;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string username, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Logs on with the credentials, impersonates the user and checks that the folder can be reached.
        /// </summary>
        /// <param name="credentials">The Windows user credentials.</param>
        /// <param name="folder">The folder the user must reach.</param>
        public ImpersonateUserAndCheckFileSystemAccess(NetworkCredentials credentials, string folder)
        {
            if (!LogonUser(credentials.Username, credentials.Domain, credentials.Password,
                           LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                impersonationContext = WindowsIdentity.Impersonate(token);

                if (!Directory.Exists(folder))
                    throw new DirectoryNotFoundException(string.Format("The folder '{0}' can't be reached as user '{1}'.", folder, credentials.Username));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Undoes the impersonation and closes the logon token.
        /// </summary>
        public void Dispose()
        {
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
                impersonationContext = null;
            }

            if (token != IntPtr.Zero)
            {
                CloseHandle(token);
                token = IntPtr.Zero;
            }
        }
    }
}
