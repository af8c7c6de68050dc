/*
 * Builds a small prompt whose two buttons return OK or Cancel to the ShowDialog caller; Enter and
 * Escape press them through AcceptButton and CancelButton.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CameraControl {

    /// <summary>
    /// Tells that fewer cameras are connected than configured. OK stops, Cancel goes on in
    /// emulation.
    /// </summary>
    public class noconnectedform : Form {

        public Label label1;

        public noconnectedform() {
            ClientSize = new Size(420, 100);
            label1 = new Label();
            label1.SetBounds(10, 10, 400, 40);
            Button ok = new Button();
            ok.Text = "OK";
            // A click closes the modal dialog with this result, so no click handler is needed.
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(230, 60, 85, 28);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(325, 60, 85, 28);
            Controls.AddRange(new Control[] { label1, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
