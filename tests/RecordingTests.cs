/*
 * Drives a shown main form end to end: each test types a command line ending in a quoted output
 * path and clicks buttons. It then pumps the message loop while waiting for log text and checks
 * the written file's streams with ffprobe. Each test instance gets its own temporary folder and
 * form, and Dispose removes both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SybeTia;
using Xunit;

public class RecordingTests : IDisposable
{
    readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    readonly MainForm form = new MainForm();

    public RecordingTests() => form.Show();

    public void Dispose()
    {
        // Closing is skipped when a test has already closed, and so disposed, the form.
        if (!form.IsDisposed)
            form.Close();
        Directory.Delete(folder, true);
    }

    T Get<T>(string name) => DeviceTests.Field<T>(form, name);

    string Log => Get<TextBox>("tbLog").Text;

    void Click(string button) => Get<Button>(button).PerformClick();

    /// <summary>
    /// Runs DoEvents in 20 ms steps until the time runs out or done returns true; it returns
    /// silently on timeout, so callers assert afterwards.
    /// </summary>
    static void Pump(double seconds, Func<bool> done = null)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end && !(done?.Invoke() ?? false))
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    string Record(string commandLine)
    {
        string file = Path.Combine(folder, "test.avi");
        // The quoted path goes after the given arguments, so it becomes the command line's last
        // argument.
        Get<TextBox>("edtCommandLine").Text = commandLine + " \"" + file + "\"";
        Click("btnBuildGraphAndRun");
        Pump(2);
        return file;
    }

    static string Probe(string file)
    {
        var ffprobe = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_type,width,height -of csv=p=0 \"" + file + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        // With csv=p=0 each stream prints as one line of codec_type,width,height; joining the
        // lines with spaces gives strings such as "video,640,480 audio ".
        string streams = ffprobe.StandardOutput.ReadToEnd().Replace("\n", " ");
        ffprobe.WaitForExit();
        return streams;
    }

    [Fact]
    public void RecordsStopsAndRunsAgain()
    {
        Get<ComboBox>("comboBoxVideo").SelectedIndex = 1;
        string file = Record("ffmpegLGPL.exe -i %PIPE%");
        Click("btnStop");
        Pump(10, () => Log.Contains("FFmpeg process successfully completed."));
        Assert.Equal("video,640,480 audio ", Probe(file));

        // FFmpeg starts anew and, with its input closed, doesn't overwrite the file.
        Click("btnRun");
        Pump(10, () => Log.Contains("exited"));
        Assert.EndsWith("FFmpeg exited with error code 1", Log);
        Click("btnRelease");
    }

    [Fact]
    public void PreviewRecordsAndClosingTheWindowEndsFFmpeg()
    {
        Get<CheckBox>("chkPreviewRender").Checked = true;
        string file = Record("ffmpegLGPL.exe -i %PIPE%");
        form.Close();
        Assert.Equal("video,320,240 audio ", Probe(file));
    }

    [Fact]
    public void PauseWhenStopPausesFFmpegUntilStoppedOrReleased()
    {
        string file = Record("PAUSEWHENSTOP ffmpegLGPL.exe -i %PIPE%");
        Click("btnStop");
        Click("btnRun");
        Pump(1);
        Click("btnStop");
        Pump(1);
        // With PAUSEWHENSTOP, nothing is logged across the stop, run and stop clicks.
        Assert.Equal("Log:", Log);
        Click("btnStopPauseWhenStop");
        Pump(10, () => Log != "Log:");
        Assert.EndsWith("FFmpeg process successfully completed.", Log);
        Assert.Equal("video,320,240 audio ", Probe(file));

        File.Delete(file);
        Record("PAUSEWHENSTOP ffmpegLGPL.exe -i %PIPE%");
        Click("btnStop");
        Click("btnRelease");
        Assert.Equal("video,320,240 audio ", Probe(file));
    }

    [Fact]
    public void LogsCommandLinesThatCannotRun()
    {
        Get<TextBox>("edtCommandLine").Text = "";
        Click("btnBuildGraphAndRun");
        // An empty command line makes graph building fail, and the log names the failing step.
        Assert.Equal("failed to build the graph at step \"setting the Multipurpose Encoder command line\" with return code: 80070057", Log);

        Record("no-such-program -i %PIPE%");
        Assert.EndsWith("FFmpeg error!", Log);
    }
}
