using System.Configuration;

namespace CameraControl.Properties {

    /// <summary>
    /// The program's settings, read from the applicationSettings section of CameraControl.exe.config.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase {

        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default {
            get { return defaultInstance; }
        }

        /// <summary>
        /// How many cameras should be connected; with fewer the user is asked about emulation.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public int NumeroFotocamere {
            get { return (int)this["NumeroFotocamere"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool AllowChangeAemodeOnload {
            get { return (bool)this["AllowChangeAemodeOnload"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool TimerAntiTurnOff {
            get { return (bool)this["TimerAntiTurnOff"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("30000")]
        public int AntiTurnOffDelay {
            get { return (int)this["AntiTurnOffDelay"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4000")]
        public int WidthImg {
            get { return (int)this["WidthImg"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("3000")]
        public int HeightImg {
            get { return (int)this["HeightImg"]; }
        }

        /// <summary>
        /// The property file of a camera; {0} is the camera's id.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("camera{0}.prop")]
        public string PropertyFile {
            get { return (string)this["PropertyFile"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool GotoPresetOnShot {
            get { return (bool)this["GotoPresetOnShot"]; }
        }

        /// <summary>
        /// The lens steps of the focus preset, in order, separated by commas.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("FOCUS_NEAR3,FOCUS_NEAR3,FOCUS_FAR1")]
        public string PresetFocus {
            get { return (string)this["PresetFocus"]; }
        }
    }
}
