using EDSDKLib;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CameraControl.Tests {

    public class PictureTests {

        [Fact]
        public void TakePictureSavesTheCamerasJpegAndLogsIt() {
            using (Run run = new Run("t_take")) {
                run.Window();
                string said = run.Type("command=takepicture file=a.jpg", "file creato\nok\n");
                Assert.Contains("evento fine salvataggio controller", said);
                Assert.DoesNotContain("DriveLensEvf", said);
                byte[] jpeg = File.ReadAllBytes("t_take/a.jpg");
                // The first two bytes are the JPEG start-of-image marker, so the saved file is the
                // camera's JPEG data and not some other content.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
                Assert.Equal("a.jpg\r\n", File.ReadAllText("t_take/a.jpg.log"));

                run.Type("command=takepicture file=b.jpg", "file creato");
                Assert.Equal("b.jpg\r\n", File.ReadAllText("t_take/b.jpg.log"));
            }
        }

        [Fact]
        public void ContinuousShotHoldsTheShutterOnlyInAContinuousDriveMode() {
            using (Run run = new Run("t_burst")) {
                MainWindow window = run.Window();
                int mark = Output.Mark;
                run.Input.Type("command=takepicturecontinuos file=c.jpg continuosshottime=2000");
                Output.WaitFor("picture 2 taken", mark);
                run.Input.Type("command=takepicture");
                // A second shot sent while the burst holds the shutter must be turned down with
                // the busy status, and not queued.
                Wait.Until(() => Run.Status(window) == "Device busy", 5000, "the busy status");
                Output.WaitFor("shutter released", mark);
                Thread.Sleep(500);
                // Splitting on the marker gives one piece more than the number of saved files. The
                // log must have exactly one line per saved picture.
                int pictures = Output.Since(mark).Split(new[] { "file creato" }, StringSplitOptions.None).Length - 1;
                Assert.True(pictures > 1);
                Assert.Equal(pictures, File.ReadAllLines("t_burst/c.jpg.log").Length);

                // Changing the drive mode with argument zero is followed by a burst request that
                // must yield only one picture. So holding the shutter depends on the drive mode.
                Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_DRIVE_MODE, IntPtr.Zero));
                mark = Output.Mark;
                run.Input.Type("command=takepicturecontinuos file=s.jpg continuosshottime=1000");
                Thread.Sleep(1500);
                // The 1500 ms wait is longer than the 1000 ms burst time, so any extra shots would
                // already show up here.
                Assert.Single(Output.Since(mark).Split('\n'), line => line.EndsWith(" taken"));
                Assert.Equal(new[] { "s.jpg" }, File.ReadAllLines("t_burst/s.jpg.log"));
            }
        }

        [Fact]
        public void EmulationDrawsThePictures() {
            Environment.SetEnvironmentVariable("EDSDK_STANDIN_CAMERAS", "0");
            try {
                using (Run run = new Run("t_emu", "file=e.jpg", expected: "camere individuate = 0")) {
                    noconnectedform dialog = Run.FindForm<noconnectedform>();
                    // Cancel on the dialog keeps the program running in emulation, while OK ends
                    // it (see `RunTests`).
                    dialog.Invoke(new Action(() => dialog.DialogResult = DialogResult.Cancel));
                    Run.FindForm<MainWindow>();
                    run.Type("command=takepicture file=e.jpg", "file creato");
                    using (Bitmap bmp = new Bitmap("t_emu/e.jpg")) {
                        Assert.Equal(new Size(600, 400), bmp.Size);
                        // Emulated pictures are 600 by 400. The top-left pixel is strongly red and
                        // the top-right strongly blue, so they are drawn images and not blank
                        // ones.
                        Assert.True(bmp.GetPixel(10, 10).R > 200 && bmp.GetPixel(10, 10).G < 60);
                        Assert.True(bmp.GetPixel(590, 10).B > 200 && bmp.GetPixel(590, 10).R < 200);
                    }
                    run.Input.Type("command=takepicturecontinuos continuosshottime=3000");
                    // The burst has no `file=`, so the emulated shots are named `img0.jpg`,
                    // `img1.jpg`, and so on. They are added after the earlier `e.jpg` line in the
                    // same log.
                    Wait.Until(() => File.ReadAllLines("t_emu/e.jpg.log").Length == 4, 15000, "three more log lines");
                    Assert.Equal(new[] { "e.jpg", "img0.jpg", "img1.jpg", "img2.jpg" }, File.ReadAllLines("t_emu/e.jpg.log"));
                    Assert.True(File.Exists("t_emu/img2.jpg"));
                }
            }
            finally {
                Environment.SetEnvironmentVariable("EDSDK_STANDIN_CAMERAS", null);
            }
        }

        [Fact]
        public void AntiTurnOffTimerHalfPressesTheShutter() {
            using (Run run = new Run("t_awake", antiTurnOff: true, delay: 1000)) {
                // With a 1000 ms delay, a second half-press must happen within 5000 ms, which
                // shows the timer repeats.
                Output.WaitFor("shutter half press 2", run.Mark, 5000);
            }
        }

        [Fact]
        public void FailedDownloadShowsTheErrorAndLogsNothing() {
            using (Run run = new Run("t_fail")) {
                MainWindow window = run.Window();
                // A folder named like the target file makes opening the file fail. The shot still
                // happens, but the status shows the file-open error and no log line is written.
                Directory.CreateDirectory("t_fail/d.jpg");
                run.Type("command=takepicture file=d.jpg", "picture 1 taken");
                Wait.Until(() => Run.Status(window) == "Error 0x" + EDSDK.EDS_ERR_FILE_OPEN_ERROR.ToString("X8"), 5000, "the error status");
                Assert.False(File.Exists("t_fail/d.jpg.log"));

                // After the failure, the next shot must save and log normally.
                run.Type("command=takepicture file=a.jpg", "file creato");
                Assert.Equal("a.jpg\r\n", File.ReadAllText("t_fail/a.jpg.log"));
            }
        }
    }
}
