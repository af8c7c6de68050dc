using EDSDKLib;
using System;
using System.Windows.Forms;

namespace CameraControl {

    /// <summary>
    /// The hub client's side of a camera run: it starts the connection to the hub, answers the
    /// hub's GetMax, and closes the run when the hub connection ends.
    /// </summary>
    public class RemoteCapture {

        public static RemoteCapture Instance { get; private set; }

        private Form _window;

        public RemoteCapture(Form window, CameraController controller) {
            Instance = this;
            _window = window;
            Program.controller = controller;
            var connecting = new SignalR().InitSignalR(window);
        }

        /// <summary>
        /// Closes the run's window on its own thread, so the run ends as if the user closed it. Only
        /// the first call of a run does anything.
        /// </summary>
        public static void Close() {
            RemoteCapture rc = Instance;
            Instance = null;
            if (rc != null && !rc._window.IsDisposed) {
                rc._window.BeginInvoke(new Action(rc._window.Close));
            }
        }

        /// <summary>
        /// The highest position in the allowed list, which is what SetValue may send.
        /// </summary>
        private static string Max(EDSDK.EdsPropertyDesc desc) {
            return (desc.NumElements - 1).ToString();
        }

        public string GetAeMode() { return Max(Program.controller.GetModel().AEModeDesc); }
        public string GetAspect() { return Max(Program.controller.GetModel().AspectDesc); }
        public string GetAv() { return Max(Program.controller.GetModel().AvDesc); }
        public string GetDriveMode() { return Max(Program.controller.GetModel().DriveModeDesc); }
        public string GetExposureCompensation() { return Max(Program.controller.GetModel().ExposureCompensationDesc); }
        public string GetImageQuality() { return Max(Program.controller.GetModel().ImageQualityDesc); }
        public string GetIso() { return Max(Program.controller.GetModel().IsoDesc); }
        public string GetMeteringMode() { return Max(Program.controller.GetModel().MeteringModeDesc); }
        public string GetMovieHfr() { return Max(Program.controller.GetModel().MovieHFRDesc); }
        public string GetMovieQuality() { return Max(Program.controller.GetModel().MovieQualityDesc); }
        public string GetPictureStyle() { return Max(Program.controller.GetModel().PictureStyleDesc); }
        public string GetTv() { return Max(Program.controller.GetModel().TvDesc); }
        public string GetWhiteBalance() { return Max(Program.controller.GetModel().WhiteBalanceDesc); }
        public string GetEvfAf() { return Max(Program.controller.GetModel().EvfAFModeDesc); }
    }
}
