/*
 * Handles a click on the live-view image for autofocus and does nothing unless live view is on.
 * Status 1 asks observers to show the mouse cursor; status 2 moves the focus frame to the model's
 * click point. SDK errors go to observers as DEVICE_BUSY or ERROR, and Execute always returns
 * true.
 */
using EDSDKLib;
using System;

namespace CameraControl {
    class ClickAFCommand : Command {
        private uint _status;

        public ClickAFCommand(ref CameraModel model, uint status)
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
                // ClickPoint packs x in the high 16 bits and y in the low 16: 0x00640032 gives
                // width 100, height 50.
                int clickPoint = _model.ClickPoint;
                EDSDK.EdsSize EvfPoint;
                EvfPoint.width = clickPoint >> 16;
                EvfPoint.height = clickPoint & 0x0000FFFF;

                err = EDSDK.EdsSetFramePoint(_model.Camera, EvfPoint, true);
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
