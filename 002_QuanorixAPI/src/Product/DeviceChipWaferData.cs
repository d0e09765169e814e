/*
 * Records where a chip in a device was made: lot, wafer number and wafer position, plus its ID and
 * its number in the device. Equality, hashing and ToString use only the lot and wafer fields, so
 * ChipID and ChipNbrInDevice never affect identity.
 */
using System;
using galverex.DataBinding;
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API.Product
{
    public class DeviceChipWaferData
    {
        /// <summary>
        /// Leaves the lot as "N/A" and the wafer fields at 0, which IsComplete reports as
        /// incomplete.
        /// </summary>
        public DeviceChipWaferData()
        { }
        public DeviceChipWaferData(int chipID, int chipNbrInDevice, String tsmc, UInt16 waferno, Byte waferx, Byte wafery)
        {
            ChipID = chipID;
            ChipNbrInDevice = chipNbrInDevice;
            TSMC = tsmc;
            WaferNo = waferno;
            WaferX = waferx;
            WaferY = wafery;
        }

        [System.ComponentModel.Browsable(false)]
        public int ChipID { get; set; }

        [System.ComponentModel.Description("Number of the chip in the product")]
        public int ChipNbrInDevice { get; set; }

        [System.ComponentModel.Description("Lot number of the device.")]
        public String TSMC { get; private set; } = "N/A";

        [System.ComponentModel.Description("Wafer number in the lot the device was produced on.")]
        public UInt16 WaferNo { get; private set; }

        [System.ComponentModel.Description("Device position X on wafer during production.")]
        public Byte WaferX { get; private set; }

        [System.ComponentModel.Description("Device position Y on wafer during production.")]
        public Byte WaferY { get; private set; }

        /// <summary>
        /// Sums the four hashes, so equal objects always hash alike. Entries whose X and Y are
        /// swapped collide.
        /// </summary>
        public override int GetHashCode() { return WaferNo.GetHashCode() + WaferX.GetHashCode() + WaferY.GetHashCode() + TSMC.GetHashCode(); }

        public override bool Equals(object obj)
        {
            DeviceChipWaferData compData = obj as DeviceChipWaferData;
            return (compData != null && (compData.WaferNo == this.WaferNo && compData.WaferX == this.WaferX && compData.WaferY == this.WaferY && compData.TSMC == this.TSMC));
        }
        public override string ToString()
        {
            // For example, lot "AB12", wafer 3, X 10 and Y 7 give "AB12:3_X10Y7".
            return $"{TSMC}:{WaferNo}_X{WaferX}Y{WaferY}";
        }
        /// <summary>
        /// Needs a non-empty lot and a wafer number, X and Y that are each above zero. A default
        /// "N/A" lot passes the lot check, but zero coordinates still fail.
        /// </summary>
        public bool IsComplete { get { return !TSMC.Equals(string.Empty) && WaferNo > 0 && WaferX > 0 && WaferY > 0; } }
    }
}
