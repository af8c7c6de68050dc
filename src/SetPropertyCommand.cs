using EDSDKLib;

namespace CameraControl {

    /// <summary>
    /// Writes one setting to the camera. The model follows when the camera reports the change.
    /// </summary>
    internal class SetPropertyCommand : Command {
        private uint _propertyID;
        private uint _value;

        public SetPropertyCommand(ref CameraModel model, uint propertyID, uint value) : base(ref model) {
            _propertyID = propertyID;
            _value = value;
        }

        public override bool Execute() {
            return Notify(EDSDK.EdsSetPropertyData(_model.Camera, _propertyID, 0, sizeof(uint), _value));
        }
    }
}
