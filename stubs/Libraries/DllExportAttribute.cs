// Stand-in for the package UnmanagedExports, which is not served here: only the attribute that
// marks the proxy's exports. It exports nothing; the terminal stand-in calls the methods directly.
using System;
using System.Runtime.InteropServices;

namespace RGiesecke.DllExport
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class DllExportAttribute : Attribute
    {
        public DllExportAttribute(string exportName)
        {
            ExportName = exportName;
        }

        public string ExportName { get; private set; }

        public CallingConvention CallingConvention { get; set; }
    }
}
