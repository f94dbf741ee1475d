// Stand-in for the WordFrame agent service program: the installer only copies it, reads its file
// version and registers it with the service manager, so it does nothing but say what it is.
using System;
using System.Diagnostics;
using System.Reflection;

namespace LanteDex.WordFrame.Agent
{
    internal class Program
    {
        private static void Main()
        {
            Console.WriteLine("WordFrame agent stand-in v" + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
        }
    }
}
