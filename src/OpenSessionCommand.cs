/*
 * Opens the SDK session on the model's camera and passes the result code to Notify.
 */
using EDSDKLib;

namespace CameraControl {

    internal class OpenSessionCommand : Command {

        public OpenSessionCommand(ref CameraModel model) : base(ref model) {
        }

        public override bool Execute() {
            return Notify(EDSDK.EdsOpenSession(_model.Camera));
        }
    }
}
