/*
 * Connects the program to a SignalR hub and translates in both directions between hub messages and
 * the camera. Three inbound handlers receive plain commands, set requests and property reads.
 * Commands and sets become ActionEvents, and reads are answered from the model through the label
 * tables and the GetMap, GetCurrent and GetKey helpers. Settings are exchanged by position in the
 * camera's allowed-value list, and Program.Map remembers the last position set for each property.
 * Every reply goes through a SendCommand overload, and InitSignalR must run first because it
 * creates the static connection that all of them use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using EDSDKLib;
using System.Text.Json;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace CameraControl
{
    /// <summary>
    /// Instance members read the model through the static Program.controller on every call, so it
    /// has to be assigned before the first hub message arrives. The connection and Instance are
    /// static and shared by every object of this class.
    /// </summary>
    public class SignalR
    {
        /// <summary>
        /// The hub sends these as plain integers equal to each member's position, from Message = 0
        /// to Reconnect = 25. Inserting or reordering members therefore changes what every number
        /// means on the wire. The received int is cast without a range check.
        /// </summary>
        public enum Commands
        {
            /// <summary>
            /// No case handles Message, so a 0 from the hub is answered by the default case.
            /// </summary>
            Message,
            TakePicture,
            EvfStart,
            EvfEnd,
            LiveViewGet,
            /// <summary>
            /// BatteryLevel (5), TemperatureStatus (6), AvailableShots (7), PathImage (22),
            /// PathImages (23) and ExePath (24) are also sent back as the first argument of their
            /// replies, so their positions matter to both sides.
            /// </summary>
            BatteryLevel,
            TemperatureStatus,
            AvailableShots,
            EvfAfOn,
            EvfAfOff,
            FocusFar1,
            FocusFar2,
            FocusFar3,
            FocusNear1,
            FocusNear2,
            FocusNear3,
            Fit,
            Zoom,
            Left,
            Right,
            Up,
            Down,
            PathImage,
            PathImages,
            ExePath,
            /// <summary>
            /// Reconnect is 25, the highest number, so anything above it reaches the default case.
            /// </summary>
            Reconnect
        }

        /// <summary>
        /// Numbered from AeMode = 0 to EvfAfMode = 13. The same numbers select the setting in set
        /// and read requests, are echoed in replies and key Program.Map, so the order is part of
        /// the protocol. The still-image AF mode and the status values kept by the model have no
        /// member, so the hub cannot set or read them through these handlers.
        /// </summary>
        public enum Properties
        {
            AeMode,
            Aspect,
            Av,
            DriveMode,
            ExposureCompensation,
            ImageQuality,
            Iso,
            MeteringMode,
            MovieHfr,
            MovieQuality,
            PictureStyle,
            Tv,
            WhiteBalance,
            EvfAfMode
        }

        /// <summary>
        /// Numbered GetCurrent = 0, GetDesc = 1, GetMap = 2, GetMax = 3 and IsAvailable = 4. The
        /// read handler compares the raw int against these casts, so renumbering changes which
        /// query a number selects.
        /// </summary>
        public enum TypeProperties
        {
            GetCurrent,
            GetDesc,
            GetMap,
            GetMax,
            IsAvailable,
        }
        private Commands _command;
        private TypeProperties _typeProperty;
        private Properties _property;

        /// <summary>
        /// Static and public, so every instance and any other code share one connection. The
        /// SendCommand overloads test it with ?., so they send nothing before InitSignalR has built
        /// it.
        /// </summary>
        public static HubConnection _connection;


        /// <summary>
        /// The hub address is a compile-time constant, so pointing the program at another hub needs
        /// a rebuild.
        /// </summary>
        private const string ServerUrl = "http://localhost:5000/api";
        /// <summary>
        /// These are the client method names the hub calls. Command carries one int, while Property
        /// and SetValue each carry two ints, bound in the order the hub sends them. The names must
        /// match the hub's calls exactly, or those calls reach no handler.
        /// </summary>
        public const string Command = "ReceiveCommand";
        public const string Property = "ReceiveCommandProperty";
        public const string SetValue = "ReceiveCommandSetValue";

        /// <summary>
        /// Set by InitSignalR to the object whose handlers are registered. The setter is public, so
        /// other code can replace it.
        /// </summary>
        public static SignalR Instance { get; set; }

        /// <summary>
        /// Each Desc property reads the model again on every access, so it reflects the last
        /// SetPropertyDesc for that property, and it throws NullReferenceException while
        /// Program.controller is null. AeModeDesc pairs with AeModeMap in GetMap and GetCurrent,
        /// and with SET_AE_MODE in the set handler.
        /// </summary>
        public EDSDK.EdsPropertyDesc AeModeDesc
        {
            get
            {
                return Program.controller.GetModel().AEModeDesc;
            }
        }
        /// <summary>
        /// AspectDesc pairs with AspectMap for labels and with SET_ASPECT for sets. Positions sent
        /// by the hub index into this list.
        /// </summary>
        public EDSDK.EdsPropertyDesc AspectDesc
        {
            get
            {
                return Program.controller.GetModel().AspectDesc;
            }
        }
        /// <summary>
        /// AvDesc pairs with AvMap and SET_AV. The order of its list decides which raw aperture
        /// value a hub position selects.
        /// </summary>
        public EDSDK.EdsPropertyDesc AvDesc
        {
            get
            {
                return Program.controller.GetModel().AvDesc;
            }
        }
        /// <summary>
        /// DriveModeDesc pairs with DriveModeMap and SET_DRIVE_MODE.
        /// </summary>
        public EDSDK.EdsPropertyDesc DriveModeDesc
        {
            get
            {
                return Program.controller.GetModel().DriveModeDesc;
            }
        }

        /// <summary>
        /// ExposureCompensationDesc pairs with ExposureCompMap, whose name is shorter than the
        /// property's, and with SET_EXPOSURE_COMPENSATION.
        /// </summary>
        public EDSDK.EdsPropertyDesc ExposureCompensationDesc
        {
            get
            {
                return Program.controller.GetModel().ExposureCompensationDesc;
            }
        }

        /// <summary>
        /// ImageQualityDesc pairs with ImageQualityMap and SET_IMAGEQUALITY. Its list holds whole
        /// raw values, which are looked up exactly.
        /// </summary>
        public EDSDK.EdsPropertyDesc ImageQualityDesc
        {
            get
            {
                return Program.controller.GetModel().ImageQualityDesc;
            }
        }
        /// <summary>
        /// IsoDesc reads the model's IsoDesc, which SetPropertyDesc fills for PropID_ISOSpeed, and
        /// pairs with IsoMap and SET_ISO_SPEED.
        /// </summary>
        public EDSDK.EdsPropertyDesc IsoDesc
        {
            get
            {
                return Program.controller.GetModel().IsoDesc;
            }
        }
        /// <summary>
        /// MeteringModeDesc pairs with MeteringModeMap and SET_METERING_MODE.
        /// </summary>
        public EDSDK.EdsPropertyDesc MeteringModeDesc
        {
            get
            {
                return Program.controller.GetModel().MeteringModeDesc;
            }
        }
        /// <summary>
        /// Exposed here as MovieHfrDesc, it reads the model's MovieHFRDesc field; the casing
        /// differs between the two classes. It pairs with MovieHfrMap and SET_MOVIE_HFR.
        /// </summary>
        public EDSDK.EdsPropertyDesc MovieHfrDesc
        {
            get
            {
                return Program.controller.GetModel().MovieHFRDesc;
            }
        }
        /// <summary>
        /// MovieQualityDesc is the list the model stores for PropID_MovieParam, and it pairs with
        /// MovieQualityMap and SET_MOVIEQUALITY.
        /// </summary>
        public EDSDK.EdsPropertyDesc MovieQualityDesc
        {
            get
            {
                return Program.controller.GetModel().MovieQualityDesc;
            }
        }
        /// <summary>
        /// PictureStyleDesc pairs with PictureStyleMap and SET_PICTURESTYLE.
        /// </summary>
        public EDSDK.EdsPropertyDesc PictureStyleDesc
        {
            get
            {
                return Program.controller.GetModel().PictureStyleDesc;
            }
        }
        /// <summary>
        /// TvDesc pairs with TvMap and SET_TV.
        /// </summary>
        public EDSDK.EdsPropertyDesc TvDesc
        {
            get
            {
                return Program.controller.GetModel().TvDesc;
            }
        }
        /// <summary>
        /// WhiteBalanceDesc pairs with WhiteBalanceMap and SET_WHITE_BALANCE.
        /// </summary>
        public EDSDK.EdsPropertyDesc WhiteBalanceDesc
        {
            get
            {
                return Program.controller.GetModel().WhiteBalanceDesc;
            }
        }
        /// <summary>
        /// Named EvfAfDesc here, it reads the model's EvfAFModeDesc, the list for
        /// PropID_Evf_AFMode. It pairs with EvfAfMap and SET_EVF_AFMODE.
        /// </summary>
        public EDSDK.EdsPropertyDesc EvfAfDesc
        {
            get
            {
                return Program.controller.GetModel().EvfAFModeDesc;
            }
        }

        // Property IDs as uint
        public uint AeModePropId
        {
            // Each PropId property returns the same SDK constant that
            // CameraController._setProperties pairs with the matching SET_ command and that
            // CameraModel.PropertyIds lists. A value from here can therefore be compared with the
            // ID carried by a PROPERTY_CHANGED notification.
            get
            {
                return EDSDK.PropID_AEMode;
            }
        }
        public uint AspectPropId
        {
            get
            {
                return EDSDK.PropID_Aspect;
            }
        }
        public uint AvPropId
        {
            get
            {
                return EDSDK.PropID_Av;
            }
        }
        public uint DriveModePropId
        {
            get
            {
                return EDSDK.PropID_DriveMode;
            }
        }

        public uint ExposureCompensationPropId
        {
            get
            {
                return EDSDK.PropID_ExposureCompensation;
            }
        }

        public uint ImageQualityPropId
        {
            get
            {
                return EDSDK.PropID_ImageQuality;
            }
        }

        public uint IsoPropId
        {
            get
            {
                // Returns PropID_ISOSpeed, the ID whose value the model keeps in its Iso field.
                return EDSDK.PropID_ISOSpeed;
            }
        }

        public uint MeteringModePropId
        {
            get
            {
                return EDSDK.PropID_MeteringMode;
            }
        }

        public uint MovieHfrPropId
        {
            get
            {
                return EDSDK.PropID_MovieHFR;
            }
        }

        public uint MovieQualityPropId
        {
            get
            {
                // Returns PropID_MovieParam; the model and the controller use this same constant
                // for movie quality.
                return EDSDK.PropID_MovieParam;
            }
        }

        public uint PictureStylePropId
        {
            get
            {
                return EDSDK.PropID_PictureStyle;
            }
        }

        public uint TvPropId
        {
            get
            {
                return EDSDK.PropID_Tv;
            }
        }

        public uint WhiteBalancePropId
        {
            get
            {
                return EDSDK.PropID_WhiteBalance;
            }
        }
        public uint EvfAfPropId
        {
            get
            {
                // Returns PropID_Evf_AFMode. The separate PropID_AFMode, which the controller can
                // also set, has no counterpart among these properties.
                return EDSDK.PropID_Evf_AFMode;
            }
        }

        // Map keyed by uint
        public Dictionary<uint, string> EvfAfMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "Quick mode" },
            { 1u, "1-point AF" },
            { 2u, "Face+Tracking" },
            { 3u, "FlexiZone - Multi" },
            { 4u, "Zone AF" },
            { 5u, "Expand AF area" },
            { 6u, "Expand AF area: Around" },
            { 7u, "Large Zone AF: Horizontal" },
            { 8u, "Large Zone AF: Vertical" },
            { 9u, "Catch AF" },
            { 10u, "Spot AF" },
            { 11u, "Flexible Zone AF 1" },
            { 12u, "Flexible Zone AF 2" },
            { 13u, "Flexible Zone AF 3" },
            { 14u, "Whole area AF" },
            { uint.MaxValue, "unknown" }
        };
        /// <summary>
        /// The label tables map raw SDK values to display text. They are built by collection
        /// initializers that call Add, so a key listed twice throws ArgumentException while the
        /// SignalR object is being constructed. Key order does not matter to lookups. A value
        /// missing from a table, such as 18 here, gives an empty string from GetLabel and is left
        /// out of GetMap.
        /// </summary>
        public Dictionary<uint, string> AeModeMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "P" },
            { 1u, "Tv" },
            { 2u, "Av" },
            { 3u, "M" },
            { 55u, "Fv" },
            { 4u, "Bulb" },
            { 5u, "A-DEP" },
            { 6u, "DEP" },
            { 7u, "C1" },
            { 8u, "Lock" },
            { 9u, "GreenMode" },
            { 10u, "Night Portrait" },
            { 11u, "Sports" },
            { 12u, "Portrait" },
            { 13u, "Landscape" },
            { 14u, "Close-up" },
            { 15u, "No Strobo" },
            { 16u, "C2" },
            { 17u, "C3" },
            { 19u, "Creative Auto" },
            { 20u, "Movies" },
            { 21u, "Photo In Movie" },
            { 22u, "Scene Intelligent Auto" },
            { 23u, "Handheld Night Scene" },
            { 24u, "HDR Backlight Control" },
            { 25u, "SCN" },
            { 26u, "Kids" },
            { 27u, "Food" },
            { 28u, "Candlelight" },
            { 29u, "Creative filters" },
            { 30u, "Grainy B/W" },
            { 31u, "Soft focus" },
            { 32u, "Toy camera effect" },
            { 33u, "Fish-eye effect" },
            { 34u, "Water painting effect" },
            { 35u, "Miniature effect" },
            { 36u, "HDR art standard" },
            { 37u, "HDR art vivid" },
            { 38u, "HDR art bold" },
            { 39u, "HDR art embossed" },
            { 40u, "Dream" },
            { 41u, "Old Movies" },
            { 42u, "Memory" },
            { 43u, "Dramatic B&W" },
            { 44u, "Miniature effect movie" },
            { 45u, "Panning" },
            { 46u, "Group Photo" },
            { 49u, "HDR Movie" },
            { 50u, "Self Portrait" },
            { 51u, "Plus Movie Auto" },
            { 52u, "Smooth skin" },
            { 53u, "Panorama" },
            { 54u, "Silent Mode" },
            { 56u, "Art bold effect" },
            { 57u, "Fireworks" },
            { 58u, "Star portrait" },
            { 59u, "Star nightscape" },
            { 60u, "Star trails" },
            { 61u, "Star time-lapse movie" },
            { 62u, "Background blur" },
            { uint.MaxValue, "unknown" }
        };

        /// <summary>
        /// AspectMap has no uint.MaxValue entry, so an unlisted aspect value gives an empty label
        /// rather than "unknown".
        /// </summary>
        public Dictionary<uint, string> AspectMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "Full-frame" },
            { 1u, "1:1(aspect ratio)" },
            { 2u, "4:3(aspect ratio)" },
            { 7u, "16:9(aspect ratio)" },
            { 13u, "1.6x(crop)" }
        };

        /// <summary>
        /// Raw 0 maps to an empty label, so GetCurrent returns the same empty string for 0 as for
        /// an unlisted value, and GetMap includes such positions with empty text. Several raw
        /// values share a label, for example 12 and 13 both read "1.2". A label alone therefore
        /// cannot pick the raw value to set, but a position can.
        /// </summary>
        public Dictionary<uint, string> AvMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "" },
            { 8u, "1.0" },
            { 11u, "1.1" },
            { 12u, "1.2" },
            { 13u, "1.2" },
            { 16u, "1.4" },
            { 19u, "1.6" },
            { 20u, "1.8" },
            { 21u, "1.8" },
            { 24u, "2.0" },
            { 27u, "2.2" },
            { 28u, "2.5" },
            { 29u, "2.5" },
            { 32u, "2.8" },
            { 35u, "3.2" },
            { 128u, "3.3" },
            { 133u, "3.4" },
            { 36u, "3.5" },
            { 37u, "3.5" },
            { 40u, "4.0" },
            { 43u, "4.5" },
            { 44u, "4.5" },
            { 45u, "5.0" },
            { 48u, "5.6" },
            { 51u, "6.3" },
            { 52u, "6.7" },
            { 53u, "7.1" },
            { 56u, "8.0" },
            { 59u, "9.0" },
            { 60u, "9.5" },
            { 61u, "10" },
            { 64u, "11" },
            { 67u, "13" },
            { 68u, "13" },
            { 69u, "14" },
            { 72u, "16" },
            { 75u, "18" },
            { 76u, "19" },
            { 77u, "20" },
            { 80u, "22" },
            { 83u, "25" },
            { 84u, "27" },
            { 85u, "29" },
            { 88u, "32" },
            { 91u, "36" },
            { 92u, "38" },
            { 93u, "40" },
            { 96u, "45" },
            { 99u, "51" },
            { 100u, "54" },
            { 101u, "57" },
            { 104u, "64" },
            { 107u, "72" },
            { 108u, "76" },
            { 109u, "80" },
            { 112u, "91" },
            { 255u, "Auto" },
            { uint.MaxValue, "unknown" },
        };

        /// <summary>
        /// Thirteen raw values with no "unknown" fallback. Keys 2 and 3, among others, are absent
        /// and give empty labels.
        /// </summary>
        public Dictionary<uint, string> DriveModeMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "Single shooting" },
            { 1u, "Medium speed continuous" },
            { 4u, "High speed continuous" },
            { 5u, "Low speed continuous" },
            { 6u, "Single Silent(Soft) shooting" },
            { 7u, "Self-timer:Continuous" },
            { 16u, "Self-timer:10 sec" },
            { 17u, "Self-timer:2 sec" },
            { 18u, "High speed continuous +" },
            { 19u, "Silent single shooting" },
            { 20u, "Silent(Soft) contin shooting" },
            { 21u, "Silent HS continuous" },
            { 22u, "Silent(Soft) LS continuous" }
        };

        /// <summary>
        /// Keys 0 to 40 carry the positive labels and keys 216 to 253 the negative ones, as the
        /// entries show; for example, 3 reads "+1/3" and 253 reads "-1/3". A raw value between
        /// these two ranges has no entry.
        /// </summary>
        public Dictionary<uint, string> ExposureCompMap { get; } = new Dictionary<uint, string>()
        {
            { 40u, "+5" },
            { 37u, "+4 2/3" },
            { 36u, "+4 1/2" },
            { 35u, "+4 1/3" },
            { 32u, "+4" },
            { 29u, "+3 2/3" },
            { 28u, "+3 1/2" },
            { 27u, "+3 1/3" },
            { 24u, "+3" },
            { 21u, "+2 2/3" },
            { 20u, "+2 1/2" },
            { 19u, "+2 1/3" },
            { 16u, "+2" },
            { 13u, "+1 2/3" },
            { 12u, "+1 1/2" },
            { 11u, "+1 1/3" },
            { 8u, "+1" },
            { 5u, "+2/3" },
            { 4u, "+1/2" },
            { 3u, "+1/3" },
            { 0u, "0" },
            { 253u, "-1/3" },
            { 252u, "-1/2" },
            { 251u, "-2/3" },
            { 248u, "-1" },
            { 245u, "-1 1/3" },
            { 244u, "-1 1/2" },
            { 243u, "-1 2/3" },
            { 240u, "-2" },
            { 237u, "-2 1/3" },
            { 236u, "-2 1/2" },
            { 235u, "-2 2/3" },
            { 232u, "-3" },
            { 229u, "-3 1/3" },
            { 228u, "-3 1/2" },
            { 227u, "-3 2/3" },
            { 224u, "-4" },
            { 221u, "-4 1/3" },
            { 220u, "-4 1/2" },
            { 219u, "-4 2/3" },
            { 216u, "-5" },
            { uint.MaxValue, "unknown" }
        };


        /// <summary>
        /// Keys are whole raw values as the camera reports them, and lookups match only an exact
        /// value, so a variant not listed here gets an empty label. Some labels repeat under
        /// different keys, such as "RAW + Small2 Jpeg", so a label does not identify a single
        /// value.
        /// </summary>
        public Dictionary<uint, string> ImageQualityMap { get; } = new Dictionary<uint, string>()
        {
            { 6553359u, "CRAW" },
            { 6488192u, "CRAW + HEIF Large" },
            { 6488195u, "CRAW + HEIF Large Fine" },
            { 6488194u, "CRAW + HEIF Large Normal" },
            { 6488448u, "CRAW + HEIF Middle" },
            { 6489472u, "CRAW + HEIF Middle1" },
            { 6489728u, "CRAW + HEIF Middle2" },
            { 6488451u, "CRAW + HEIF Middle Fine" },
            { 6488450u, "CRAW + HEIF Middle Normal" },
            { 6491776u, "CRAW + HEIF Small1" },
            { 6491779u, "CRAW + HEIF Small1 Fine" },
            { 6491778u, "CRAW + HEIF Small1 Normal" },
            { 6492032u, "CRAW + HEIF Small2" },
            { 6492035u, "CRAW + HEIF Small2 Fine" },
            { 6488080u, "CRAW + Large Jpeg" },
            { 6488083u, "CRAW + Large Fine Jpeg" },
            { 6488082u, "CRAW + Large Normal Jpeg" },
            { 6489360u, "CRAW + Middle1 Jpeg" },
            { 6489363u, "CRAW + Middle1 Fine Jpeg" },
            { 6489362u, "CRAW + Middle1 Normal Jpeg" },
            { 6489616u, "CRAW + Middle2 Jpeg" },
            { 6489619u, "CRAW + Middle2 Fine Jpeg" },
            { 6489618u, "CRAW + Middle2 Normal Jpeg" },
            { 6488336u, "CRAW + Middle Jpeg" },
            { 6488339u, "CRAW + Middle Fine Jpeg" },
            { 6488338u, "CRAW + Middle Normal Jpeg" },
            { 6491664u, "CRAW + Small1 Jpeg" },
            { 6491667u, "CRAW + Small1 Fine Jpeg" },
            { 6491666u, "CRAW + Small1 Normal Jpeg" },
            { 6491920u, "CRAW + Small2 Jpeg" },
            { 6491923u, "CRAW + Small2 Fine Jpeg" },
            { 6492179u, "CRAW + Small3 Fine Jpeg" },
            { 6488592u, "CRAW + Small Jpeg" },
            { 6488595u, "CRAW + Small Fine Jpeg" },
            { 6488594u, "CRAW + Small Normal Jpeg" },
            { 8453903u, "HEIF Large" },
            { 8650511u, "HEIF Large Fine" },
            { 8584975u, "HEIF Large Normal" },
            { 25231119u, "HEIF Middle" },
            { 92339983u, "HEIF Middle1" },
            { 109117199u, "HEIF Middle2" },
            { 25427727u, "HEIF Middle Fine" },
            { 25362191u, "HEIF Middle Normal" },
            { 243334927u, "HEIF Small1" },
            { 243531535u, "HEIF Small1 Fine" },
            { 243465999u, "HEIF Small1 Normal" },
            { 260112143u, "HEIF Small2" },
            { 260308751u, "HEIF Small2 Fine" },
            { 1113871u, "Large Jpeg" },
            { 1310479u, "Large Fine Jpeg" },
            { 1244943u, "Large Normal Jpeg" },
            { 6618895u, "RAW" },
            { 6553616u, "RAW + Large Jpeg" },
            { 6553619u, "RAW + Large Fine Jpeg" },
            { 6553618u, "RAW + Large Normal Jpeg" },
            { 6554899u, "RAW + Middle1 Fine Jpeg" },
            { 6554896u, "RAW + Middle1 Jpeg" },
            { 6554898u, "RAW + Middle1 Normal Jpeg" },
            { 6555155u, "RAW + Middle2 Fine Jpeg" },
            { 6555152u, "RAW + Middle2 Jpeg" },
            { 6555154u, "RAW + Middle2 Normal Jpeg" },
            { 6553872u, "RAW + Middle Jpeg" },
            { 6553875u, "RAW + Middle Fine Jpeg" },
            { 6553874u, "RAW + Middle Normal Jpeg" },
            { 6557200u, "RAW + Small1 Jpeg" },
            { 6557203u, "RAW + Small1 Fine Jpeg" },
            { 6557202u, "RAW + Small1 Normal Jpeg" },
            { 6557456u, "RAW + Small2 Jpeg" },
            { 6557459u, "RAW + Small2 Jpeg" },
            { 6557715u, "RAW + Small3 Jpeg" },
            { 6554128u, "RAW + Small Jpeg" },
            { 6554131u, "RAW + Small Fine Jpeg" },
            { 6554130u, "RAW + Small Normal Jpeg" },
            { 85196559u, "Middle1 Fine Jpeg" },
            { 84999951u, "Middle1 Jpeg" },
            { 85131023u, "Middle1 Normal Jpeg" },
            { 101973775u, "Middle2 Fine Jpeg" },
            { 101777167u, "Middle2 Jpeg" },
            { 101908239u, "Middle2 Normal Jpeg" },
            { 17891087u, "Middle Jpeg" },
            { 18087695u, "Middle Fine Jpeg" },
            { 18022159u, "Middle Normal Jpeg" },
            { 23396111u, "Middle RAW" },
            { 23330832u, "Middle RAW + Large Jpeg" },
            { 23330835u, "Middle RAW + Large Fine Jpeg" },
            { 23330834u, "Middle RAW + Large Normal Jpeg" },
            { 23332115u, "Middle RAW + Middle1 Fine Jpeg" },
            { 23332112u, "Middle RAW + Middle1 Jpeg" },
            { 23332114u, "Middle RAW + Middle1 Normal Jpeg" },
            { 23332371u, "Middle RAW + Middle2 Fine Jpeg" },
            { 23332368u, "Middle RAW + Middle2 Jpeg" },
            { 23332370u, "Middle RAW + Middle2 Normal Jpeg" },
            { 23331091u, "Middle RAW + Middle Fine Jpeg" },
            { 23331090u, "Middle RAW + Middle Normal Jpeg" },
            { 23334419u, "Middle RAW + Small1 Fine Jpeg" },
            { 23334418u, "Middle RAW + Small1 Normal Jpeg" },
            { 23334675u, "Middle RAW + Small2 Jpeg" },
            { 23334931u, "Middle RAW + Small3 Jpeg" },
            { 23331344u, "Middle RAW + Small Jpeg" },
            { 23331347u, "Middle RAW + Small Fine Jpeg" },
            { 23331346u, "Middle RAW + Small Normal Jpeg" },
            { 6553728u, "RAW \u00A0+ HEIF Large" },
            { 6553731u, "RAW + HEIF Large Fine" },
            { 6553730u, "RAW + HEIF Large Normal" },
            { 6553984u, "RAW + HEIF Middle" },
            { 6555008u, "RAW + HEIF Middle1" },
            { 6555264u, "RAW + HEIF Middle2" },
            { 6553987u, "RAW + HEIF Middle Fine" },
            { 6553986u, "RAW + HEIF Middle Normal" },
            { 6557312u, "RAW + HEIF Small1" },
            { 6557315u, "RAW + HEIF Small1 Fine" },
            { 6557314u, "RAW + HEIF Small1 Normal" },
            { 6557568u, "RAW + HEIF Small2" },
            { 6557571u, "RAW + HEIF Small2 Fine" },
            { 235994895u, "Small1 Jpeg" },
            { 236191503u, "Small1 Fine Jpeg" },
            { 236125967u, "Small1 Normal Jpeg" },
            { 252772111u, "Small2 Jpeg" },
            { 252968719u, "Small2 Jpeg" },
            { 269745935u, "Small3 Jpeg" },
            { 34668303u, "Small Jpeg" },
            { 34864911u, "Small Fine Jpeg" },
            { 34799375u, "Small Normal Jpeg" },
            { 40173327u, "Small RAW" },
            { 40108048u, "Small RAW + Large Jpeg" },
            { 40108051u, "Small RAW + Large Fine Jpeg" },
            { 40108050u, "Small RAW + Large Normal Jpeg" },
            { 40109331u, "Small RAW + Middle1 Fine Jpeg" },
            { 40109328u, "Small RAW + Middle1 Jpeg" },
            { 40109330u, "Small RAW + Middle1 Normal Jpeg" },
            { 40109587u, "Small RAW + Middle2 Fine Jpeg" },
            { 40109584u, "Small RAW + Middle2 Jpeg" },
            { 40109586u, "Small RAW + Middle2 Normal Jpeg" },
            { 40108307u, "Small RAW + Middle Fine Jpeg" },
            { 40108306u, "Small RAW + Middle Normal Jpeg" },
            { 40111635u, "Small RAW + Small1 Fine Jpeg" },
            { 40111634u, "Small RAW + Small1 Normal Jpeg" },
            { 40111891u, "Small RAW + Small2 Jpeg" },
            { 40112147u, "Small RAW + Small3 Jpeg" },
            { 40108560u, "Small RAW + Small Jpeg" },
            { 40108563u, "Small RAW + Small Fine Jpeg" },
            { 40108562u, "Small RAW + Small Normal Jpeg" }
        };

        /// <summary>
        /// Raw 0 is labeled "Auto", so here an automatic setting can be told apart from an unlisted
        /// value, unlike in AvMap, where 0 is empty.
        /// </summary>
        public Dictionary<uint, string> IsoMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "Auto" },
            { 40u, "6" },
            { 48u, "12" },
            { 56u, "25" },
            { 64u, "50" },
            { 72u, "100" },
            { 75u, "125" },
            { 77u, "160" },
            { 80u, "200" },
            { 83u, "250" },
            { 85u, "320" },
            { 88u, "400" },
            { 91u, "500" },
            { 93u, "640" },
            { 96u, "800" },
            { 99u, "1000" },
            { 101u, "1250" },
            { 104u, "1600" },
            { 107u, "2000" },
            { 109u, "2500" },
            { 112u, "3200" },
            { 115u, "4000" },
            { 117u, "5000" },
            { 120u, "6400" },
            { 123u, "8000" },
            { 125u, "10000" },
            { 128u, "12800" },
            { 131u, "16000" },
            { 133u, "20000" },
            { 136u, "25600" },
            { 139u, "32000" },
            { 141u, "40000" },
            { 144u, "51200" },
            { 147u, "64000" },
            { 149u, "80000" },
            { 152u, "102400" },
            { 160u, "204800" },
            { 168u, "409600" },
            { 176u, "819200" },
            { uint.MaxValue, "unknown" }
        };

        /// <summary>
        /// Only four metering values are listed, plus the uint.MaxValue fallback.
        /// </summary>
        public Dictionary<uint, string> MeteringModeMap { get; } = new Dictionary<uint, string>()
        {
            { 1u, "Spot metering" },
            { 3u, "Evaluative metering" },
            { 4u, "Partial metering" },
            { 5u, "Center-weighted average" },
            { uint.MaxValue, "unknown" }
        };
        /// <summary>
        /// Two entries and no fallback, so any raw value other than 0 or 1 gives an empty label.
        /// </summary>
        public Dictionary<uint, string> MovieHfrMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "Disable" },
            { 1u, "Enable" }
        };
        /// <summary>
        /// Raw 0 maps to an empty label. The same label text appears under more than one key, for
        /// example "1920x1080_2398_alli_editing" under both 528 and 4624, so labels do not identify
        /// raw values.
        /// </summary>
        public Dictionary<uint, string> MovieQualityMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "" },
            { 512u, "1920x1080_2398" },
            { 528u, "1920x1080_2398_alli_editing" },
            { 560u, "1920x1080_2398_ipb_standard" },
            { 768u, "1920x1080_2400" },
            { 784u, "1920x1080_2400_alli_editing" },
            { 816u, "1920x1080_2400_ipb_standard" },
            { 1024u, "1920x1080_2500" },
            { 1040u, "1920x1080_2500_alli_editing" },
            { 1072u, "1920x1080_2500_ipb_standard" },
            { 1280u, "1920x1080_2997" },
            { 1296u, "1920x1080_2997_alli_editing" },
            { 1328u, "1920x1080_2997_ipb_standard" },
            { 1552u, "1920x1080_5000_alli_editing" },
            { 1584u, "1920x1080_5000_ipb_standard" },
            { 1808u, "1920x1080_5994_alli_editing" },
            { 1840u, "1920x1080_5994_ipb_standard" },
            { 4624u, "1920x1080_2398_alli_editing" },
            { 4656u, "1920x1080_2398_ipb_standard" },
            { 4657u, "1920x1080_2398_ipb_light" },
            { 4880u, "1920x1080_2400_alli_editing" },
            { 4912u, "1920x1080_2400_ipb_standard" },
            { 4913u, "1920x1080_2400_ipb_light" },
            { 5136u, "1920x1080_2500_alli_editing" },
            { 5168u, "1920x1080_2500_ipb_standard" },
            { 5169u, "1920x1080_2500_ipb_light" },
            { 5392u, "1920x1080_2997_alli_editing" },
            { 5424u, "1920x1080_2997_ipb_standard" },
            { 5425u, "1920x1080_2997_ipb_light" },
            { 5648u, "1920x1080_5000_alli_editing" },
            { 5680u, "1920x1080_5000_ipb_standard" },
            { 5681u, "1920x1080_5000_ipb_light" },
            { 5904u, "1920x1080_5994_alli_editing" },
            { 5936u, "1920x1080_5994_ipb_standard" },
            { 5937u, "1920x1080_5994_ipb_light" },
            { 6160u, "1920x1080_10000_alli_editing" },
            { 6192u, "1920x1080_10000_ipb_standard" },
            { 6193u, "1920x1080_10000_ipb_light" },
            { 6416u, "1920x1080_11988_alli_editing" },
            { 6448u, "1920x1080_11988_ipb_standard" },
            { 6449u, "1920x1080_11988_ipb_light" },
            { 6704u, "1920x1080_15000_ipb_standard" },
            { 6705u, "1920x1080_15000_ipb_light" },
            { 6960u, "1920x1080_17982_ipb_standard" },
            { 6961u, "1920x1080_17982_ipb_light" },
            { 67072u, "1280x720_5000" },
            { 67328u, "1280x720_5994" },
            { 67600u, "1280x720_1000_alli_editing" },
            { 67856u, "1280x720_1199_alli_editing" },
            { 70704u, "1280x720_2500_ipb_standard" },
            { 70705u, "1280x720_5000_ipb_standard" },
            { 70960u, "1280x720_2997_ipb_standard" },
            { 70961u, "1280x720_2997_ipb_light" },
            { 71184u, "1280x720_5000_alli_editing" },
            { 71216u, "1280x720_5000_ipb_standard" },
            { 71440u, "1280x720_5994_alli_editing" },
            { 71472u, "1280x720_5994_ipb_standard" },
            { 71696u, "1280x720_10000_alli_editing" },
            { 71728u, "1280x720_10000_ipb_standard" },
            { 71952u, "1280x720_11988_alli_editing" },
            { 71984u, "1280x720_11988_ipb_standard" },
            { 132096u, "640x480_2500" },
            { 132352u, "640x480_2397" },
            { 197184u, "4096x2160_2398_motion_jpg" },
            { 197440u, "4096x2160_2400_motion_jpg" },
            { 197696u, "4096x2160_2500_motion_jpg" },
            { 197952u, "4096x2160_2997_motion_jpg" },
            { 201232u, "4096x2160_2398_alli_editing" },
            { 201264u, "4096x2160_2398_ipb_standard" },
            { 201265u, "4096x2160_2398_ipb_light" },
            { 201488u, "4096x2160_2400_alli_editing" },
            { 201520u, "4096x2160_2400_ipb_standard" },
            { 201521u, "4096x2160_2400_ipb_light" },
            { 201744u, "4096x2160_2500_alli_editing" },
            { 201776u, "4096x2160_2500_ipb_standard" },
            { 201777u, "4096x2160_2500_ipb_light" },
            { 202000u, "4096x2160_2997_alli_editing" },
            { 202032u, "4096x2160_2997_ipb_standard" },
            { 202033u, "4096x2160_2997_ipb_light" },
            { 202256u, "4096x2160_5000_alli_editing" },
            { 202288u, "4096x2160_5000_ipb_standard" },
            { 202289u, "4096x2160_5000_ipb_light" },
            { 202512u, "4096x2160_5994_alli_editing" },
            { 202544u, "4096x2160_5994_ipb_standard" },
            { 202545u, "4096x2160_5994_ipb_light" },
            { 202768u, "4096x2160_10000_alli_editing" },
            { 203024u, "4096x2160_11988_alli_editing" },
            { 332304u, "3840x2160_2398_alli_editing" },
            { 332336u, "3840x2160_2398_ipb_standard" },
            { 332337u, "3840x2160_2398_ipb_light" },
            { 332560u, "3840x2160_2400_alli_editing" },
            { 332592u, "3840x2160_2400_ipb_standard" },
            { 332593u, "3840x2160_2400_ipb_light" },
            { 332816u, "3840x2160_2500_alli_editing" },
            { 332848u, "3840x2160_2500_ipb_standard" },
            { 332849u, "3840x2160_2500_ipb_light" },
            { 333072u, "3840x2160_2997_alli_editing" },
            { 333104u, "3840x2160_2997_ipb_standard" },
            { 333105u, "3840x2160_2997_ipb_light" },
            { 333328u, "3840x2160_5000_alli_editing" },
            { 333360u, "3840x2160_5000_ipb_standard" },
            { 333361u, "3840x2160_5000_ipb_light" },
            { 333584u, "3840x2160_5994_alli_editing" },
            { 333616u, "3840x2160_5994_ipb_standard" },
            { 333617u, "3840x2160_5994_ipb_light" },
            { 333840u, "3840x2160_10000_alli_editing" },
            { 334096u, "3840x2160_11988_alli_editing" },
            { 528912u, "8192x4320_2398_alli_editing" },
            { 528944u, "8192x4320_2398_ipb_standard" },
            { 528945u, "8192x4320_2398_ipb_light" },
            { 529168u, "8192x4320_2400_alli_editing" },
            { 529200u, "8192x4320_2400_ipb_standard" },
            { 529201u, "8192x4320_2400_ipb_light" },
            { 529424u, "8192x4320_2500_alli_editing" },
            { 529456u, "8192x4320_2500_ipb_standard" },
            { 529457u, "8192x4320_2500_ipb_light" },
            { 529680u, "8192x4320_2997_alli_editing" },
            { 529712u, "8192x4320_2997_ipb_standard" },
            { 529713u, "8192x4320_2997_ipb_light" },
            { 594448u, "7680x4320_2398_alli_editing" },
            { 594480u, "7680x4320_2398_ipb_standard" },
            { 594481u, "7680x4320_2398_ipb_light" },
            { 594736u, "7680x4320_2400_ipb_standard" },
            { 594737u, "7680x4320_2400_ipb_light" },
            { 594960u, "7680x4320_2500_alli_editing" },
            { 594992u, "7680x4320_2500_ipb_standard" },
            { 594993u, "7680x4320_2500_ipb_light" },
            { 595216u, "7680x4320_2997_alli_editing" },
            { 595248u, "7680x4320_2997_ipb_standard" },
            { 595249u, "7680x4320_2997_ipb_light" },
            { 668272u, "2398_raw" },
            { 668273u, "2398_raw_light" },
            { 668528u, "2400_raw" },
            { 668529u, "2400_raw_light" },
            { 668784u, "2500_raw" },
            { 668785u, "2500_raw_light" },
            { 669040u, "2997_raw" },
            { 669041u, "2997_raw_light" },
            { 669296u, "5000_raw" },
            { 669552u, "5994_raw" },
            { 134222352u, "1920x1080_2398_alli_editing_crop" },
            { 134222384u, "1920x1080_2398_ipb_standard_crop" },
            { 134222385u, "1920x1080_2398_ipb_light_crop" },
            { 134222864u, "1920x1080_2500_alli_editing_crop" },
            { 134222896u, "1920x1080_2500_ipb_standard_crop" },
            { 134222897u, "1920x1080_2500_ipb_light_crop" },
            { 134223120u, "1920x1080_2997_alli_editing_crop" },
            { 134223152u, "1920x1080_2997_ipb_standard_crop" },
            { 134223153u, "1920x1080_2997_ipb_light_crop" },
            { 134223376u, "1920x1080_5000_alli_editing_crop" },
            { 134223408u, "1920x1080_5000_ipb_standard_crop" },
            { 134223409u, "1920x1080_5000_ipb_light_crop" },
            { 134223632u, "1920x1080_5994_alli_editing_crop" },
            { 134223664u, "1920x1080_5994_ipb_standard_crop" },
            { 134223665u, "1920x1080_5994_ipb_light_crop" },
            { 134223888u, "1920x1080_10000_alli_editing_crop" },
            { 134224144u, "1920x1080_11988_alli_editing_crop" },
            { 134418960u, "4096x2160_2398_alli_editing_crop" },
            { 134418992u, "4096x2160_2398_ipb_standard_crop" },
            { 134418993u, "4096x2160_2398_ipb_light_crop" },
            { 134419216u, "4096x2160_2400_alli_editing_crop" },
            { 134419248u, "4096x2160_2400_ipb_standard_crop" },
            { 134419249u, "4096x2160_2400_ipb_light_crop" },
            { 134419472u, "4096x2160_2500_alli_editing_crop" },
            { 134419504u, "4096x2160_2500_ipb_standard_crop" },
            { 134419505u, "4096x2160_2500_ipb_light_crop" },
            { 134419728u, "4096x2160_2997_alli_editing_crop" },
            { 134419760u, "4096x2160_2997_ipb_standard_crop" },
            { 134419761u, "4096x2160_2997_ipb_light_crop" },
            { 134419984u, "4096x2160_5000_alli_editing_crop" },
            { 134420016u, "4096x2160_5000_ipb_standard_crop" },
            { 134420017u, "4096x2160_5000_ipb_light_crop" },
            { 134420240u, "4096x2160_5994_alli_editing_crop" },
            { 134420272u, "4096x2160_5994_ipb_standard_crop" },
            { 134420273u, "4096x2160_5994_ipb_light_crop" },
            { 134550032u, "3840x2160_2398_alli_editing_crop" },
            { 134550064u, "3840x2160_2398_ipb_standard_crop" },
            { 134550065u, "3840x2160_2398_ipb_light_crop" },
            { 134550544u, "3840x2160_2500_alli_editing_crop" },
            { 134550576u, "3840x2160_2500_ipb_standard_crop" },
            { 134550577u, "3840x2160_2500_ipb_light_crop" },
            { 134550800u, "3840x2160_2997_alli_editing_crop" },
            { 134550832u, "3840x2160_2997_ipb_standard_crop" },
            { 134550833u, "3840x2160_2997_ipb_light_crop" },
            { 134551056u, "3840x2160_5000_alli_editing_crop" },
            { 134551088u, "3840x2160_5000_ipb_standard_crop" },
            { 134551089u, "3840x2160_5000_ipb_light_crop" },
            { 134551312u, "3840x2160_5994_alli_editing_crop" },
            { 134551344u, "3840x2160_5994_ipb_standard_crop" },
            { 134551345u, "3840x2160_5994_ipb_light_crop" },
            { 268767792u, "3840x2160_fine_2398_ipb_standard" },
            { 268767793u, "3840x2160_fine_2398_ipb_light" },
            { 268768304u, "3840x2160_fine_2500_ipb_standard" },
            { 268768305u, "3840x2160_fine_2500_ipb_light" },
            { 268768560u, "3840x2160_fine_2997_ipb_standard" },
            { 268768561u, "3840x2160_fine_2997_ipb_light" },
            { uint.MaxValue, "unknown" }
        };

        /// <summary>
        /// Fourteen entries with no fallback. The 129 group is listed before the 33 and 65 groups,
        /// which does not affect lookups.
        /// </summary>
        public Dictionary<uint, string> PictureStyleMap { get; } = new Dictionary<uint, string>()
        {
            { 129u, "Standard" },
            { 130u, "Portrait" },
            { 131u, "Landsscape" },
            { 132u, "Neutral" },
            { 133u, "Faithful" },
            { 134u, "Monochrome" },
            { 135u, "Auto" },
            { 136u, "FineDetail" },
            { 33u, "User Def. 1" },
            { 34u, "User Def. 2" },
            { 35u, "User Def. 3" },
            { 65u, "PC1" },
            { 66u, "PC2" },
            { 67u, "PC3" }
        };

        /// <summary>
        /// Several raw values share a label, such as 20 and 21 both reading "20''" and 83 and 84
        /// both reading "10", so GetMap can return the same text under different positions.
        /// </summary>
        public Dictionary<uint, string> TvMap { get; } = new Dictionary<uint, string>()
        {
            { 4u, "Auto" },
            { 12u, "Bulb" },
            { 16u, "30''" },
            { 19u, "25''" },
            { 20u, "20''" },
            { 21u, "20''" },
            { 24u, "15''" },
            { 27u, "13''" },
            { 28u, "10''" },
            { 29u, "10''" },
            { 32u, "8''" },
            { 35u, "6''" },
            { 36u, "6''" },
            { 37u, "5''" },
            { 40u, "4''" },
            { 43u, "3''2" },
            { 44u, "3''" },
            { 45u, "2''5" },
            { 48u, "2''" },
            { 51u, "1''6" },
            { 52u, "1''5" },
            { 53u, "1''3" },
            { 56u, "1''" },
            { 59u, "0''8" },
            { 60u, "0''7" },
            { 61u, "0''6" },
            { 64u, "0''5" },
            { 67u, "0''4" },
            { 68u, "0''3" },
            { 69u, "0''3" },
            { 72u, "4" },
            { 75u, "5" },
            { 76u, "6" },
            { 77u, "6" },
            { 80u, "8" },
            { 83u, "10" },
            { 84u, "10" },
            { 85u, "13" },
            { 88u, "15" },
            { 91u, "20" },
            { 92u, "20" },
            { 93u, "25" },
            { 96u, "30" },
            { 99u, "40" },
            { 100u, "45" },
            { 101u, "50" },
            { 104u, "60" },
            { 107u, "80" },
            { 108u, "90" },
            { 109u, "100" },
            { 112u, "125" },
            { 115u, "160" },
            { 116u, "180" },
            { 117u, "200" },
            { 120u, "250" },
            { 123u, "320" },
            { 124u, "350" },
            { 125u, "400" },
            { 128u, "500" },
            { 131u, "640" },
            { 132u, "750" },
            { 133u, "800" },
            { 136u, "1000" },
            { 139u, "1250" },
            { 140u, "1500" },
            { 141u, "1600" },
            { 144u, "2000" },
            { 147u, "2500" },
            { 148u, "3000" },
            { 149u, "3200" },
            { 152u, "4000" },
            { 155u, "5000" },
            { 156u, "6000" },
            { 157u, "6400" },
            { 160u, "8000" },
            { 163u, "10000" },
            { 165u, "12800" },
            { 168u, "16000" },
            { uint.MaxValue, "unknown" }
        };

        /// <summary>
        /// No fallback entry. Raw 7, 13, 14 and 22 are not listed and give empty labels.
        /// </summary>
        public Dictionary<uint, string> WhiteBalanceMap { get; } = new Dictionary<uint, string>()
        {
            { 0u, "Auto: Ambience priority" },
            { 1u, "Daylight" },
            { 2u, "Cloudy" },
            { 3u, "Tungsten light" },
            { 4u, "White fluorescent light" },
            { 5u, "Flash" },
            { 6u, "Custom1" },
            { 8u, "Shade" },
            { 9u, "Color temp." },
            { 10u, "Custom white balance: PC-1" },
            { 11u, "Custom white balance: PC-2" },
            { 12u, "Custom white balance: PC-3" },
            { 15u, "Custom2" },
            { 16u, "Custom3" },
            { 17u, "Underwater" },
            { 18u, "Custom4" },
            { 19u, "Custom5" },
            { 20u, "Custom white balance: PC-4" },
            { 21u, "Custom white balance: PC-5" },
            { 23u, "Auto: White priority" }
        };

        /// <summary>
        /// Builds a JSON object from position to label for every value the camera reports as
        /// allowed in desc. The keys are positions in desc.PropDesc, not raw property values.
        /// Values with no entry in map are left out, so the keys can have gaps; for example, if
        /// entries 0 and 2 are known and entry 1 is not, the result is {"0":"...","2":"..."}. When
        /// desc.NumElements is zero, the result is "{}".
        /// </summary>
        public string GetMap(EDSDK.EdsPropertyDesc desc, Dictionary<uint, string> map)
        {
            // A new dictionary is built on each call, so the JSON reflects desc as it stands at
            // that moment.
            var myValues = new Dictionary<int, string>();
            // NumElements bounds the loop rather than PropDesc.Length, so only the entries the
            // camera filled in are read.
            for (int i = 0; i < desc.NumElements; i++)
            {
                // The raw value is cast to uint so that it matches the uint keys of the label
                // maps. The uint.MaxValue "unknown" entries can only be hit when the raw value is
                // -1.
                uint key = (uint)desc.PropDesc[i];
                // Attempt to retrieve the string from map
                string value;
                // TryGetValue avoids the KeyNotFoundException that the indexer would throw for an
                // unlisted value.
                if (map.TryGetValue(key, out value))
                {
                    // The position i is stored, not the raw key, so two positions whose raw values
                    // share a label both appear, each with its own key.
                    myValues[i] = value;
                }
            }
            // System.Text.Json writes the int keys of the dictionary as JSON property name
            // strings.
            return JsonSerializer.Serialize(myValues);
        }

        /// <summary>
        /// Returns the label for the value at one position in desc. It returns an empty string when
        /// index is outside 0..NumElements-1 or when the value has no entry in map, so the caller
        /// never gets null from here.
        /// </summary>
        public string GetMap(int index, EDSDK.EdsPropertyDesc desc, Dictionary<uint, string> map)
        {
            // For example, with NumElements 3, index 2 is looked up, while index 3 or -1 returns
            // the empty string without touching PropDesc.
            if (index >= 0 && index < desc.NumElements)
            {
                // Uses the same signed-to-unsigned cast as the other GetMap and GetKey, so it
                // builds the same key they do.
                uint key = (uint)desc.PropDesc[index];
                // Attempt to retrieve the string from map
                string value;
                if (map.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            // Reached both for an index outside the list and for an unlisted value, so the caller
            // cannot tell the two cases apart.
            return string.Empty;
        }

        /// <summary>
        /// Returns the label of a value the camera reports, or an empty string when map has no
        /// entry for it.
        /// </summary>
        public string GetLabel(Dictionary<uint, string> map, uint value)
        {
            string label;
            // Used for values read straight from the model, which are already raw uint values, so
            // no cast is needed.
            return map.TryGetValue(value, out label) ? label : string.Empty;
        }

    /// <summary>
    /// Returns the readable label for the current value of one property. When a position was stored
    /// in Program.Map by a set request, the label comes from the camera's allowed-value list at
    /// that position. Otherwise it comes from the model's live value, and a value the table does
    /// not hold gives an empty string. It returns null only for an enum value not listed here.
    /// </summary>
    public string GetCurrent(Properties  properties)
        {
            // Every branch below follows the same two paths for its own property; only the desc,
            // the label table and the model field change.
            if (properties ==  Properties.AeMode)
            {
                int key;
                // Program.Map holds positions chosen by the hub through SetValue, not raw property
                // values. That is why they go through GetMap with the matching desc and are not
                // used to index the label table directly.
                if (Program.Map.TryGetValue(properties, out key)) 
                {
                    // Worked example: if Program.Map holds 2 for AeMode and AeModeDesc lists raw
                    // 0, 1 and 3, position 2 is raw 3 and the reply is "M". While the entry stays
                    // in Program.Map, this path wins over the model's live value. If the camera
                    // later reports a new list, the stored position is read against that new list.
                    return GetMap(key, AeModeDesc, AeModeMap);

                }
                else
                    return GetLabel(AeModeMap, Program.controller.GetModel().AEMode);
            }
            else if (properties == Properties.Aspect)
            {
                int key;
                // Without a stored position, the model's raw Aspect value is labeled through
                // AspectMap; an unlisted value gives an empty string because AspectMap has no
                // fallback.
                if (Program.Map.TryGetValue(properties, out key))
                {
                    return GetMap(key, AspectDesc, AspectMap);
                }
                else
                    return GetLabel(AspectMap, Program.controller.GetModel().Aspect);

            }
            else if (properties == Properties.Av)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // Example: a stored position 4, with AvDesc listing 24, 27, 28, 29 and 32,
                    // reads raw 32, labeled "2.8".
                    return GetMap(key, AvDesc, AvMap);
                }
                else
                    return GetLabel(AvMap, Program.controller.GetModel().Av);

            }
            else if (properties == Properties.DriveMode)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // A stored position reads through DriveModeDesc. Without one, a raw model
                    // value of 4 gives "High speed continuous".
                    return GetMap(key, DriveModeDesc, DriveModeMap);
                }
                else
                    return GetLabel(DriveModeMap, Program.controller.GetModel().DriveMode);

            }
            else if (properties == Properties.ExposureCompensation)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // The table here is ExposureCompMap. Without a stored position, a raw 248 from
                    // the model reads "-1".
                    return GetMap(key, ExposureCompensationDesc, ExposureCompMap);
                }
                else
                    return GetLabel(ExposureCompMap, Program.controller.GetModel().ExposureCompensation);

            }
            else if (properties == Properties.ImageQuality)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // Image quality values are looked up whole, so an unlisted raw value, stored
                    // or live, gives an empty reply.
                    return GetMap(key, ImageQualityDesc, ImageQualityMap);
                }
                else
                    return GetLabel(ImageQualityMap, Program.controller.GetModel().ImageQuality);

            }
            else if (properties == Properties.Iso)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // Example without a stored position: a model Iso of 72 reads "100", and an Iso
                    // of 0 reads "Auto".
                    return GetMap(key, IsoDesc, IsoMap);
                }
                else
                    return GetLabel(IsoMap, Program.controller.GetModel().Iso);

            }
            else if (properties == Properties.MeteringMode)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // Without a stored position, a model MeteringMode of 3 reads "Evaluative
                    // metering".
                    return GetMap(key, MeteringModeDesc, MeteringModeMap);
                }
                else
                    return GetLabel(MeteringModeMap, Program.controller.GetModel().MeteringMode);

            }
            else if (properties == Properties.MovieHfr)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // MovieHfrMap has only two labels, so any raw value other than 0 or 1, stored
                    // or live, yields an empty string.
                    return GetMap(key, MovieHfrDesc, MovieHfrMap);
                }
                else
                    return GetLabel(MovieHfrMap, Program.controller.GetModel().MovieHFR);
            }
            else if (properties == Properties.MovieQuality)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // The model keeps this value under PropID_MovieParam, and a raw 0 yields an
                    // empty label.
                    return GetMap(key, MovieQualityDesc, MovieQualityMap);
                }
                else
                    return GetLabel(MovieQualityMap, Program.controller.GetModel().MovieQuality);

            }
            else if (properties == Properties.PictureStyle)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // Without a stored position, a model PictureStyle of 129 reads "Standard".
                    return GetMap(key, PictureStyleDesc, PictureStyleMap);
                }
                else
                    return GetLabel(PictureStyleMap, Program.controller.GetModel().PictureStyle);

            }
            else if (properties == Properties.Tv)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // Example: a stored position 0, with TvDesc listing 96 and 104, reads raw 96,
                    // labeled "30".
                    return GetMap(key, TvDesc, TvMap);

                }
                else
                    return GetLabel(TvMap, Program.controller.GetModel().Tv);

            }
            else if (properties == Properties.WhiteBalance)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // Without a stored position, a model WhiteBalance of 1 reads "Daylight".
                    return GetMap(key, WhiteBalanceDesc, WhiteBalanceMap);
                }
                else
                    return GetLabel(WhiteBalanceMap, Program.controller.GetModel().WhiteBalance);

            }
            else if (properties == Properties.EvfAfMode)
            {
                int key;
                if (Program.Map.TryGetValue(properties, out key))
                {
                    // This branch uses EvfAfDesc and the model's EvfAFMode, the live view AF
                    // setting, not the still-image AFMode.
                    return GetMap(key, EvfAfDesc, EvfAfMap);
                }
                else
                    return GetLabel(EvfAfMap, Program.controller.GetModel().EvfAFMode);

            }
            // Reached only for a cast int outside 0 to 13. The read handler never passes such a
            // value, since it calls GetCurrent with named members.
            return null;
        }
        /// <summary>
        /// Turns a position chosen by the hub into the raw property value at that position in desc.
        /// Unlike GetMap, there is no range check. An index past the end of PropDesc throws
        /// IndexOutOfRangeException, and an index inside the array but at or beyond NumElements
        /// returns whatever is stored in that slot.
        /// </summary>
        public uint GetKey(int index, EDSDK.EdsPropertyDesc desc)
        {
            // In the default unchecked context the cast keeps the bits, so a raw -1 becomes
            // 4294967295 (uint.MaxValue), while a positive value such as 72 stays 72.
            return (uint)desc.PropDesc[index];
        }
        /// <summary>
        /// Creates the hub connection, registers the three inbound handlers and the Closed handler,
        /// then starts the connection. All handlers must be registered before StartAsync so that no
        /// message arriving right after the connect is missed. Assigning Instance first lets other
        /// code reach this object while the connection is still being set up.
        /// </summary>
        public async Task InitSignalR( Form form)
        {
            Instance = this;
            // Calling InitSignalR again replaces the static _connection, so every instance's
            // SendCommand then uses the newest one. The builder only configures the connection;
            // nothing connects until StartAsync below.
            _connection = new HubConnectionBuilder()
          .WithUrl(ServerUrl, options =>
          {
              // Only WebSockets is allowed, so the negotiation step cannot fall back to
              // Server-Sent Events or long polling.
              options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.WebSockets;
          })
          .Build();

            // Handle receiving commands from server
            _connection.On<int>(Command, async (command) =>
            {
                // The raw number is logged before the cast, so an out-of-range value is visible in
                // the console.
                Console.WriteLine($"Received command: {command}");
                // The last command is kept in a field, so a second command arriving before this
                // handler finishes overwrites it.
                _command = (Commands)command;
                // The controller is read once here, while the cases that use Program.controller
                // read the static again when they run.
                CameraController controller = Program.controller;
                // Cases that need an SDK action call ActionPerformed synchronously, so the handler
                // does not finish until the controller has taken its lock and the command has
                // returned.
                switch (_command)
                {
                    case Commands.TakePicture:
                        // The acknowledgement is sent before the action runs, so the hub hears
                        // "received" even if the capture later fails.
                        await SendCommand("TakePicture command received");
                        // Inside the controller, TAKE_PICTURE becomes CameraCommand_TakePicture
                        // with parameter 0. Any file transfer comes through the DOWNLOAD path
                        // started by the SDK object event, not through this case.
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.TAKE_PICTURE, IntPtr.Zero));
                        break;
                    case Commands.EvfStart:
                        await SendCommand("EvfStart command received");
                        // START_EVF makes the controller build a LiveViewCommand with true as its
                        // start flag.
                        controller.ActionPerformed(new ActionEvent(ActionEvent.Command.START_EVF, IntPtr.Zero));
                        break;
                    case Commands.EvfEnd:
                        // The acknowledgement text says "EndEvf" while the enum member is EvfEnd,
                        // so a hub that matches replies by text has to expect "EndEvf command
                        // received".
                        await SendCommand("EndEvf command received");
                        controller.ActionPerformed(new ActionEvent(ActionEvent.Command.END_EVF, IntPtr.Zero));
                        break;
                    case Commands.LiveViewGet:
                        // This case only sends an acknowledgement. No live view image is fetched
                        // or returned here.
                        await SendCommand("LiveViewGet command received");
                        break;
                    case Commands.BatteryLevel:
                        // Status replies reuse the command's own number as the first argument, so
                        // the hub can match the value to its request.
                        await SendCommand((int)Commands.BatteryLevel, Program.controller.GetModel().BatteryLevel.ToString());
                        break;

                    // The reply is Program.PathImage as it is at this moment. PathImages below
                    // works the same way with its own field.
                    case Commands.PathImage:
                        await SendCommand((int)Commands.PathImage, Program.PathImage);
                        break;

                    case Commands.PathImages:
                        await SendCommand((int)Commands.PathImages, Program.PathImages);
                        break;
                    case Commands.ExePath:
                        // Application.ExecutablePath is the full path of the running executable,
                        // file name included.
                        await SendCommand((int)Commands.ExePath, Application.ExecutablePath);
                        break;

                    case Commands.TemperatureStatus:
                        // TempStatusLabel.LabelText is read from a static, so the reply is
                        // whatever that label last showed, not a fresh reading from the camera.
                        await SendCommand((int)Commands.TemperatureStatus, TempStatusLabel.LabelText);
                        break;

                    // AvailableShot, like BatteryLevel, is the value the model last stored, so the
                    // reply is only as recent as the last property read. ToString writes it in
                    // decimal.
                    case Commands.AvailableShots:
                        await SendCommand((int)Commands.AvailableShots, Program.controller.GetModel().AvailableShot.ToString());
                        break;

                    case Commands.EvfAfOn:
                        // Focus, zoom and position commands send no acknowledgement; the hub gets
                        // no reply for them.
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.EVF_AF_ON, IntPtr.Zero));
                        break;
                    // EVF_AF_OFF sends CameraCommand_DoEvfAf with parameter 0, where EvfAfOn sends
                    // 1.
                    case Commands.EvfAfOff:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.EVF_AF_OFF, IntPtr.Zero));
                        break;

                    // Each focus message reaches the controller's _lensMoves table and becomes one
                    // CameraCommand_DriveLensEvf, so repeated messages send repeated lens
                    // commands.
                    case Commands.FocusFar1:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.FOCUS_FAR1, IntPtr.Zero));
                        break;

                    case Commands.FocusFar2:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.FOCUS_FAR2, IntPtr.Zero));
                        break;

                    case Commands.FocusFar3:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.FOCUS_FAR3, IntPtr.Zero));
                        break;

                    case Commands.FocusNear1:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.FOCUS_NEAR1, IntPtr.Zero));
                        break;

                    case Commands.FocusNear2:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.FOCUS_NEAR2, IntPtr.Zero));
                        break;

                    case Commands.FocusNear3:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.FOCUS_NEAR3, IntPtr.Zero));
                        break;

                    // Fit and Zoom share one ZoomCommand type, and the controller passes true only
                    // for ZOOM_FIT.
                    case Commands.Fit:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.ZOOM_FIT, IntPtr.Zero));
                        break;

                    case Commands.Zoom:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.ZOOM_ZOOM, IntPtr.Zero));
                        break;

                    // Each position message moves the zoom area by 128 on one axis. For example,
                    // Left from x = 100 gives -28, which PositionCommand clamps to 0.
                    case Commands.Left:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.POSITION_LEFT, IntPtr.Zero));
                        break;

                    case Commands.Right:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.POSITION_RIGHT, IntPtr.Zero));
                        break;
                    // Up subtracts 128 from y, with the same clamp at 0 as Left.
                    case Commands.Up:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.POSITION_UP, IntPtr.Zero));
                        break;
                    // Down adds 128 to y, and neither this handler nor PositionCommand caps the
                    // result from above.
                    case Commands.Down:
                        Program.controller.ActionPerformed(new ActionEvent(ActionEvent.Command.POSITION_DOWN, IntPtr.Zero));
                        break;
                    case Commands.Reconnect:
                        // Reconnect only closes RemoteCapture here. Nothing in this handler opens
                        // a new session.
                        RemoteCapture.Close();
                        break;
                    // Message (0) has no case and lands here, answered with "Unknown command
                    // received: Message". An undefined number such as 40 is answered with "Unknown
                    // command received: 40", since Enum.ToString falls back to the number.
                    default:
                        await SendCommand("Unknown command received: " + _command.ToString());
                        break;
                }
            });
            // Handles a set request. type is a Properties number and setValue is a position in
            // that property's allowed-value list, not a raw camera value. Each case first stores
            // the position in Program.Map so that GetCurrent can report the matching label
            // afterwards, then resolves the position to the raw value with GetKey and fires the
            // set event with that value packed into an IntPtr. Because the position is stored
            // before GetKey runs, a bad index that throws in GetKey still leaves the new position
            // in Program.Map.
            _connection.On<int, int>(SetValue, (type, setValue) =>
            {
                // The cast accepts any int, and an undefined number fails only when the switch
                // reaches default.
                Properties properties = (Properties)type;
                uint key;
                switch (properties)
                {
                    case Properties.AeMode:
                        // Program.Map keeps one position per property, so later set requests
                        // overwrite earlier ones.
                        Program.Map[properties] = setValue;
                        // Worked example: with AeModeDesc listing raw 0, 1 and 3, setValue 1 gives
                        // key 1 and setValue 2 gives key 3, which the controller later reads back
                        // from the IntPtr as uint 3.
                        key = GetKey(setValue, AeModeDesc);
                        // The set is raised through MainWindow.ActionSource rather than by calling
                        // the controller directly, which is different from the command handler
                        // above.
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_AE_MODE, (IntPtr)key);
                        break;
                    case Properties.Aspect:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, AspectDesc);
                        // SET_ASPECT is paired with PropID_Aspect in
                        // CameraController._setProperties.
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_ASPECT, (IntPtr)key);
                        break;
                    case Properties.Av:
                        // Because the position is stored here, GetCurrent for Av reports the label
                        // at this position at once, before the camera reports any change.
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, AvDesc);
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_AV, (IntPtr)key);
                        break;
                    case Properties.DriveMode:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, DriveModeDesc);
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_DRIVE_MODE, (IntPtr)key);
                        break;
                    case Properties.ExposureCompensation:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, ExposureCompensationDesc);
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_EXPOSURE_COMPENSATION, (IntPtr)key);
                        break;
                    case Properties.ImageQuality:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, ImageQualityDesc);
                        // Image quality raw values are large, such as 1310479 for one
                        // ImageQualityMap entry, and still come back unchanged when the controller
                        // casts the IntPtr to uint.
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_IMAGEQUALITY, (IntPtr)key);
                        break;
                    case Properties.Iso:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, IsoDesc);
                        // SET_ISO_SPEED is paired with PropID_ISOSpeed in the controller's table.
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_ISO_SPEED, (IntPtr)key);
                        break;
                    case Properties.MeteringMode:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, MeteringModeDesc);
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_METERING_MODE, (IntPtr)key);
                        break;
                    case Properties.MovieHfr:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, MovieHfrDesc);
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_MOVIE_HFR, (IntPtr)key);
                        break;
                    case Properties.MovieQuality:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, MovieQualityDesc);
                        // SET_MOVIEQUALITY is paired with PropID_MovieParam in the controller's
                        // table.
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_MOVIEQUALITY, (IntPtr)key);
                        break;
                    case Properties.PictureStyle:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, PictureStyleDesc);
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_PICTURESTYLE, (IntPtr)key);
                        break;
                    case Properties.Tv:
                        Program.Map[properties]  = setValue;
                        key = GetKey(setValue, TvDesc);
                        // For a position at or past NumElements but inside PropDesc, the set still
                        // sends that slot's raw value. GetCurrent then reports an empty string for
                        // the stored position, because its GetMap applies the range check.
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_TV, (IntPtr)key);
                        break;
                    case Properties.WhiteBalance:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, WhiteBalanceDesc);
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_WHITE_BALANCE, (IntPtr)key);
                        break;
                    case Properties.EvfAfMode:
                        Program.Map[properties] = setValue;
                        key = GetKey(setValue, EvfAfDesc);
                        // SET_EVF_AFMODE is paired with PropID_Evf_AFMode. No case here sends
                        // SET_AF_MODE.
                        MainWindow.ActionSource.FireEvent(ActionEvent.Command.SET_EVF_AFMODE, (IntPtr)key);
                        break;
                    default:
                        // An unknown property number throws inside the handler, and no reply is
                        // sent to the hub.
                        throw new ArgumentOutOfRangeException();
                }
                // The handler is synchronous, so it returns a completed task to satisfy the
                // Task-returning callback overload.
                return Task.CompletedTask;
            });

            // Handles read requests. typeProperty picks the query kind from TypeProperties and
            // property picks the setting. The reply always goes back through SendCommand with the
            // same two numbers, so the hub can match it. If the query kind or the setting is not
            // handled below, value stays an empty string and that empty string is sent as the
            // reply. GetDesc and IsAvailable have no branch, so they always get an empty reply.
            _connection.On<int,int>( Property, async (typeProperty, property) =>
            {
                string value  = string.Empty;
                // The GetMax branch forwards to RemoteCapture getters and uses whatever string
                // they return as the reply.
                if (typeProperty == (int)TypeProperties.GetMax)
                {
                    // RemoteCapture.Instance is read when the request arrives, so it has to be
                    // assigned before a GetMax request comes in.
                    if (property == (int)Properties.AeMode)
                    {
                        value = RemoteCapture.Instance.GetAeMode();
                    }
                    else if (property == (int)Properties.Aspect)
                    {
                        value= RemoteCapture.Instance.GetAspect();
                    }
                    else if (property == (int)Properties.Av)
                    {
                        value = RemoteCapture.Instance.GetAv();
                    }
                    else if (property == (int)Properties.DriveMode)
                    {
                        value = RemoteCapture.Instance.GetDriveMode();
                    }
                    else if (property == (int)Properties.ExposureCompensation)
                    {
                        value = RemoteCapture.Instance.GetExposureCompensation();
                    }
                    else if (property == (int)Properties.ImageQuality)
                    {
                        value = RemoteCapture.Instance.GetImageQuality();
                    }
                    else if (property == (int)Properties.Iso)
                    {
                        value = RemoteCapture.Instance.GetIso();
                    }
                    else if (property == (int)Properties.MeteringMode)
                    {
                        value = RemoteCapture.Instance.GetMeteringMode();
                    }
                    else if (property == (int)Properties.MovieHfr)
                    {
                        value = RemoteCapture.Instance.GetMovieHfr();
                    }
                    else if (property == (int)Properties.MovieQuality)
                    {
                        value = RemoteCapture.Instance.GetMovieQuality();
                    }
                    else if (property == (int)Properties.PictureStyle)
                    {
                        value = RemoteCapture.Instance.GetPictureStyle();
                    }
                    else if (property == (int)Properties.Tv)
                    {
                        value = RemoteCapture.Instance.GetTv();
                    }
                    else if (property == (int)Properties.WhiteBalance)
                    {
                        value = RemoteCapture.Instance.GetWhiteBalance();
                    }
                    else if (property == (int)Properties.EvfAfMode)
                    {
                        value = RemoteCapture.Instance.GetEvfAf();
                    }
                }
                else if (typeProperty == (int)TypeProperties.GetMap)
                {
                    // GetMap replies carry a JSON object from position to label. For AeMode with
                    // AeModeDesc listing raw 0, 3 and 18, the reply is {"0":"P","1":"M"}; position
                    // 2 is missing because 18 has no label. The hub can send a position such as 1
                    // back through SetValue.
                    if (property == (int)Properties.AeMode)
                    {
                        value = GetMap(AeModeDesc, AeModeMap);
                    }
                    else if (property == (int)Properties.Aspect)
                    {
                        // AspectMap has no fallback, so only listed aspect values appear in the
                        // object.
                        value = GetMap(AspectDesc, AspectMap);
                    }
                    else if (property == (int)Properties.Av)
                    {
                        // For Av, positions whose raw value is 0 appear with an empty label, since
                        // AvMap maps 0 to an empty string.
                        value = GetMap(AvDesc, AvMap);
                    }
                    else if (property == (int)Properties.DriveMode)
                    {
                        value = GetMap(DriveModeDesc, DriveModeMap);
                    }
                    else if (property == (int)Properties.ExposureCompensation)
                    {
                        value = GetMap(ExposureCompensationDesc, ExposureCompMap);
                    }
                    else if (property == (int)Properties.ImageQuality)
                    {
                        value = GetMap(ImageQualityDesc, ImageQualityMap);
                    }
                    else if (property == (int)Properties.Iso)
                    {
                        value = GetMap(IsoDesc, IsoMap);
                    }
                    else if (property == (int)Properties.MeteringMode)
                    {
                        value = GetMap(MeteringModeDesc, MeteringModeMap);
                    }
                    else if (property == (int)Properties.MovieHfr)
                    {
                        // The MovieHfr object has at most two kinds of labeled positions: those
                        // holding raw 0 or raw 1.
                        value = GetMap(MovieHfrDesc, MovieHfrMap);
                    }
                    else if (property == (int)Properties.MovieQuality)
                    {
                        value = GetMap(MovieQualityDesc, MovieQualityMap);
                    }
                    else if (property == (int)Properties.PictureStyle)
                    {
                        value = GetMap(PictureStyleDesc, PictureStyleMap);
                    }
                    else if (property == (int)Properties.Tv)
                    {
                        // A Tv object can hold several positions with the same text, such as two
                        // "20''" entries.
                        value = GetMap(TvDesc, TvMap);
                    }
                    else if (property == (int)Properties.WhiteBalance)
                    {
                        value = GetMap(WhiteBalanceDesc, WhiteBalanceMap);
                    }
                    else if (property == (int)Properties.EvfAfMode)
                    {
                        value = GetMap(EvfAfDesc, EvfAfMap);
                    }
                }
                else if (typeProperty == (int)TypeProperties.GetCurrent)
                {
                    // Each branch calls GetCurrent with the member that matches the number. The
                    // reply is the label at the stored position or the label of the live value,
                    // and an empty string means the value has no label.
                    if (property == (int)Properties.AeMode)
                    {
                        value = GetCurrent(Properties.AeMode);
                    }
                    else if (property == (int)Properties.Aspect)
                    {
                        value= GetCurrent(Properties.Aspect);
                    }
                    else if (property == (int)Properties.Av)
                    {
                        value = GetCurrent(Properties.Av);
                    }
                    else if (property == (int)Properties.DriveMode)
                    {
                        value = GetCurrent(Properties.DriveMode);
                    }
                    else if (property == (int)Properties.ExposureCompensation)
                    {
                        value = GetCurrent(Properties.ExposureCompensation);
                    }
                    else if (property == (int)Properties.ImageQuality)
                    {
                        value = GetCurrent(Properties.ImageQuality);
                    }
                    else if (property == (int)Properties.Iso)
                    {
                        value = GetCurrent(Properties.Iso);
                    }
                    else if (property == (int)Properties.MeteringMode)
                    {
                        value = GetCurrent(Properties.MeteringMode);
                    }
                    else if (property == (int)Properties.MovieHfr)
                    {
                        value = GetCurrent(Properties.MovieHfr);
                    }
                    else if (property == (int)Properties.MovieQuality)
                    {
                        value = GetCurrent(Properties.MovieQuality);
                    }
                    else if (property == (int)Properties.PictureStyle)
                    {
                        value = GetCurrent(Properties.PictureStyle);
                    }
                    else if (property == (int)Properties.Tv)
                    {
                        value = GetCurrent(Properties.Tv);
                    }
                    else if (property == (int)Properties.WhiteBalance)
                    {
                        value = GetCurrent(Properties.WhiteBalance);
                    }
                    else if (property == (int)Properties.EvfAfMode)
                    {
                        value = GetCurrent(Properties.EvfAfMode);
                    }
                }
                // For the AeMode, Aspect, Av, DriveMode, ExposureCompensation, ImageQuality, Iso,
                // MeteringMode, MovieHfr, MovieQuality, PictureStyle, Tv and WhiteBalance
                // settings, an unanswered GetCurrent, GetMap or GetMax ends up here. value can
                // also be null here if GetCurrent returned null.
                await SendCommand(typeProperty, property, value);
            });


            // Handle errors/disconnects...
            _connection.Closed += async (error) =>
            {
                // Any close of the connection, including one caused by an error, shuts down
                // RemoteCapture. The error argument is ignored.
                RemoteCapture.Close();
            };

            // Only StartAsync is guarded. An exception while building the connection or
            // registering the handlers above still reaches the caller.
            try
            {
                await _connection.StartAsync();
            }
            catch (Exception )
            {              
                // A failed connect is handled the same way as a disconnect. The exception is
                // swallowed, so the caller of InitSignalR sees the task complete normally.
                RemoteCapture.Close();
            }
           
        }

        // When you want to send a command to the server:
        public async Task SendCommand(string command)
        {
            // In any state other than Connected, or before _connection exists, nothing is sent and
            // the task completes at once, so the caller gets no sign that the message was dropped.
            if (_connection?.State == HubConnectionState.Connected)
            {
                try
                {
                    // InvokeAsync waits for the hub method to finish, so an error thrown by the
                    // hub method reaches the catch below, as a transport failure does.
                    await _connection.InvokeAsync("HandleMessage", command);
                    // Logged only after the invocation completed without error.
                    Console.WriteLine("Command sent to server: " + command);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error sending command: {ex.Message}");
                    // Every failed send closes RemoteCapture, as a disconnect does, and the
                    // exception does not reach the caller.
                    RemoteCapture.Close();
                }
            }
        }
        /// <summary>
        /// Sends a bare command number to HandleCommand. It follows the same connected-only and
        /// close-on-failure rules as the text overload.
        /// </summary>
        public async Task SendCommand(int command)
        {
            if (_connection?.State == HubConnectionState.Connected)
            {
                try
                {
                    // The hub method HandleCommand receives only the number.
                    await _connection.InvokeAsync("HandleCommand", command);
                    Console.WriteLine($"Command sent to server: {command}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error sending command: {ex.Message}");
                    RemoteCapture.Close();
                }
            }
        }
        /// <summary>
        /// Sends a command number with a string value to HandleCommandAndValue. It is used for
        /// status replies such as battery level, paths and available shots.
        /// </summary>
        public async Task SendCommand(int command, string value)
        {
            if (_connection?.State == HubConnectionState.Connected)
            {
                try
                {
                    // HandleCommandAndValue receives the command number and the text. The value is
                    // sent as given, including an empty string.
                    await _connection.InvokeAsync("HandleCommandAndValue", command, value);
                    Console.WriteLine($"Command sent to server: {command}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error sending command: {ex.Message}");
                    RemoteCapture.Close();
                }
            }
        }
        /// <summary>
        /// Sends the reply to a property read to HandleCommandAction. The type and property numbers
        /// are sent back unchanged from the request. The log line casts them back to the enums, so
        /// an out-of-range number prints as a bare number.
        /// </summary>
        public async Task SendCommand(int type, int property, string value)
        {
            if (_connection?.State == HubConnectionState.Connected)
            {
                try
                {
                    // HandleCommandAction receives the two request numbers and then the reply
                    // text, in that order.
                    await _connection.InvokeAsync("HandleCommandAction", type, property, value);
                    // For example, type 2 with property 5 logs as "GetMap ImageQuality" followed
                    // by the JSON reply.
                    Console.WriteLine($"Command sent to server: {(TypeProperties)type} {(Properties)property} {value}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error sending command: {ex.Message}");
                    RemoteCapture.Close();
                }
            }
        }
    }
}
