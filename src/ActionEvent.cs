/*
 * Carries one command and one pointer-sized argument from the window, the SDK callbacks and the
 * hub to CameraController.ActionPerformed. Depending on the command, the argument holds a raw
 * property value, a property ID or an SDK object reference, and the receiver decides how to read
 * it.
 */
using System;

namespace CameraControl {

    /// <summary>
    /// A request to the controller: what to do and one argument (a property value, a status or an
    /// SDK reference).
    /// </summary>
    public class ActionEvent {

        /// <summary>
        /// CameraController.gotoPresetFocus parses member names from the PresetFocus setting with
        /// Enum.Parse, so renaming a focus member breaks saved presets.
        /// </summary>
        public enum Command {
            TAKE_PICTURE,
            PRESS_COMPLETELY,
            PRESS_HALFWAY,
            PRESS_OFF,
            DOWNLOAD,
            GET_PROPERTY,
            GET_PROPERTYDESC,
            SHUT_DOWN,
            CLOSING,
            START_EVF,
            END_EVF,
            EVF_AF_ON,
            EVF_AF_OFF,
            FOCUS_NEAR1,
            FOCUS_NEAR2,
            FOCUS_NEAR3,
            FOCUS_FAR1,
            FOCUS_FAR2,
            FOCUS_FAR3,
            ZOOM_FIT,
            ZOOM_ZOOM,
            POSITION_LEFT,
            POSITION_RIGHT,
            POSITION_UP,
            POSITION_DOWN,
            CLICK_AF,
            CLICK_WB,
            SET_AE_MODE,
            SET_ASPECT,
            SET_AV,
            SET_DRIVE_MODE,
            SET_EXPOSURE_COMPENSATION,
            SET_IMAGEQUALITY,
            SET_ISO_SPEED,
            SET_METERING_MODE,
            SET_MOVIE_HFR,
            SET_MOVIEQUALITY,
            SET_PICTURESTYLE,
            SET_TV,
            SET_WHITE_BALANCE,
            SET_EVF_AFMODE,
            SET_AF_MODE,
        }

        private Command _command;
        /// <summary>
        /// For set and property commands, the controller reads this back with a cast to uint, so
        /// only the low 32 bits of the value are used.
        /// </summary>
        private IntPtr _arg;

        public ActionEvent(Command command, IntPtr arg) {
            _command = command;
            _arg = arg;
        }

        public Command GetCommand() {
            return _command;
        }

        public IntPtr GetArg() {
            return _arg;
        }
    }
}
