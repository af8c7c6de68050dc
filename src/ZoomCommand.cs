/*
 * Reads the live view zoom, picks the next value and writes it back; a failed read skips the
 * write, and the error of whichever call ran last goes to Notify.
 */
using EDSDKLib;

namespace CameraControl {

    /// <summary>
    /// Fit sets the live view zoom to 1; zoom steps 1, 5, 10 and stays at 10.
    /// </summary>
    internal class ZoomCommand : Command {
        private bool _fit;

        public ZoomCommand(ref CameraModel model, bool fit) : base(ref model) {
            _fit = fit;
        }

        public override bool Execute() {
            uint zoom;
            uint err = EDSDK.EdsGetPropertyData(_model.Camera, EDSDK.PropID_Evf_Zoom, 0, out zoom);
            if (err == EDSDK.EDS_ERR_OK) {
                // Any zoom other than 1, such as 5 or an unexpected 3, becomes 10.
                zoom = _fit ? 1u : (zoom == 1u ? 5u : 10u);
                err = EDSDK.EdsSetPropertyData(_model.Camera, EDSDK.PropID_Evf_Zoom, 0, sizeof(uint), zoom);
            }
            return Notify(err);
        }
    }
}
