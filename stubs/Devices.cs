// Stand-in for DirectShow's system device enumerator and the capture devices it lists: there are
// no capture devices here, so it lists two test pattern cameras and a test tone microphone.
using System;
using System.Linq;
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
            var monikers = Installed.Where(device => device.Category == category)
                .Select(device => new DeviceMoniker(device.Name, () => new Device(device.Category, device.Name, device.Width, device.Height)))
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

        public int Skip(int count) => throw new NotImplementedException();
        public void Reset() => throw new NotImplementedException();
        public void Clone(out IEnumMoniker enumerator) => throw new NotImplementedException();
    }

    /// <summary>
    /// A device's moniker, which is also the property bag that BindToStorage gives.
    /// </summary>
    class DeviceMoniker : ComObject, IMoniker, IPropertyBag
    {
        readonly string name;
        readonly Func<Device> create;

        public DeviceMoniker(string name, Func<Device> create)
        {
            this.name = name;
            this.create = create;
        }

        public int Read(string property, out object value, IErrorLog errorLog)
        {
            value = property == "FriendlyName" ? name : null;
            return value == null ? unchecked((int)0x80070057) : 0;
        }

        public void BindToStorage(IBindCtx context, IMoniker left, ref Guid iid, out object storage) => storage = this;
        public void BindToObject(IBindCtx context, IMoniker left, ref Guid iid, out object device) => device = create();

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
    /// A capture device: plain stand-in that carries its name and format.
    /// </summary>
    public class Device : ComObject, IBaseFilter
    {
        public readonly Guid Category;
        public readonly string Name;
        public readonly int Width, Height;

        public Device(Guid category, string name, int width, int height)
        {
            Category = category;
            Name = name;
            Width = width;
            Height = height;
        }
    }
}
