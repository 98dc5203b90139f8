using System;
using System.Reflection;
using System.Runtime.InteropServices;


// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information associated with the assembly.
[assembly: AssemblyTitle(AssemblyVersionInformation.AssemblyTitle)]
[assembly: AssemblyDescription(AssemblyVersionInformation.AssemblyDescription)]
[assembly: AssemblyProduct(AssemblyVersionInformation.AssemblyProduct)]
[assembly: AssemblyCompany(AssemblyVersionInformation.AssemblyCompany)]
[assembly: AssemblyCopyright(AssemblyVersionInformation.AssemblyCopyright)]


// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid(AssemblyVersionInformation.Guid)]
