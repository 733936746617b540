using System.Reflection;
using System.Runtime.InteropServices;
using RenvaVio.VersionModel;

[assembly: AssemblyTitle("RenvaVio")]
[assembly: AssemblyDescription("Norvebex device programmer")]
[assembly: AssemblyCompany("Norvebex")]
[assembly: AssemblyProduct("RenvaVio")]
[assembly: AssemblyCopyright("Copyright © Norvebex")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion(VersionClass.ASSEMBLY_VERSION_NUMBER)]
[assembly: AssemblyFileVersion(VersionClass.ASSEMBLY_VERSION_NUMBER)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RenvaVio.Tests")]
