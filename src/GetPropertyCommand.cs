using EDSDKLib;
using System;

namespace CameraControl {

    /// <summary>
    /// Reads one setting's value from the camera into the model. Settings the model does not keep
    /// are left alone.
    /// </summary>
    internal class GetPropertyCommand : Command {
        private uint _propertyID;

        public GetPropertyCommand(ref CameraModel model, uint propertyID) : base(ref model) {
            _propertyID = propertyID;
        }

        public override bool Execute() {
            if (Array.IndexOf(CameraModel.PropertyIds, _propertyID) < 0) {
                return true;
            }
            uint value;
            uint err = EDSDK.EdsGetPropertyData(_model.Camera, _propertyID, 0, out value);
            if (err == EDSDK.EDS_ERR_OK) {
                _model.SetPropertyUInt32(_propertyID, value);
            }
            return Notify(err);
        }
    }
}
