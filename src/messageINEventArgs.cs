using System;

namespace CameraControl {

    /// <summary>
    /// Comunicazione is one command line received by the window.
    /// </summary>
    public class messageINEventArgs : EventArgs {
        public string Comunicazione { get; private set; }

        public messageINEventArgs(string comunicazione) {
            Comunicazione = comunicazione;
        }
    }
}
