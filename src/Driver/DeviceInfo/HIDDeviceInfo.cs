/*
 * Plain data holder for one HID device's identity, report sizes and capability flags; the
 * constructor sets every property to an empty or zero value, so none starts null.
 */
using System;
using System.Collections.Generic;

namespace ElmeZa.UI.Driver.DeviceInfo
{
    public class HIDDeviceInfo
    {
        public Guid uid { get; set; }
        public int usbVendorID { get; set; }
        public int usbProductID { get; set; }
        public string usbDeviceInstanceID { get; set; }
        public int inputReportByteLength { get; set; }
        public int outputReportByteLength { get; set; }
        public int featureReportByteLength { get; set; }
        public List<int> reportID { get; set; }
        public bool isSupportVelvoniaHID { get; set; }
        public bool isSupportHeadTrackingHID { get; set; }
        public bool isSupportCM108HID { get; set; }
        public byte[] supportedHIDEffect { get; set; }
        /// <summary>
        /// reportID and supportedHIDEffect start as an empty list and a zero-length array, so code
        /// can iterate over them before any device data is filled in.
        /// </summary>
        public HIDDeviceInfo() { 
            uid = Guid.Empty;
            usbVendorID = 0;
            usbProductID = 0;
            usbDeviceInstanceID = string.Empty;
            inputReportByteLength = 0;
            outputReportByteLength = 0;
            featureReportByteLength = 0;
            reportID = new List<int>();
            isSupportVelvoniaHID = false;
            isSupportHeadTrackingHID = false;
            isSupportCM108HID = false;
            supportedHIDEffect = new byte[0];
            }
    }
}
