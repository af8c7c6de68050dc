/*
 * Handles a click on the live-view image for white balance and does nothing without live view.
 * Status 1 asks for the mouse cursor; status 2 sends DoClickWBEx with the packed click point. SDK
 * errors go to observers as DEVICE_BUSY or ERROR, and Execute always returns true.
 */
using EDSDKLib;
using System;

namespace CameraControl {

    class ClickWBCommand : Command {
        private uint _status;

        public ClickWBCommand(ref CameraModel model, uint status)
            : base(ref model) {
            _status = status;
        }

        public override bool Execute() {
            if (!_model.isEvfEnable) {
                return true;
            }

            if (_status == 1u) {
                _model.NotifyObservers(new CameraEvent(CameraEvent.Type.MOUSE_CURSOR,
                        (IntPtr)1));
            }
            uint err = EDSDK.EDS_ERR_OK;

            if (_status == 2u) {
                int clickPoint = _model.ClickPoint;
                // The packed click point is passed unchanged as the command parameter.
                err = EDSDK.EdsSendCommand(_model.Camera, EDSDK.CameraCommand_DoClickWBEx, clickPoint);
            }

            if (err != EDSDK.EDS_ERR_OK) {
                if (err == EDSDK.EDS_ERR_DEVICE_BUSY) {
                    CameraEvent e = new CameraEvent(CameraEvent.Type.DEVICE_BUSY, IntPtr.Zero);
                    _model.NotifyObservers(e);
                    return true;
                }
                else {
                    CameraEvent e = new CameraEvent(CameraEvent.Type.ERROR, (IntPtr)err);
                    _model.NotifyObservers(e);
                    return true;
                }
            }
            return true;
        }
    }
}
