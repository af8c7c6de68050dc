/*
 * Shifts the live view zoom position by a fixed offset: it reads the current point, adds the
 * offsets, clamps each axis at 0 and writes the point back. For example, a move of -128 from x =
 * 64 gives -64, which is clamped to 0. No upper bound is applied here.
 */
using EDSDKLib;
using System;
using System.Runtime.InteropServices;

namespace CameraControl {

    /// <summary>
    /// Moves the zoomed live view area by a fixed step, never below 0.
    /// </summary>
    internal class PositionCommand : Command {
        public const int Step = 128;
        private int _dx, _dy;

        public PositionCommand(ref CameraModel model, int dx, int dy) : base(ref model) {
            _dx = dx;
            _dy = dy;
        }

        public override bool Execute() {
            EDSDK.EdsPoint point;
            uint err = EDSDK.EdsGetPropertyData(_model.Camera, EDSDK.PropID_Evf_ZoomPosition, 0, out point);
            if (err == EDSDK.EDS_ERR_OK) {
                point.x = Math.Max(0, point.x + _dx);
                point.y = Math.Max(0, point.y + _dy);
                err = EDSDK.EdsSetPropertyData(_model.Camera, EDSDK.PropID_Evf_ZoomPosition, 0, Marshal.SizeOf(point), point);
            }
            return Notify(err);
        }
    }
}
