namespace CameraControl {

    /// <summary>
    /// A view of the camera model. Update may be called on any thread.
    /// </summary>
    public interface IObserver {
        void Update(CameraEvent e);
    }
}
