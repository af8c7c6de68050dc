using System;

namespace CameraControl {

    /// <summary>
    /// What the model tells its observers: the kind of event and one argument (a property id, an
    /// error code or a status).
    /// </summary>
    public class CameraEvent {

        public enum Type {
            PROPERTY_CHANGED,
            PROPERTY_DESC_CHANGED,
            SHUT_DOWN,
            DEVICE_BUSY,
            ERROR,
            MOUSE_CURSOR,
        }

        private Type _type;
        private IntPtr _arg;

        public CameraEvent(Type type, IntPtr arg) {
            _type = type;
            _arg = arg;
        }

        public Type GetEventType() {
            return _type;
        }

        public IntPtr GetArg() {
            return _arg;
        }
    }
}
