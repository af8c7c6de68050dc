/*
 * Checks how camera settings are applied: from a property file at start, from set actions, and
 * from camera events shown on the temperature label. Settings changes are always undone with
 * `Settings.Default.Reload` in `finally`, so later tests start from stored values. Results are
 * read from the camera log lines, the model and the status text.
 */
using CameraControl.Properties;
using EDSDKLib;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CameraControl.Tests {

    public class SettingsTests {

        [Fact]
        public void PropertyFileIsAppliedAtStart() {
            // The first line is a header, and text after `#` is dropped, so `1=one shot` becomes
            // `AFMode = 1`. The `{0}` in the setting's file pattern resolves to this file for
            // camera 0. Two of the lines are expected to be refused.
            File.WriteAllText("t_camera0.prop", "header\r\n1026=104\r\n1028=1#one shot\r\n256=1113871\r\n1030=-1\r\n1036=1\r\n276=130\r\n");
            Settings.Default["PropertyFile"] = "t_camera{0}.prop";
            try {
                using (Run run = new Run("t_propfile")) {
                    MainWindow window = run.Window();
                    string said = Output.Since(run.Mark);
                    foreach (string written in new[] { "ISOSpeed = 104", "AFMode = 1", "ImageQuality = 1113871", "Tv = 0 refused", "PictureStyle = 0 refused" }) {
                        Assert.Contains("[camera 0] " + written + "\n", said);
                    }
                    // AE mode from the file is skipped unless the run passes `allowAeMode`, as the
                    // second run shows.
                    Assert.DoesNotContain("AEMode =", said);
                    Wait.Until(() => Program.controller.GetModel().Iso == 104, 5000, "the new ISO in the model");
                    Assert.Equal("Error 0x" + EDSDK.EDS_ERR_INVALID_PARAMETER.ToString("X8"), Run.Status(window));
                }
                using (Run run = new Run("t_propfile", allowAeMode: true)) {
                    run.Window();
                    Assert.Contains("[camera 0] AEMode = 1\n", Output.Since(run.Mark));
                }
            }
            finally {
                // Once the setting is reloaded, the file is no longer used, so the next run gets
                // the camera's own AF mode of 3.
                Settings.Default.Reload();
            }
            using (Run run = new Run("t_propfile")) {
                run.Window();
                Assert.Contains("[camera 0] AFMode = 3\n", Output.Since(run.Mark));
            }
        }

        [Fact]
        public void SetActionChangesTheSettingOrShowsTheRefusal() {
            using (Run run = new Run("t_set")) {
                MainWindow window = run.Window();
                Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_ISO_SPEED, (IntPtr)104));
                Wait.Until(() => Program.controller.GetModel().Iso == 104, 5000, "the new ISO in the model");
                // The camera refuses 73, which shows the invalid-parameter status, and the model
                // keeps the earlier 104.
                Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_ISO_SPEED, (IntPtr)73));
                Wait.Until(() => Run.Status(window) == "Error 0x" + EDSDK.EDS_ERR_INVALID_PARAMETER.ToString("X8"), 5000, "the error status");
                Assert.Equal(104u, Program.controller.GetModel().Iso);
            }
        }

        [Fact]
        public void TemperatureLabelFollowsTheCamera() {
            using (Run run = new Run("t_temp")) {
                MainWindow window = run.Window();
                TempStatusLabel label = window.Controls.OfType<TempStatusLabel>().Single();
                Assert.Equal("Temperature: Normal", Run.OnUiThread(window, () => label.Text));
                Assert.Equal("Temperature: Normal", TempStatusLabel.LabelText);

                // Writing the temperature status on the camera must update both the label text and
                // the static `LabelText` without any action from the program.
                EDSDK.EdsSetPropertyData(Program.controller.GetModel().Camera, EDSDK.PropID_TempStatus, 0, sizeof(uint), 1u);
                Wait.Until(() => Run.OnUiThread(window, () => label.Text) == "Temperature: Warning", 5000, "the new status");
                Assert.Equal("Temperature: Warning", TempStatusLabel.LabelText);
            }
        }
    }
}
