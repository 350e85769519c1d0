namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// SDK property names that no other file names: those DriverInstance reads when it discovers
    /// the devices (the audio endpoint names through VelvoniaSdkService, the USB names through all
    /// three services), and the effect settings that the panels and the profiles share.
    /// </summary>
    public static class Constant
    {
        // Audio endpoint
        public const string EndpointID = "EndpointID";
        public const string DisplayName = "DisplayName";
        public const string ControllerDisplayName = "ControllerDisplayName";
        /// <summary>
        /// int, a CmDataFlow value.
        /// </summary>
        public const string DataFlow = "DataFlow";
        /// <summary>
        /// int, a CmJackType value.
        /// </summary>
        public const string JackType = "JackType";
        public const string DriverVersion = "DriverVersion";
        public const string USBRevisionNumber = "USBRevisionNumber";
        public const string ChannelCount = "ChannelCount";
        public const string String50 = "String50";
        /// <summary>
        /// CmLicenseCategory[], the effects the endpoint is licensed for.
        /// </summary>
        public const string LicenseCategory = "LicenseCategory";

        // Audio endpoint, HID endpoint and LED device: the USB device they belong to. Endpoints of
        // one USB device report the same instance ID.
        public const string USBVendorID = "USBVendorID";
        public const string USBProductID = "USBProductID";
        public const string USBDeviceInstanceID = "USBDeviceInstanceID";

        // HID endpoint
        public const string InputReportByteLength = "InputReportByteLength";
        public const string OutputReportByteLength = "OutputReportByteLength";
        public const string FeatureReportByteLength = "FeatureReportByteLength";
        public const string ReportID = "ReportID";
        /// <summary>
        /// int[], the HIDEffect codes the device handles.
        /// </summary>
        public const string SupportedHIDEffect = "SupportedHIDEffect";

        // Effect settings that no panel named: formats take the band number, 1 to 10.
        /// <summary>
        /// int, the gain in dB of a band of the playback equalizer.
        /// </summary>
        public const string EQBandGain = "EQ_GFX_Band{0}_Gain";
        /// <summary>
        /// int, a band of the microphone equalizer: gain in dB, frequency in Hz, quality factor and
        /// filter type, as EqBandSettings holds them.
        /// </summary>
        public const string MicEQBandGain = "MicEQ_Band{0}_Gain";
        public const string MicEQBandFrequency = "MicEQ_Band{0}_Frequency";
        public const string MicEQBandQ = "MicEQ_Band{0}_Q";
        public const string MicEQBandFilter = "MicEQ_Band{0}_Filter";
        /// <summary>
        /// int, the strength of noise reduction: AI on playback and capture, and the plain one.
        /// </summary>
        public const string AINRPlaybackLevel = "AI_Playback_NR_Level";
        public const string AINRCaptureLevel = "AI_NR_Level";
        public const string NRLevel = "NR_Level";
    }
}
