/*
 * Holds a firmware string, which reads "Not available" until it is set, and a booster voltage.
 */
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class FirmwareResult : BaseResult
    {
        public string Firmware { get; set; } = "Not available";

        public FirmwareResult()
        { }
        public FirmwareResult(string firmware)
        {
            Firmware = firmware;
        }
        public FirmwareResult(System.Exception ex) : base(ex)
        { }
        public FirmwareResult(ErrorMessage errorMessage) : base(errorMessage)
        { }

        public double BoosterVoltage { get; set; }

        /// <summary>
        /// Shows two decimals and the unit, so 3.456 gives "3.46 V"; the decimal separator follows
        /// the current culture.
        /// </summary>
        public string VoltageString
        { get { return $"{BoosterVoltage:0.00} V"; } }
    }
}
