/*
 * Drives one Canon camera through the EDSDK wrapper using space-separated key=value command
 * strings. When too few cameras are found and the user cancels the dialog, it makes placeholder
 * JPEGs instead (emulation). The constructor hands its argument string to parseArgsString. A run
 * command loads the SDK, enumerates cameras, selects one and calls showDialogSetup, which builds
 * the model and controller, registers the SDK event callbacks and blocks in the window's message
 * loop. While the window is open, strings from its messageIN event go back through
 * parseArgsString. Finished downloads reach writeLog through the controller's DownloadedPerformed
 * event, and the shared err field gates each SDK step.
 */
namespace CameraControl {
    using CameraControl.Properties;
    using EDSDKLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    using commonbmptrasf;

    public class CameraControlMain {

        #region variabili

        /// <summary>
        /// Pixel size of the images that imageEmulata draws in emulation mode; set once by the
        /// constructor.
        /// </summary>
        private int _widthImg, _heightImg;

        #endregion 

        /// <summary>
        /// One-shot timer that callbackTimerAntiTurnOff re-arms after each half-press; created only
        /// when _antiturnoff is set and a real controller exists.
        /// </summary>
        private System.Threading.Timer _timetickerAntiTurnOff;
        private bool _antiturnoff;
        /// <summary>
        /// Set to true only when the user cancels the too-few-cameras dialog; it then makes
        /// takepicture and takepicturecontinuos write generated images, and is passed to
        /// showDialogSetup.
        /// </summary>
        private bool emulation = false;

        //----------------------------------
        //NUMERO DI FOTOCAMERE COLLEGATE
        private int _numeroFotocamere = -1;
        //----------------------------------

        private int _antiturnoffdelay = 30000;

        //----------------------
        //allow di cambiare la modalità AE
        private bool _allowChangeAemodeOnload = false;
        //---------------------------------

        //-------------------
        //TIMEOUT
        private System.Threading.Timer t;
        /// <summary>
        /// Null until showDialogSetup assigns the MainWindow. T_Tick reads it to detect a window
        /// that never appeared, and parseArgsString opens the setup only while it is still null.
        /// </summary>
        private IObserver form;

        /// <summary>
        /// Read by writeLog to choose between an error tag and the file name; parseArgsString
        /// clears both flags at the start of every command, and T_Tick sets timeouterror.
        /// </summary>
        private bool captureError = false;
        private bool timeouterror = false;
        /// <summary>
        /// Milliseconds that showDialogSetup gives the MainWindow to appear before T_Tick ends the
        /// program; 10 s unless timeout= overrides it.
        /// </summary>
        private int _timeout = 10000;
        //----

        //--------------------
        //VISUALIZZARE IL PANNELLO DI CONTROLLO            
        private bool _showD;
        //----

        //--------------------
        //COMMAND
        //run- lancia SDK per quella camera
        //takepicture- scatta
        //-----------------

        private string _command;

        //-------------------
        //ENABLE-DISABLE DELLA FOTOCAMERA
        private bool _enabledisable;
        //-----

        private int _continuosshottime = 3000;

        #region processo setting

        /// <summary>
        /// Camera index from the constructor. setSelectCamera uses it directly, or maps it to index
        /// 0 or 1 when reversecamerasequence is true; it also labels the tray icon and the emulated
        /// image.
        /// </summary>
        private int idSelectCamera = -1;

        /// <summary>
        /// Relative download folder, replaced by folder=. It is joined to file names with no
        /// separator, so a value without a trailing backslash runs into the name.
        /// </summary>
        private string _folder = @"canonf\"; 
        /// <summary>
        /// File name for the next capture and the base of the log name, so "imgxxx.jpg" logs to
        /// "imgxxx.jpg.log".
        /// </summary>
        private string _file = @"imgxxx.jpg";

        /// <summary>
        /// SDK list reference from EdsGetCameraList; dispose releases it.
        /// </summary>
        private IntPtr cameraList = IntPtr.Zero;
        /// <summary>
        /// Reference for the chosen camera; setSelectCamera releases the previous one before
        /// fetching a new one.
        /// </summary>
        private IntPtr selectedCamera = IntPtr.Zero;
        private EDSDK.EdsDeviceInfo SelectedDeviceInfo;
        /// <summary>
        /// Status of the last SDK call, shared by all methods. Most steps run only while it equals
        /// EDS_ERR_OK, so the first failure skips every later step. Only sdkLoad assigns it without
        /// that check, and only while the SDK is not yet loaded.
        /// </summary>
        private uint err = EDSDK.EDS_ERR_OK;
        private bool isSDKLoaded = false;
        private bool _reversecamerasequence=false;

        /// <summary>
        /// Strings of the form "index-description-reserved" filled by getCamerasList; a non-empty
        /// list makes getCamerasList return at once.
        /// </summary>
        private List<string> _connectedDevice = new List<string>();
        public List<string> ConnectedDevice
        {
            get { return _connectedDevice; }
            set { _connectedDevice = value; }
        }

        private char _cfPressed;

        CameraController _controller;
        public CameraModel Model
        {
            get { return model; }
            set { model = value; }
        }
        public CameraController Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        private CameraModel model;
        private ActionSource _actionSource;
   
        private RemoteCapture rc;

        /// <summary>
        /// Holds the controller through a GCHandle whose IntPtr is the context of each SDK
        /// callback; allocated in initController and freed after the window loop ends.
        /// </summary>
        private GCHandle handle;
        /// <summary>
        /// Delegates are kept in fields so they stay reachable while the SDK holds them;
        /// showDialogSetup also calls GC.KeepAlive on them.
        /// </summary>
        private EDSDK.EdsPropertyEventHandler handlePropertyEvent;
        private EDSDK.EdsObjectEventHandler handleObjectEvent;
        private EDSDK.EdsStateEventHandler handleStateEvent;

        #endregion

        /// <summary>
        /// Ends a continuous burst started by takepicturecontinuos by releasing the shutter once
        /// the burst time has passed. The timer fires only once, so it disposes itself (its state).
        /// </summary>
        private void TimerStopContinuos_Tick(Object state) {
            _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.PRESS_OFF, IntPtr.Zero));
            ((System.Threading.Timer)state).Dispose();
        }

        /// <summary>
        /// Releases the SDK reference but leaves the field set; setSelectCamera clears it right
        /// afterwards.
        /// </summary>
        public void ReleaseSelectCamera() {
            if (selectedCamera != IntPtr.Zero) {
                EDSDK.EdsRelease(selectedCamera);
            }
        }

        /// <summary>
        /// Switches the held camera to the given list index, which needs cameraList from
        /// getCamerasList. Returns err; if an earlier step had failed, nothing is fetched and
        /// selectedCamera stays zero.
        /// </summary>
        public uint setSelectCamera(int index) {
            ReleaseSelectCamera();
            selectedCamera = IntPtr.Zero;

            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsGetChildAtIndex(cameraList, index, out selectedCamera);
            }

            if (err == EDSDK.EDS_ERR_OK) {
                Console.WriteLine("Selezionata camera numero = " + index.ToString());
            }
            else {
                Console.WriteLine("errore nella selezione della camera. errore n " + err.ToString());

            }
            return err;
        }
        /// <summary>
        /// Returns a new reference to the camera at index, or IntPtr.Zero when err was already
        /// non-OK or the lookup fails; the lookup status is written into err.
        /// </summary>
        public IntPtr getCamera(int index) {
            IntPtr camera = IntPtr.Zero;

            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsGetChildAtIndex(cameraList, index, out camera);
            }
            return camera;
        }

        /// <summary>
        /// Gets the camera through getCamera and turns a zero handle with an OK status into
        /// EDS_ERR_DEVICE_NOT_FOUND. When err is non-OK, the struct returned is the
        /// default-initialized one.
        /// </summary>
        private EDSDK.EdsDeviceInfo getDeviceInfo(int index) {
            IntPtr camera = getCamera(index);
            EDSDK.EdsDeviceInfo deviceinfo = new EDSDK.EdsDeviceInfo();

            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsGetDeviceInfo(camera, out deviceinfo);
                if (err == EDSDK.EDS_ERR_OK && camera == IntPtr.Zero) {
                    err = EDSDK.EDS_ERR_DEVICE_NOT_FOUND;
                }
            }
            return deviceinfo;
        }

        /// <summary>
        /// Same check as getDeviceInfo, but on selectedCamera, storing the result in
        /// SelectedDeviceInfo.
        /// </summary>
        private uint getDeviceInfoSelectCamera() {

            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsGetDeviceInfo(selectedCamera, out SelectedDeviceInfo);
                if (err == EDSDK.EDS_ERR_OK && selectedCamera == IntPtr.Zero) {
                    err = EDSDK.EDS_ERR_DEVICE_NOT_FOUND;
                }
            }
            return err;
        }

        /// <summary>
        /// Frees SDK resources in the order list, camera, SDK; EdsTerminateSDK runs only if sdkLoad
        /// succeeded.
        /// </summary>
        public void dispose() {
            if (cameraList != IntPtr.Zero) {
                EDSDK.EdsRelease(cameraList);

            }
            ReleaseSelectCamera();
            if (isSDKLoaded) {
                EDSDK.EdsTerminateSDK();
            }

        }

        /// <summary>
        /// Splits text into "key+divisor+value" strings whose values may contain spaces. A later
        /// pair's key is the text after the last space before its divisor, so a value followed
        /// directly by another pair with no space makes LastIndexOf return -1 and Substring throw.
        /// Quotes are stripped and trimmed only from values followed by another pair; the last
        /// value is kept as is.
        /// </summary>
        public static string[] dividiparametri(string argscompleto, string divisore) {
            List<string> lista = new List<string>();
            int pos=-1;
            int posin=-1;

            string tagliata = argscompleto;

            do {
                // With divisore "=", "a=1 b=2" works like this: the first pass takes "a" and cuts
                // "1 b" up to the next "=". It trims that at its last space to "1" and leaves
                // "b=2". The second pass finds no later "=" and adds "b=2" whole. A third pass
                // finds no "=" and ends with {"a=1","b=2"}.
                pos = tagliata.IndexOf(divisore);
                if (pos != -1) {
                    posin = tagliata.Substring(pos + 1).IndexOf(divisore);

                    string stringaprimadeldivisore = tagliata.Substring(0, pos);
                    tagliata = tagliata.Substring(pos + 1);
                    string stringdopoildivisore = "";
                    if (posin != -1) {
                        stringdopoildivisore = tagliata.Substring(0, posin);
                        int posspace = stringdopoildivisore.LastIndexOf(" ");
                        stringdopoildivisore = stringdopoildivisore.Substring(0, posspace).Replace("\"", "").Trim();
                        tagliata = tagliata.Substring(posspace + 1);

                    }
                    else {
                        stringdopoildivisore = tagliata;
                    }

                    lista.Add(stringaprimadeldivisore + divisore + stringdopoildivisore);

                }

            } while (pos != -1);

            return lista.ToArray();
        }

        #region esecuzione 

        /// <summary>
        /// Applies one command string: it splits on spaces, stores each known key=value token, then
        /// dispatches _command. _folder, _file, _timeout, _command and the other fields keep their
        /// values between calls, so a later string only needs the keys that change; show is local
        /// to each call.
        /// </summary>
        private void parseArgsString(string argsString) {

            captureError = false;
            timeouterror = false;

            int idcamera = 0;
            bool show = false;

            string[] arg = argsString.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string argsIn in arg) {

                if (argsIn.Contains("=")) {

                    // The key is everything before the last "=" and the value everything after it,
                    // so "a=b=c" gives key "a=b" and value "c". Tokens without "=" and unknown
                    // keys are ignored, and a malformed number or boolean makes Parse throw.
                    string key = argsIn.Substring(0, argsIn.LastIndexOf("="));


                    switch (key) {

                        case "enabledisabe":

                            _enabledisable = bool.Parse(argsIn.Substring(argsIn.LastIndexOf("=") + 1));

                            break;

                        case "command":
                            _command = argsIn.Substring(argsIn.LastIndexOf("=") + 1);

                            break;

                        case "idcamera":

                            idcamera = int.Parse(argsIn.Substring(argsIn.LastIndexOf("=") + 1));

                            break;

                        case "folder":
                            _folder = argsIn.Substring(argsIn.LastIndexOf("=") + 1);

                            break;
                        case "file":
                            _file = argsIn.Substring(argsIn.LastIndexOf("=") + 1);

                            break;

                        case "show":
                            show = bool.Parse(argsIn.Substring(argsIn.LastIndexOf("=") + 1));

                            break;

                        case "timeout":
                            _timeout = int.Parse(argsIn.Substring(argsIn.LastIndexOf("=") + 1));
                            break;

                        case "reversecamerasequence":
                            _reversecamerasequence = bool.Parse(argsIn.Substring(argsIn.LastIndexOf("=") + 1));
                            break;
                        case "continuosshottime":
                            _continuosshottime = int.Parse(argsIn.Substring(argsIn.LastIndexOf("=") + 1));
                            break;
                    }

                }


            }


            // The folder is created before dispatch, for every command, including ones that then
            // do nothing.
            if (!Directory.Exists(_folder)) {
                Directory.CreateDirectory(_folder);
            }


            bool dostart = true;

            // _command persists, so a string without command= repeats the previous command. Before
            // any command it is null, which goes to default like an unknown word. Only "run"
            // continues to the SDK setup below.
            switch (_command) {
                case "run":

                    break;

                case "stopliveview":

                    // Needs a controller, which exists only after a run with a real camera.
                    _controller.forceStopLiveView();
                    return;
               

                case "takepicturecontinuos":

                    if (!emulation) { 
                    // The download target is set before the shutter is pressed so the download
                    // handler saves under the new name. The stop timer then releases the shutter
                    // after _continuosshottime ms; the stop timer of an earlier burst is dropped.
                    model.downloadfolder = _folder;
                    model.downloadedfileName = _file;
                    if (tistopcontinuos != null) {
                        tistopcontinuos.Dispose();
                    }
                    tistopcontinuos = new System.Threading.Timer(TimerStopContinuos_Tick);
                    tistopcontinuos.Change(_continuosshottime, 0);
                    _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.PRESS_COMPLETELY, IntPtr.Zero));
                    }
                    else {
                        // Writes one image per whole second of _continuosshottime, alternating
                        // stripe direction. 3000 gives img0.jpg to img2.jpg, 2500 gives two
                        // images, and anything under 1000 gives none.
                        bool selettore = false;
                        int maxgiri = _continuosshottime/1000;
                        for (int i = 0; i < maxgiri; i++) {
                            Bitmap bmpemulata1 = imageEmulata(_widthImg, _heightImg, 255, selettore, i.ToString());
                            selettore = !selettore;
                            commonbmptrasf.bmpgeotrasf.saveimageprocess(bmpemulata1, _folder + "img" + i.ToString()+".jpg");
                            bmpemulata1.Dispose();
                            captureError = false;
                            timeouterror = false;
                            // Each name goes into the one log named after _file, not after the
                            // generated image.
                            writeLog("img" + i.ToString() + ".jpg");
                        }

                    }


                    return;

                case "takepicture":
                    if (emulation) {
                        // The placeholder is labelled with the camera index and saved under the
                        // requested name.
                        Bitmap bmpemulata = imageEmulata(_widthImg, _heightImg, 255, true, idSelectCamera.ToString());
                        commonbmptrasf.bmpgeotrasf.saveimageprocess(bmpemulata, _folder + _file);
                        bmpemulata.Dispose();
                        captureError = false;
                        timeouterror = false;
                        writeLog(_file);
                    }
                    else {

                        // With presets enabled, live view is started and the focus preset applied
                        // before the capture is queued.
                        if (_controller._gotoPresetOnShot) {
                            _controller.startLiveView();
                            _controller.gotoPresetFocus();
                        }
                        // Sets the raw _folder as download target before TAKE_PICTURE, replacing
                        // the StartupPath-based short path set by showDialogSetup.
                        model.downloadfolder = _folder;
                        model.downloadedfileName = _file;
                        _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.TAKE_PICTURE, IntPtr.Zero));

                    }
                    return;

                default:
                    return;

            }


            //SET----------------------

            sdkLoad();
            getCamerasList();

            // With fewer cameras than expected, a dialog opens. Cancel switches this instance to
            // emulation; any other result leaves dostart false, and the call ends with no window.
            if (_connectedDevice.Count < _numeroFotocamere) {
                //controlli quali fotocamere sono attaccate
                noconnectedform f = new noconnectedform();
                f.Text = "fotocamere";
                f.label1.Text = "Numero fotocamere= " + _numeroFotocamere.ToString() + ". Fotocamere collegate inferiori = " + _connectedDevice.Count.ToString();
                dostart = false;
                if (f.ShowDialog() == DialogResult.Cancel) {
                    dostart = true;
                    emulation = true;
                }
            }


            if (dostart) {
                // Reverse order swaps the first two indexes: idSelectCamera 0 selects index 1, and
                // any other id selects index 0.
                if (_reversecamerasequence) {
                    if (idSelectCamera != 0) {
                        setSelectCamera(0);
                    }
                    else {
                        setSelectCamera(1);
                    }

                }
                else {
                    setSelectCamera(idSelectCamera);

                }

                // The blocking setup runs only on the first run command; while the window is open,
                // later run commands just reuse the cached list and re-select the camera.
                if (form == null) {
                    _showD = show;
                    showDialogSetup(_showD, emulation);
                }
                else {
                }

            }

        }
        /// <summary>
        /// Appends one entry to _folder+_file+".log", for example "canonf\imgxxx.jpg.log".
        /// captureError takes precedence over timeouterror. Only a successful file name is followed
        /// by a line break, so error tags run into the next entry.
        /// </summary>
        private void writeLog(string filename) {

            // The StreamWriter appends and creates the file if it is missing; the folder must
            // already exist, which parseArgsString ensures.
            StreamWriter logsw = new StreamWriter(_folder + _file + ".log", true);

            if (captureError) {
                logsw.Write("captureError");
                Console.WriteLine("captureError!!!!  file non  creato");
            }
            else {
                if (timeouterror) {
                    logsw.Write("timeout");
                    Console.WriteLine("timeout!!!!  file non  creato");
                }
                else {
                    logsw.Write(filename + "\r\n"); //scrivo su log
                    Console.WriteLine("file creato");
                }
            }
            logsw.Close();





        }



        /// <summary>
        /// Initializes the SDK at most once per instance; a failed attempt leaves isSDKLoaded
        /// false, so the next call retries and overwrites err.
        /// </summary>
        private void sdkLoad() {
            //sdkLoad
            if (!isSDKLoaded) {
                err = EDSDK.EdsInitializeSDK();
                if (err == EDSDK.EDS_ERR_OK) {
                    isSDKLoaded = true;
                }
            }
        }

        /// <summary>
        /// Fills _connectedDevice from the SDK camera list unless it is already filled. Zero
        /// cameras sets err to EDS_ERR_DEVICE_NOT_FOUND, which then blocks setSelectCamera and
        /// initController.
        /// </summary>
        private void getCamerasList() {

            if (_connectedDevice.Count > 0) { return; }

            //get camera list
            cameraList = IntPtr.Zero;
            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsGetCameraList(out cameraList);
            }

            //check the number of device
            int count = 0;
            if (err == EDSDK.EDS_ERR_OK) {
                err = EDSDK.EdsGetChildCount(cameraList, out count);
                if (count == 0) {
                    err = EDSDK.EDS_ERR_DEVICE_NOT_FOUND;
                }
            }
            Console.WriteLine("camere individuate = " + count.ToString());

            for (int i = 0; i < count; ++i) {
                EDSDK.EdsDeviceInfo deviceinfo = getDeviceInfo(i);

                // For example, index 0 with description "X" and reserved 0 gives "0-X-0".
                _connectedDevice.Add(i.ToString() + "-" + deviceinfo.szDeviceDescription + "-" + deviceinfo.reserved.ToString());

            }
        }
        #endregion
        #region funzioni utili
        /// <summary>
        /// Draws three coloured stripes, vertical or horizontal, with "&lt;id&gt;Emulation" in 350
        /// px bold black Arial; the caller owns and disposes the bitmap.
        /// </summary>
        private Bitmap imageEmulata(int _widthImg, int _heightImg, int alpha, bool vertical, string id) {
            Bitmap bmp1 = new Bitmap(_widthImg, _heightImg);
            Graphics gr = Graphics.FromImage(bmp1);

            int fontsize = 350;
            string message = id + "Emulation";
            if (vertical) {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, Color.Red))) { gr.FillRectangle(brush, new RectangleF(0, 0, bmp1.Width / 3, bmp1.Height)); }
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, Color.LightGreen))) { gr.FillRectangle(brush, new RectangleF(bmp1.Width / 3, 0, bmp1.Width / 3, bmp1.Height)); }
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, Color.LightBlue))) { gr.FillRectangle(brush, new RectangleF(bmp1.Width / 3 * 2, 0, bmp1.Width / 3, bmp1.Height)); }
            }
            else {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, Color.Yellow))) { gr.FillRectangle(brush, new RectangleF(0, 0, bmp1.Width, bmp1.Height / 3)); }
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, Color.DarkGreen))) { gr.FillRectangle(brush, new RectangleF(0, bmp1.Height / 3, bmp1.Width, bmp1.Height / 3 * 2)); }
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, Color.BlueViolet))) { gr.FillRectangle(brush, new RectangleF(0, bmp1.Height / 3 * 2, bmp1.Width, bmp1.Height)); }
            }


            using (Font font = new Font("Arial", fontsize, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush black = new SolidBrush(Color.Black)) {
                // Centring counts each character as fontsize wide. "0Emulation" has 10 characters,
                // so the text starts 1750 px left of centre and is cut off on images narrower than
                // 3500 px.
                gr.DrawString(message, font, black,
                    new PointF(bmp1.Width / 2 - fontsize * message.Length / 2, bmp1.Height / 2 - fontsize / 2));
            }
            gr.Dispose();

            return bmp1;

        }
        #endregion
        /// <summary>
        /// Stores the settings, then runs argsString at once. With command=run that path reaches
        /// Application.Run, so the constructor returns only after the window closes;
        /// _connectedDevice is replaced with an empty list after that.
        /// </summary>
        public CameraControlMain(string argsString, int numerofotocamere, int selectid, bool allowChangeAemodeOnload, bool TimerAntiTurnOff, int timedelay, int widthImg, int heightImg) {

            _widthImg = widthImg;
            _heightImg=heightImg;

            _numeroFotocamere = numerofotocamere;
            _allowChangeAemodeOnload = allowChangeAemodeOnload;
            idSelectCamera = selectid;
            _antiturnoffdelay = timedelay;
            _antiturnoff = TimerAntiTurnOff;
            parseArgsString(argsString);
            _connectedDevice = new List<string>();



        }

        #region  metodi pubblici

        /// <summary>
        /// Half-presses the shutter, then re-arms the one-shot timer. With 30000 ms the camera gets
        /// a half-press every 30 s plus the time the action takes.
        /// </summary>
        public void callbackTimerAntiTurnOff(object state) {
            _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.PRESS_HALFWAY, IntPtr.Zero));
            _timetickerAntiTurnOff.Change(_antiturnoffdelay, 0);
        }

        public void setserialNumber()
        {
        }

        /// <summary>
        /// Loads settings from RcaCanonpropFile and applies them. The first line is skipped; every
        /// other line is "propertyId=value" in decimal, with an optional "#" comment after the
        /// value. A value of -1 is stored as 0, and a duplicate id makes Dictionary.Add throw. A
        /// missing file only sets AF mode to 3. Always returns true.
        /// </summary>
        public bool readParamAndSet() {
            CameraModel model = _controller.GetModel();
            if (File.Exists(_controller.RcaCanonpropFile)) {
                StreamReader sr = new StreamReader(_controller.RcaCanonpropFile);
                string[] righe = sr.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                sr.Close();
                model._proprieta = new Dictionary<uint, uint>();
                for (int i = 1; i < righe.Length; i++) {
                    string line = righe[i];
                    uint proprieta = uint.Parse(line.Substring(0, line.LastIndexOf("=")));
                    string temp = line.Substring(line.LastIndexOf("=") + 1);
                    if (temp.Contains("#")) {
                        temp = temp.Substring(0, temp.LastIndexOf("#"));
                    }
                    if (temp.Trim() == "-1") {
                        temp = "0";
                    }
                    uint valoreprop = uint.Parse(temp);
                    model._proprieta.Add(proprieta, valoreprop);
                }

                // Every id is first read from the camera; only the ids in the switch are then
                // written, some through EdsSetPropertyData and others through controller actions.
                // AEMode is never written, AEModeSelect only with _allowChangeAemodeOnload, and
                // PictureStyle always gets 0 whatever the file says.
                foreach (uint id in model._proprieta.Keys) {
                    uint valoreanchefittizio = 0;
                    uint error = 0;
                    error = EDSDK.EdsGetPropertyData(model.Camera, id, 0, out valoreanchefittizio);

                    uint valore = model._proprieta[id];
                    if (valore != ulong.MaxValue) {
                        switch (id) {
                            case EDSDK.PropID_DriveMode:
                                error = EDSDK.EdsGetPropertyData(model.Camera, EDSDK.PropID_DriveMode, 0, out valoreanchefittizio);
                                break;
                            case 0x0100045E:
                                error = EDSDK.EdsGetPropertyData(model.Camera, 0x0100045E, 0, out valoreanchefittizio);
                                error = EDSDK.EdsSetPropertyData(model.Camera, 0x0100045E, 0, sizeof(int), (IntPtr)valore);
                                break;
                            case EDSDK.PropID_AvailableShots:
                                error = EDSDK.EdsSetPropertyData(model.Camera, EDSDK.PropID_AvailableShots, 0, sizeof(int), (IntPtr)valore);
                                break;

                            case EDSDK.PropID_AEMode:
                                break;
                            case EDSDK.PropID_AEModeSelect:

                                if (_allowChangeAemodeOnload) {
                                    _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_AE_MODE, (IntPtr)valore));
                                }
                                break;
                            case EDSDK.PropID_Bracket:
                                error = EDSDK.EdsSetPropertyData(model.Camera, EDSDK.PropID_Bracket, 0, sizeof(int), (IntPtr)valore);
                                break;

                            case EDSDK.PropID_Tv:
                                error = EDSDK.EdsSetPropertyData(model.Camera, EDSDK.PropID_Tv, 0, sizeof(int), (IntPtr)valore);
                                break;

                            case EDSDK.PropID_ISOSpeed:
                                _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_ISO_SPEED, (IntPtr)valore));

                                break;

                            case EDSDK.PropID_AFMode:
                                _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_AF_MODE, (IntPtr)valore));

                                break;

                            case EDSDK.PropID_ImageQuality:
                                _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_IMAGEQUALITY, (IntPtr)valore));

                                break;

                            case EDSDK.PropID_PictureStyle:
                                valore = 0x00000000;
                                _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_PICTURESTYLE, (IntPtr)valore));
                                break;

                            case EDSDK.PropID_Evf_OutputDevice:
                                error = EDSDK.EdsSetPropertyData(model.Camera, EDSDK.PropID_Evf_OutputDevice, 0, sizeof(int), (IntPtr)valore);

                                break;




                        }
                    }
                }
                sr.Close();
            }
            else {
                _controller.ActionPerformed(new ActionEvent(ActionEvent.Command.SET_AF_MODE, (IntPtr)3));
            }

            return true;

        }




        /// <summary>
        /// In emulation nothing is built and true is returned. Otherwise it builds a model on
        /// selectedCamera, creates and loads the controller, and registers three SDK event handlers
        /// with the controller's GCHandle as context. It returns false only when err was non-OK on
        /// entry, so a failed handler registration still returns true and starts the controller.
        /// </summary>
        public bool initController(bool emu) {

            if (emu) {
                return true;
            }
            else {
                model = null;
                if (err == EDSDK.EDS_ERR_OK) {
                    model = new CameraModel(selectedCamera);
                }
                if (err != EDSDK.EDS_ERR_OK) {
                    // The message box does not stop the method; the err check below then returns
                    // false.
                    MessageBox.Show("Cannot detect camera");
                }

                // Register event handler
                handlePropertyEvent = new EDSDK.EdsPropertyEventHandler(CameraEventListener.HandlePropertyEvent);
                handleObjectEvent = new EDSDK.EdsObjectEventHandler(CameraEventListener.HandleObjectEvent);
                handleStateEvent = new EDSDK.EdsStateEventHandler(CameraEventListener.HandleStateEvent);

                // Set callback
                if (err == EDSDK.EDS_ERR_OK) {
                    _controller = new CameraController(ref model, idSelectCamera);
                    _controller.loadParam();
                    _controller.DownloadedPerformed += new CameraController.DownloadedPerformedEventHandler(_controller_DownloadedPerformed);



                    // GCHandle.ToIntPtr gives a stable IntPtr that the callbacks can turn back
                    // into the controller; showDialogSetup frees the handle after the window
                    // closes.
                    handle = GCHandle.Alloc(_controller);
                    IntPtr context = GCHandle.ToIntPtr(handle);
                    if (err == EDSDK.EDS_ERR_OK) {
                        // Registration runs property, object, state, each only if the previous one
                        // succeeded.
                        err = EDSDK.EdsSetPropertyEventHandler(selectedCamera, EDSDK.PropertyEvent_All, handlePropertyEvent, context);
                    }
                    if (err == EDSDK.EDS_ERR_OK) {
                        err = EDSDK.EdsSetObjectEventHandler(selectedCamera, EDSDK.ObjectEvent_All, handleObjectEvent, context);
                    }
                    if (err == EDSDK.EDS_ERR_OK) {
                        err = EDSDK.EdsSetCameraStateEventHandler(selectedCamera, EDSDK.StateEvent_All, handleStateEvent, context);
                    }

                    //timer antiTurnOFF 

                    if (_antiturnoff) {
                        _timetickerAntiTurnOff = new System.Threading.Timer(callbackTimerAntiTurnOff);
                        _timetickerAntiTurnOff.Change(_antiturnoffdelay, 0);
                    }

                    //end timer
                    if (!emu) {
                        _controller.Run();
                    }

                    return true;
                }
                else {
                    return false;
                }

            }
        }

        /// <summary>
        /// Stop timer of the current burst; parseArgsString disposes the previous one before
        /// starting a new burst.
        /// </summary>
        System.Threading.Timer tistopcontinuos;

        /// <summary>
        /// Runs the window for this camera. It calls initController and starts a startup watchdog,
        /// then builds the MainWindow. For a real camera it also sets the download target and
        /// applies readParamAndSet. It then blocks in Application.Run until the window closes;
        /// nothing happens if initController returns false.
        /// </summary>
        public void showDialogSetup(bool visualize,bool emu) {

            if (initController(emu)) {
                setserialNumber();
                if (!emu) {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);


                    // If form is not assigned within _timeout ms, T_Tick ends the program; the
                    // MainWindow constructor below must therefore finish in that time.
                    t = new System.Threading.Timer(T_Tick);
                    t.Change(_timeout, 0);
                }
                form = new MainWindow(ref _controller, idSelectCamera, _reversecamerasequence,emu);

                if (visualize) {
                    (form as MainWindow).WindowState = FormWindowState.Normal;
                }
                else {
                    (form as MainWindow).WindowState = FormWindowState.Minimized;
                }


                (form as MainWindow).messageIN += new MainWindow.messageINEventHandler(CameraControlMain_messageIN);
                (form as MainWindow).notifyIcon1.Text = "Camera " + idSelectCamera.ToString();

                if (!emu){   
                    model.closeAfterDownload = false;

                    // The run path sends downloads to the short form of StartupPath plus _folder.
                    string temp = Application.StartupPath + "\\" + _folder;
                    string path = utility.GetShortPath2(temp);     //corretto per path lunghi

                    model.downloadfolder = path;
                    model.downloadedfileName = _file;
                    model.Add(ref form);


                    uint dataTypeAEMode;
                    uint error = EDSDK.EdsGetPropertyData(model.Camera, EDSDK.PropID_AEMode, 0, out dataTypeAEMode);

                    readParamAndSet();
                    rc = new RemoteCapture(form as MainWindow, _controller);
                }
                // Blocks until the window closes. Commands arriving during this time are handled
                // by CameraControlMain_messageIN on this same object.
                Application.Run(form as MainWindow);

                // In emulation no controller, handle or anti turn-off timer exists, so nothing is freed.
                if (_controller != null) {
                    if (_timetickerAntiTurnOff != null) {
                        _timetickerAntiTurnOff.Dispose();
                    }
                    handle.Free();
                }
            }
            // Keeps the SDK callback delegates reachable until the window loop has ended.
            GC.KeepAlive(handlePropertyEvent);
            GC.KeepAlive(handleObjectEvent);
            GC.KeepAlive(handleStateEvent);
        }


        #endregion






        private void Cb_SelectedIndexChanged(object sender, EventArgs e) {

        }

        /// <summary>
        /// Startup watchdog, fired once. With the window present it only disposes itself. Without
        /// it, it sets timeouterror and shows a blocking message box, then kills every process with
        /// this process's name, counting down from the last.
        /// </summary>
        private void T_Tick(object state) {
            if (form == null) {
                timeouterror = true;

                t.Dispose();
                MessageBox.Show("problemi di connessione con la fotocamera. Spengere e riaccendere la fotocamera, togliendo l' alimentazione");

                string pname = Process.GetCurrentProcess().ProcessName;
                Process[] ProcsByName = Process.GetProcessesByName(pname);

                for (int i = ProcsByName.Length - 1; i >= 0; --i) {
                    // The current process is among those returned, so the loop can end it before
                    // Application.Exit is reached.
                    ProcsByName[i].Kill();
                }

                Application.Exit();

            }
            else {
                t.Dispose();
            }
        }
        /// <summary>
        /// Every window message except "exit" runs as a new command on this instance;
        /// "command=takepicture file=a.jpg", for example, changes _file and shoots with the
        /// existing controller.
        /// </summary>
        private void CameraControlMain_messageIN(object sender, messageINEventArgs a)
        {
            if (a.Comunicazione != "exit")
            {
                parseArgsString(a.Comunicazione);
            }
        }


        /// <summary>
        /// Once a download finishes, logs the name the controller reports, under the log named
        /// after the current _file.
        /// </summary>
        private void _controller_DownloadedPerformed(object sender, DownloadedPerformedEventArgs a)
        {
            Console.WriteLine("evento fine salvataggio controller");
            writeLog(a.Comunicazione);
            if (!_showD)
            {
                Console.WriteLine("ok");
            }
        }
        
    }


}
