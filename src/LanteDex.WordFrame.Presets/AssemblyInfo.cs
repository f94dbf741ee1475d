using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("LanteDex.WordFrame.Presets")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("LanteDex.WordFrame.Presets")]
[assembly: AssemblyCopyright("Copyright Â©  2009")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]
[assembly: Guid("E16031F1-9186-4F61-8BF8-C7CE8FF8AFC0")]

[assembly: AssemblyVersion("1.0.0.0")]
