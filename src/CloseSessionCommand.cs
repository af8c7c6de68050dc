/*
 * Closes the SDK session of the model's camera, reports a failure to observers as an ERROR event,
 * and returns true either way.
 */
using EDSDKLib;

namespace CameraControl {

    internal class CloseSessionCommand : Command {

        public CloseSessionCommand(ref CameraModel model) : base(ref model) {
        }

        public override bool Execute() {

            uint err = EDSDK.EdsCloseSession(_model.Camera);

            if (err != EDSDK.EDS_ERR_OK) {
                CameraEvent e = new CameraEvent(CameraEvent.Type.ERROR, (System.IntPtr)err);
                _model.NotifyObservers(e);
            }

            return true;
        }
    }
}
