// Stand-in for DirectShow's filter graph, its video renderer and the capture graph builder. The
// renderer is a plain stand-in: it keeps the video window's owner, style, position and
// visibility and draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DirectShowLib
{
    /// <summary>
    /// A filter of the graph: a capture device, the video renderer or the encoder. The encoder
    /// isn't a ComObject, since Mono can't make one while it creates another through COM.
    /// </summary>
    interface IFilter
    {
        FilterGraph Graph { set; }
        /// <summary>Takes the stream of an output pin; false when it can't.</summary>
        bool Connect(Pin pin);
        void Receive(Pin pin, byte[] sample);
        void Run();
        void Stop();
    }

    /// <summary>
    /// An output pin. Mono makes each ComObject a proxy that passes on method calls but not field
    /// access, so what other objects read is a property.
    /// </summary>
    class Pin : ComObject, IPin
    {
        internal Device Owner { get; }
        internal Guid Category { get; }
        internal Guid Type { get; }
        internal IFilter Connected { get; set; }

        internal Pin(Device owner, Guid category, Guid type)
        {
            Owner = owner;
            Category = category;
            Type = type;
        }
    }

    class VideoRenderer : IFilter
    {
        public FilterGraph Graph { set { } }
        public bool Connect(Pin pin) => pin.Type == MediaType.Video;
        public void Receive(Pin pin, byte[] sample) { }
        public void Run() { }
        public void Stop() { }
    }

    public class FilterGraph : ComObject, IGraphBuilder, IFilterGraph, IMediaControl, IMediaEventEx, IVideoWindow
    {
        internal const int E_ABORT = unchecked((int)0x80004004), VFW_E_NOT_FOUND = unchecked((int)0x80040216),
            VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217), VFW_E_CANNOT_RENDER = unchecked((int)0x80040218);

        readonly List<IFilter> filters = new List<IFilter>();
        readonly Queue<(EventCode Code, IntPtr Param1, IntPtr Param2)> events = new Queue<(EventCode, IntPtr, IntPtr)>();
        IntPtr notifyWindow, notifyData;
        int notifyMessage;
        internal IFilter VideoRenderer { get; } = new VideoRenderer();
        IntPtr owner;
        WindowStyle style;
        OABool visible;
        Rectangle position;

        public int AddFilter(IBaseFilter filter, string name)
        {
            var added = Find(filter);
            added.Graph = this;
            filters.Add(added);
            return 0;
        }

        /// <summary>
        /// Connects the pin to the first filter in the graph that takes its stream.
        /// </summary>
        public int Render(IPin pin)
        {
            var output = (Pin)pin;
            return filters.Any(filter => filter != output.Owner && Connect(output, filter) == 0) ? 0 : VFW_E_CANNOT_RENDER;
        }

        internal int Connect(Pin output, IFilter input)
        {
            if (output.Connected != null || !input.Connect(output))
                return VFW_E_CANNOT_CONNECT;
            output.Connected = input;
            return 0;
        }

        /// <summary>
        /// The stand-in behind a filter that src/ hands in: the encoder comes as a COM wrapper.
        /// </summary>
        internal static IFilter Find(object filter) => filter as IFilter ?? Encoder.FromWrapper(filter);

        public int Run()
        {
            filters.ForEach(filter => filter.Run());
            return 0;
        }

        /// <summary>
        /// Stops the filters in reverse order, so that the sources stop before what they feed.
        /// </summary>
        public int Stop()
        {
            for (int i = filters.Count - 1; i >= 0; i--)
                filters[i].Stop();
            return 0;
        }

        /// <summary>
        /// Queues a filter's event and posts the notify message to the window, on its UI thread.
        /// </summary>
        internal void Notify(EventCode code, IntPtr param1, IntPtr param2)
        {
            lock (events)
                events.Enqueue((code, param1, param2));
            IntPtr window = notifyWindow, data = notifyData;
            int message = notifyMessage;
            var control = window == IntPtr.Zero ? null : Control.FromHandle(window);
            control?.BeginInvoke((Action)(() =>
            {
                var notification = Message.Create(window, message, IntPtr.Zero, data);
                control.WindowTarget.OnMessage(ref notification);
            }));
        }

        public int GetEvent(out EventCode code, out IntPtr param1, out IntPtr param2, int timeout)
        {
            lock (events)
            {
                bool any = events.Count > 0;
                (code, param1, param2) = any ? events.Dequeue() : default;
                return any ? 0 : E_ABORT;
            }
        }

        public int FreeEventParams(EventCode code, IntPtr param1, IntPtr param2) => 0;

        public int SetNotifyWindow(IntPtr window, int message, IntPtr instanceData)
        {
            notifyWindow = window;
            notifyMessage = message;
            notifyData = instanceData;
            return 0;
        }

        public int put_WindowStyle(WindowStyle style)
        {
            this.style = style;
            return 0;
        }

        public int put_Visible(OABool visible)
        {
            this.visible = visible;
            return 0;
        }

        public int put_Owner(IntPtr owner)
        {
            this.owner = owner;
            return 0;
        }

        public int NotifyOwnerMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam) => 0;

        public int SetWindowPosition(int left, int top, int width, int height)
        {
            position = new Rectangle(left, top, width, height);
            return 0;
        }
    }

    public class CaptureGraphBuilder2 : ComObject, ICaptureGraphBuilder2
    {
        FilterGraph graph;

        public int SetFiltergraph(IGraphBuilder graph)
        {
            this.graph = (FilterGraph)graph;
            return 0;
        }

        /// <summary>
        /// Connects the source's pin of that category and type to the renderer; with none, to the
        /// graph's video renderer, which takes video only: no audio plays here.
        /// </summary>
        public int RenderStream(Guid category, Guid type, object source, IBaseFilter compressor, IBaseFilter renderer)
        {
            int hr = FindPin(source, PinDirection.Output, category, type, true, 0, out IPin pin);
            return hr != 0 ? hr : graph.Connect((Pin)pin, renderer == null ? graph.VideoRenderer : FilterGraph.Find(renderer));
        }

        public int FindPin(object source, PinDirection direction, Guid category, Guid type, bool unconnected, int index, out IPin pin)
        {
            pin = ((Device)source).Pins
                .Where(candidate => candidate.Category == category && candidate.Type == type && !(unconnected && candidate.Connected != null))
                .Skip(index).FirstOrDefault();
            return pin == null ? FilterGraph.VFW_E_NOT_FOUND : 0;
        }
    }
}
