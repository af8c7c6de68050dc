// Stand-in for the camera maker's SDK, a device library that can't be had here. It is written from
// the calls that CameraControl makes and holds only those members. Its cameras are simulated: each
// keeps a table of settings, opens and closes a session, draws a JPEG for every picture it takes
// and offers it for download, and prints one line to stdout for every change it makes.
// EDSDK_STANDIN_CAMERAS (read at EdsInitializeSDK, 1 when unset) says how many cameras there are.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace EDSDKLib {

    public class EDSDK {

        public const uint EDS_ERR_OK = 0x00000000;
        public const uint EDS_ERR_FILE_OPEN_ERROR = 0x00000023;
        public const uint EDS_ERR_PROPERTIES_UNAVAILABLE = 0x00000050;
        public const uint EDS_ERR_INVALID_PARAMETER = 0x00000060;
        public const uint EDS_ERR_INVALID_HANDLE = 0x00000061;
        public const uint EDS_ERR_DEVICE_NOT_FOUND = 0x00000080;
        public const uint EDS_ERR_DEVICE_BUSY = 0x00000081;
        public const uint EDS_ERR_SESSION_NOT_OPEN = 0x00002003;

        public const uint PropID_ImageQuality = 0x00000100;
        public const uint PropID_WhiteBalance = 0x00000106;
        public const uint PropID_PictureStyle = 0x00000114;
        public const uint PropID_AEMode = 0x00000400;
        public const uint PropID_DriveMode = 0x00000401;
        public const uint PropID_ISOSpeed = 0x00000402;
        public const uint PropID_MeteringMode = 0x00000403;
        public const uint PropID_AFMode = 0x00000404;
        public const uint PropID_Av = 0x00000405;
        public const uint PropID_Tv = 0x00000406;
        public const uint PropID_ExposureCompensation = 0x00000407;
        public const uint PropID_AvailableShots = 0x0000040A;
        public const uint PropID_Bracket = 0x0000040B;
        public const uint PropID_AEModeSelect = 0x0000040C;
        public const uint PropID_BatteryLevel = 0x0000040D;
        public const uint PropID_TempStatus = 0x0000040E;
        public const uint PropID_Evf_OutputDevice = 0x00000500;
        public const uint PropID_Evf_Zoom = 0x00000501;
        public const uint PropID_Evf_ZoomPosition = 0x00000502;
        public const uint PropID_Evf_AFMode = 0x0000050E;
        public const uint PropID_MovieParam = 0x01000423;
        public const uint PropID_Aspect = 0x01000431;
        public const uint PropID_MovieHFR = 0x0100045D;

        public const uint EvfOutputDevice_PC = 2;

        public const uint CameraCommand_TakePicture = 0x00000000;
        public const uint CameraCommand_PressShutterButton = 0x00000004;
        public const uint CameraCommand_DriveLensEvf = 0x00000103;
        public const uint CameraCommand_DoClickWBEx = 0x00000104;
        public const uint CameraCommand_DoEvfAf = 0x00000102;

        public const int ShutterButton_OFF = 0x00000000;
        public const int ShutterButton_Halfway = 0x00000001;
        public const int ShutterButton_Completely = 0x00000003;

        public const int EvfDriveLens_Near1 = 0x00000001;
        public const int EvfDriveLens_Near2 = 0x00000002;
        public const int EvfDriveLens_Near3 = 0x00000003;
        public const int EvfDriveLens_Far1 = 0x00008001;
        public const int EvfDriveLens_Far2 = 0x00008002;
        public const int EvfDriveLens_Far3 = 0x00008003;

        public const uint PropertyEvent_All = 0x00000100;
        public const uint PropertyEvent_PropertyChanged = 0x00000101;
        public const uint PropertyEvent_PropertyDescChanged = 0x00000102;
        public const uint ObjectEvent_All = 0x00000200;
        public const uint ObjectEvent_DirItemRequestTransfer = 0x00000208;
        public const uint StateEvent_All = 0x00000300;
        public const uint StateEvent_Shutdown = 0x00000301;

        public delegate uint EdsPropertyEventHandler(uint inEvent, uint inPropertyID, uint inParam, IntPtr inContext);
        public delegate uint EdsObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);
        public delegate uint EdsStateEventHandler(uint inEvent, uint inParameter, IntPtr inContext);

        public enum EdsFileCreateDisposition { CreateAlways = 1 }
        public enum EdsAccess { ReadWrite = 2 }

        public struct EdsDeviceInfo {
            public string szDeviceDescription;
            public uint reserved;
        }

        public struct EdsPropertyDesc {
            public int NumElements;
            public int[] PropDesc;
        }

        public struct EdsPoint {
            public int x;
            public int y;
        }

        public struct EdsSize {
            public int width;
            public int height;
        }

        public struct EdsDirectoryItemInfo {
            public ulong Size;
            public string szFileName;
        }

        #region simulated objects

        private class Ref {
            public int count = 1;
        }

        private class CameraList : Ref {
        }

        private class Picture : Ref {
            public byte[] data;
            public string name;
        }

        private class Stream : Ref {
            public FileStream file;
        }

        private class Camera : Ref {
            public int index;
            public bool open;
            public bool shutterHeld;
            public int halfPresses;
            public int pictures;
            public Timer burst;
            public EdsPoint framePoint;
            public int clickWB;
            public EdsPoint zoomPosition;
            public EdsPropertyEventHandler propertyHandler;
            public EdsObjectEventHandler objectHandler;
            public IntPtr propertyContext, objectContext;
            public Dictionary<uint, uint> values = new Dictionary<uint, uint>();
            public Dictionary<uint, int[]> allowed = new Dictionary<uint, int[]>();

            public Camera(int index) {
                this.index = index;
                Add(PropID_AEMode, 3, 0, 1, 2, 3);
                Add(PropID_AEModeSelect, 3, 0, 1, 2, 3);
                Add(PropID_DriveMode, 1, 0, 1, 4);
                Add(PropID_ISOSpeed, 72, 0, 72, 80, 88, 96, 104);
                Add(PropID_MeteringMode, 3, 1, 3, 4, 5);
                Add(PropID_AFMode, 0, 0, 1, 2, 3);
                Add(PropID_Av, 40, 32, 40, 48, 56);
                Add(PropID_Tv, 96, 88, 96, 104);
                Add(PropID_ExposureCompensation, 0, 0, 3, 5, 253, 251);
                Add(PropID_ImageQuality, 1310479, 1113871, 1310479, 1244943);
                Add(PropID_WhiteBalance, 0, 0, 1, 2, 3);
                Add(PropID_PictureStyle, 129, 129, 130, 131);
                Add(PropID_Evf_AFMode, 1, 0, 1, 2);
                Add(PropID_Aspect, 0, 0, 1, 2, 7);
                Add(PropID_MovieHFR, 0, 0, 1);
                Add(PropID_MovieParam, 512, 512, 768);
                Add(PropID_Evf_Zoom, 1, 1, 5, 10);
                values[PropID_AvailableShots] = 999;
                values[PropID_Bracket] = 0;
                values[PropID_BatteryLevel] = 80;
                values[PropID_TempStatus] = 0;
                values[PropID_Evf_OutputDevice] = 1;
            }

            private void Add(uint id, uint start, params int[] list) {
                values[id] = start;
                allowed[id] = list;
            }
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<IntPtr, Ref> handles = new Dictionary<IntPtr, Ref>();
        private static readonly Dictionary<Ref, IntPtr> handleOf = new Dictionary<Ref, IntPtr>();
        private static long nextHandle = 0x1000;
        private static List<Camera> cameras = new List<Camera>();
        private static readonly BlockingCollection<Action> events = new BlockingCollection<Action>();

        static EDSDK() {
            // The handlers are called on a thread of the SDK's own, in the order the events happen.
            Thread dispatcher = new Thread(() => {
                foreach (Action a in events.GetConsumingEnumerable()) {
                    a();
                }
            });
            dispatcher.IsBackground = true;
            dispatcher.Start();
        }

        private static IntPtr Register(Ref o) {
            IntPtr h;
            if (handleOf.TryGetValue(o, out h)) {
                o.count++;
                return h;
            }
            h = (IntPtr)(nextHandle++);
            o.count = 1;
            handles[h] = o;
            handleOf[o] = h;
            return h;
        }

        private static T Get<T>(IntPtr h) where T : Ref {
            Ref o;
            handles.TryGetValue(h, out o);
            return o as T;
        }

        private static uint OpenCamera(IntPtr h, out Camera cam) {
            cam = Get<Camera>(h);
            if (cam == null) {
                return EDS_ERR_INVALID_HANDLE;
            }
            return cam.open ? EDS_ERR_OK : EDS_ERR_SESSION_NOT_OPEN;
        }

        private static void Print(Camera cam, string text) {
            Console.WriteLine("[camera " + cam.index + "] " + text);
        }

        private static string Name(uint id) {
            foreach (System.Reflection.FieldInfo f in typeof(EDSDK).GetFields()) {
                if (f.Name.StartsWith("PropID_") && (uint)f.GetValue(null) == id) {
                    return f.Name.Substring(7);
                }
            }
            return "0x" + id.ToString("X8");
        }

        private static void PropertyChanged(Camera cam, uint id) {
            EdsPropertyEventHandler handler = cam.propertyHandler;
            IntPtr context = cam.propertyContext;
            if (handler != null) {
                events.Add(() => handler(PropertyEvent_PropertyChanged, id, 0, context));
            }
        }

        private static void Store(Camera cam, uint id, uint value) {
            cam.values[id] = value;
            Print(cam, Name(id) + " = " + (int)value);
            PropertyChanged(cam, id);
        }

        /// <summary>
        /// Draws the picture, keeps it as a directory item and offers it for transfer.
        /// </summary>
        private static void Shoot(Camera cam) {
            cam.pictures++;
            byte[] data;
            using (Bitmap bmp = new Bitmap(640, 480))
            using (Graphics gr = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 24)) {
                gr.Clear(Color.SteelBlue);
                gr.DrawString("Stand-in camera " + cam.index + "\npicture " + cam.pictures + "\nTv " + cam.values[PropID_Tv]
                    + " Av " + cam.values[PropID_Av] + " ISO " + cam.values[PropID_ISOSpeed], font, Brushes.White, 20, 20);
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Jpeg);
                data = ms.ToArray();
            }
            Picture pic = new Picture();
            pic.data = data;
            pic.name = "IMG_" + cam.pictures.ToString("0000") + ".JPG";
            IntPtr h = Register(pic);
            Print(cam, "picture " + cam.pictures + " taken");
            EdsObjectEventHandler handler = cam.objectHandler;
            IntPtr context = cam.objectContext;
            if (handler != null) {
                events.Add(() => handler(ObjectEvent_DirItemRequestTransfer, h, context));
            }
        }

        #endregion

        public static uint EdsInitializeSDK() {
            lock (sync) {
                string env = Environment.GetEnvironmentVariable("EDSDK_STANDIN_CAMERAS");
                int count = string.IsNullOrEmpty(env) ? 1 : int.Parse(env);
                cameras = new List<Camera>();
                for (int i = 0; i < count; i++) {
                    cameras.Add(new Camera(i));
                }
                return EDS_ERR_OK;
            }
        }

        public static uint EdsTerminateSDK() {
            lock (sync) {
                foreach (Camera cam in cameras) {
                    if (cam.burst != null) {
                        cam.burst.Dispose();
                    }
                }
                cameras = new List<Camera>();
                handles.Clear();
                handleOf.Clear();
                return EDS_ERR_OK;
            }
        }

        public static uint EdsGetCameraList(out IntPtr outCameraListRef) {
            lock (sync) {
                outCameraListRef = Register(new CameraList());
                return EDS_ERR_OK;
            }
        }

        public static uint EdsGetChildCount(IntPtr inRef, out int outCount) {
            lock (sync) {
                outCount = cameras.Count;
                return Get<CameraList>(inRef) == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
            }
        }

        public static uint EdsGetChildAtIndex(IntPtr inRef, int inIndex, out IntPtr outRef) {
            lock (sync) {
                outRef = IntPtr.Zero;
                if (Get<CameraList>(inRef) == null) {
                    return EDS_ERR_INVALID_HANDLE;
                }
                if (inIndex < 0 || inIndex >= cameras.Count) {
                    return EDS_ERR_DEVICE_NOT_FOUND;
                }
                outRef = Register(cameras[inIndex]);
                return EDS_ERR_OK;
            }
        }

        public static uint EdsGetDeviceInfo(IntPtr inCameraRef, out EdsDeviceInfo outDeviceInfo) {
            lock (sync) {
                outDeviceInfo = new EdsDeviceInfo();
                Camera cam = Get<Camera>(inCameraRef);
                if (cam == null) {
                    return EDS_ERR_INVALID_HANDLE;
                }
                outDeviceInfo.szDeviceDescription = "Stand-in camera " + cam.index;
                return EDS_ERR_OK;
            }
        }

        public static uint EdsRelease(IntPtr inRef) {
            lock (sync) {
                Ref o;
                if (!handles.TryGetValue(inRef, out o)) {
                    return EDS_ERR_INVALID_HANDLE;
                }
                if (--o.count == 0) {
                    handles.Remove(inRef);
                    handleOf.Remove(o);
                    Stream s = o as Stream;
                    if (s != null) {
                        s.file.Close();
                    }
                }
                return EDS_ERR_OK;
            }
        }

        public static uint EdsOpenSession(IntPtr inCameraRef) {
            lock (sync) {
                Camera cam = Get<Camera>(inCameraRef);
                if (cam == null) {
                    return EDS_ERR_INVALID_HANDLE;
                }
                cam.open = true;
                Print(cam, "session opened");
                return EDS_ERR_OK;
            }
        }

        public static uint EdsCloseSession(IntPtr inCameraRef) {
            lock (sync) {
                Camera cam;
                uint err = OpenCamera(inCameraRef, out cam);
                if (err == EDS_ERR_OK) {
                    cam.open = false;
                    Print(cam, "session closed");
                }
                return err;
            }
        }

        private static uint SetHandler(IntPtr inCameraRef, Action<Camera> set) {
            lock (sync) {
                Camera cam = Get<Camera>(inCameraRef);
                if (cam == null) {
                    return EDS_ERR_INVALID_HANDLE;
                }
                set(cam);
                return EDS_ERR_OK;
            }
        }

        /// <summary>
        /// Only the handler and context are stored, and inEvent is ignored, so the one handler is
        /// kept whatever event kind is named. The real SDK registers the handler only for the
        /// events that inEvent selects. This stub only ever raises PropertyChanged, from Store and
        /// from setting a zoom position.
        /// </summary>
        public static uint EdsSetPropertyEventHandler(IntPtr inCameraRef, uint inEvent, EdsPropertyEventHandler inPropertyEventHandler, IntPtr inContext) {
            return SetHandler(inCameraRef, cam => { cam.propertyHandler = inPropertyEventHandler; cam.propertyContext = inContext; });
        }

        /// <summary>
        /// inEvent is ignored here as well, unlike the real SDK, which filters by it. The only
        /// object event this stub raises is DirItemRequestTransfer, queued by Shoot for each
        /// picture.
        /// </summary>
        public static uint EdsSetObjectEventHandler(IntPtr inCameraRef, uint inEvent, EdsObjectEventHandler inObjectEventHandler, IntPtr inContext) {
            return SetHandler(inCameraRef, cam => { cam.objectHandler = inObjectEventHandler; cam.objectContext = inContext; });
        }

        /// <summary>
        /// The stand-in's cameras never shut down, so the handler is not called.
        /// </summary>
        public static uint EdsSetCameraStateEventHandler(IntPtr inCameraRef, uint inEvent, EdsStateEventHandler inStateEventHandler, IntPtr inContext) {
            return SetHandler(inCameraRef, cam => { });
        }

        public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out uint outPropertyData) {
            lock (sync) {
                outPropertyData = 0;
                Camera cam;
                uint err = OpenCamera(inRef, out cam);
                if (err == EDS_ERR_OK && !cam.values.TryGetValue(inPropertyID, out outPropertyData)) {
                    err = EDS_ERR_PROPERTIES_UNAVAILABLE;
                }
                return err;
            }
        }

        /// <summary>
        /// This overload ignores inPropertyID and always gives the stored zoom position once a
        /// session is open. The real SDK answers for the property that is named.
        /// </summary>
        public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out EdsPoint outPropertyData) {
            lock (sync) {
                Camera cam;
                uint err = OpenCamera(inRef, out cam);
                outPropertyData = err == EDS_ERR_OK ? cam.zoomPosition : new EdsPoint();
                return err;
            }
        }

        /// <summary>
        /// Stores a setting's new value. A value outside the setting's allowed list, or an id the
        /// camera does not have, is refused; while the shutter is held the camera is busy.
        /// </summary>
        public static uint EdsSetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, int inPropertySize, object inPropertyData) {
            lock (sync) {
                Camera cam;
                uint err = OpenCamera(inRef, out cam);
                if (err != EDS_ERR_OK) {
                    return err;
                }
                if (cam.shutterHeld) {
                    return EDS_ERR_DEVICE_BUSY;
                }
                // Any EdsPoint value is stored as the zoom position, whatever inPropertyID names.
                // inParam and inPropertySize are never checked in this stub, and the value's size
                // is not compared with them.
                if (inPropertyData is EdsPoint) {
                    cam.zoomPosition = (EdsPoint)inPropertyData;
                    Print(cam, "Evf_ZoomPosition = " + cam.zoomPosition.x + ", " + cam.zoomPosition.y);
                    PropertyChanged(cam, inPropertyID);
                    return EDS_ERR_OK;
                }
                uint value = inPropertyData is IntPtr ? (uint)((IntPtr)inPropertyData).ToInt64() : Convert.ToUInt32(inPropertyData);
                int[] list;
                if (!cam.values.ContainsKey(inPropertyID)
                    || (cam.allowed.TryGetValue(inPropertyID, out list) && Array.IndexOf(list, (int)value) < 0)) {
                    Print(cam, Name(inPropertyID) + " = " + (int)value + " refused");
                    return EDS_ERR_INVALID_PARAMETER;
                }
                Store(cam, inPropertyID, value);
                return EDS_ERR_OK;
            }
        }

        public static uint EdsGetPropertyDesc(IntPtr inRef, uint inPropertyID, out EdsPropertyDesc outPropertyDesc) {
            lock (sync) {
                outPropertyDesc = new EdsPropertyDesc();
                outPropertyDesc.PropDesc = new int[128];
                Camera cam;
                uint err = OpenCamera(inRef, out cam);
                int[] list;
                if (err == EDS_ERR_OK && cam.allowed.TryGetValue(inPropertyID, out list)) {
                    outPropertyDesc.NumElements = list.Length;
                    list.CopyTo(outPropertyDesc.PropDesc, 0);
                }
                return err;
            }
        }

        /// <summary>
        /// TakePicture and a completely pressed shutter take a picture; in a continuous drive mode
        /// a picture follows every 300 ms until the shutter is released, and meanwhile every other
        /// command is refused as busy.
        /// </summary>
        public static uint EdsSendCommand(IntPtr inCameraRef, uint inCommand, int inParam) {
            lock (sync) {
                Camera cam;
                uint err = OpenCamera(inCameraRef, out cam);
                if (err != EDS_ERR_OK) {
                    return err;
                }
                bool release = inCommand == CameraCommand_PressShutterButton && inParam == ShutterButton_OFF;
                if (cam.shutterHeld && !release) {
                    return EDS_ERR_DEVICE_BUSY;
                }
                switch (inCommand) {
                    case CameraCommand_TakePicture:
                        Shoot(cam);
                        break;
                    case CameraCommand_PressShutterButton:
                        if (inParam == ShutterButton_Halfway) {
                            Print(cam, "shutter half press " + (++cam.halfPresses));
                        }
                        else if (inParam == ShutterButton_Completely) {
                            Shoot(cam);
                            uint drive = cam.values[PropID_DriveMode];
                            if (drive != 0) {
                                cam.shutterHeld = true;
                                cam.burst = new Timer(state => {
                                    lock (sync) {
                                        if (cam.shutterHeld) {
                                            Shoot(cam);
                                        }
                                    }
                                }, null, 300, 300);
                            }
                        }
                        else if (release) {
                            if (cam.burst != null) {
                                cam.burst.Dispose();
                                cam.burst = null;
                            }
                            cam.shutterHeld = false;
                            Print(cam, "shutter released");
                        }
                        break;
                    case CameraCommand_DoEvfAf:
                        Print(cam, "DoEvfAf = " + inParam);
                        break;
                    case CameraCommand_DriveLensEvf:
                        Print(cam, "DriveLensEvf " + ((inParam & 0x8000) != 0 ? "far " : "near ") + (inParam & 0x7FFF));
                        break;
                    case CameraCommand_DoClickWBEx:
                        cam.clickWB = inParam;
                        Print(cam, "DoClickWBEx = 0x" + inParam.ToString("X8"));
                        break;
                    default:
                        return EDS_ERR_INVALID_PARAMETER;
                }
                return EDS_ERR_OK;
            }
        }

        public static uint EdsSetFramePoint(IntPtr inCameraRef, EdsSize inFramePoint, bool inLockAfFrame) {
            lock (sync) {
                Camera cam;
                uint err = OpenCamera(inCameraRef, out cam);
                if (err == EDS_ERR_OK) {
                    cam.framePoint.x = inFramePoint.width;
                    cam.framePoint.y = inFramePoint.height;
                    Print(cam, "frame point = " + cam.framePoint.x + ", " + cam.framePoint.y);
                }
                return err;
            }
        }

        public static uint EdsGetDirectoryItemInfo(IntPtr inDirItemRef, out EdsDirectoryItemInfo outDirItemInfo) {
            lock (sync) {
                outDirItemInfo = new EdsDirectoryItemInfo();
                Picture pic = Get<Picture>(inDirItemRef);
                if (pic == null) {
                    return EDS_ERR_INVALID_HANDLE;
                }
                outDirItemInfo.Size = (ulong)pic.data.Length;
                outDirItemInfo.szFileName = pic.name;
                return EDS_ERR_OK;
            }
        }

        /// <summary>
        /// The disposition and access arguments are ignored. The file is always created or
        /// truncated and opened for reading and writing, which matches the only values the two
        /// enums define here.
        /// </summary>
        public static uint EdsCreateFileStream(string inFileName, EdsFileCreateDisposition inCreateDisposition, EdsAccess inDesiredAccess, out IntPtr outStream) {
            lock (sync) {
                outStream = IntPtr.Zero;
                Stream s = new Stream();
                try {
                    s.file = new FileStream(inFileName, FileMode.Create, FileAccess.ReadWrite);
                }
                catch (Exception) {
                    return EDS_ERR_FILE_OPEN_ERROR;
                }
                outStream = Register(s);
                return EDS_ERR_OK;
            }
        }

        public static uint EdsDownload(IntPtr inDirItemRef, ulong inReadSize, IntPtr outStream) {
            lock (sync) {
                Picture pic = Get<Picture>(inDirItemRef);
                Stream s = Get<Stream>(outStream);
                if (pic == null || s == null) {
                    return EDS_ERR_INVALID_HANDLE;
                }
                s.file.Write(pic.data, 0, (int)Math.Min(inReadSize, (ulong)pic.data.Length));
                return EDS_ERR_OK;
            }
        }

        public static uint EdsDownloadComplete(IntPtr inDirItemRef) {
            lock (sync) {
                return Get<Picture>(inDirItemRef) == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
            }
        }
    }
}
