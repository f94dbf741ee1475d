/*
 * Starts an external program, optionally captures its standard output, and either waits for it
 * with no limit or polls it once per second and kills it when the allowed seconds run out.
 */
namespace LanteDex.WordFrame.Install.IIS.V6
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    internal class Cmd
    {
        /// <summary>
        /// A timeout of zero waits with no limit, while a positive value is counted down in
        /// one-second sleeps. For example, 3 allows roughly three seconds before the process is
        /// killed and the text "timeout" is returned.
        /// </summary>
        internal static string Run(string exeName, string argsLine, int timeoutSeconds, bool ShowWindow)
        {
            string result = "";
            using (Process p = new Process())
            {
                p.StartInfo.FileName = exeName;
                p.StartInfo.Arguments = argsLine;
                p.StartInfo.UseShellExecute = false;

                if (!ShowWindow) { p.StartInfo.CreateNoWindow = true; }
                p.StartInfo.RedirectStandardOutput = ShowWindow ? false : true;

                p.Start();

                if (timeoutSeconds == 0)
                {
                    // Reading to the end before WaitForExit keeps a child that fills the output
                    // pipe from blocking.
                    if (!ShowWindow) { result = p.StandardOutput.ReadToEnd(); }
                    p.WaitForExit();
                }
                else
                {
                    // The output is read while waiting, so a child that fills the pipe can still exit.
                    Task<string> output = ShowWindow ? null : p.StandardOutput.ReadToEndAsync();
                    while (timeoutSeconds > 0 && !p.HasExited)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                        --timeoutSeconds;
                    }
                    if (p.HasExited)
                    {
                        if (!ShowWindow) { result = output.Result; }
                        return result; //return immediatelly if program exits
                    }
                    p.Kill();
                    return "timeout";
                }
            }

            return result;
        }
    }
}
