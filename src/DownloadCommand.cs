/*
 * Downloads one directory item that the camera offers into a file named by the model, and releases
 * the SDK objects it touches. Each step runs only if the one before returned EDS_ERR_OK, and the
 * first error code, or OK, is what goes to Notify.
 */
using EDSDKLib;
using System;

namespace CameraControl {

    /// <summary>
    /// Saves the picture the camera offers to model.downloadfolder + model.downloadedfileName.
    /// Returns false when the picture could not be saved.
    /// </summary>
    internal class DownloadCommand : Command {
        private IntPtr _directoryItem;

        public DownloadCommand(ref CameraModel model, IntPtr directoryItem) : base(ref model) {
            _directoryItem = directoryItem;
        }

        public override bool Execute() {
            EDSDK.EdsDirectoryItemInfo info;
            IntPtr stream = IntPtr.Zero;
            // The item info supplies the size that EdsDownload transfers.
            uint err = EDSDK.EdsGetDirectoryItemInfo(_directoryItem, out info);
            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsCreateFileStream(_model.downloadfolder + _model.downloadedfileName,
                    EDSDK.EdsFileCreateDisposition.CreateAlways, EDSDK.EdsAccess.ReadWrite, out stream);
            }
            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsDownload(_directoryItem, info.Size, stream);
            }
            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsDownloadComplete(_directoryItem);
            }
            // The stream is released only if it was created, but the directory item is always
            // released, even when an earlier step failed.
            if (stream != IntPtr.Zero) {
                EDSDK.EdsRelease(stream);
            }
            EDSDK.EdsRelease(_directoryItem);
            return Notify(err);
        }
    }
}
