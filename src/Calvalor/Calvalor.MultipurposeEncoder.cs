/*
 * Declares the COM identifiers and event codes of an encoder DirectShow filter, and the interface
 * used to set its command line and to read its log, progress counters and connected pin formats.
 * The graph class in the other file derives from this class so it can use these members
 * unqualified, and it compares graph events against the constants.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using System.Security;

namespace Calvalor
{
    public class MultipurposeEncoder
    {
        public static readonly Guid CLSID_CalvalorMultipurposeDirectShowEncoder = new Guid("39E3007B-6185-47FC-9839-C4B8621AC065");


        /// <summary>
        /// Start of the range DirectShow leaves for filter-defined event codes; each code below
        /// adds its own offset to this base.
        /// </summary>
        private const int EC_USER = 0x8000;
        public const int EC_MPE_TERMINATED_SUCCESS = EC_USER + 0x5501; // 0x0000D501;
        public const int EC_MPE_TERMINATED_ERROR = EC_USER + 0x5502;    // 0x0000D502;
        public const int EC_MPE_LOGBUFFER_UPDATED = EC_USER + 0x5503;    // 0x0000D503;

        
        [ComImport,
        Guid("43F00ED1-5F85-4C7E-98AC-AD5E13111D34"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        SuppressUnmanagedCodeSecurity]
        public interface ICalvalorMultipurposeDirectShowEncoder
        {
            /// <summary>
            /// PreserveSig on every member means failing HRESULTs come back as plain ints and are
            /// not thrown, so callers must check them; members typed bool, uint or double return
            /// their value directly.
            /// </summary>
            [PreserveSig]
            int SetCommandLine([In, MarshalAs(UnmanagedType.LPWStr)]string CommandLine);
            [PreserveSig]
            int GetCommandLine(out IntPtr Value);
            [PreserveSig]
            int Stop_PauseWhenStop();
            /// <summary>
            /// The caller owns pBuffer and gives its capacity in MaxBufferSize; the log size and
            /// flag come back through the out parameters.
            /// </summary>
            [PreserveSig]
            int GetCurrentLog([In, MarshalAs(UnmanagedType.Bool)]bool OnlyIfUpdated,[In]IntPtr pBuffer,[In]int MaxBufferSize, out int CurrentLogSize, out int CurrentLogFlag);
            [PreserveSig]
            bool IsCurrentLogUpdated();
            [PreserveSig]
            int GetExitCode();
            [PreserveSig]
            uint GetInputsTotalDurationMs();
            [PreserveSig]
            uint GetProgress_FrameCount();
            [PreserveSig]
            uint GetProgress_TimeMs();
            [PreserveSig]
            uint GetProgress_DuplicatedCount();
            [PreserveSig]
            uint GetProgress_DroppedCount();
            [PreserveSig]
            double GetProgress_Fps();
            [PreserveSig]
            double GetProgress_Quality();
            [PreserveSig]
            double GetProgress_SizeWrittenKb();
            [PreserveSig]
            double GetProgress_BitRateKbps();
            [PreserveSig]
            int GetConnectedVideoPinInfo(out int VideoWidth, out int VideoHeight, out int VideoAvgTimePerFrame);
            [PreserveSig]
            int GetConnectedAudioPinInfo(out int AudioChannels, out int AudioSampleRate, out int AudioBitsPerSample);
            [PreserveSig]
            int SetMediaEventSinkNotifyID([In]IntPtr Value);
            [PreserveSig]
            bool Is64BitWindows();
            [PreserveSig]
            bool Is64BitApplication();

        }

    }

}
