// Stand-in for DirectShowLib, which no package registry here serves: the DirectShow interfaces,
// GUIDs and helpers that the program uses, with DirectShow's own GUIDs.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
        public static readonly Guid AudioInputDevice = new Guid("33D9A762-90C8-11d0-BD43-00A0C911CE86");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }

    /// <summary>
    /// This stub declares only the values the program uses, while DirectShowLib's CDef and
    /// EventCode list many more.
    /// </summary>
    public enum CDef { None = 0 }

    public enum EventCode { ErrorAbort = 0x03 }

    public enum PinDirection { Input, Output }

    public enum OABool { False = 0, True = -1 }

    [Flags]
    public enum WindowStyle { Child = 0x40000000, ClipSiblings = 0x04000000, ClipChildren = 0x02000000 }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    /// <summary>
    /// Plain stand-in: there is no running object table here to register the graph in.
    /// </summary>
    public class DsROTEntry : IDisposable
    {
        public DsROTEntry(IFilterGraph graph) { }

        public void Dispose() { }
    }

    /// <summary>
    /// These three interfaces have no methods in this stub, while DirectShowLib declares
    /// DirectShow's methods for them, so nothing can be called through them here.
    /// </summary>
    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter { }

    [ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin { }

    [ComImport, Guid("56a8689f-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph { }

    /// <summary>
    /// This interface and those after it declare only a few of DirectShow's methods, while
    /// DirectShowLib declares them in full and in vtable order.
    /// </summary>
    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder
    {
        [PreserveSig]
        int AddFilter(IBaseFilter filter, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [PreserveSig]
        int Render(IPin pin);
    }

    [ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig]
        int Run();
        [PreserveSig]
        int Stop();
    }

    [ComImport, Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEventEx
    {
        [PreserveSig]
        int GetEvent(out EventCode code, out IntPtr param1, out IntPtr param2, int timeout);
        [PreserveSig]
        int FreeEventParams(EventCode code, IntPtr param1, IntPtr param2);
        [PreserveSig]
        int SetNotifyWindow(IntPtr window, int message, IntPtr instanceData);
    }

    [ComImport, Guid("56a868b4-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoWindow
    {
        [PreserveSig]
        int put_WindowStyle(WindowStyle style);
        [PreserveSig]
        int put_Visible(OABool visible);
        [PreserveSig]
        int put_Owner(IntPtr owner);
        [PreserveSig]
        int NotifyOwnerMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);
        [PreserveSig]
        int SetWindowPosition(int left, int top, int width, int height);
    }

    [ComImport, Guid("93E5A4E0-2D50-11d2-ABFA-00A0C9C6E38D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaptureGraphBuilder2
    {
        [PreserveSig]
        int SetFiltergraph(IGraphBuilder graph);
        [PreserveSig]
        int RenderStream(Guid category, Guid type, [MarshalAs(UnmanagedType.IUnknown)] object source, IBaseFilter compressor, IBaseFilter renderer);
        [PreserveSig]
        int FindPin([MarshalAs(UnmanagedType.IUnknown)] object source, PinDirection direction, Guid category, Guid type, bool unconnected, int index, out IPin pin);
    }

    [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICreateDevEnum
    {
        [PreserveSig]
        int CreateClassEnumerator(Guid category, out IEnumMoniker enumerator, CDef flags);
    }

    [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyBag
    {
        [PreserveSig]
        int Read([MarshalAs(UnmanagedType.LPWStr)] string name, out object value, IErrorLog errorLog);
    }

    [ComImport, Guid("3127CA40-446E-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IErrorLog { }
}
