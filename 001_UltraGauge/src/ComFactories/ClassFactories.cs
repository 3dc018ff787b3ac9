using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using UltraGauge;

namespace ComFactories
{
    /// <summary>
    /// Loads a filter class straight from its filter file (.ax) rather than through the COM registry.
    /// </summary>
    internal static class ClassFactories
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int DllGetClassObject(ref Guid clsid, ref Guid iid, [MarshalAs(UnmanagedType.Interface)] out object factory);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        /// <summary>
        /// The class factory of the class clsid in the filter file at path. On Windows the file is
        /// loaded and asked through its DllGetClassObject export; elsewhere the media framework's
        /// stand-in plays the class, since there is no native filter to load.
        /// </summary>
        public static IClassFactory LoadFilter(string path, string clsid)
        {
            Guid classId = new Guid(clsid);
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return new StandInClassFactory(classId);
            }

            IntPtr module = LoadLibrary(path);
            if (module == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot load filter " + path);
            }
            IntPtr proc = GetProcAddress(module, "DllGetClassObject");
            if (proc == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "No DllGetClassObject in " + path);
            }
            DllGetClassObject getClassObject = (DllGetClassObject)Marshal.GetDelegateForFunctionPointer(proc, typeof(DllGetClassObject));
            Guid classFactoryId = typeof(IClassFactory).GUID;
            object factory;
            Marshal.ThrowExceptionForHR(getClassObject(ref classId, ref classFactoryId, out factory));
            return (IClassFactory)factory;
        }

        /// <summary>Makes the media framework stand-in's filters of one class.</summary>
        private class StandInClassFactory : IClassFactory
        {
            private readonly Guid classId;

            public StandInClassFactory(Guid classId)
            {
                this.classId = classId;
            }

            public void CreateInstance(object pUnkOuter, ref Guid refiid, out object ppunk)
            {
                ppunk = new DirectShowLib.StandInFilter(classId);
            }

            public void LockServer(bool fLock)
            {
                // Managed classes stay loaded while referenced: there is no server to lock.
            }
        }
    }
}
