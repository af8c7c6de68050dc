using System;

namespace CameraControl {

    /// <summary>
    /// Comunicazione is the file name of the picture just saved.
    /// </summary>
    public class DownloadedPerformedEventArgs : EventArgs {
        public string Comunicazione { get; private set; }

        public DownloadedPerformedEventArgs(string comunicazione) {
            Comunicazione = comunicazione;
        }
    }
}
