/*
 * Checks, by reading the form's private fields through reflection, that showing the main form
 * fills both capture-device combo boxes and selects their first entries. It also checks that the
 * graph creates a device only for a name listed in the requested category.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DirectShowLib;
using QuareNia;
using SybeTia;
using Xunit;

public class DeviceTests
{
    /// <summary>
    /// Reads a private instance field by name; a misspelled name makes GetField return null, so
    /// GetValue throws and the test fails.
    /// </summary>
    internal static T Field<T>(MainForm form, string name) =>
        (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    [Fact]
    public void StartListsTheCaptureDevices()
    {
        using (var form = new MainForm())
        {
            form.Show();
            var video = Field<ComboBox>(form, "comboBoxVideo");
            var audio = Field<ComboBox>(form, "comboBoxAudio");
            Assert.Equal(new object[] { "Test pattern camera 320x240", "Test pattern camera 640x480" }, video.Items.Cast<object>());
            Assert.Equal(new object[] { "Test tone microphone 440 Hz" }, audio.Items.Cast<object>());
            Assert.Equal(0, video.SelectedIndex);
            Assert.Equal(0, audio.SelectedIndex);
            form.Close();
        }
    }

    [Fact]
    public void CreatesADeviceOnlyForAListedName()
    {
        var graph = new MultipurposeEncoderGraph();
        Assert.NotNull(graph.CreateCaptureDeviceInstanceFromName(FilterCategory.VideoInputDevice, "Test pattern camera 640x480"));
        // A name listed only among audio devices yields null when it is requested from the video
        // category.
        Assert.Null(graph.CreateCaptureDeviceInstanceFromName(FilterCategory.VideoInputDevice, "Test tone microphone 440 Hz"));
    }
}
