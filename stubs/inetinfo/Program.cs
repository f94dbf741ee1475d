// Stands in for IIS's inetinfo.exe: the installer only reads its file version, which says IIS 10.
using System.Reflection;

[assembly: AssemblyFileVersion("10.0.0.0")]

internal static class Program
{
    private static void Main()
    {
        System.Console.WriteLine("Internet Information Services 10 (stand-in)");
    }
}
