using EDSDKLib;

namespace CameraControl {

    /// <summary>
    /// Sends one camera command with its parameter: take a picture, press or release the shutter,
    /// EVF AF on or off, a lens move.
    /// </summary>
    internal class SendCommandCommand : Command {
        private uint _command;
        private int _param;

        public SendCommandCommand(ref CameraModel model, uint command, int param) : base(ref model) {
            _command = command;
            _param = param;
        }

        public override bool Execute() {
            return Notify(EDSDK.EdsSendCommand(_model.Camera, _command, _param));
        }
    }
}
