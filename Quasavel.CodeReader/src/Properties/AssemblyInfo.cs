using System.Reflection;

// ApplicationInfo (GetApplicationVersion, the result documents) reads the name and version of the started program.
[assembly: AssemblyTitle("Quasavel Code Reader")]
[assembly: AssemblyProduct("Quasavel Code Reader")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
