/*
 * Static SDK callbacks that turn property, object and state events into ActionEvents. Each one
 * hands its event, on the thread the SDK calls it from, to the controller held by the GCHandle
 * passed as context. Every handler returns EDS_ERR_OK, whatever the controller does with the
 * event.
 */
using EDSDKLib;
using System;
using System.Runtime.InteropServices;

namespace CameraControl {

    /// <summary>
    /// The SDK's event handlers. The context is the GCHandle of the camera's controller, and each
    /// event goes to it as an action.
    /// </summary>
    public class CameraEventListener {

        private static void Fire(IntPtr context, ActionEvent.Command command, IntPtr arg) {
            // The context must be the IntPtr of a GCHandle that is still allocated and whose
            // target is a CameraController. A freed handle or a different target throws here,
            // inside the SDK callback.
            CameraController controller = (CameraController)GCHandle.FromIntPtr(context).Target;
            controller.ActionPerformed(new ActionEvent(command, arg));
        }

        public static uint HandlePropertyEvent(uint inEvent, uint inPropertyID, uint inParam, IntPtr inContext) {
            if (inEvent == EDSDK.PropertyEvent_PropertyChanged) {
                // The property ID travels in the IntPtr argument, and the controller casts it back
                // to uint, so the ID arrives unchanged.
                Fire(inContext, ActionEvent.Command.GET_PROPERTY, (IntPtr)inPropertyID);
            }
            else if (inEvent == EDSDK.PropertyEvent_PropertyDescChanged) {
                Fire(inContext, ActionEvent.Command.GET_PROPERTYDESC, (IntPtr)inPropertyID);
            }
            return EDSDK.EDS_ERR_OK;
        }

        public static uint HandleObjectEvent(uint inEvent, IntPtr inRef, IntPtr inContext) {
            if (inEvent == EDSDK.ObjectEvent_DirItemRequestTransfer) {
                Fire(inContext, ActionEvent.Command.DOWNLOAD, inRef);
            }
            return EDSDK.EDS_ERR_OK;
        }

        public static uint HandleStateEvent(uint inEvent, uint inParameter, IntPtr inContext) {
            if (inEvent == EDSDK.StateEvent_Shutdown) {
                Fire(inContext, ActionEvent.Command.SHUT_DOWN, IntPtr.Zero);
            }
            return EDSDK.EDS_ERR_OK;
        }
    }
}
