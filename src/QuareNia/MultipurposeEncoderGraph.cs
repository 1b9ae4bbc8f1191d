/*
 * Builds and tears down a DirectShow filter graph around the encoder filter, lists and creates
 * devices of a filter category by friendly name, relays encoder events to a logging callback and
 * hosts the graph's video window inside a WinForms control. GetInterfaces must run first: it
 * creates the graph, whose control, event and video-window interfaces all live in public fields
 * that the other methods read. Graph events reach the application as WM_GRAPHNOTIFY messages
 * posted to the window handle passed to GetInterfaces, and the form is expected to call
 * HandleGraphEvent when one arrives. CloseInterfaces undoes everything and nulls the fields.
 */
using System;
using QuareNia;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace QuareNia
{
    /// <summary>
    /// Deriving from the encoder declaration class puts its event codes and nested interface in
    /// scope without qualification.
    /// </summary>
    public class MultipurposeEncoderGraph : Calvalor.MultipurposeEncoder
    {

        /// <summary>
        /// WM_APP + 1, inside the Win32 range reserved for application-private messages, so it
        /// cannot clash with system messages.
        /// </summary>
        public const int WM_GRAPHNOTIFY = 0x8001;  // message from graph


        public IVideoWindow m_videoWindow = null;
        public IMediaControl m_mediaControl = null;
        public IMediaEventEx m_mediaEventEx = null;
        public IGraphBuilder m_graphBuilder = null;
        public DsROTEntry m_rot = null;

        public IBaseFilter m_CalvalorMultipurposeEncoder = null;

        public ICalvalorMultipurposeDirectShowEncoder m_CalvalorMultipurposeEncoderConfig = null;

        public ICaptureGraphBuilder2 m_captureGraphBuilder = null;

        public delegate void AddToLog(string LogString);

        /// <summary>
        /// Called by HandleGraphEvent with one line of text per event; when null, those messages
        /// are dropped.
        /// </summary>
        public AddToLog m_AddToLog = null;

        /// <summary>
        /// Control that hosts the video window; while it is null, SetupVideoWindow and
        /// ResizeVideoWindow do nothing.
        /// </summary>
        public Control m_DisplayWindow = null;

        public PictureBox m_PictureFromMemoryBitmap = null;

        /// <summary>
        /// Get the FriendlyNames of a DirectShow FilterCategory for placing them on a combobox
        /// </summary>
        /// <param name="FilterCategory"></param>
        /// <param name="ComboBox"></param>
        public void GetDevicesNames(Guid FilterCategory, ComboBox ComboBox)
        {
            // Only get the first one
            IMoniker[] oMonikers = new IMoniker[1];
            ICreateDevEnum pCreateDevEnum = (ICreateDevEnum)(new CreateDevEnum());
            IEnumMoniker pEnumMoniker = null;
            // The system device enumerator yields one moniker per registered filter in the
            // category.
            int Result = pCreateDevEnum.CreateClassEnumerator(FilterCategory, out pEnumMoniker, CDef.None);
            DsError.ThrowExceptionForHR(Result);
            Marshal.ReleaseComObject(pCreateDevEnum);

            bool Next = false;
            while (Next == false)
            {
                // Next returns 0 (S_OK) while a moniker was fetched and a nonzero value once the
                // category is exhausted, which ends the loop.
                if (pEnumMoniker.Next(1, oMonikers, IntPtr.Zero) == 0)
                {
                    Guid IIDIPropertyBag = typeof(IPropertyBag).GUID;
                    Object oPropertyBag;

                    // The moniker's property bag holds the FriendlyName string that is shown to
                    // the user and later matched by CreateCaptureDeviceInstanceFromName.
                    oMonikers[0].BindToStorage(null, null, ref IIDIPropertyBag, out oPropertyBag);
                    object oObjectProperty;
                    (oPropertyBag as IPropertyBag).Read("FriendlyName", out oObjectProperty, null);
                    Marshal.ReleaseComObject(oPropertyBag);
                    oPropertyBag = null;

                    // Names are appended, so the combo box is not cleared and a second call lists
                    // the devices again.
                    ComboBox.Items.Add(oObjectProperty);
                    Marshal.ReleaseComObject(oMonikers[0]);
                }
                else
                {
                    Next = true;
                }

                // Runs on every pass, so whenever at least one entry exists the selection ends on
                // index 0; an empty category leaves the selection untouched.
                if (ComboBox.Items.Count > 0) { ComboBox.SelectedIndex = 0; }
            }
            Marshal.ReleaseComObject(pEnumMoniker);
        }

        /// <summary>
        /// Create a new DirectShow filter of any FilterCategory by FriendlyName
        /// </summary>
        /// <param name="FilterCategory"></param>
        /// <param name="DeviceName"></param>
        /// <returns></returns>
        public IBaseFilter CreateCaptureDeviceInstanceFromName(Guid FilterCategory, string DeviceName)
        {
            // Only get the first one
            IMoniker[] oMonikers = new IMoniker[1];
            ICreateDevEnum pCreateDevEnum = (ICreateDevEnum)(new CreateDevEnum());
            IEnumMoniker pEnumMoniker = null;
            int Result = pCreateDevEnum.CreateClassEnumerator(FilterCategory, out pEnumMoniker, CDef.None);
            DsError.ThrowExceptionForHR(Result);
            Marshal.ReleaseComObject(pCreateDevEnum);

            // Stays null unless a name matches, so the method returns null when no device has the
            // requested name.
            object IKSPropFilter = null;

            bool Next = false;
            while (Next == false)
            {
                if (pEnumMoniker.Next(1, oMonikers, IntPtr.Zero) == 0)
                {
                    Guid IIDIPropertyBag = typeof(IPropertyBag).GUID;
                    Object oPropertyBag;

                    oMonikers[0].BindToStorage(null, null, ref IIDIPropertyBag, out oPropertyBag);
                    object oObjectProperty;
                    (oPropertyBag as IPropertyBag).Read("FriendlyName", out oObjectProperty, null);
                    // Exact, case-sensitive comparison; for two devices with the same friendly
                    // name, the first one enumerated wins.
                    if ((String)oObjectProperty == DeviceName)
                    {
                        Guid IIDIBaseFilter = typeof(IBaseFilter).GUID;
                        // Binding the moniker instantiates the actual filter object; setting Next
                        // stops the scan after the first match.
                        oMonikers[0].BindToObject(null, null, ref IIDIBaseFilter, out IKSPropFilter);
                        Next = true;
                    }
                    Marshal.ReleaseComObject(oPropertyBag);
                    oPropertyBag = null;

                    Marshal.ReleaseComObject(oMonikers[0]);
                }
                else
                {
                    Next = true;
                }




            }
            Marshal.ReleaseComObject(pEnumMoniker);
            return (IBaseFilter)IKSPropFilter;
        }

        public void GetInterfaces(IntPtr WindowHandle)
        {
            int hr = 0;

            m_graphBuilder = (IGraphBuilder)new FilterGraph();
            // Registers the graph in the running object table so external graph viewers can
            // inspect it; CloseInterfaces revokes this entry.
            m_rot = new DsROTEntry((IFilterGraph)m_graphBuilder);

            m_captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

            // All three casts query the same graph object for different interfaces, so they share
            // one underlying COM object.
            m_mediaControl = (IMediaControl)m_graphBuilder;
            m_videoWindow = (IVideoWindow)m_graphBuilder;
            m_mediaEventEx = (IMediaEventEx)m_graphBuilder;

            // From here on the graph posts WM_GRAPHNOTIFY to this window whenever events are
            // queued.
            hr = m_mediaEventEx.SetNotifyWindow(WindowHandle, WM_GRAPHNOTIFY, IntPtr.Zero);
            DsError.ThrowExceptionForHR(hr);

        }

        public void QueryCalvalorMultipurposeEncoderConfig()
        {
            // The cast queries the filter for the interface and throws if the filter does not
            // implement it, so m_CalvalorMultipurposeEncoder must already be set.
            m_CalvalorMultipurposeEncoderConfig = (ICalvalorMultipurposeDirectShowEncoder)m_CalvalorMultipurposeEncoder;
        }

        /// <summary>
        /// Stops the graph and detaches the notify window and the video window's owner before
        /// anything is released, so no message or rendering targets the graph while it is torn
        /// down. Each field is nulled after release, which makes a second call a no-op.
        /// </summary>
        public void CloseInterfaces()
        {
            if (m_mediaControl != null)
            {
                m_mediaControl.Stop();
            }

            if (m_mediaEventEx != null)
            {
                m_mediaEventEx.SetNotifyWindow(IntPtr.Zero, WM_GRAPHNOTIFY, IntPtr.Zero);
            }

            if (m_videoWindow != null)
            {
                m_videoWindow.put_Visible(OABool.False);
                m_videoWindow.put_Owner(IntPtr.Zero);
            }

            if (m_rot != null)
            {
                m_rot.Dispose();
                m_rot = null;
            }

            if (m_CalvalorMultipurposeEncoderConfig != null)
            {
                Marshal.ReleaseComObject(m_CalvalorMultipurposeEncoderConfig);
                m_CalvalorMultipurposeEncoderConfig = null;
            }

            if (m_CalvalorMultipurposeEncoder != null)
            {
                Marshal.ReleaseComObject(m_CalvalorMultipurposeEncoder);
                m_CalvalorMultipurposeEncoder = null;
            }

            if (m_mediaControl != null)
            {
                Marshal.ReleaseComObject(m_mediaControl);
                m_mediaControl = null;
            }

            if (m_mediaEventEx != null)
            {
                Marshal.ReleaseComObject(m_mediaEventEx);
                m_mediaEventEx = null;
            }

            if (m_videoWindow != null)
            {
                Marshal.ReleaseComObject(m_videoWindow);
                m_videoWindow = null;
            }

            if (m_graphBuilder != null)
            {
                Marshal.ReleaseComObject(m_graphBuilder);
                m_graphBuilder = null;
            }

            if (m_captureGraphBuilder != null)
            {
                Marshal.ReleaseComObject(m_captureGraphBuilder);
                m_captureGraphBuilder = null;
            }

        }

        /// <summary>
        /// Drains the whole event queue in one call, because the graph may queue several events per
        /// posted message. Returns at once before GetInterfaces or after CloseInterfaces, when
        /// m_mediaEventEx is null.
        /// </summary>
        public void HandleGraphEvent()
        {
            int hr = 0;
            EventCode evCode;
            IntPtr evParam1, evParam2;

            if (m_mediaEventEx == null)
                return;
            // A timeout of 0 makes GetEvent return immediately, with a nonzero result once the
            // queue is empty, which ends the loop.
            while (m_mediaEventEx.GetEvent(out evCode,
                           out evParam1, out evParam2, 0) == 0)
            {

                if ((int)evCode == EC_MPE_TERMINATED_SUCCESS)
                {
                    if (m_AddToLog != null)
                    {
                        m_AddToLog("FFmpeg process successfully completed.");
                    }
                }

                if ((int)evCode == EC_MPE_TERMINATED_ERROR)
                {
                    if (m_AddToLog != null)
                    {
                        // For this event the first parameter carries the exit code; for example, a
                        // value of 1 logs "FFmpeg exited with error code 1".
                        m_AddToLog("FFmpeg exited with error code " + evParam1.ToString());
                    }
                }
                if(evCode == EventCode.ErrorAbort)
                {
                    if (m_AddToLog != null)
                    {
                        m_AddToLog("FFmpeg error!");
                    }
                }
                // Every event taken from the queue must have its parameters freed, including the
                // events not handled above.
                hr = m_mediaEventEx.FreeEventParams(evCode, evParam1, evParam2);
                DsError.ThrowExceptionForHR(hr);
            }

        }

        /// <summary>
        /// Requires GetInterfaces to have run, since m_videoWindow is used without a null check.
        /// The window becomes a clipped child of the display control, is sized to it, and only then
        /// made visible.
        /// </summary>
        public void SetupVideoWindow()
        {
            if (m_DisplayWindow == null)
                return;

            int hr;
            hr = m_videoWindow.put_Owner(m_DisplayWindow.Handle);
            DsError.ThrowExceptionForHR(hr);
            hr = m_videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren);
            DsError.ThrowExceptionForHR(hr);
            ResizeVideoWindow();
            hr = m_videoWindow.put_Visible(OABool.True);
            DsError.ThrowExceptionForHR(hr);

        }

        /// <summary>
        /// Fills the whole client area from the top-left corner; a 640x360 client area gives the
        /// rectangle 0,0,640,360. Call it again whenever the display control is resized.
        /// </summary>
        public void ResizeVideoWindow()
        {
            if (m_DisplayWindow == null)
                return;

            if(m_videoWindow == null)
                return;
            
            m_videoWindow.SetWindowPosition(0, 0, m_DisplayWindow.ClientSize.Width, m_DisplayWindow.ClientSize.Height);
        }
    }
}
