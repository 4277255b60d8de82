using ExifLibrary;
namespace ExifLibrary {
    /// <summary>Indicates the color space of an image.</summary>
    public enum ColorSpace : ushort
    {
        /// <summary>sRGB.</summary>
        sRGB = 0x0001,
        /// <summary>Uncalibrated.</summary>
        Uncalibrated= 0xFFFF
    }


    /// <summary>Indicates the type of compression used by in image.</summary>
    public enum Compression : ushort
    {
        /// <summary>No compression.</summary>
        Uncompressed = 0x0001,
        /// <summary>JPEG compression.</summary>
        JPEGCompression = 0x0006
    }


    /// <summary>Indicates the image contrast setting of the camera.</summary>
    public enum Contrast : ushort
    {
        /// <summary>Normal contrast.</summary>
        Normal = 0x0000,
        /// <summary>Soft contrast.</summary>
        Soft = 0x0001,
        /// <summary>Hard contrast.</summary>
        Hard = 0x0002
    }


    /// <summary>Indicates the image process used by the camera.</summary>
    public enum CustomRendered : ushort
    {
        /// <summary>Normal process.</summary>
        NormalProcess = 0x0000,
        /// <summary>Custom process.</summary>
        CustomProcess = 0x0001
    }


    /// <summary>Indicates the exposure setting used by the camera when taking a photograph.</summary>
    public enum ExposureMode : ushort
    {
        /// <summary>Automatic exposure.</summary>
        Auto = 0x0000,
        /// <summary>Manual exposure.</summary>
        Manual = 0x0001,
        /// <summary>Auto bracket exposure.</summary>
        AutoBracket = 0x0002
    }


    /// <summary>
    /// Byte-backed enums with a single member; any other raw byte still casts in but matches no
    /// name.
    /// </summary>
    public enum FileSource : byte
    {
        DSC = 0x03,
    }


    public enum GPSAltitudeRef : byte
    {
        /// <summary>
        /// AboveSeaLevel is 0, so an unset value reads as above sea level.
        /// </summary>
        AboveSeaLevel = 0x00,
        BelowSeaLevel = 0x01,
    }


    public enum GPSDifferential : ushort
    {
        MeasurementWithoutDifferentialCorrection = 0x0000,
        DifferentialCorrectionApplied = 0x0001,
    }


    /// <summary>
    /// Values are ASCII character codes cast to byte, so TrueDirection is 84, not the letter
    /// itself.
    /// </summary>
    public enum GPSDirectionRef : byte
    {
        TrueDirection = (byte)'T',
        MagneticDirection = (byte)'M',
    }


    /// <summary>
    /// Uses the same K, M and N codes as GPSSpeedRef; the two enums are still distinct types.
    /// </summary>
    public enum GPSDistanceRef : byte
    {
        Kilometers = (byte)'K',
        Miles = (byte)'M',
        Knots = (byte)'N',
    }


    public enum GPSLatitudeRef : byte
    {
        North = (byte)'N',
        South = (byte)'S',
    }

    public enum GPSLongitudeRef : byte
    {
        West = (byte)'W',
        East = (byte)'E',
    }


    public enum GPSMeasureMode : byte
    {
        /// <summary>
        /// '2' is stored as byte 50, so compare with these members, not with the number 2.
        /// </summary>
        TwoDimensional = (byte)'2',
        ThreeDimensional = (byte)'3'
    }


    public enum GPSSpeedRef : byte
    {
        KilometersPerHour = (byte)'K',
        MilesPerHour = (byte)'M',
        Knots = (byte)'N',
    }


    public enum GPSStatus : byte
    {
        MeasurementInProgress = (byte)'A',
        MeasurementInteroperability = (byte)'V',
    }


    /// <summary>Indicates the degree of overall image gain adjustment.</summary>
    public enum GainControl : ushort
    {
        /// <summary>
        /// Starts at 0 with None, so a default value reads as None.
        /// </summary>
        None = 0x0000,
        LowGainUp = 0x0001,
        HighGainUp = 0x0002,
        LowGainDown = 0x0003,
        HighGainDown = 0x0004,
    }


    /// <summary>Indicates the color space of an image.</summary>
    public enum PhotometricInterpretation : ushort
    {
        /// <summary>
        /// Only two ushort values are named; any other value casts in without a matching member.
        /// </summary>
        RGB = 0x0002,
        YCbCr = 0x0006
    }


    /// <summary>Indicates the image configuration.</summary>
    public enum PlanarConfiguration : ushort
    {
        ChunkyFormat  = 0x0001,
        PlanarFormat  = 0x0002
    }


    /// <summary>Indicates the unit used to measure the x_resolution and y_resolution.</summary>
    public enum ResolutionUnit : ushort
    {
        /// <summary>
        /// Starts at 2; the values 0 and 1 have no name here.
        /// </summary>
        Inches = 0x0002,
        Centimeters = 0x0003
    }


    /// <summary>Indicates the image saturation setting.</summary>
    public enum Saturation : ushort
    {
        /// <summary>Normal saturation.</summary>
        Normal = 0x0000,
        /// <summary>Low saturation.</summary>
        Low = 0x0001,
        /// <summary>High saturation.</summary>
        High = 0x0002
    }


    public enum SceneCaptureType : ushort
    {
        Standard = 0x0000,
        Landscape = 0x0001,
        Portrait = 0x0002,
        NightScene = 0x0003,
    }


    public enum SceneType : byte
    {
        DirectlyPhotographedImage = 0x01,
    }


    /// <summary>Indicates the image sharpness setting.</summary>
    public enum Sharpness : ushort
    {
        /// <summary>Normal sharpness.</summary>
        Normal = 0x0000,
        /// <summary>Soft sharpness.</summary>
        Soft = 0x0001,
        /// <summary>Hard sharpness.</summary>
        Hard = 0x0002
    }


    /// <summary>Indicates the distance to the subject.</summary>
    public enum SubjectDistanceRange : ushort
    {
        Unknown = 0x0000,
        Macro = 0x0001,
        CloseView = 0x0002,
        DistantView = 0x0003,
    }


    /// <summary>Indicates the white balance setting of the camera.</summary>
    public enum WhiteBalance : ushort
    {
        Auto = 0x0000,
        Manual = 0x0001
    }


    /// <summary>
    /// Starts at 1, so default(YCbCrPositioning) is 0 and matches no member.
    /// </summary>
    public enum YCbCrPositioning : ushort
    {
        Centered = 0x0001,
        CoSited = 0x0002,
    }
}
