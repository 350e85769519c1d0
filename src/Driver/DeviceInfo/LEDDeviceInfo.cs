/*
 * Identifies one LED device by a Guid fixed at construction; the USB instance id, vendor id and
 * product id start empty or zero.
 */
using System;

namespace ElmeZa.UI.Driver.DeviceInfo
{
    public class LEDDeviceInfo
    {
        public Guid Uid { get; }
        public string USBDeviceInstanceID { get; set; }
        public int USBVendorID { get; set; }
        public int USBProductID { get; set; }
        public LEDDeviceInfo(Guid uid) { 
            Uid = uid;
            USBDeviceInstanceID = string.Empty;
            USBVendorID = 0;
            USBProductID = 0;
            }
    }
}
