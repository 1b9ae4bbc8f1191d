/*
 * Builds and drives a DirectShow capture graph that feeds a chosen video and/or audio capture
 * device into the Calvalor encoder filter, which is configured with the command line typed in the
 * text box. The form owns one MultipurposeEncoderGraph in m_Graph. The constructor hands it the
 * log callback and the display panel, Load fills the device combo boxes, and the numbered buttons
 * build-and-run, stop, run again and release that graph. Graph events reach the form as window
 * messages and are passed to the graph in WndProc. Rebuilding from the button and closing the form
 * both release the current graph through CloseInterfaces.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using DirectShowLib;
using QuareNia;

namespace SybeTia
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Message id compared against every incoming message in WndProc; the form's own handle is
		/// given to GetInterfaces before the graph is built.
		/// </summary>
		private const int WMGraphNotify = MultipurposeEncoderGraph.WM_GRAPHNOTIFY;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnInfoLimitations;
		private System.Windows.Forms.TextBox tbLog;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnBuildGraphAndRun;
		private System.Windows.Forms.TextBox edtCommandLine;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ComboBox comboBoxVideo;
		private System.Windows.Forms.ComboBox comboBoxAudio;
		private System.Windows.Forms.CheckBox chkPreviewRender;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.Button btnRelease;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btnStopPauseWhenStop;
        private System.Windows.Forms.Button btnStopPauseWhenStopHelp;


		/// <summary>
		/// Shared graph state: the handlers below check its interface fields for null before use,
		/// so they do nothing when no graph has been built.
		/// </summary>
		public QuareNia.MultipurposeEncoderGraph m_Graph;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					m_Graph.CloseInterfaces();
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.edtCommandLine = new System.Windows.Forms.TextBox();
            this.btnBuildGraphAndRun = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbLog = new System.Windows.Forms.TextBox();
            this.btnInfoLimitations = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboBoxVideo = new System.Windows.Forms.ComboBox();
            this.comboBoxAudio = new System.Windows.Forms.ComboBox();
            this.chkPreviewRender = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.btnRelease = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.btnStopPauseWhenStop = new System.Windows.Forms.Button();
            this.btnStopPauseWhenStopHelp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // edtCommandLine
            // 
            this.edtCommandLine.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.edtCommandLine.Location = new System.Drawing.Point(134, 4);
            this.edtCommandLine.Name = "edtCommandLine";
            this.edtCommandLine.Size = new System.Drawing.Size(789, 20);
            this.edtCommandLine.TabIndex = 0;
            this.edtCommandLine.Text = "SHOWCONSOLE ffmpegLGPL.exe -i %PIPE% \"test.avi\"";
            // 
            // btnBuildGraphAndRun
            // 
            this.btnBuildGraphAndRun.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBuildGraphAndRun.Location = new System.Drawing.Point(10, 106);
            this.btnBuildGraphAndRun.Name = "btnBuildGraphAndRun";
            this.btnBuildGraphAndRun.Size = new System.Drawing.Size(172, 24);
            this.btnBuildGraphAndRun.TabIndex = 0;
            this.btnBuildGraphAndRun.Text = "1.build the graph and run";
            this.btnBuildGraphAndRun.UseVisualStyleBackColor = true;
            this.btnBuildGraphAndRun.Click += new System.EventHandler(this.btnBuildGraphAndRun_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Filter command line:";
            // 
            // tbLog
            // 
            this.tbLog.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.tbLog.Location = new System.Drawing.Point(10, 260);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.Size = new System.Drawing.Size(200, 277);
            this.tbLog.TabIndex = 13;
            this.tbLog.TabStop = false;
            this.tbLog.Text = "Log:";
            // 
            // btnInfoLimitations
            // 
            this.btnInfoLimitations.Location = new System.Drawing.Point(10, 543);
            this.btnInfoLimitations.Name = "btnInfoLimitations";
            this.btnInfoLimitations.Size = new System.Drawing.Size(200, 20);
            this.btnInfoLimitations.TabIndex = 31;
            this.btnInfoLimitations.Text = "Limitations of the evaluation version?";
            this.btnInfoLimitations.UseVisualStyleBackColor = true;
            this.btnInfoLimitations.Click += new System.EventHandler(this.btnInfoLimitations_Click);
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(228, 153);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(698, 410);
            this.panel1.TabIndex = 61;
            // 
            // comboBoxVideo
            // 
            this.comboBoxVideo.FormattingEnabled = true;
            this.comboBoxVideo.Location = new System.Drawing.Point(10, 189);
            this.comboBoxVideo.Name = "comboBoxVideo";
            this.comboBoxVideo.Size = new System.Drawing.Size(200, 21);
            this.comboBoxVideo.TabIndex = 63;
            // 
            // comboBoxAudio
            // 
            this.comboBoxAudio.FormattingEnabled = true;
            this.comboBoxAudio.Location = new System.Drawing.Point(10, 230);
            this.comboBoxAudio.Name = "comboBoxAudio";
            this.comboBoxAudio.Size = new System.Drawing.Size(200, 21);
            this.comboBoxAudio.TabIndex = 64;
            // 
            // chkPreviewRender
            // 
            this.chkPreviewRender.AutoSize = true;
            this.chkPreviewRender.Location = new System.Drawing.Point(10, 153);
            this.chkPreviewRender.Name = "chkPreviewRender";
            this.chkPreviewRender.Size = new System.Drawing.Size(147, 17);
            this.chkPreviewRender.TabIndex = 65;
            this.chkPreviewRender.Text = "Preview and render audio";
            this.chkPreviewRender.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 173);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(107, 13);
            this.label2.TabIndex = 66;
            this.label2.Text = "video capture device";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 214);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(107, 13);
            this.label3.TabIndex = 67;
            this.label3.Text = "audio capture device";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 55);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(860, 13);
            this.label4.TabIndex = 68;
            this.label4.Text = "- to hide the console, remove SHOWCONSOLE from the command line before running the " +
                "graph. Look at the PDF included in the package for command line syntax and expla" +
                "nations";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 36);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(801, 13);
            this.label5.TabIndex = 69;
            this.label5.Text = "- to quick test, do not modify the command line, select a capture device (e.g. a w" +
                "ebcam) and click \"Build graph and run\", this should start to recor a clip named" +
                " \"test.avi\"";
            // 
            // btnStop
            // 
            this.btnStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStop.Location = new System.Drawing.Point(188, 106);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(172, 24);
            this.btnStop.TabIndex = 71;
            this.btnStop.Text = "2. stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnRun
            // 
            this.btnRun.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRun.Location = new System.Drawing.Point(366, 106);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(172, 24);
            this.btnRun.TabIndex = 72;
            this.btnRun.Text = "3. run again";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnRelease
            // 
            this.btnRelease.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRelease.Location = new System.Drawing.Point(544, 106);
            this.btnRelease.Name = "btnRelease";
            this.btnRelease.Size = new System.Drawing.Size(172, 24);
            this.btnRelease.TabIndex = 73;
            this.btnRelease.Text = "4. release the graph";
            this.btnRelease.UseVisualStyleBackColor = true;
            this.btnRelease.Click += new System.EventHandler(this.btnRelease_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(8, 76);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(745, 13);
            this.label7.TabIndex = 74;
            this.label7.Text = "- LIMITATIONS OF EVALUATION VERSION: either the Calvalor logo is overlayed, eithe" +
                "r the video flashes 1 time then 2 times alternatively and periodically";
            // 
            // btnStopPauseWhenStop
            // 
            this.btnStopPauseWhenStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStopPauseWhenStop.Location = new System.Drawing.Point(722, 106);
            this.btnStopPauseWhenStop.Name = "btnStopPauseWhenStop";
            this.btnStopPauseWhenStop.Size = new System.Drawing.Size(172, 24);
            this.btnStopPauseWhenStop.TabIndex = 75;
            this.btnStopPauseWhenStop.Text = "stop \"PauseWhenStop\"";
            this.btnStopPauseWhenStop.UseVisualStyleBackColor = true;
            this.btnStopPauseWhenStop.Click += new System.EventHandler(this.btnStopPauseWhenStop_Click);
            // 
            // btnStopPauseWhenStopHelp
            // 
            this.btnStopPauseWhenStopHelp.Location = new System.Drawing.Point(893, 106);
            this.btnStopPauseWhenStopHelp.Name = "btnStopPauseWhenStopHelp";
            this.btnStopPauseWhenStopHelp.Size = new System.Drawing.Size(24, 24);
            this.btnStopPauseWhenStopHelp.TabIndex = 76;
            this.btnStopPauseWhenStopHelp.Text = "?";
            this.btnStopPauseWhenStopHelp.UseVisualStyleBackColor = true;
            this.btnStopPauseWhenStopHelp.Click += new System.EventHandler(this.btnStopPauseWhenStopHelp_Click);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(931, 580);
            this.Controls.Add(this.btnStopPauseWhenStopHelp);
            this.Controls.Add(this.btnStopPauseWhenStop);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnRelease);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.btnInfoLimitations);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.chkPreviewRender);
            this.Controls.Add(this.comboBoxAudio);
            this.Controls.Add(this.comboBoxVideo);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tbLog);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnBuildGraphAndRun);
            this.Controls.Add(this.edtCommandLine);
            this.Name = "MainForm";
            this.Text = "Calvalor Multipurpose DirectShow Encoder demo";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		public MainForm()
		{
			InitializeComponent();

			m_Graph = new MultipurposeEncoderGraph();
			// Graph messages go to AddToLog, which separates entries with a blank line.
			m_Graph.m_AddToLog = new MultipurposeEncoderGraph.AddToLog(AddToLog);
            // The video window is placed inside this panel, and MainForm_Resize asks the graph to
            // resize it.
            m_Graph.m_DisplayWindow = this.panel1;
        }

		/// <summary>
		/// Adds two newlines before the text, so each entry is separated from the previous one by a
		/// blank line.
		/// </summary>
		void AddToLog(string LogString)
		{
			// add the string, skip a line
			tbLog.Text += System.Environment.NewLine + System.Environment.NewLine + LogString;

			// ensure the cursor is visible
			tbLog.SelectionStart = tbLog.Text.Length;
			tbLog.ScrollToCaret();
		}

		/// <summary>
		/// Same as AddToLog but with a single newline, so the entry follows the previous one with
		/// no blank line.
		/// </summary>
		void AddToLog_(string LogString)
		{
			// add the string
			tbLog.Text += System.Environment.NewLine + LogString;

			// ensure the cursor is visible
			tbLog.SelectionStart = tbLog.Text.Length;
			tbLog.ScrollToCaret();
		}


		/// <summary>
		/// Runs the build steps in order and returns false at the first failure. currentStep is set
		/// before each step so the catch can name it. hr holds the last HRESULT and is shown in
		/// hex; for example, -1 prints as ffffffff. If the exception comes from a call that returns
		/// no HRESULT, such as CreateInstance, hr still holds the earlier value. The catch replaces
		/// the whole log text rather than appending to it.
		/// </summary>
		public bool BuildGraphAndRun()
		{
            int hr = 0;
            String currentStep = "";

            try
			{
				// Comes first because every later step uses the builder and control interfaces
				// held in m_Graph.
				m_Graph.GetInterfaces(this.Handle);


                // set the filter graph
                hr = m_Graph.m_captureGraphBuilder.SetFiltergraph(m_Graph.m_graphBuilder);
                currentStep = "set filter graph";
                DsError.ThrowExceptionForHR(hr);


                // ------------- create the calvalor filter instance, add to graph, query its interface ------------- 
                currentStep = "create the Multipurpose Encoder instance";
                // Creates the COM filter from its CLSID. If that class is not registered,
                // CreateInstance throws, and the catch reports this step.
                m_Graph.m_CalvalorMultipurposeEncoder = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(Calvalor.MultipurposeEncoder.CLSID_CalvalorMultipurposeDirectShowEncoder));

                hr = m_Graph.m_graphBuilder.AddFilter(m_Graph.m_CalvalorMultipurposeEncoder, "Calvalor Multipurpose DirectShow Encoder");
                DsError.ThrowExceptionForHR(hr);

                // Needs the filter already created and added. It must run before SetCommandLine,
                // which uses the config interface it fills.
                m_Graph.QueryCalvalorMultipurposeEncoderConfig();


                // ------------- the calvalor filter requires a command line which defines how to encode the pin(s) ------------- 
                //
                currentStep = "setting the Multipurpose Encoder command line";
                hr = m_Graph.m_CalvalorMultipurposeEncoderConfig.SetCommandLine(edtCommandLine.Text);
                DsError.ThrowExceptionForHR(hr);


                // ------------- create and run the video device graph ------------- 
                //
                if( comboBoxVideo.Items.Count > 0 )
                {
                    currentStep = "creating the video device instance, add it and render it";
                    // A category whose combo box is empty is skipped, so a machine with only a
                    // video device still builds. If the list has items but none is selected,
                    // SelectedIndex is -1, the indexing throws, and this step is reported as
                    // failed.
                    hr = RenderDeviceSelectedInComboBoxToMultipurposeEncoder(FilterCategory.VideoInputDevice,
                        MediaType.Video, comboBoxVideo, chkPreviewRender.Checked);
                    DsError.ThrowExceptionForHR(hr);
                }


                // ------------- create and run the audio device graph ------------- 
                //
                if( comboBoxAudio.Items.Count > 0 )
                {
                    currentStep = "creating the Audio device instance, add it and render it";
                    hr = RenderDeviceSelectedInComboBoxToMultipurposeEncoder(FilterCategory.AudioInputDevice,
                        MediaType.Audio, comboBoxAudio, chkPreviewRender.Checked);
                    DsError.ThrowExceptionForHR(hr);
                }


                // ------------- prepare and setup video window if preview ------------- 
                if( chkPreviewRender.Checked )
				{
					// Done after both devices have been rendered and before Run.
					m_Graph.SetupVideoWindow();
				}

                
                // ------------- run the graph ------------- 
                currentStep = "run the graph";
                hr = m_Graph.m_mediaControl.Run();
                DsError.ThrowExceptionForHR(hr);
            }
			catch
			{
				tbLog.Text = "failed to build the graph at step \"" + currentStep + "\" with return code: " + hr.ToString("x");

				// release the interfaces so that another graph can be opened
				m_Graph.CloseInterfaces();
				return false;
			}

			return true;
		}


        /// <summary>
        /// Returns an HRESULT for the caller to check. It stays -1 when no device instance can be
        /// created from the name, and otherwise comes from AddFilter and then from the connect
        /// call. In preview mode the capture pin goes to the encoder and the preview pin to a
        /// default renderer. The preview RenderStream result is ignored, so a device without a
        /// preview pin still succeeds. Without preview, only the capture pin is found and rendered.
        /// </summary>
        private int RenderDeviceSelectedInComboBoxToMultipurposeEncoder(Guid FilterCategory, Guid MediaType, ComboBox ComboBox, bool PreviewAndRenderAudio)
        {
            int hr = -1;

            // read the name of the device in the combobox
            string DeviceName = ComboBox.Items[ComboBox.SelectedIndex].ToString();
            if (DeviceName != null)
            {
                // create an instance of the capture device (video or audio)
                IBaseFilter CaptureDeviceInstance = m_Graph.CreateCaptureDeviceInstanceFromName(FilterCategory, DeviceName);
                if (CaptureDeviceInstance != null)
                {
                    // add the capture instance, render it
                    hr = m_Graph.m_graphBuilder.AddFilter(CaptureDeviceInstance, DeviceName);

                    if (hr == 0)
                    {
                        // render the capture pin to the calvalor filter, and the preview pin if preview is requested
                        if (PreviewAndRenderAudio)
                        {
                            hr = m_Graph.m_captureGraphBuilder.RenderStream(PinCategory.Capture, MediaType, CaptureDeviceInstance, null, m_Graph.m_CalvalorMultipurposeEncoder);
                            m_Graph.m_captureGraphBuilder.RenderStream(PinCategory.Preview, MediaType, CaptureDeviceInstance, null, null);
                        }
                        else
                        {
                            IPin PinCapture = null;
                            // requestUnconnected is true and the index is 0, so this asks for the
                            // first unconnected capture output pin of the given media type.
                            if (m_Graph.m_captureGraphBuilder.FindPin(CaptureDeviceInstance, PinDirection.Output, PinCategory.Capture, MediaType, true, 0, out PinCapture) == 0)
                            {
                                // render and connect the encoder to the capture pin of device, do not call capture filter: it would link the filter to the preview pin of devices having one (webcams typically)
                                hr = m_Graph.m_graphBuilder.Render(PinCapture);
                                Marshal.ReleaseComObject(PinCapture);
                            }
                        }

                        // The local reference is released once the filter is in the graph; the
                        // graph keeps its own reference from AddFilter.
                        Marshal.ReleaseComObject(CaptureDeviceInstance);
                    }
                }
            }

            return hr;
        }


		/// <summary>
		/// Graph events are handled here. Every message is also forwarded to the video window while
		/// one exists, and base.WndProc runs last so the form still processes it normally.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// any messages from the filtergraph?
			if(m.Msg == WMGraphNotify)
				m_Graph.HandleGraphEvent();

            // pass this message to the video window for notification of system changes
            if( m_Graph.m_videoWindow != null )
                m_Graph.m_videoWindow.NotifyOwnerMessage(m.HWnd, m.Msg, m.WParam, m.LParam);

			base.WndProc (ref m);
		}

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Runs on every resize of the form, whether or not a graph has been built.
            m_Graph.ResizeVideoWindow();
        }

		/// <summary>
		/// Windows Forms and the COM objects used here need a single-threaded apartment on the UI
		/// thread.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}


  		void btnClose_Click(object sender, System.EventArgs e)
        {
            m_Graph.CloseInterfaces();
			AddToLog("closed.");
        }

		private void btnInfoLimitations_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("- if the video pin is connected in RGB32 or RGB24, a \"Jalretra\" logo is overlayed\r\n- if the video pin is connected in another format, the video flashes periodically 1 time then 2 times");
		}

		/// <summary>
		/// Any earlier graph is released first, so each click builds from scratch. A failure shows
		/// only in the log, since BuildGraphAndRun's result is not checked.
		/// </summary>
		private void btnBuildGraphAndRun_Click(object sender, System.EventArgs e)
		{
			// close previously opened graph
			m_Graph.CloseInterfaces();

			BuildGraphAndRun();
        }

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			m_Graph.CloseInterfaces();
		}

		private void btnBufferInfo_Click(object sender, EventArgs e)
		{
			MessageBox.Show("Specify explicitely 0 to disable the default buffering. If the video freezes periodically, increase the value, e.g. between 200 and 1000 ms, or disable the video sync if not required");
		}

        /// <summary>
        /// Fills the combo boxes that BuildGraphAndRun later checks with Items.Count, so a device
        /// only becomes selectable after this runs.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // enum the devices names in the comboboxes
            m_Graph.GetDevicesNames(FilterCategory.VideoInputDevice, comboBoxVideo);
            m_Graph.GetDevicesNames(FilterCategory.AudioInputDevice, comboBoxAudio);
        }

        /// <summary>
        /// Stops the current graph without releasing it, so "run again" can restart it without
        /// rebuilding. The HRESULT is ignored.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            if (m_Graph.m_mediaControl != null)
            {
                m_Graph.m_mediaControl.Stop();
            }
        }

        /// <summary>
        /// Restarts the existing graph after a stop. The HRESULT is ignored, and nothing happens if
        /// no graph has been built.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (m_Graph.m_mediaControl != null)
            {
                m_Graph.m_mediaControl.Run();
            }
        }

        /// <summary>
        /// Uses the same release as rebuilding and closing the form; after it, a new build is
        /// needed.
        /// </summary>
        private void btnRelease_Click(object sender, EventArgs e)
        {
            m_Graph.CloseInterfaces();
        }

        /// <summary>
        /// Only available once a graph has been built and the encoder's config interface has been
        /// queried.
        /// </summary>
        private void btnStopPauseWhenStop_Click(object sender, EventArgs e)
        {
            if (m_Graph.m_CalvalorMultipurposeEncoderConfig != null)
            {
                m_Graph.m_CalvalorMultipurposeEncoderConfig.Stop_PauseWhenStop();
            }
        }

        private void btnStopPauseWhenStopHelp_Click(object sender, EventArgs e)
        {
            string Message = "\"pause when stop\" feature: add the PAUSEWHENSTOP keyword at the beginning of the command line.\n\nIn this mode:";
            Message += "\n\n- stopping the graph pauses FFmpeg, and running the graph again resumes FFmpeg,\n- FFmpeg can be stopped:\n  . either by releasing the graph,\n  . either by invoking MultiPurposeConfig.Stop_PauseWhenStop()";

            MessageBox.Show(Message);
        }


    }
}
