/*
 * Holds what is known about one audio endpoint: its ids, names, data flow, jack type, USB
 * identity, driver details, license categories and the Guids of linked HID and LED devices. The
 * constructor gives every member a non-null default.
 */
using System;
using System.Collections.Generic;
using static Zalrerel.VelvoniaSDK;

namespace ElmeZa.UI.Driver.DeviceInfo
{
    public class JackDeviceInfo
    {
        public Guid audEndptUID { get; set; }
        public string displayName { get; set; }
        public string controllerDisplayName { get; set; }
        public CmDataFlow dataFlow { get; set; }
        public CmJackType jackType { get; set; }
        public string instanceID { get; set;}
        public int usbVendorID { get; set; }
        public int usbProductID { get; set; }
        public string usbDeviceInstanceID { get; set; }
        public string driverVersion { get; set; }
        public string usbRevisionNumber { get; set; }
        public int channelCount { get; set; }
        public string string50 { get; set; }
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public List<CmLicenseCategory> licenseCategoryList { get; set; }
        public Guid CmHIDGuid { get; set; }
        public Guid Cm108HIDGuid { get; set; }
        public Guid HeadTrackingHIDGuid { get; set; }
        public Guid CmLEDGuid { get; set; }
        /// <summary>
        /// dataFlow and jackType start at their Unknown values and the four linked-device Guids at
        /// Guid.Empty, so an unset link can be detected by comparing with Guid.Empty.
        /// </summary>
        public JackDeviceInfo() { 
            audEndptUID = Guid.Empty;
            displayName = string.Empty;
            controllerDisplayName = string.Empty;
            dataFlow = CmDataFlow.CDF_Unknown;
            jackType = CmJackType.CJT_Unknown;
            instanceID = string.Empty;
            usbVendorID = 0;
            usbProductID = 0;
            usbDeviceInstanceID = string.Empty;
            driverVersion = string.Empty;
            usbRevisionNumber = string.Empty;
            channelCount = 0;
            string50 = string.Empty;
            licenseCategoryList = new List<CmLicenseCategory>();
            CmHIDGuid = Guid.Empty;
            Cm108HIDGuid = Guid.Empty;
            HeadTrackingHIDGuid = Guid.Empty;
            CmLEDGuid = Guid.Empty;
            }
    }
}
