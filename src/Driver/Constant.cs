namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// The property names DriverInstance reads when it discovers the devices. The audio endpoint
    /// names are read through VelvoniaSdkService, the USB names through all three services.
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
    }
}
