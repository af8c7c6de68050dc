/*
 * Turns ActionEvent requests into SDK command objects and runs them for one camera, one at a time
 * under a single lock. Set commands and lens moves are found through two lookup tables and
 * everything else through a switch. The chosen command runs once after the switch, while SHUT_DOWN
 * and DOWNLOAD act inside it. Run has to come first, because it opens the session and fills the
 * model with every value and allowed list that later requests read. loadParam has to run before
 * gotoPresetFocus, which otherwise walks an empty step list.
 */
using CameraControl.Properties;
using EDSDKLib;
using System;
using System.Collections.Generic;

namespace CameraControl {

    /// <summary>
    /// Runs what the window, the timers, the SDK events and the hub ask of one camera. Each action
    /// runs its command at once, one at a time.
    /// </summary>
    public class CameraController {

        /// <summary>
        /// Raised only after DownloadCommand.Execute returns true, and it carries the file name
        /// stored in the model at that moment.
        /// </summary>
        public delegate void DownloadedPerformedEventHandler(object sender, DownloadedPerformedEventArgs a);
        public event DownloadedPerformedEventHandler DownloadedPerformed;

        /// <summary>
        /// Maps each SET_ command to the SDK property it writes, and the ActionEvent argument is
        /// the raw value. A new SET_ command needs an entry here, or ActionPerformed builds no
        /// command for it and the request ends silently.
        /// </summary>
        private static readonly Dictionary<ActionEvent.Command, uint> _setProperties = new Dictionary<ActionEvent.Command, uint>() {
            { ActionEvent.Command.SET_AE_MODE, EDSDK.PropID_AEMode },
            { ActionEvent.Command.SET_ASPECT, EDSDK.PropID_Aspect },
            { ActionEvent.Command.SET_AV, EDSDK.PropID_Av },
            { ActionEvent.Command.SET_DRIVE_MODE, EDSDK.PropID_DriveMode },
            { ActionEvent.Command.SET_EXPOSURE_COMPENSATION, EDSDK.PropID_ExposureCompensation },
            { ActionEvent.Command.SET_IMAGEQUALITY, EDSDK.PropID_ImageQuality },
            { ActionEvent.Command.SET_ISO_SPEED, EDSDK.PropID_ISOSpeed },
            { ActionEvent.Command.SET_METERING_MODE, EDSDK.PropID_MeteringMode },
            { ActionEvent.Command.SET_MOVIE_HFR, EDSDK.PropID_MovieHFR },
            { ActionEvent.Command.SET_MOVIEQUALITY, EDSDK.PropID_MovieParam },
            { ActionEvent.Command.SET_PICTURESTYLE, EDSDK.PropID_PictureStyle },
            { ActionEvent.Command.SET_TV, EDSDK.PropID_Tv },
            { ActionEvent.Command.SET_WHITE_BALANCE, EDSDK.PropID_WhiteBalance },
            { ActionEvent.Command.SET_EVF_AFMODE, EDSDK.PropID_Evf_AFMode },
            { ActionEvent.Command.SET_AF_MODE, EDSDK.PropID_AFMode },
        };

        /// <summary>
        /// Maps the six focus commands to the lens drive amounts sent with
        /// CameraCommand_DriveLensEvf.
        /// </summary>
        private static readonly Dictionary<ActionEvent.Command, int> _lensMoves = new Dictionary<ActionEvent.Command, int>() {
            { ActionEvent.Command.FOCUS_NEAR1, EDSDK.EvfDriveLens_Near1 },
            { ActionEvent.Command.FOCUS_NEAR2, EDSDK.EvfDriveLens_Near2 },
            { ActionEvent.Command.FOCUS_NEAR3, EDSDK.EvfDriveLens_Near3 },
            { ActionEvent.Command.FOCUS_FAR1, EDSDK.EvfDriveLens_Far1 },
            { ActionEvent.Command.FOCUS_FAR2, EDSDK.EvfDriveLens_Far2 },
            { ActionEvent.Command.FOCUS_FAR3, EDSDK.EvfDriveLens_Far3 },
        };

        /// <summary>
        /// Held by ActionPerformed, Run and forceStopLiveView, so this controller's SDK calls never
        /// overlap. A C# lock is re-entrant on the same thread, so an action fired on that thread
        /// from inside a running command does not deadlock.
        /// </summary>
        private readonly object _lock = new object();
        private CameraModel _model;
        private int _id;
        /// <summary>
        /// Starts empty, so gotoPresetFocus does nothing until loadParam has filled it.
        /// </summary>
        private string[] _presetFocus = new string[0];

        public bool _gotoPresetOnShot;

        /// <summary>
        /// The property file that readParamAndSet applies to this camera.
        /// </summary>
        public string RcaCanonpropFile { get; private set; }

        public CameraController(ref CameraModel model, int id) {
            _model = model;
            _id = id;
        }

        public CameraModel GetModel() {
            return _model;
        }

        /// <summary>
        /// Loads this camera's settings: its property file, whether a shot goes to the focus preset
        /// first, and the preset's lens steps.
        /// </summary>
        public void loadParam() {
            Settings settings = Settings.Default;
            // The setting is a format string whose {0} takes the camera id. For example, a setting
            // of "cam{0}.txt" with id 2 gives "cam2.txt".
            RcaCanonpropFile = string.Format(settings.PropertyFile, _id);
            _gotoPresetOnShot = settings.GotoPresetOnShot;
            // Steps are split on commas and empty entries are dropped, so
            // "FOCUS_NEAR1,,FOCUS_FAR2," yields two steps. Spaces around a name are kept here and
            // trimmed in gotoPresetFocus.
            _presetFocus = settings.PresetFocus.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Opens the session and reads every setting and its allowed list into the model.
        /// </summary>
        public void Run() {
            lock (_lock) {
                // The session is opened before any property read. Its result is not checked, so
                // the reads below run even when opening failed.
                new OpenSessionCommand(ref _model).Execute();
                // Every listed ID gets both a value read and a list read. For IDs such as the
                // battery level the model keeps no list, so the desc read only produces a
                // notification.
                foreach (uint id in CameraModel.PropertyIds) {
                    new GetPropertyCommand(ref _model, id).Execute();
                    new GetPropertyDescCommand(ref _model, id).Execute();
                }
            }
        }

        public void startLiveView() {
            ActionPerformed(new ActionEvent(ActionEvent.Command.START_EVF, IntPtr.Zero));
        }

        /// <summary>
        /// Ends live view whatever the model believes of it.
        /// </summary>
        public void forceStopLiveView() {
            lock (_lock) {
                // Built directly rather than through ActionPerformed, because no ActionEvent
                // command passes true as the third argument. It still takes the same lock.
                new LiveViewCommand(ref _model, false, true).Execute();
            }
        }

        /// <summary>
        /// Sends the preset's lens steps in order.
        /// </summary>
        public void gotoPresetFocus() {
            foreach (string step in _presetFocus) {
                // Enum.Parse here is case-sensitive and throws ArgumentException for a name that
                // is not an ActionEvent.Command member, which stops the remaining steps. Any
                // command name is accepted, not only focus moves.
                ActionEvent.Command command = (ActionEvent.Command)Enum.Parse(typeof(ActionEvent.Command), step.Trim());
                // Each step takes and releases the lock on its own, so another request can run
                // between two steps.
                ActionPerformed(new ActionEvent(command, IntPtr.Zero));
            }
        }

        /// <summary>
        /// Handles one request under the lock. The two tables are tried first, then the switch, and
        /// whatever command ends up chosen runs once at the end. A request that matches none of
        /// these builds nothing and returns without error.
        /// </summary>
        public void ActionPerformed(ActionEvent e) {
            lock (_lock) {
                ActionEvent.Command type = e.GetCommand();
                // Property values and IDs fit in a uint. For an SDK reference only the low 32 bits
                // would survive this cast, which is why the DOWNLOAD case passes e.GetArg()
                // itself.
                uint arg = (uint)e.GetArg().ToInt64();
                uint propertyID;
                int lensMove;
                Command command = null;

                // SET_ commands have no case in the switch, so the command built here is never
                // replaced. Lens moves likewise pass through the switch untouched.
                if (_setProperties.TryGetValue(type, out propertyID)) {
                    command = new SetPropertyCommand(ref _model, propertyID, arg);
                }
                else if (_lensMoves.TryGetValue(type, out lensMove)) {
                    // The lens amount from the table is the command parameter, and the ActionEvent
                    // argument is ignored for focus moves.
                    command = new SendCommandCommand(ref _model, EDSDK.CameraCommand_DriveLensEvf, lensMove);
                }
                switch (type) {
                    case ActionEvent.Command.TAKE_PICTURE:
                        command = new SendCommandCommand(ref _model, EDSDK.CameraCommand_TakePicture, 0);
                        break;
                    case ActionEvent.Command.PRESS_COMPLETELY:
                        command = new SendCommandCommand(ref _model, EDSDK.CameraCommand_PressShutterButton, EDSDK.ShutterButton_Completely);
                        break;
                    case ActionEvent.Command.PRESS_HALFWAY:
                        command = new SendCommandCommand(ref _model, EDSDK.CameraCommand_PressShutterButton, EDSDK.ShutterButton_Halfway);
                        break;
                    case ActionEvent.Command.PRESS_OFF:
                        command = new SendCommandCommand(ref _model, EDSDK.CameraCommand_PressShutterButton, EDSDK.ShutterButton_OFF);
                        break;
                    case ActionEvent.Command.EVF_AF_ON:
                        command = new SendCommandCommand(ref _model, EDSDK.CameraCommand_DoEvfAf, 1);
                        break;
                    case ActionEvent.Command.EVF_AF_OFF:
                        command = new SendCommandCommand(ref _model, EDSDK.CameraCommand_DoEvfAf, 0);
                        break;
                    case ActionEvent.Command.START_EVF:
                    case ActionEvent.Command.END_EVF:
                        // One case serves both commands: the second argument is true only for
                        // START_EVF, and the third is false, unlike the true used by
                        // forceStopLiveView.
                        command = new LiveViewCommand(ref _model, type == ActionEvent.Command.START_EVF, false);
                        break;
                    case ActionEvent.Command.ZOOM_FIT:
                    case ActionEvent.Command.ZOOM_ZOOM:
                        command = new ZoomCommand(ref _model, type == ActionEvent.Command.ZOOM_FIT);
                        break;
                    case ActionEvent.Command.POSITION_LEFT:
                        // Each position command moves one PositionCommand.Step on one axis, with
                        // negative steps going left or up. PositionCommand clamps the result at 0.
                        command = new PositionCommand(ref _model, -PositionCommand.Step, 0);
                        break;
                    case ActionEvent.Command.POSITION_RIGHT:
                        command = new PositionCommand(ref _model, PositionCommand.Step, 0);
                        break;
                    case ActionEvent.Command.POSITION_UP:
                        command = new PositionCommand(ref _model, 0, -PositionCommand.Step);
                        break;
                    case ActionEvent.Command.POSITION_DOWN:
                        command = new PositionCommand(ref _model, 0, PositionCommand.Step);
                        break;
                    case ActionEvent.Command.CLICK_AF:
                        command = new ClickAFCommand(ref _model, arg);
                        break;
                    case ActionEvent.Command.CLICK_WB:
                        command = new ClickWBCommand(ref _model, arg);
                        break;
                    case ActionEvent.Command.GET_PROPERTY:
                        // Here the argument is a property ID, as sent by the property event
                        // handler, not a property value.
                        command = new GetPropertyCommand(ref _model, arg);
                        break;
                    case ActionEvent.Command.GET_PROPERTYDESC:
                        command = new GetPropertyDescCommand(ref _model, arg);
                        break;
                    case ActionEvent.Command.CLOSING:
                        command = new CloseSessionCommand(ref _model);
                        break;
                    case ActionEvent.Command.SHUT_DOWN:
                        // No SDK command runs for SHUT_DOWN. The model's observers are told, and
                        // command stays null, so nothing runs after the switch.
                        _model.NotifyObservers(new CameraEvent(CameraEvent.Type.SHUT_DOWN, IntPtr.Zero));
                        break;
                    case ActionEvent.Command.DOWNLOAD:
                        // DOWNLOAD runs inside the switch because its bool result decides whether
                        // the event fires. The event handlers are called while the lock is still
                        // held.
                        if (new DownloadCommand(ref _model, e.GetArg()).Execute() && DownloadedPerformed != null) {
                            DownloadedPerformed(this, new DownloadedPerformedEventArgs(_model.downloadedfileName));
                        }
                        break;
                }
                if (command != null) {
                    command.Execute();
                }
            }
        }
    }
}
