using EDSDKLib;

namespace CameraControl {

    /// <summary>
    /// Starts or ends live view by setting or clearing the PC bit of the output device. Nothing is
    /// sent when the model already shows the wanted state, unless forced.
    /// </summary>
    internal class LiveViewCommand : Command {
        private bool _start;
        private bool _force;

        public LiveViewCommand(ref CameraModel model, bool start, bool force) : base(ref model) {
            _start = start;
            _force = force;
        }

        public override bool Execute() {
            if (!_force && _model.isEvfEnable == _start) {
                return true;
            }
            uint device;
            uint err = EDSDK.EdsGetPropertyData(_model.Camera, EDSDK.PropID_Evf_OutputDevice, 0, out device);
            if (err == EDSDK.EDS_ERR_OK) {
                device = _start ? device | EDSDK.EvfOutputDevice_PC : device & ~EDSDK.EvfOutputDevice_PC;
                err = EDSDK.EdsSetPropertyData(_model.Camera, EDSDK.PropID_Evf_OutputDevice, 0, sizeof(uint), device);
            }
            return Notify(err);
        }
    }
}
