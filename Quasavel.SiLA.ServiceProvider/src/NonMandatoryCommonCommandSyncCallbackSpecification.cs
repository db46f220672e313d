/*
 * Lists the optional common SiLA command names twice: as a public enum numbered 0 to 85, and as an
 * internal interface with one void method per name. Every method takes a SyncCallbackSiLAContext
 * first and then that command's own inputs. The enum and the interface carry the same 86 names in
 * the same order, and Initialize and Abort appear in neither. Nothing here runs; the file only
 * fixes names, numeric values and parameter lists.
 */
using System;
using System.Linq;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider
{
    /// <summary>
    ///   Enum of CommandMethod names from NonMandatoryCommonCommandsProvider except Initialize and Abort
    /// </summary>
    public enum NonMandatoryCommonCommandMethodName
    {
        /// <summary>
        /// Only this member has an explicit value; each later one counts up by one, so AddLid is 1
        /// and WriteCodeSeries is 85. Inserting or reordering a name shifts every value after it.
        /// </summary>
        ActivateStopper = 0,
        AddLid,
        Aspirate,
        AspirateFromSource,
        AttachStack,
        CalculateComplexPosition,
        CalculatePositionId,
        Cap,
        CloseGripper,
        /// <summary>
        /// CloseDoor follows CloseGripper, so the list is not strictly alphabetical; its value of 9
        /// depends on this exact position.
        /// </summary>
        CloseDoor,
        Decap,
        Delay,
        Dispense,
        DispenseByColumn,
        DispenseToDestination,
        DownStack,
        EjectTip,
        EmptyTubes,
        Evaporate,
        ExecuteMethod,
        ExecuteMethodFileName,
        GetConfiguration,
        GetInventory,
        GetLabware,
        GetLastData,
        GetParameters,
        GetTip,
        GoToValvePosition,
        Home,
        MeasureSample,
        MoveAbsolute,
        MoveEndless,
        MoveLabware,
        MoveRelative,
        MoveToPosition,
        OpenDoor,
        OpenGripper,
        Peel,
        Pierce,
        PrepareForInput,
        PrepareForOutput,
        Prime,
        PumpByDuration,
        PumpByVolume,
        PutLabware,
        ReadAllAnalogInputs,
        ReadAllDigitalInputs,
        ReadAnalogInput,
        ReadCode,
        ReadMultipleCodes,
        /// <summary>
        /// ReadDigitalInput comes after ReadMultipleCodes and so gets the value 50; moving it into
        /// alphabetical order would change it.
        /// </summary>
        ReadDigitalInput,
        ReadPlate,
        ReadWell,
        RegisterStatusEventReceiverURI,
        ReleaseStack,
        RemoveLid,
        ResetDigitalOutput,
        RetrieveByPositionId,
        RetrieveByLabwareIdentifier,
        Rinse,
        Seal,
        SetAnalogOutput,
        SetConfiguration,
        SetLanguage,
        SetParameters,
        SetDigitalOutput,
        SetTag,
        Shake,
        Spin,
        StartTemperatureControl,
        StopMethod,
        StopMotion,
        StopTemperatureControl,
        StoreAtPosition,
        StoreImage,
        StoreImageSeries,
        Tare,
        TeachPosition,
        TransferLiquid,
        TransferTube,
        /// <summary>
        /// The spelling differs from RegisterStatusEventReceiverURI, having no "Receiver", and
        /// matches the interface method of the same name exactly.
        /// </summary>
        UnRegisterStatusEventURI,
        UpStack,
        Wash,
        Weigh,
        WriteCode,
        WriteCodeSeries
    }

    /// <summary>
    /// Every method returns void, so these signatures carry inputs only, and the methods appear in
    /// the same order as the enum members.
    /// </summary>
    internal interface NonMandatoryCommonCommandSyncCallbackSpecification
    {
        void ActivateStopper(SyncCallbackSiLAContext silaContext, int position);

        void AddLid(SyncCallbackSiLAContext silaContext);

        void Aspirate(SyncCallbackSiLAContext silaContext, int volume);

        void AspirateFromSource(SyncCallbackSiLAContext silaContext, int volume, string source);

        void AttachStack(SyncCallbackSiLAContext silaContext, int stackNumber);

        void CalculateComplexPosition(SyncCallbackSiLAContext silaContext, int positionId);

        /// <summary>
        /// CalculatePositionId takes an int array, while CalculateComplexPosition takes a single
        /// int.
        /// </summary>
        void CalculatePositionId(SyncCallbackSiLAContext silaContext, int[] complexPosition);

        void Cap(SyncCallbackSiLAContext silaContext, int position);

        void CloseGripper(SyncCallbackSiLAContext silaContext);

        void CloseDoor(SyncCallbackSiLAContext silaContext);

        void Decap(SyncCallbackSiLAContext silaContext, int position);

        /// <summary>
        /// Durations are passed as strings here and in Evaporate, PumpByDuration, Shake and Spin,
        /// as is the interval in StoreImageSeries; no format is fixed at this level.
        /// </summary>
        void Delay(SyncCallbackSiLAContext silaContext, string duration);

        /// <summary>
        /// Dispense and Prime both take a volume and a liquid as plain ints, and DispenseByColumn
        /// adds a start and a stop column.
        /// </summary>
        void Dispense(SyncCallbackSiLAContext silaContext, int volume, int liquid);

        void DispenseByColumn(SyncCallbackSiLAContext silaContext, int volume, int liquid, int startColumn, int stopColumn);

        void DispenseToDestination(SyncCallbackSiLAContext silaContext, int volume, string destination);

        void DownStack(SyncCallbackSiLAContext silaContext, int stackNumber);

        void EjectTip(SyncCallbackSiLAContext silaContext, int tipNumber);

        void EmptyTubes(SyncCallbackSiLAContext silaContext, int volume);

        void Evaporate(SyncCallbackSiLAContext silaContext, string duration);

        /// <summary>
        /// ExecuteMethod and ExecuteMethodFileName differ only in the string they take; both take
        /// an int priority.
        /// </summary>
        void ExecuteMethod(SyncCallbackSiLAContext silaContext, string methodName, int priority);

        void ExecuteMethodFileName(SyncCallbackSiLAContext silaContext, string methodFileName, int priority);

        /// <summary>
        /// GetConfiguration and SetConfiguration share configLevel and password; SetConfiguration
        /// also takes the configuration as an XML string.
        /// </summary>
        void GetConfiguration(SyncCallbackSiLAContext silaContext, int configLevel, string password);

        void GetInventory(SyncCallbackSiLAContext silaContext, int inventoryStart, int inventoryStop, string labwareType);

        /// <summary>
        /// The parameter name PositionNumber is capitalized, here and in PutLabware, so callers
        /// that use named arguments must spell it that way.
        /// </summary>
        void GetLabware(SyncCallbackSiLAContext silaContext, int PositionNumber, bool backToJoint, string labwareType);

        void GetLastData(SyncCallbackSiLAContext silaContext);

        void GetParameters(SyncCallbackSiLAContext silaContext);

        void GetTip(SyncCallbackSiLAContext silaContext, int tipNumber);

        /// <summary>
        /// Direction is a plain int here and in MoveEndless, PumpByDuration and PumpByVolume; no
        /// enum limits its values.
        /// </summary>
        void GoToValvePosition(SyncCallbackSiLAContext silaContext, int index, int direction);

        void Home(SyncCallbackSiLAContext silaContext, int home);

        void MeasureSample(SyncCallbackSiLAContext silaContext);

        void MoveAbsolute(SyncCallbackSiLAContext silaContext, int position);

        void MoveEndless(SyncCallbackSiLAContext silaContext, int direction, int speed);

        void MoveLabware(SyncCallbackSiLAContext silaContext, int fromPositionNumber, int toPositionNumber, bool backToJoint, string labwareType);

        void MoveRelative(SyncCallbackSiLAContext silaContext, int distance);

        void MoveToPosition(SyncCallbackSiLAContext silaContext, int position);

        void OpenDoor(SyncCallbackSiLAContext silaContext);

        void OpenGripper(SyncCallbackSiLAContext silaContext);

        void Peel(SyncCallbackSiLAContext silaContext);

        void Pierce(SyncCallbackSiLAContext silaContext);

        void PrepareForInput(SyncCallbackSiLAContext silaContext, int position);

        void PrepareForOutput(SyncCallbackSiLAContext silaContext, int position);

        void Prime(SyncCallbackSiLAContext silaContext, int volume, int liquid);

        void PumpByDuration(SyncCallbackSiLAContext silaContext, string duration, int speed, int direction);

        void PumpByVolume(SyncCallbackSiLAContext silaContext, int volume, int speed, int direction);

        void PutLabware(SyncCallbackSiLAContext silaContext, int PositionNumber, bool backToJoint, string labwareType);

        void ReadAllAnalogInputs(SyncCallbackSiLAContext silaContext);

        void ReadAllDigitalInputs(SyncCallbackSiLAContext silaContext);

        void ReadAnalogInput(SyncCallbackSiLAContext silaContext, int index);

        void ReadCode(SyncCallbackSiLAContext silaContext);

        void ReadMultipleCodes(SyncCallbackSiLAContext silaContext);

        void ReadDigitalInput(SyncCallbackSiLAContext silaContext, int index);

        void ReadPlate(SyncCallbackSiLAContext silaContext, int index);

        void ReadWell(SyncCallbackSiLAContext silaContext, int index);

        /// <summary>
        /// The heartbeat is a string; UnRegisterStatusEventURI takes only the receiver URI.
        /// </summary>
        void RegisterStatusEventReceiverURI(SyncCallbackSiLAContext silaContext, string eventReceiverURI, string heartbeat);

        void ReleaseStack(SyncCallbackSiLAContext silaContext, int stackNumber);

        void RemoveLid(SyncCallbackSiLAContext silaContext);

        /// <summary>
        /// ResetDigitalOutput takes an index and a bool value, the same signature as
        /// SetDigitalOutput.
        /// </summary>
        void ResetDigitalOutput(SyncCallbackSiLAContext silaContext, int index, bool value);

        void RetrieveByPositionId(SyncCallbackSiLAContext silaContext, int position, string labwareType);

        void RetrieveByLabwareIdentifier(SyncCallbackSiLAContext silaContext, string labwareIdentifier, string labwareType);

        void Rinse(SyncCallbackSiLAContext silaContext, string rinseFrequency, int rinseVolume);

        void Seal(SyncCallbackSiLAContext silaContext);

        /// <summary>
        /// SetAnalogOutput and StartTemperatureControl are the only methods that take a double.
        /// </summary>
        void SetAnalogOutput(SyncCallbackSiLAContext silaContext, int index, double value);

        void SetConfiguration(SyncCallbackSiLAContext silaContext, int configLevel, string password, string configXML);

        void SetLanguage(SyncCallbackSiLAContext silaContext);

        /// <summary>
        /// SetParameters and SetTag each take their data as one XML string.
        /// </summary>
        void SetParameters(SyncCallbackSiLAContext silaContext, string paramsXML);

        void SetDigitalOutput(SyncCallbackSiLAContext silaContext, int index, bool value);

        void SetTag(SyncCallbackSiLAContext silaContext, string tagsXML);

        void Shake(SyncCallbackSiLAContext silaContext, string shakeDuration);

        void Spin(SyncCallbackSiLAContext silaContext, string duration);

        /// <summary>
        /// waitForCompletion is the only bool input besides backToJoint and the digital output
        /// values.
        /// </summary>
        void StartTemperatureControl(SyncCallbackSiLAContext silaContext, double temperature, bool waitForCompletion);

        void StopMethod(SyncCallbackSiLAContext silaContext);

        void StopMotion(SyncCallbackSiLAContext silaContext);

        void StopTemperatureControl(SyncCallbackSiLAContext silaContext);

        void StoreAtPosition(SyncCallbackSiLAContext silaContext, int position, string labwareType);

        void StoreImage(SyncCallbackSiLAContext silaContext, string filename);

        /// <summary>
        /// The counter range is given by two ints, counterStart and counterEnd, and the interval is
        /// a string.
        /// </summary>
        void StoreImageSeries(SyncCallbackSiLAContext silaContext, string filename, string interval, int counterStart, int counterEnd);

        void Tare(SyncCallbackSiLAContext silaContext);

        void TeachPosition(SyncCallbackSiLAContext silaContext, int positionNumber);

        void TransferLiquid(SyncCallbackSiLAContext silaContext, int volume, string source, string destination);

        void TransferTube(SyncCallbackSiLAContext silaContext, int fromPosition, int toPosition);

        void UnRegisterStatusEventURI(SyncCallbackSiLAContext silaContext, string eventReceiverURI);

        void UpStack(SyncCallbackSiLAContext silaContext, int stackNumber);

        void Wash(SyncCallbackSiLAContext silaContext, int index);

        void Weigh(SyncCallbackSiLAContext silaContext);

        void WriteCode(SyncCallbackSiLAContext silaContext, string code);

        /// <summary>
        /// WriteCodeSeries takes the code's prefix, suffix and length, and the range as rangeStart
        /// and rangeEnd.
        /// </summary>
        void WriteCodeSeries(SyncCallbackSiLAContext silaContext, string prefix, string suffix, int codeLength, int rangeStart, int rangeEnd);
    }
}
