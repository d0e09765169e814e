/*
 * Reports the measured supply voltage and current against the voltage that was commanded. IsOK
 * checks both readings against limits from GlobalDefinitions that depend on the voltage. Only 2.0,
 * 3.0, 3.3 and 5.0 are recognised, so any other commanded value, including the NaN default, is
 * judged not OK.
 */
using Quanorix.API.Communication;
using Quanorix.API.Definitions;

namespace Quanorix.API.Results
{
    public class SupplyResult : BaseResult
    {
        /// <summary>
        /// NaN means nothing was commanded; it matches no case, so IsOK and CurrentLow both return
        /// false.
        /// </summary>
        public double CommandedSupplyVoltage { get; set; } = double.NaN;

        public SupplyResult()
        { }
        public SupplyResult(string message) : base(message)
        { }
        public SupplyResult(ErrorMessage errorMessage) : base(errorMessage)
        { }
        public SupplyResult(System.Exception ex) : base(ex)
        { }

        public double SupplyVoltage { get; set; }
        public double SupplyCurrent { get; set; }
        public bool IsOK
        {
            get
            {
                // Double constants match only on exact equality, so a commanded 3.29999, or a
                // computed 3.3 that differs in its last bit, falls to default.
                switch (CommandedSupplyVoltage)
                {
                    // Every comparison is strict, so a reading exactly on a limit fails. The
                    // voltage limits change per case, while the current limits are the same in all
                    // cases.
                    case 2.0: return SupplyVoltage> GlobalDefinitions.VDD2V_MIN_VOLTAGE 
                                    && SupplyVoltage < GlobalDefinitions.VDD2V_MAX_VOLTAGE
                                    && SupplyCurrent < GlobalDefinitions.MAX_CURRENT 
                                    && SupplyCurrent > GlobalDefinitions.MIN_CURRENT;
                    case 3.0: return SupplyVoltage > GlobalDefinitions.VDD3V_MIN_VOLTAGE
                                    && SupplyVoltage < GlobalDefinitions.VDD3V_MAX_VOLTAGE
                                    && SupplyCurrent < GlobalDefinitions.MAX_CURRENT 
                                    && SupplyCurrent > GlobalDefinitions.MIN_CURRENT;
                    case 3.3: return SupplyVoltage > GlobalDefinitions.VDD3V3_MIN_VOLTAGE 
                                    && SupplyVoltage < GlobalDefinitions.VDD3V3_MAX_VOLTAGE
                                    && SupplyCurrent < GlobalDefinitions.MAX_CURRENT 
                                    && SupplyCurrent > GlobalDefinitions.MIN_CURRENT;
                    case 5.0: return SupplyVoltage > GlobalDefinitions.VDD5V_MIN_VOLTAGE 
                                    && SupplyVoltage < GlobalDefinitions.VDD5V_MAX_VOLTAGE
                                    && SupplyCurrent < GlobalDefinitions.MAX_CURRENT 
                                    && SupplyCurrent > GlobalDefinitions.MIN_CURRENT;
                    // Any unrecognised commanded voltage is not OK, whatever the readings are.
                    default: return false;
                }
            }
        }
        public bool CurrentLow
        {
            get
            {
                // Flags a current below MIN_CURRENT for any recognised voltage. An unrecognised
                // commanded voltage gives false, even when the current is low.
                switch (CommandedSupplyVoltage)
                {
                    case 2.0: return SupplyCurrent < GlobalDefinitions.MIN_CURRENT;
                    case 3.0: return SupplyCurrent < GlobalDefinitions.MIN_CURRENT;
                    case 3.3: return SupplyCurrent < GlobalDefinitions.MIN_CURRENT;
                    case 5.0: return SupplyCurrent < GlobalDefinitions.MIN_CURRENT;
                    default: return false;
                }
            }
        }
    }
}
