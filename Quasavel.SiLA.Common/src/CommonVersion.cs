using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyCompany("Quasavel")]
[assembly: AssemblyProduct("SiLA .NET")]

// Version information for an assembly consists of the following five values:
// Major.Minor.Build.Revision
[assembly : AssemblyVersion("1.2.0.22401")]
[assembly : AssemblyFileVersion("1.2.0.22401")]
[assembly: ComVisible(false)]
