using System;
using System.Text.RegularExpressions;
using System.Threading;
using LanteDex.WordFrame.Install.IIS.V6;

namespace LanteDex.WordFrame.Install.Service
{
    /// <summary>
    /// The states of a Windows service, as sc.exe reports them. Unknown and NotFound are this
    /// installer's own: an answer it can't read, and a service that is not installed.
    /// </summary>
    internal enum ServiceState
    {
        Unknown = -1,
        NotFound = 0,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    /// <summary>
    /// Installs, starts, stops and queries Windows services through the service manager's
    /// command line, sc.exe.
    /// </summary>
    internal static class ServiceInstaller
    {
        #region Constants

        private const string SC_EXE = "sc.exe";
        private const int WAIT_SECONDS = 30;

        #endregion

        #region Public Methods

        public static bool ServiceIsInstalled(string serviceName)
        {
            return GetServiceStatus(serviceName) != ServiceState.NotFound;
        }

        /// <summary>
        /// Creates the service to start automatically with Windows, then starts it.
        /// </summary>
        public static void InstallAndStart(string serviceName, string displayName, string exePath)
        {
            // The path is quoted inside binPath so that a path with spaces is one command.
            string output = Sc(string.Format("create \"{0}\" binPath= \"\\\"{1}\\\"\" DisplayName= \"{2}\" start= auto",
                serviceName, exePath, displayName));

            if (!output.Contains("SUCCESS"))
            {
                throw new Exception("Unable to create the windows service '" + serviceName + "': " + output.Trim());
            }

            StartService(serviceName);
        }

        /// <summary>
        /// Reads the state from "STATE : 4  RUNNING"; sc's error 1060 means the service is not installed.
        /// </summary>
        public static ServiceState GetServiceStatus(string serviceName)
        {
            string output = Sc("query \"" + serviceName + "\"");

            if (output.Contains("FAILED 1060"))
            {
                return ServiceState.NotFound;
            }

            Match state = Regex.Match(output, @"STATE\s*:\s*(\d+)");

            return state.Success ? (ServiceState)int.Parse(state.Groups[1].Value) : ServiceState.Unknown;
        }

        /// <summary>
        /// Starts the service and waits until it runs.
        /// </summary>
        public static void StartService(string serviceName)
        {
            Sc("start \"" + serviceName + "\"");
            WaitForState(serviceName, ServiceState.StartPending, ServiceState.Running);
        }

        /// <summary>
        /// Stops the service and waits until it has stopped.
        /// </summary>
        public static void StopService(string serviceName)
        {
            Sc("stop \"" + serviceName + "\"");
            WaitForState(serviceName, ServiceState.StopPending, ServiceState.Stopped);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// sc.exe answers at once, without waiting for the service, so its exit is waited for.
        /// </summary>
        private static string Sc(string arguments)
        {
            return Cmd.Run(SC_EXE, arguments, 0, false);
        }

        /// <summary>
        /// Waits while the service is in its pending state; throws when it ends in any state but the wanted one.
        /// </summary>
        private static void WaitForState(string serviceName, ServiceState pendingState, ServiceState wantedState)
        {
            ServiceState state = GetServiceStatus(serviceName);

            for (int second = 0; state == pendingState && second < WAIT_SECONDS; second++)
            {
                Thread.Sleep(1000);
                state = GetServiceStatus(serviceName);
            }

            if (state != wantedState)
            {
                throw new Exception(string.Format("The windows service '{0}' is {1} instead of {2}.", serviceName, state, wantedState));
            }
        }

        #endregion
    }
}
