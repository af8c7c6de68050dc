/*
 * Holds one camera's SDK reference, its last reported property values and allowed-value lists, and
 * its download settings, and broadcasts every change to registered observers. Commands write into
 * it through SetPropertyUInt32 and SetPropertyDesc. Each stores by property ID and then notifies
 * with that ID, so observers read the new value back from the public fields. Observers run on
 * whichever thread made the change.
 */
using EDSDKLib;
using System;
using System.Collections.Generic;

namespace CameraControl {

    /// <summary>
    /// What the program knows of one camera: its SDK reference, its settings and their allowed
    /// lists as the camera last reported them, and where the next picture is saved. Every change is
    /// handed to the observers.
    /// </summary>
    public class CameraModel {

        /// <summary>
        /// Guarded by locking the list itself, because Add and NotifyObservers can be called from
        /// different threads.
        /// </summary>
        private List<IObserver> _observers = new List<IObserver>();

        public IntPtr Camera { get; private set; }

        /// <summary>
        /// DownloadCommand joins downloadfolder and downloadedfileName by plain concatenation, so
        /// the folder string has to end with its own path separator for the file to land inside it.
        /// </summary>
        public string downloadfolder;
        public string downloadedfileName;
        public bool closeAfterDownload;
        public Dictionary<uint, uint> _proprieta;
        public bool isEvfEnable;
        public int ClickPoint;

        /// <summary>
        /// Raw SDK values written by SetPropertyUInt32. Like any uint field, they are 0 until the
        /// first read stores a value.
        /// </summary>
        public uint AEMode, Aspect, Av, DriveMode, ExposureCompensation, ImageQuality, Iso, MeteringMode,
            MovieHFR, MovieQuality, PictureStyle, Tv, WhiteBalance, EvfAFMode, AFMode;
        public uint BatteryLevel, AvailableShot, TempStatus;

        /// <summary>
        /// Allowed-value lists written by SetPropertyDesc. They keep their default value until the
        /// first desc read for their property.
        /// </summary>
        public EDSDK.EdsPropertyDesc AEModeDesc, AspectDesc, AvDesc, DriveModeDesc, ExposureCompensationDesc,
            ImageQualityDesc, IsoDesc, MeteringModeDesc, MovieHFRDesc, MovieQualityDesc, PictureStyleDesc,
            TvDesc, WhiteBalanceDesc, EvfAFModeDesc;

        /// <summary>
        /// The settings whose value and allowed list the model keeps.
        /// </summary>
        public static readonly uint[] PropertyIds = {
            EDSDK.PropID_AEMode, EDSDK.PropID_Aspect, EDSDK.PropID_Av, EDSDK.PropID_DriveMode,
            EDSDK.PropID_ExposureCompensation, EDSDK.PropID_ImageQuality, EDSDK.PropID_ISOSpeed,
            EDSDK.PropID_MeteringMode, EDSDK.PropID_MovieHFR, EDSDK.PropID_MovieParam, EDSDK.PropID_PictureStyle,
            EDSDK.PropID_Tv, EDSDK.PropID_WhiteBalance, EDSDK.PropID_Evf_AFMode, EDSDK.PropID_AFMode,
            EDSDK.PropID_BatteryLevel, EDSDK.PropID_AvailableShots, EDSDK.PropID_TempStatus, EDSDK.PropID_Evf_OutputDevice
        };

        public CameraModel(IntPtr camera) {
            Camera = camera;
        }

        public void Add(ref IObserver observer) {
            lock (_observers) {
                _observers.Add(observer);
            }
        }

        public void NotifyObservers(CameraEvent e) {
            IObserver[] observers;
            lock (_observers) {
                // The list is copied under the lock and the observers are called outside it. An
                // observer that calls Add, or one that is slow, therefore neither holds the lock
                // nor disturbs the loop.
                observers = _observers.ToArray();
            }
            foreach (IObserver observer in observers) {
                observer.Update(e);
            }
        }

        /// <summary>
        /// Stores a raw value under its property ID. An ID not listed is not stored, but observers
        /// are still notified of it.
        /// </summary>
        public void SetPropertyUInt32(uint propertyID, uint value) {
            switch (propertyID) {
                case EDSDK.PropID_AEMode: AEMode = value; break;
                case EDSDK.PropID_Aspect: Aspect = value; break;
                case EDSDK.PropID_Av: Av = value; break;
                case EDSDK.PropID_DriveMode: DriveMode = value; break;
                case EDSDK.PropID_ExposureCompensation: ExposureCompensation = value; break;
                case EDSDK.PropID_ImageQuality: ImageQuality = value; break;
                case EDSDK.PropID_ISOSpeed: Iso = value; break;
                case EDSDK.PropID_MeteringMode: MeteringMode = value; break;
                case EDSDK.PropID_MovieHFR: MovieHFR = value; break;
                case EDSDK.PropID_MovieParam: MovieQuality = value; break;
                case EDSDK.PropID_PictureStyle: PictureStyle = value; break;
                case EDSDK.PropID_Tv: Tv = value; break;
                case EDSDK.PropID_WhiteBalance: WhiteBalance = value; break;
                case EDSDK.PropID_Evf_AFMode: EvfAFMode = value; break;
                case EDSDK.PropID_AFMode: AFMode = value; break;
                case EDSDK.PropID_BatteryLevel: BatteryLevel = value; break;
                case EDSDK.PropID_AvailableShots: AvailableShot = value; break;
                case EDSDK.PropID_TempStatus: TempStatus = value; break;
                // Only the PC bit of the output-device value counts, so a value that has the PC
                // bit set together with other output bits still gives true.
                case EDSDK.PropID_Evf_OutputDevice: isEvfEnable = (value & EDSDK.EvfOutputDevice_PC) != 0; break;
            }
            // Notification comes after the store, so an observer that reads the field sees the new
            // value.
            NotifyObservers(new CameraEvent(CameraEvent.Type.PROPERTY_CHANGED, (IntPtr)propertyID));
        }

        /// <summary>
        /// AF mode and the status IDs have no desc field, so their lists are not kept, although
        /// observers are still notified.
        /// </summary>
        public void SetPropertyDesc(uint propertyID, EDSDK.EdsPropertyDesc desc) {
            switch (propertyID) {
                case EDSDK.PropID_AEMode: AEModeDesc = desc; break;
                case EDSDK.PropID_Aspect: AspectDesc = desc; break;
                case EDSDK.PropID_Av: AvDesc = desc; break;
                case EDSDK.PropID_DriveMode: DriveModeDesc = desc; break;
                case EDSDK.PropID_ExposureCompensation: ExposureCompensationDesc = desc; break;
                case EDSDK.PropID_ImageQuality: ImageQualityDesc = desc; break;
                case EDSDK.PropID_ISOSpeed: IsoDesc = desc; break;
                case EDSDK.PropID_MeteringMode: MeteringModeDesc = desc; break;
                case EDSDK.PropID_MovieHFR: MovieHFRDesc = desc; break;
                case EDSDK.PropID_MovieParam: MovieQualityDesc = desc; break;
                case EDSDK.PropID_PictureStyle: PictureStyleDesc = desc; break;
                case EDSDK.PropID_Tv: TvDesc = desc; break;
                case EDSDK.PropID_WhiteBalance: WhiteBalanceDesc = desc; break;
                case EDSDK.PropID_Evf_AFMode: EvfAFModeDesc = desc; break;
            }
            NotifyObservers(new CameraEvent(CameraEvent.Type.PROPERTY_DESC_CHANGED, (IntPtr)propertyID));
        }
    }
}
