/*
 * Holds a battery percentage and charge status as two public, mutable integer fields.
 */
namespace ElmeZa.UI.Driver
{
    public class BatteryStatus
    {
        public int BatteryPercentage;

        public int BatteryChargeStatus;

        public BatteryStatus()
        {
            // Starts at -1, outside the 0–100 percentage range, until a caller assigns it.
            BatteryPercentage = -1;
            BatteryChargeStatus = 26;
        }
    }
}
