// Stand-in for DirectShow's system device enumerator and the capture devices it lists: there are
// no capture devices here, so it lists two test pattern cameras and a test tone microphone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class CreateDevEnum : ComObject, ICreateDevEnum
    {
        static readonly (Guid Category, string Name, int Width, int Height)[] Installed =
        {
            (FilterCategory.VideoInputDevice, "Test pattern camera 320x240", 320, 240),
            (FilterCategory.VideoInputDevice, "Test pattern camera 640x480", 640, 480),
            (FilterCategory.AudioInputDevice, "Test tone microphone 440 Hz", 0, 0),
        };

        /// <summary>
        /// As DirectShow does, answers S_FALSE and no enumerator for a category with no devices.
        /// </summary>
        public int CreateClassEnumerator(Guid category, out IEnumMoniker enumerator, CDef flags)
        {
            // The flags argument is ignored in this stub, while in DirectShow it limits which
            // kinds of device are listed.
            var monikers = Installed.Where(device => device.Category == category)
                .Select(device => new DeviceMoniker(device.Name, () => new Device(device.Category, device.Width, device.Height)))
                .ToArray();
            enumerator = monikers.Length == 0 ? null : new DeviceEnumerator(monikers);
            return monikers.Length == 0 ? 1 : 0;
        }
    }

    class DeviceEnumerator : ComObject, IEnumMoniker
    {
        readonly IMoniker[] monikers;
        int position;

        public DeviceEnumerator(IMoniker[] monikers) { this.monikers = monikers; }

        public int Next(int count, IMoniker[] fetched, IntPtr fetchedCount)
        {
            int taken = 0;
            while (taken < count && position < monikers.Length)
                fetched[taken++] = monikers[position++];
            if (fetchedCount != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.WriteInt32(fetchedCount, taken);
            return taken == count ? 0 : 1;
        }

        /// <summary>
        /// These three throw in this stub, while a real moniker enumerator implements skipping,
        /// restarting and cloning.
        /// </summary>
        public int Skip(int count) => throw new NotImplementedException();
        public void Reset() => throw new NotImplementedException();
        public void Clone(out IEnumMoniker enumerator) => throw new NotImplementedException();
    }

    /// <summary>
    /// A device's property bag, which BindToStorage gives: it holds the device's friendly name.
    /// </summary>
    class DevicePropertyBag : ComObject, IPropertyBag
    {
        readonly string name;

        public DevicePropertyBag(string name) { this.name = name; }

        public int Read(string property, out object value, IErrorLog errorLog)
        {
            // Only the friendly name is held in this stub, while a real device's property bag also
            // holds other entries, such as its CLSID.
            value = property == "FriendlyName" ? name : null;
            return value == null ? unchecked((int)0x80070057) : 0;
        }
    }

    class DeviceMoniker : ComObject, IMoniker
    {
        readonly string name;
        readonly Func<Device> create;

        public DeviceMoniker(string name, Func<Device> create)
        {
            this.name = name;
            this.create = create;
        }

        /// <summary>
        /// Both bindings ignore the bind context, the left moniker and the requested interface in
        /// this stub, while DirectShow's device moniker gives back the interface that is asked for.
        /// </summary>
        public void BindToStorage(IBindCtx context, IMoniker left, ref Guid iid, out object storage) => storage = new DevicePropertyBag(name);
        public void BindToObject(IBindCtx context, IMoniker left, ref Guid iid, out object device) => device = create();

        /// <summary>
        /// The remaining IMoniker methods throw in this stub, while DirectShow's device moniker
        /// implements them, GetDisplayName among them.
        /// </summary>
        public void GetClassID(out Guid classID) => throw new NotImplementedException();
        public int IsDirty() => throw new NotImplementedException();
        public void Load(IStream stream) => throw new NotImplementedException();
        public void Save(IStream stream, bool clearDirty) => throw new NotImplementedException();
        public void GetSizeMax(out long size) => throw new NotImplementedException();
        public void Reduce(IBindCtx context, int howFar, ref IMoniker left, out IMoniker reduced) => throw new NotImplementedException();
        public void ComposeWith(IMoniker right, bool onlyIfNotGeneric, out IMoniker composite) => throw new NotImplementedException();
        public void Enum(bool forward, out IEnumMoniker enumerator) => throw new NotImplementedException();
        public int IsEqual(IMoniker other) => throw new NotImplementedException();
        public void Hash(out int hash) => throw new NotImplementedException();
        public int IsRunning(IBindCtx context, IMoniker left, IMoniker newlyRunning) => throw new NotImplementedException();
        public void GetTimeOfLastChange(IBindCtx context, IMoniker left, out FILETIME time) => throw new NotImplementedException();
        public void Inverse(out IMoniker inverse) => throw new NotImplementedException();
        public void CommonPrefixWith(IMoniker other, out IMoniker prefix) => throw new NotImplementedException();
        public void RelativePathTo(IMoniker other, out IMoniker path) => throw new NotImplementedException();
        public void GetDisplayName(IBindCtx context, IMoniker left, out string displayName) => throw new NotImplementedException();
        public void ParseDisplayName(IBindCtx context, IMoniker left, string displayName, out int eaten, out IMoniker result) => throw new NotImplementedException();
        public int IsSystemMoniker(out int kind) => throw new NotImplementedException();
    }

    /// <summary>
    /// A capture device. While the graph runs it delivers, in real time on a thread of its own, to
    /// what its pins are connected to: a camera I420 frames of a moving test pattern, a microphone
    /// 16-bit mono PCM of its tone, in as many blocks a second as a camera has frames.
    /// </summary>
    class Device : ComObject, IBaseFilter, IFilter
    {
        public const int FramesPerSecond = 15, SampleRate = 44100, ToneHz = 440;
        public int Width { get; }
        public int Height { get; }
        internal List<Pin> Pins { get; } = new List<Pin>();
        public FilterGraph Graph { set { } }
        Thread thread;
        volatile bool running;

        public Device(Guid category, int width, int height)
        {
            Width = width;
            Height = height;
            bool video = category == FilterCategory.VideoInputDevice;
            Pins.Add(new Pin(this, PinCategory.Capture, video ? MediaType.Video : MediaType.Audio));
            if (video)
                Pins.Add(new Pin(this, PinCategory.Preview, MediaType.Video));
        }

        public bool Connect(Pin pin) => false;
        public void Receive(Pin pin, byte[] sample) { }

        public void Run()
        {
            if (running)
                return;
            running = true;
            thread = new Thread(Deliver) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread?.Join();
        }

        void Deliver()
        {
            var clock = Stopwatch.StartNew();
            for (long block = 0; running; block++)
            {
                long due = block * 1000 / FramesPerSecond - clock.ElapsedMilliseconds;
                if (due > 0)
                    Thread.Sleep((int)due);
                foreach (var pin in Pins)
                    pin.Connected?.Receive(pin, Width > 0 ? Frame(block) : Tone(block));
            }
        }

        byte[] Frame(long number)
        {
            var frame = new byte[Width * Height * 3 / 2];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    frame[y * Width + x] = (byte)(x + y + 4 * number);
            for (int i = Width * Height; i < frame.Length; i++)
                frame[i] = (byte)(i * 4 / Width + number);
            return frame;
        }

        byte[] Tone(long block)
        {
            const int samples = SampleRate / FramesPerSecond;
            var tone = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
            {
                short value = (short)(8000 * Math.Sin(2 * Math.PI * ToneHz * (block * samples + i) / SampleRate));
                tone[2 * i] = (byte)value;
                tone[2 * i + 1] = (byte)(value >> 8);
            }
            return tone;
        }
    }
}
