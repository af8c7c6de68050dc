using CameraControl.Properties;
using System;
using System.Collections.Generic;

namespace CameraControl {

    public static class Program {

        /// <summary>
        /// The controller of the camera run, for the hub client.
        /// </summary>
        public static CameraController controller;

        /// <summary>
        /// The position in its allowed list that the hub last set for each setting.
        /// </summary>
        public static Dictionary<SignalR.Properties, int> Map = new Dictionary<SignalR.Properties, int>();

        /// <summary>
        /// Where the next picture is saved.
        /// </summary>
        public static string PathImage {
            get { return controller.GetModel().downloadfolder + controller.GetModel().downloadedfileName; }
        }

        public static string PathImages {
            get { return controller.GetModel().downloadfolder; }
        }

        /// <summary>
        /// The arguments form the first command line, for example "command=run idcamera=0
        /// folder=canonf/ file=img.jpg show=true". A run returns when its window closes.
        /// </summary>
        [STAThread]
        public static void Main(string[] args) {
            string argsString = string.Join(" ", args);
            int idcamera = 0;
            foreach (string parameter in CameraControlMain.dividiparametri(argsString, "=")) {
                if (parameter.StartsWith("idcamera=")) {
                    idcamera = int.Parse(parameter.Substring("idcamera=".Length));
                }
            }
            Settings settings = Settings.Default;
            CameraControlMain main = new CameraControlMain(argsString, settings.NumeroFotocamere, idcamera, settings.AllowChangeAemodeOnload,
                settings.TimerAntiTurnOff, settings.AntiTurnOffDelay, settings.WidthImg, settings.HeightImg);
            main.dispose();
        }
    }
}
