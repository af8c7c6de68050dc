using EDSDKLib;
using System;
using System.Windows.Forms;

namespace CameraControl {

    /// <summary>
    /// Shows the camera's temperature status as text, whenever the camera reports a new one.
    /// </summary>
    public class TempStatusLabel : Label, IObserver {

        private static readonly string[] _texts = { "Normal", "Warning", "Overheated" };

        /// <summary>
        /// The text the label showed last.
        /// </summary>
        public static string LabelText { get; private set; }

        private CameraModel _model;

        public TempStatusLabel(CameraModel model) {
            _model = model;
            ShowStatus();
        }

        private void ShowStatus() {
            uint status = _model.TempStatus;
            Text = LabelText = "Temperature: " + (status < _texts.Length ? _texts[status] : status.ToString());
        }

        public void Update(CameraEvent e) {
            if (IsDisposed || e.GetEventType() != CameraEvent.Type.PROPERTY_CHANGED || (uint)e.GetArg().ToInt64() != EDSDK.PropID_TempStatus) {
                return;
            }
            if (InvokeRequired) {
                BeginInvoke(new Action(ShowStatus));
            }
            else {
                ShowStatus();
            }
        }
    }
}
