using System;
using System.Windows.Forms;
using Xunit;

namespace CameraControl.Tests {

    public class RunTests {

        [Fact]
        public void RunOpensTheCameraWindowAndExitClosesTheSession() {
            using (Run run = new Run("t_run", "show=true")) {
                MainWindow window = run.Window();
                Assert.Contains("camere individuate = 1", Output.Since(run.Mark));
                Assert.Contains("[camera 0] session opened", Output.Since(run.Mark));
                Assert.Equal("Camera 0", Run.OnUiThread(window, () => window.Text));
                Assert.Equal(FormWindowState.Normal, Run.OnUiThread(window, () => window.WindowState));
                Assert.Equal("Camera 0", window.notifyIcon1.Text);
                CameraModel model = Program.controller.GetModel();
                Assert.Equal(72u, model.Iso);
                Assert.Equal(6, model.IsoDesc.NumElements);

                // A second run reselects the camera and keeps the window.
                run.Type("command=run", "Selezionata camera numero = 0");
                run.Type("command=takepicture file=a.jpg", "file creato");
                Assert.Same(window, Run.FindForm<MainWindow>());

                // `exit` must close the camera session before the process ends.
                run.Type("exit", "[camera 0] session closed");
                Assert.True(run.Ended(10000));
            }
        }

        [Fact]
        public void FewerCamerasThanConfiguredAsksForEmulation() {
            Environment.SetEnvironmentVariable("EDSDK_STANDIN_CAMERAS", "0");
            try {
                using (Run run = new Run("t_dialog", expected: "camere individuate = 0")) {
                    noconnectedform dialog = Run.FindForm<noconnectedform>();
                    Assert.Equal("fotocamere", Run.OnUiThread(dialog, () => dialog.Text));
                    Assert.Equal("Numero fotocamere= 1. Fotocamere collegate inferiori = 0", Run.OnUiThread(dialog, () => dialog.label1.Text));
                    // OK ends the program and leaves no open forms. The second run below picks
                    // Cancel instead.
                    dialog.Invoke(new Action(() => dialog.DialogResult = DialogResult.OK));
                    Assert.True(run.Ended(10000));
                    Assert.Empty(Application.OpenForms);
                }
                using (Run run = new Run("t_dialog", expected: "camere individuate = 0")) {
                    noconnectedform dialog = Run.FindForm<noconnectedform>();
                    dialog.Invoke(new Action(() => dialog.DialogResult = DialogResult.Cancel));
                    MainWindow window = Run.FindForm<MainWindow>();
                    Assert.Equal("Camera 0 (emulation)", Run.OnUiThread(window, () => window.Text));
                    // In emulation the title gets an `(emulation)` suffix, and the program keeps
                    // running for at least 500 ms.
                    Assert.False(run.Ended(500));
                }
            }
            finally {
                Environment.SetEnvironmentVariable("EDSDK_STANDIN_CAMERAS", null);
            }
        }

        [Fact]
        public void ReversedSequenceSelectsTheOtherCamera() {
            Environment.SetEnvironmentVariable("EDSDK_STANDIN_CAMERAS", "2");
            try {
                // With two cameras and the order reversed, id 1 maps to camera number 0.
                using (Run run = new Run("t_reverse", "reversecamerasequence=true", id: 1)) {
                    Assert.Contains("Selezionata camera numero = 0", Output.Since(run.Mark));
                    run.Window();
                    Assert.Contains("[camera 0] session opened", Output.Since(run.Mark));
                }
            }
            finally {
                Environment.SetEnvironmentVariable("EDSDK_STANDIN_CAMERAS", null);
            }
        }

        [Fact]
        public void ParametersSplitOnTheLastWordBeforeEachDivider() {
            // The word just before each `=` starts a new parameter, so `my dir` stays one value.
            Assert.Equal(new[] { "folder=my dir", "file=x" }, CameraControlMain.dividiparametri("folder=my dir file=x", "="));
        }
    }
}
