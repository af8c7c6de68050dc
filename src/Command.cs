using EDSDKLib;
using System;

namespace CameraControl {

    /// <summary>
    /// One camera operation on the model's camera, run by the controller.
    /// </summary>
    public abstract class Command {
        protected CameraModel _model;

        public Command(ref CameraModel model) {
            _model = model;
        }

        public abstract bool Execute();

        /// <summary>
        /// Tells the observers of a failed SDK call: DEVICE_BUSY for a busy camera, otherwise an
        /// ERROR carrying the code. Returns true when err is OK.
        /// </summary>
        protected bool Notify(uint err) {
            if (err == EDSDK.EDS_ERR_DEVICE_BUSY) {
                _model.NotifyObservers(new CameraEvent(CameraEvent.Type.DEVICE_BUSY, IntPtr.Zero));
            }
            else if (err != EDSDK.EDS_ERR_OK) {
                _model.NotifyObservers(new CameraEvent(CameraEvent.Type.ERROR, (IntPtr)err));
            }
            return err == EDSDK.EDS_ERR_OK;
        }
    }
}
