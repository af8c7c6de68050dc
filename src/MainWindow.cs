using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace CameraControl {

    /// <summary>
    /// The window of a run. It reads command lines from standard input and raises each on its own
    /// thread as messageIN; the line "exit" closes it. Its status line shows the camera's errors,
    /// and closing it closes the camera session.
    /// </summary>
    public class MainWindow : Form, IObserver {

        public delegate void messageINEventHandler(object sender, messageINEventArgs a);
        public event messageINEventHandler messageIN;

        /// <summary>
        /// Hands the window's actions to the controller of the run.
        /// </summary>
        public static ActionSource ActionSource { get; private set; }

        public NotifyIcon notifyIcon1;
        public Label statusLabel;
        private CameraController _controller;

        public MainWindow(ref CameraController controller, int idcamera, bool reversecamerasequence, bool emulation) {
            _controller = controller;
            Text = "Camera " + idcamera + (emulation ? " (emulation)" : "");
            ClientSize = new Size(400, 120);
            notifyIcon1 = new NotifyIcon();
            notifyIcon1.Icon = SystemIcons.Application;
            notifyIcon1.Visible = true;
            statusLabel = new Label();
            statusLabel.Dock = DockStyle.Bottom;
            Controls.Add(statusLabel);
            ActionSource = new ActionSource();
            if (controller != null) {
                ActionSource.AddActionListener(ref controller);
                IObserver tempStatusLabel = new TempStatusLabel(controller.GetModel());
                (tempStatusLabel as Label).Dock = DockStyle.Top;
                Controls.Add(tempStatusLabel as Label);
                controller.GetModel().Add(ref tempStatusLabel);
            }
            // The handle exists from here on, so events can be handed to this thread before the
            // message loop starts.
            CreateHandle();
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            Thread reader = new Thread(ReadStandardInput);
            reader.IsBackground = true;
            reader.Start(Console.In);
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            base.OnFormClosing(e);
            notifyIcon1.Visible = false;
            if (_controller != null) {
                _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.CLOSING, IntPtr.Zero));
            }
        }

        /// <summary>
        /// Ends with the input, which leaves the window open, or with the window.
        /// </summary>
        private void ReadStandardInput(object input) {
            string line;
            try {
                while ((line = ((TextReader)input).ReadLine()) != null && !IsDisposed) {
                    string text = line.Trim();
                    BeginInvoke(new Action(() => {
                        if (messageIN != null) {
                            messageIN(this, new messageINEventArgs(text));
                        }
                        if (text == "exit") {
                            Close();
                        }
                    }));
                }
            }
            catch (InvalidOperationException) {
                // The window was closed while a line was read.
            }
        }

        public void Update(CameraEvent e) {
            if (IsDisposed) {
                return;
            }
            if (InvokeRequired) {
                BeginInvoke(new Action(() => Update(e)));
                return;
            }
            switch (e.GetEventType()) {
                case CameraEvent.Type.ERROR:
                    statusLabel.Text = "Error 0x" + e.GetArg().ToInt64().ToString("X8");
                    break;
                case CameraEvent.Type.DEVICE_BUSY:
                    statusLabel.Text = "Device busy";
                    break;
                case CameraEvent.Type.MOUSE_CURSOR:
                    Cursor = Cursors.Cross;
                    break;
            }
        }
    }
}
