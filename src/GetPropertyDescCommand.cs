using EDSDKLib;

namespace CameraControl {

    /// <summary>
    /// Reads the list of values the camera allows for one setting into the model.
    /// </summary>
    internal class GetPropertyDescCommand : Command {
        private uint _propertyID;

        public GetPropertyDescCommand(ref CameraModel model, uint propertyID) : base(ref model) {
            _propertyID = propertyID;
        }

        public override bool Execute() {
            EDSDK.EdsPropertyDesc desc;
            uint err = EDSDK.EdsGetPropertyDesc(_model.Camera, _propertyID, out desc);
            if (err == EDSDK.EDS_ERR_OK) {
                _model.SetPropertyDesc(_propertyID, desc);
            }
            return Notify(err);
        }
    }
}
