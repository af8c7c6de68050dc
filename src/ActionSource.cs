using System;
using System.Collections.Generic;

namespace CameraControl {

    /// <summary>
    /// Hands the actions raised by a view to the controllers that listen to it.
    /// </summary>
    public class ActionSource {

        private List<CameraController> _listeners = new List<CameraController>();

        public void AddActionListener(ref CameraController listener) {
            _listeners.Add(listener);
        }

        public void FireEvent(ActionEvent.Command command, IntPtr arg) {
            ActionEvent e = new ActionEvent(command, arg);
            foreach (CameraController listener in _listeners.ToArray()) {
                listener.ActionPerformed(e);
            }
        }
    }
}
