// Stand-in for the Calvalor Multipurpose DirectShow Encoder filter, evaluation version, which
// Linux doesn't have. It takes a video and an audio stream, hands each to FFmpeg through a named
// pipe of its own (video as YUV4MPEG2, audio as WAV) and runs the FFmpeg command line it is given.
// As the evaluation version does, the video passed to FFmpeg flashes periodically, once, then
// twice, alternately.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DirectShowLib
{
    class Encoder : IFilter
    {
        internal static readonly Guid CLSID = new Guid("39E3007B-6185-47FC-9839-C4B8621AC065");
        const int EC_MPE_TERMINATED_SUCCESS = 0x8000 + 0x5501, EC_MPE_TERMINATED_ERROR = 0x8000 + 0x5502;
        const int E_INVALIDARG = unchecked((int)0x80070057), E_NOINTERFACE = unchecked((int)0x80004002), E_NOTIMPL = unchecked((int)0x80004001);

        static readonly Guid[] Interfaces =
        {
            new Guid("00000000-0000-0000-C000-000000000046"), // IUnknown
            typeof(IBaseFilter).GUID,
            new Guid("43F00ED1-5F85-4C7E-98AC-AD5E13111D34"), // ICalvalorMultipurposeDirectShowEncoder
        };

        // Mono's callable wrapper never reports the last Release, which ends FFmpeg, so the encoder
        // has a vtable of its own: IUnknown, then ICalvalorMultipurposeDirectShowEncoder's methods
        // up to the last one that the program calls. IBaseFilter's methods are only called on the
        // stand-in object, never through this vtable.
        delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr instance);
        delegate int Method(IntPtr self);
        delegate int MethodWithArgument(IntPtr self, IntPtr argument);

        static readonly ConcurrentDictionary<IntPtr, Encoder> Instances = new ConcurrentDictionary<IntPtr, Encoder>();
        static readonly Delegate[] Methods =
        {
            new QueryInterfaceMethod(QueryInterface),
            new Method(self => Interlocked.Increment(ref Instances[self].references)),
            new Method(Release),
            new MethodWithArgument((self, commandLine) => Instances[self].SetCommandLine(Marshal.PtrToStringUni(commandLine))),
            new MethodWithArgument((self, value) => E_NOTIMPL),       // GetCommandLine
            new Method(self => Instances[self].End()),                // Stop_PauseWhenStop
        };
        static readonly IntPtr VTable = Marshal.AllocHGlobal(IntPtr.Size * Methods.Length);

        static Encoder()
        {
            for (int i = 0; i < Methods.Length; i++)
                Marshal.WriteIntPtr(VTable, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(Methods[i]));
        }

        readonly IntPtr self = Marshal.AllocHGlobal(IntPtr.Size);
        int references = 1;

        Encoder()
        {
            Marshal.WriteIntPtr(self, VTable);
            Instances[self] = this;
        }

        internal static IntPtr Create() => new Encoder().self;

        internal static Encoder FromWrapper(object wrapper)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(wrapper);
            Marshal.Release(unknown);
            return Instances[unknown];
        }

        static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr instance)
        {
            instance = Interfaces.Contains(iid) ? self : IntPtr.Zero;
            if (instance == IntPtr.Zero)
                return E_NOINTERFACE;
            Interlocked.Increment(ref Instances[self].references);
            return 0;
        }

        /// <summary>
        /// The last Release ends FFmpeg's input and waits for FFmpeg to end.
        /// </summary>
        static int Release(IntPtr self)
        {
            var encoder = Instances[self];
            int left = Interlocked.Decrement(ref encoder.references);
            if (left == 0)
            {
                encoder.End();
                if (encoder.ffmpeg != null && !encoder.ffmpeg.WaitForExit(10000))
                    encoder.ffmpeg.Kill();
                Instances.TryRemove(self, out _);
                Marshal.FreeHGlobal(self);
            }
            return left;
        }

        bool showConsole, pauseWhenStop;
        string program, arguments;
        readonly Pin[] connected = new Pin[2]; // video, audio
        Process ffmpeg;
        Input[] inputs;

        /// <summary>
        /// The keywords SHOWCONSOLE and PAUSEWHENSTOP, then the program and its arguments, in
        /// which %PIPE% stands for the captured streams.
        /// </summary>
        int SetCommandLine(string commandLine)
        {
            var parts = Regex.Match(commandLine, @"^\s*((?:(?:SHOWCONSOLE|PAUSEWHENSTOP)\s+)*)(""[^""]+""|[^\s""]+)?(.*)$", RegexOptions.Singleline);
            if (!parts.Groups[2].Success)
                return E_INVALIDARG;
            showConsole = parts.Groups[1].Value.Contains("SHOWCONSOLE");
            pauseWhenStop = parts.Groups[1].Value.Contains("PAUSEWHENSTOP");
            program = parts.Groups[2].Value.Trim('"');
            arguments = parts.Groups[3].Value;
            return 0;
        }

        public FilterGraph Graph { get; set; }

        public bool Connect(Pin pin)
        {
            int index = pin.Type == MediaType.Video ? 0 : 1;
            if (connected[index] != null)
                return false;
            connected[index] = pin;
            return true;
        }

        public void Receive(Pin pin, byte[] sample) => inputs?.FirstOrDefault(input => input.Pin == pin)?.Add(sample);

        /// <summary>
        /// Starts FFmpeg; in PAUSEWHENSTOP mode, while its input is open, resumes it instead.
        /// </summary>
        public void Run()
        {
            if (inputs != null)
                return;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "calvalor-" + Guid.NewGuid())).FullName;
            var started = connected.Where(pin => pin != null)
                .Select(pin => new Input(pin, Path.Combine(folder, pin.Type == MediaType.Video ? "video.y4m" : "audio.wav"))).ToArray();
            string beside = Path.Combine(Path.GetDirectoryName(typeof(Encoder).Assembly.Location), program);
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(File.Exists(beside) ? beside : program,
                    arguments.Replace("%PIPE%", string.Join(" -i ", started.Select(input => input.Path))))
                {
                    UseShellExecute = false,
                    RedirectStandardInput = !showConsole,
                    RedirectStandardOutput = !showConsole,
                    RedirectStandardError = !showConsole,
                },
                EnableRaisingEvents = true,
            };
            process.Exited += (sender, e) =>
            {
                End(started);
                Directory.Delete(folder, true);
                int code = process.ExitCode;
                Graph?.Notify((EventCode)(code == 0 ? EC_MPE_TERMINATED_SUCCESS : EC_MPE_TERMINATED_ERROR), (IntPtr)code, IntPtr.Zero);
            };
            try
            {
                process.Start();
            }
            catch (Win32Exception)
            {
                Directory.Delete(folder, true);
                Graph?.Notify(EventCode.ErrorAbort, IntPtr.Zero, IntPtr.Zero);
                return;
            }
            if (!showConsole)
            {
                process.StandardInput.Close();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            ffmpeg = process;
            inputs = started;
            foreach (var input in started)
                input.Start(process);
        }

        /// <summary>
        /// Ends FFmpeg's input, or in PAUSEWHENSTOP mode pauses it: its input stops, it stays.
        /// </summary>
        public void Stop()
        {
            if (!pauseWhenStop)
                End();
        }

        int End()
        {
            End(inputs);
            return 0;
        }

        void End(Input[] ending)
        {
            Interlocked.CompareExchange(ref inputs, null, ending);
            foreach (var input in ending ?? new Input[0])
                input.End();
        }

        /// <summary>
        /// One stream into FFmpeg through a named pipe, written on a thread of its own from the
        /// samples that arrive, once FFmpeg has opened the pipe.
        /// </summary>
        class Input
        {
            internal readonly Pin Pin;
            internal readonly string Path;
            readonly BlockingCollection<byte[]> samples = new BlockingCollection<byte[]>();

            [DllImport("libc")]
            static extern int mkfifo(string path, int mode);

            [DllImport("libc")]
            static extern int open(string path, int flags);

            [DllImport("libc")]
            static extern int close(int descriptor);

            const int O_WRONLY = 1, O_NONBLOCK = 0x800;

            internal Input(Pin pin, string path)
            {
                Pin = pin;
                Path = path;
                mkfifo(path, Convert.ToInt32("600", 8));
            }

            internal void Add(byte[] sample)
            {
                lock (samples)
                    if (!samples.IsAddingCompleted)
                        samples.Add(sample);
            }

            internal void End()
            {
                lock (samples)
                    samples.CompleteAdding();
            }

            internal void Start(Process ffmpeg) => new Thread(() => Write(ffmpeg)) { IsBackground = true }.Start();

            void Write(Process ffmpeg)
            {
                // Opening a pipe with no reader would block until there is one, which there never
                // is if FFmpeg ends first.
                int probe;
                while ((probe = open(Path, O_WRONLY | O_NONBLOCK)) < 0)
                {
                    if (ffmpeg.HasExited)
                        return;
                    Thread.Sleep(20);
                }
                var device = Pin.Owner;
                bool video = Pin.Type == MediaType.Video;
                try
                {
                    using (var output = new BinaryWriter(new FileStream(Path, FileMode.Open, FileAccess.Write)))
                    {
                        close(probe);
                        output.Write(video ? Y4mHeader(device) : WavHeader());
                        long frame = 0;
                        foreach (var sample in samples.GetConsumingEnumerable())
                        {
                            if (video)
                            {
                                output.Write(Encoding.ASCII.GetBytes("FRAME\n"));
                                Flash(sample, device.Width * device.Height, frame++);
                            }
                            output.Write(sample);
                        }
                    }
                }
                catch (IOException)
                {
                    // FFmpeg closed the pipe.
                }
            }

            static byte[] Y4mHeader(Device camera) =>
                Encoding.ASCII.GetBytes($"YUV4MPEG2 W{camera.Width} H{camera.Height} F{Device.FramesPerSecond}:1 Ip A1:1 C420jpeg\n");

            static byte[] WavHeader()
            {
                var header = new MemoryStream();
                var writer = new BinaryWriter(header);
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(-1);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1); // PCM
                writer.Write((short)1); // mono
                writer.Write(Device.SampleRate);
                writer.Write(Device.SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(-1);
                return header.ToArray();
            }

            /// <summary>
            /// The evaluation limitation: every 60 frames the picture flashes white, once, then
            /// twice the next time, and so on. No key, setting or switch lifts it.
            /// </summary>
            static void Flash(byte[] frame, int lumaSize, long number)
            {
                long inCycle = number % 60;
                if (inCycle < 2 || number / 60 % 2 == 1 && inCycle >= 4 && inCycle < 6)
                    for (int i = 0; i < frame.Length; i++)
                        frame[i] = (byte)(i < lumaSize ? 235 : 128);
            }
        }
    }
}
