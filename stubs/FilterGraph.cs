// Stand-in for DirectShow's filter graph and capture graph builder.
using System;

namespace DirectShowLib
{
    public class FilterGraph : ComObject, IGraphBuilder, IFilterGraph, IMediaControl, IMediaEventEx, IVideoWindow
    {
        public int AddFilter(IBaseFilter filter, string name) => throw new NotImplementedException();
        public int Render(IPin pin) => throw new NotImplementedException();
        public int Run() => throw new NotImplementedException();
        public int Stop() => throw new NotImplementedException();
        public int GetEvent(out EventCode code, out IntPtr param1, out IntPtr param2, int timeout) => throw new NotImplementedException();
        public int FreeEventParams(EventCode code, IntPtr param1, IntPtr param2) => throw new NotImplementedException();
        public int SetNotifyWindow(IntPtr window, int message, IntPtr instanceData) => throw new NotImplementedException();
        public int put_WindowStyle(WindowStyle style) => throw new NotImplementedException();
        public int put_Visible(OABool visible) => throw new NotImplementedException();
        public int put_Owner(IntPtr owner) => throw new NotImplementedException();
        public int NotifyOwnerMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam) => throw new NotImplementedException();
        public int SetWindowPosition(int left, int top, int width, int height) => throw new NotImplementedException();
    }

    public class CaptureGraphBuilder2 : ComObject, ICaptureGraphBuilder2
    {
        public int SetFiltergraph(IGraphBuilder graph) => throw new NotImplementedException();
        public int RenderStream(Guid category, Guid type, object source, IBaseFilter compressor, IBaseFilter renderer) => throw new NotImplementedException();
        public int FindPin(object source, PinDirection direction, Guid category, Guid type, bool unconnected, int index, out IPin pin) => throw new NotImplementedException();
    }
}
