/*
 * Declares what a device link must provide: connection control with change notification, then a
 * command set in which each call returns a typed result object. Connect and ReadABI return tasks
 * and are awaited; every other member returns its result directly. Implementations hold the
 * connection state that the commands and IsConnected share.
 */
using System;
using System.Threading.Tasks;
using Quanorix.API.Definitions;
using Quanorix.API.Results;
using System.ComponentModel;

namespace Quanorix.API.Communication
{
    public interface IEncoderCommmunication
    {
        /// <summary>
        /// Uses the PropertyChangedEventHandler signature, so handlers receive a property name
        /// rather than the new state; read the state through IsConnected.
        /// </summary>
        event PropertyChangedEventHandler ConnectionChanged;

        event System.EventHandler TriggeredMeasurementPointsReceived;

        Task Connect();

        void Disconnect();

        bool IsConnected();

        //-------------------------------------------------
        //-------------------------------------------------
        //new command set
        //-------------------------------------------------
        //-------------------------------------------------
        FirmwareResult ReadFirmware();

        CommandResult SetCTMode();
        CommandResult SetP6Mode();

        SupplyResult SetVDDValue(double vdd);

        SupplyResult ReadPower();
        InitModeResult InitMode();
        SupplyResult Calibrate();
        CommandResult DAQ();
        EncoderPositionResult ReadADC();

        CommandResult WriteParam(ushort address, byte value);

        ReadParameterResult ReadParam(ushort address);

        /// <summary>
        /// Unlike WriteParam and WriteOTP, which take a byte, this takes a ushort value, so an
        /// entry can span 0 to 65535.
        /// </summary>
        CommandResult WriteLUT(ushort address,ushort value);

        ReadParameterResult ReadLUT(ushort address);

        CommandResult WriteOTP(ushort address, byte value);

        ReadParameterResult Read(ushort address);

        CommandResult Write(ushort address, byte value);

        ReadParameterResult Version();

        SupplyResult ApplicationMode();

        SupplyResult Check2V();

        SupplyResult Check3V();

        SupplyResult ElectricTest();

        ElectricalTestResult MeasureElectricTest();

        CommandResult ResetSensor();

        ReadParameterResult ChangeSensor();

        CommandResult StartCounter1();

        CommandResult StartCounter2();

        CommandResult StartCounter1Ref();

        CommandResult Startcounter2Ref();

        CommandResult StartABI1();

        CommandResult StartABI2();

        /// <summary>
        /// The count is a ushort, so one call can ask for at most 65535.
        /// </summary>
        Task<CommandResult> ReadABI(ushort count);

        CommandResult StopCounterRef();

        CommandResult StopCounter();

        CounterResult ReadCounter32();

        CounterRefResult ReadCounter32Ref();

        CounterResult ReadCounter();

        /// <summary>
        /// Besides the CommandResult, it reports a flag through enabled, which C# requires every
        /// implementation to assign before returning.
        /// </summary>
        CommandResult ChangeZ0Count(out bool enabled);

        CommandResult TurboMode();
    }
}
