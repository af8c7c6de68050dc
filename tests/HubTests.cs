/*
 * Drives the program through the hub process. Each test starts a Run, waits for the window and its
 * hub connection, then types lines into the hub and waits for the hub's replies or for camera
 * lines in the console output. Expected replies end in "\n", so a value must match in full, not as
 * a prefix.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CameraControl.Tests {

    public class HubTests {

        [Fact]
        public void HubGetsTheStatusReplies() {
            using (Run run = new Run("t_hubstatus")) {
                run.Window();
                Hub.Send("command 5", "HandleCommandAndValue 5 80\n");
                Hub.Send("command 7", "HandleCommandAndValue 7 999\n");
                Hub.Send("command 6", "HandleCommandAndValue 6 Temperature: Normal\n");
                // Built the way Run passes the folder: the full current directory, a backslash,
                // the folder name and a trailing slash.
                string folder = Path.GetFullPath(".") + "\\t_hubstatus/";
                Hub.Send("command 22", "HandleCommandAndValue 22 " + folder + "img.jpg\n");
                Hub.Send("command 23", "HandleCommandAndValue 23 " + folder + "\n");
                Hub.Send("command 24", "HandleCommandAndValue 24 " + Application.ExecutablePath + "\n");
            }
        }

        [Fact]
        public void HubSetsAndReadsASetting() {
            using (Run run = new Run("t_hubset")) {
                run.Window();
                Hub.Send("property 2 11", "HandleCommandAction 2 11 {\"0\":\"15\",\"1\":\"30\",\"2\":\"60\"}\n");
                Hub.Send("property 3 11", "HandleCommandAction 3 11 2\n");
                int mark = Output.Mark;
                // The empty expectation returns once the line is sent; the effect is checked in
                // the console output after the mark taken just before.
                Hub.Send("set 11 2", "");
                Output.WaitFor("[camera 0] Tv = 104\n", mark);
                Hub.Send("property 0 11", "HandleCommandAction 0 11 60\n");
                Hub.Send("property 0 7", "HandleCommandAction 0 7 Evaluative metering\n");
                Hub.Send("property 1 11", "HandleCommandAction 1 11 \n");
                // Av is set on the model directly, not through the hub, before property 0 2 is
                // expected to reply with an empty value.
                Program.controller.GetModel().Av = 1;
                Hub.Send("property 0 2", "HandleCommandAction 0 2 \n");
            }
        }

        [Fact]
        public void HubActionCommandsDriveTheCamera() {
            using (Run run = new Run("t_hubtake")) {
                run.Window();
                int mark = Output.Mark;
                Hub.Send("command 1", "HandleMessage TakePicture command received\n");
                Output.WaitFor("file creato", mark);
                // The log next to the picture holds just the file name and a line break.
                Assert.Equal("img.jpg\r\n", File.ReadAllText("t_hubtake/img.jpg.log"));

                Hub.Send("command 2", "HandleMessage EvfStart command received\n");
                // Command 17 has no hub reply to wait for; its effect is checked through the
                // camera lines printed after the shared mark.
                Hub.Send("command 17", "");
                Hub.Send("command 0", "HandleMessage Unknown command received: Message\n");
                Output.WaitFor("[camera 0] Evf_OutputDevice = 3\n", mark);
                Output.WaitFor("[camera 0] Evf_Zoom = 5\n", mark);
            }
        }

        [Fact]
        public void HubReconnectEndsTheRun() {
            using (Run run = new Run("t_hubclose")) {
                run.Window();
                int mark = Output.Mark;
                // Command 25 gets no reply; the program thread must end within 10 s and print the
                // session-closed line.
                Hub.Send("command 25", "");
                Assert.True(run.Ended(10000));
                Assert.Contains("[camera 0] session closed", Output.Since(mark));
            }
        }
    }
}
