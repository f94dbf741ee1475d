/*
 * Starts the WinForms installer. It sets up visual styles and a handler for unhandled UI-thread
 * exceptions, logs the installer version, and then checks the requirements. InstallerForm opens
 * only if every check passes. The checks run in a fixed order and stop at the first failure, which
 * shows its own message box and log line, and Main then returns without showing a form.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.IIS;
using LanteDex.WordFrame.Install.UI;

namespace LanteDex.WordFrame.Install
{
    internal class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            // Registered before any form exists, so exceptions raised on the UI thread during
            // Application.Run are logged and the installer moves to its failed step instead of
            // showing the default exception dialog.
            Application.ThreadException += UnhandledThreadException;

            Tracer.WriteLine("Starting platform installer v" + Installer.INSTALLER_MAJOR_VERSION + "." + Installer.INSTALLER_MINOR_VERSION + "." + Installer.INSTALLER_RELEASE_VERSION);
            
            if (!ValidateAllRequirements())
            {
                return;
            }
            
            Tracer.WriteLine("Requirements check succeeded.");
            Tracer.WriteLine(String.Format("OS v.{0}.{1} Platform {2} ",
                                           Environment.OSVersion.Version.Major, 
                                           Environment.OSVersion.Version.Minor,
                                           Environment.OSVersion.Platform));
            
            var installerForm = new InstallerForm();

            Application.Run(installerForm);            
        }

        private static void UnhandledThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Tracer.WriteLine("UNHANDLED EXCEPTION: " + e.Exception.Message + "\r\n" + e.Exception.StackTrace);
            Installer.Current.SetToInstallationFailedStep();
        }

        /// <summary>
        /// Configuration is checked first, then the OS, admin rights, IIS and ASP.NET, and the user
        /// sees only the message of the first check that fails.
        /// </summary>
        private static bool ValidateAllRequirements()
        {
            if (!ValidatePresetRepositoryUrlRequirements())
            {
                Tracer.WriteLine("PresetRepositoryUrl not found or invalid.");
                return false;
            }

            if (!ValidateOSRequirements())
            {
                Tracer.WriteLine("OS requirement failed.");
                return false;
            }

            if (!ValidateSecurityPrivilegesRequirements())
            {
                Tracer.WriteLine("Security privileges failed. User is not admin.");
                return false;
            }

            if (!ValidateIISRequirements())
            {
                Tracer.WriteLine("IIS not installed.");
                return false;
            }

            if (!ValidateAspNetRequirements())
            {
                Tracer.WriteLine("IIS not installed.");
                return false;
            }

            return true;
        }

        private static bool ValidatePresetRepositoryUrlRequirements()
        {
            // A null or empty PresetRepositoryUrl in the application settings fails the check.
            var result = !string.IsNullOrEmpty(Properties.Settings.Default.PresetRepositoryUrl);

            if (!result)
            {
                MessageBox.Show("Template repository url is not specified in configuration file.",
                                "Invalid configuration.",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
            }

            return result;
        }

        private static bool ValidateOSRequirements()
        {
            var osNotSupported = false;
            
            var windowsServer2003 = new Version(5, 2, 0, 0);

            // The OS must be version 5.2 or later. The minor part is compared only when the major
            // parts are equal, so 5.1 and any 4.x fail while 5.2 and every 6.x or later pass.
            if (Environment.OSVersion.Version.Major < windowsServer2003.Major)
            {
                osNotSupported = true;
            }
            else if (Environment.OSVersion.Version.Major == windowsServer2003.Major && Environment.OSVersion.Version.Minor < windowsServer2003.Minor )
            {
                osNotSupported = true;
            }

            if (osNotSupported)
            {
                MessageBox.Show("WordFrame Integra cannot be installed on this OS.",
                                "Not supported OS.",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
            }

            return !osNotSupported;
        }

        private static bool ValidateSecurityPrivilegesRequirements()
        {
            var hasAdministrative = false;
            // Administrator membership is tested through the current Windows principal, and a null
            // identity leaves the result false.
            var currentIdentity = WindowsIdentity.GetCurrent();
            if (currentIdentity != null)
            {
                var principal = new WindowsPrincipal(currentIdentity);
                hasAdministrative = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            if (!hasAdministrative)
            {
                MessageBox.Show("Your account should be a member of the 'administrators' to continue with the WordFrame Integra installation.",
                                "Insufficient security privileges.",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
            }

            return hasAdministrative;
        }

        private static bool ValidateIISRequirements()
        {
            var iisMajorVersion = IisManagement.GetIISMajorVersion();

            // Only a negative major version is treated as IIS not found; zero or above passes.
            if (iisMajorVersion < 0)
            {
                MessageBox.Show("Internet information services was not found.",
                                "IIS was not found.",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
                return false;
            }

            return true;
        }

        private static bool ValidateAspNetRequirements()
        {
            var winDir = Environment.GetEnvironmentVariable("windir");

            if (winDir == null)
            {
                // An unset windir throws here instead of showing a message box and returning
                // false.
                throw new Exception("Unable to resolve 'Windows' folder.");
            }

            var aspnetIsapi32 = winDir + "\\Microsoft.NET\\Framework\\v4.0.30319\\aspnet_isapi.dll";
            var aspnetIsapi64 = winDir + "\\Microsoft.NET\\Framework64\\v4.0.30319\\aspnet_isapi.dll";

            var fileExists = false;

            // The folder is picked by Windows bitness: 32-bit Windows looks under Framework and
            // 64-bit Windows under Framework64.
            if (Is32BitOS())
            {
                fileExists = File.Exists(aspnetIsapi32);
            }
            else
            {
                fileExists = File.Exists(aspnetIsapi64);
            }

            // If aspnet_isapi.dll is missing from the folder for this OS's bitness, ASP.NET
            // 4.0.30319 is treated as not installed.
            if (!fileExists)
            {
                MessageBox.Show("ASP.NET v4.0.30319 was not installed.",
                                "ASP.NET problem",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only on 32-bit Windows, whatever the bitness of the running process, matching the
        /// check in Iis7Management.
        /// </summary>
        private static bool Is32BitOS()
        {
            return !Environment.Is64BitOperatingSystem;
        }
    }
}
