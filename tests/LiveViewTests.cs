/*
 * Drives live-view behaviour through the running program's controller and checks the camera log
 * lines each action produces, in order. Actions reach `Program.controller` either through `Act` or
 * through typed commands on a `Run`. `Output.Mark` and `Output.Since` bracket exactly the lines
 * one step writes. Tests that change settings put them back after the run has started, so no other
 * test sees them.
 */
using CameraControl.Properties;
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CameraControl.Tests {

    public class LiveViewTests {

        /// <summary>
        /// Wraps the optional integer argument in an `IntPtr`, so a test can say `Act(CLICK_AF, 2)`
        /// in place of building the event by hand.
        /// </summary>
        private static void Act(ActionEvent.Command command, int arg = 0) {
            Program.controller.ActionPerformed(new ActionEvent(command, (IntPtr)arg));
        }

        private static Run PresetRun(string folder) {
            // Turns on going to a preset before every shot and sets a three-step focus preset. The
            // test expects to see these steps in its log in the same order.
            Settings.Default["GotoPresetOnShot"] = true;
            Settings.Default["PresetFocus"] = "FOCUS_NEAR3,FOCUS_NEAR3,FOCUS_FAR1";
            try {
                Run run = new Run(folder);
                run.Window();
                return run;
            }
            finally {
                // Runs only after the window is open, so the run starts with the preset values,
                // while the stored settings are restored for every later test, even if startup
                // throws.
                Settings.Default.Reload();
            }
        }

        [Fact]
        public void GoToPresetStartsLiveViewAndMovesTheLensBeforeTheShot() {
            using (Run run = PresetRun("t_preset")) {
                string said = run.Type("command=takepicture file=p.jpg", "file creato");
                string[] order = { "Evf_OutputDevice = 3", "DriveLensEvf near 3", "DriveLensEvf near 3", "DriveLensEvf far 1", "picture 1 taken" };
                int at = 0;
                foreach (string step in order) {
                    // Each search starts one character past the previous match, so the steps must
                    // appear in this order and the two identical `near 3` steps must be two
                    // separate lines.
                    at = said.IndexOf("[camera 0] " + step, at);
                    Assert.True(at >= 0, step + " in order in:\n" + said);
                    at++;
                }
                Assert.Equal("p.jpg\r\n", File.ReadAllText("t_preset/p.jpg.log"));
            }
        }

        [Fact]
        public void StopLiveViewClearsThePcOutput() {
            using (Run run = PresetRun("t_stop")) {
                run.Type("command=takepicture file=p.jpg", "file creato");
                Assert.True(Program.controller.GetModel().isEvfEnable);
                run.Type("command=stopliveview", "[camera 0] Evf_OutputDevice = 1");
                // The camera reports the output change before the model updates, so the model flag
                // is polled instead of asserted at once.
                Wait.Until(() => !Program.controller.GetModel().isEvfEnable, 5000, "live view off in the model");
            }
        }

        [Fact]
        public void LensAndZoomActionsReachTheCamera() {
            using (Run run = new Run("t_lens")) {
                run.Window();
                int mark = Output.Mark;
                Act(ActionEvent.Command.START_EVF);
                Act(ActionEvent.Command.EVF_AF_ON);
                Act(ActionEvent.Command.EVF_AF_OFF);
                Act(ActionEvent.Command.FOCUS_NEAR3);
                Act(ActionEvent.Command.FOCUS_FAR1);
                // Three zoom steps give 5, 10 and then 10 again, so the zoom stops at 10. Fit
                // returns it to 1.
                Act(ActionEvent.Command.ZOOM_ZOOM);
                Act(ActionEvent.Command.ZOOM_ZOOM);
                Act(ActionEvent.Command.ZOOM_ZOOM);
                Act(ActionEvent.Command.ZOOM_FIT);
                // Right, then down moves to 128, 0 and then 128, 128. The second left stays at 0,
                // 128, so the position never goes below 0.
                Act(ActionEvent.Command.POSITION_RIGHT);
                Act(ActionEvent.Command.POSITION_DOWN);
                Act(ActionEvent.Command.POSITION_LEFT);
                Act(ActionEvent.Command.POSITION_LEFT);
                string[] expected = { "Evf_OutputDevice = 3", "DoEvfAf = 1", "DoEvfAf = 0", "DriveLensEvf near 3", "DriveLensEvf far 1",
                    "Evf_Zoom = 5", "Evf_Zoom = 10", "Evf_Zoom = 10", "Evf_Zoom = 1", "Evf_ZoomPosition = 128, 0",
                    "Evf_ZoomPosition = 128, 128", "Evf_ZoomPosition = 0, 128", "Evf_ZoomPosition = 0, 128" };
                Assert.Equal("[camera 0] " + string.Join("\n[camera 0] ", expected) + "\n", Output.Since(mark));
            }
        }

        [Fact]
        public void ClickAfAndClickWbWorkOnlyInLiveView() {
            using (Run run = new Run("t_click")) {
                MainWindow window = run.Window();
                // The same click point is used before and after live view starts. Before it, both
                // click actions must write nothing at all.
                Program.controller.GetModel().ClickPoint = 0x01F40100;
                int mark = Output.Mark;
                Act(ActionEvent.Command.CLICK_AF, 2);
                Act(ActionEvent.Command.CLICK_WB, 2);
                Assert.Equal("", Output.Since(mark));

                Act(ActionEvent.Command.START_EVF);
                Wait.Until(() => Program.controller.GetModel().isEvfEnable, 5000, "live view on in the model");
                Act(ActionEvent.Command.CLICK_AF, 1);
                // Argument 1 arms click AF, and the crosshair cursor shows it is ready. The click
                // with argument 2 only sends the frame point after that.
                Wait.Until(() => Run.OnUiThread(window, () => window.Cursor) == Cursors.Cross, 5000, "the crosshair cursor");
                mark = Output.Mark;
                Act(ActionEvent.Command.CLICK_AF, 2);
                Act(ActionEvent.Command.CLICK_WB, 2);
                Assert.Equal("[camera 0] frame point = 500, 256\n[camera 0] DoClickWBEx = 0x01F40100\n", Output.Since(mark));
            }
        }
    }
}
