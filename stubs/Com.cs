// Stand-in for COM's registration of DirectShow's classes, which an installer makes on Windows:
// every stand-in object derives from ComObject so that Mono treats it as a COM object, and the
// class factories are handed to libole32.so (the stand-in for Windows' COM library) when this
// assembly loads.
using System;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace DirectShowLib
{
    [ComImport, Guid("5B2F3C1E-7A44-4C1D-9E2B-3D6F0A8C4E71")]
    public class ComObject { }

    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance([MarshalAs(UnmanagedType.IUnknown)] object outer, ref Guid iid, out IntPtr instance);
    }

    /// <summary>
    /// Creates the objects of one class: with no creator, the inner identity of a ComObject,
    /// one of its own for each, since Mono finds an object by its identity.
    /// </summary>
    [ComVisible(true)]
    class ClassFactory : IClassFactory
    {
        readonly Func<IntPtr> create;

        ClassFactory(Func<IntPtr> create) { this.create = create; }

        public int CreateInstance(object outer, ref Guid iid, out IntPtr instance)
        {
            instance = create == null ? Marshal.GetIUnknownForObject(new object()) : create();
            return 0;
        }

        [DllImport("ole32.dll")]
        static extern int CoRegisterClassObject(ref Guid clsid, [MarshalAs(UnmanagedType.IUnknown)] object factory, int context, int flags, out int cookie);

        [DllImport("ole32.dll")]
        static extern void RegisterComImportConstructor(string name);

        static void Register(Guid clsid, Func<IntPtr> create)
        {
            DsError.ThrowExceptionForHR(CoRegisterClassObject(ref clsid, new ClassFactory(create), 1, 0, out _));
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterClasses()
        {
            RegisterComImportConstructor(typeof(ComObject).FullName + "::.ctor");
            Register(typeof(ComObject).GUID, null);
            Register(Encoder.CLSID, Encoder.Create);
        }
    }
}
