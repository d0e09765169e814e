/*
 * Supply result with single-chip and turbo flags, which default to single-chip and not turbo.
 */
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class InitModeResult : SupplyResult
    {
        public bool IsSingleChip { get; set; } = true;
        public bool IsTurbo { get; set; } = false;
        public InitModeResult()
        { }
        /// <summary>
        /// Copies only the status, measured voltage, current and message. CommandedSupplyVoltage
        /// stays NaN, so IsOK reads false on this object until it is set.
        /// </summary>
        public InitModeResult(SupplyResult supRes)
        {
            Status = supRes.Status;
            SupplyVoltage = supRes.SupplyVoltage;
            SupplyCurrent = supRes.SupplyCurrent;
            Message = supRes.Message;
        }
        public InitModeResult(string message) : base(message)
        { }
        public InitModeResult(ErrorMessage errorMessage) : base(errorMessage)
        { }
        public InitModeResult(System.Exception ex) : base(ex)
        { }
    }
}
