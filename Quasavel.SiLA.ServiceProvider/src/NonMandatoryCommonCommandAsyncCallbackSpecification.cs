/*
 * Declares an internal contract of device commands, each started with an asynchronous-callback
 * context plus its own arguments. Every member returns void and takes an AsyncCallbackSiLAContext
 * first, so nothing comes back through the call itself; whatever an implementation produces has to
 * travel through that context or through state the implementation owns. The interface holds no
 * state and sets no call order between members. Pairings such as registering and unregistering an
 * event receiver, or starting and stopping temperature control, are left to implementers and
 * callers.
 */
namespace Quasavel.SiLA.ServiceProvider
{
    using System;

    /// <summary>
    /// Being internal, only code in the same assembly can implement or reference it. An
    /// implementing class must supply a body for every listed member, since none has a default
    /// implementation.
    /// </summary>
    internal interface NonMandatoryCommonCommandAsyncCallbackSpecification
    {
        void ActivateStopper(AsyncCallbackSiLAContext silaContext, Int32 position);

        void AddLid(AsyncCallbackSiLAContext silaContext);

        void Aspirate(AsyncCallbackSiLAContext silaContext, Int32 volume);

        void AspirateFromSource(AsyncCallbackSiLAContext silaContext, Int32 volume, String source);

        void AttachStack(AsyncCallbackSiLAContext silaContext, Int32 stackNumber);

        void CalculateComplexPosition(AsyncCallbackSiLAContext silaContext, Int32 positionId);

        /// <summary>
        /// The position arrives as a plain Int32 array, so the signature does not fix its length
        /// and null or empty arrays compile. Any length check belongs in the implementation.
        /// </summary>
        void CalculatePositionId(AsyncCallbackSiLAContext silaContext, Int32[] complexPosition);

        void Cap(AsyncCallbackSiLAContext silaContext, Int32 position);

        void CloseGripper(AsyncCallbackSiLAContext silaContext);

        void CloseDoor(AsyncCallbackSiLAContext silaContext);

        void Decap(AsyncCallbackSiLAContext silaContext, Int32 position);

        /// <summary>
        /// Durations here and in Evaporate, PumpByDuration, Shake and Spin are passed as strings,
        /// so parsing them and rejecting malformed text is up to each implementation.
        /// </summary>
        void Delay(AsyncCallbackSiLAContext silaContext, String duration);

        void Dispense(AsyncCallbackSiLAContext silaContext, Int32 volume, Int32 liquid);

        /// <summary>
        /// Nothing in the signature requires startColumn to be no greater than stopColumn, so a
        /// call with 5 and 2 is accepted at compile time.
        /// </summary>
        void DispenseByColumn(AsyncCallbackSiLAContext silaContext, Int32 volume, Int32 liquid, Int32 startColumn, Int32 stopColumn);

        void DispenseToDestination(AsyncCallbackSiLAContext silaContext, Int32 volume, String destination);

        void DownStack(AsyncCallbackSiLAContext silaContext, Int32 stackNumber);

        void EjectTip(AsyncCallbackSiLAContext silaContext, Int32 tipNumber);

        void EmptyTubes(AsyncCallbackSiLAContext silaContext, Int32 volume);

        void Evaporate(AsyncCallbackSiLAContext silaContext, String duration);

        void ExecuteMethod(AsyncCallbackSiLAContext silaContext, String methodName, Int32 priority);

        void ExecuteMethodFileName(AsyncCallbackSiLAContext silaContext, String methodFileName, Int32 priority);

        /// <summary>
        /// Shares configLevel and password with SetConfiguration, which also takes the
        /// configuration as an XML string.
        /// </summary>
        void GetConfiguration(AsyncCallbackSiLAContext silaContext, Int32 configLevel, String password);

        void GetInventory(AsyncCallbackSiLAContext silaContext, Int32 inventoryStart, Int32 inventoryStop, String labwareType);

        /// <summary>
        /// PutLabware uses the same capitalised parameter name PositionNumber, and callers passing
        /// it as a named argument must spell it that way.
        /// </summary>
        void GetLabware(AsyncCallbackSiLAContext silaContext, Int32 PositionNumber, Boolean backToJoint, String labwareType);

        void GetLastData(AsyncCallbackSiLAContext silaContext);

        void GetParameters(AsyncCallbackSiLAContext silaContext);

        void GetTip(AsyncCallbackSiLAContext silaContext, Int32 tipNumber);

        /// <summary>
        /// Direction is a bare Int32 here and in MoveEndless, PumpByDuration and PumpByVolume, so
        /// no enum limits which values reach the implementation.
        /// </summary>
        void GoToValvePosition(AsyncCallbackSiLAContext silaContext, Int32 index, Int32 direction);

        void Home(AsyncCallbackSiLAContext silaContext, Int32 home);

        void MeasureSample(AsyncCallbackSiLAContext silaContext);

        void MoveAbsolute(AsyncCallbackSiLAContext silaContext, Int32 position);

        void MoveEndless(AsyncCallbackSiLAContext silaContext, Int32 direction, Int32 speed);

        void MoveLabware(AsyncCallbackSiLAContext silaContext, Int32 fromPositionNumber, Int32 toPositionNumber, Boolean backToJoint, String labwareType);

        void MoveRelative(AsyncCallbackSiLAContext silaContext, Int32 distance);

        void MoveToPosition(AsyncCallbackSiLAContext silaContext, Int32 position);

        void OpenDoor(AsyncCallbackSiLAContext silaContext);

        void OpenGripper(AsyncCallbackSiLAContext silaContext);

        void Peel(AsyncCallbackSiLAContext silaContext);

        void Pierce(AsyncCallbackSiLAContext silaContext);

        void PrepareForInput(AsyncCallbackSiLAContext silaContext, Int32 position);

        void PrepareForOutput(AsyncCallbackSiLAContext silaContext, Int32 position);

        void Prime(AsyncCallbackSiLAContext silaContext, Int32 volume, Int32 liquid);

        void PumpByDuration(AsyncCallbackSiLAContext silaContext, String duration, Int32 speed, Int32 direction);

        void PumpByVolume(AsyncCallbackSiLAContext silaContext, Int32 volume, Int32 speed, Int32 direction);

        void PutLabware(AsyncCallbackSiLAContext silaContext, Int32 PositionNumber, Boolean backToJoint, String labwareType);

        void ReadAllAnalogInputs(AsyncCallbackSiLAContext silaContext);

        void ReadAllDigitalInputs(AsyncCallbackSiLAContext silaContext);

        void ReadAnalogInput(AsyncCallbackSiLAContext silaContext, Int32 index);

        void ReadCode(AsyncCallbackSiLAContext silaContext);

        void ReadMultipleCodes(AsyncCallbackSiLAContext silaContext);

        void ReadDigitalInput(AsyncCallbackSiLAContext silaContext, Int32 index);

        void ReadPlate(AsyncCallbackSiLAContext silaContext, Int32 index);

        void ReadWell(AsyncCallbackSiLAContext silaContext, Int32 index);

        /// <summary>
        /// Both the receiver URI and the heartbeat are strings, which leaves their format to the
        /// implementation. UnRegisterStatusEventURI receives the URI alone.
        /// </summary>
        void RegisterStatusEventReceiverURI(AsyncCallbackSiLAContext silaContext, String eventReceiverURI, String heartbeat);

        void ReleaseStack(AsyncCallbackSiLAContext silaContext, Int32 stackNumber);

        void RemoveLid(AsyncCallbackSiLAContext silaContext);

        void ResetDigitalOutput(AsyncCallbackSiLAContext silaContext, Int32 index, Boolean value);

        void RetrieveByPositionId(AsyncCallbackSiLAContext silaContext, Int32 position, String labwareType);

        void RetrieveByLabwareIdentifier(AsyncCallbackSiLAContext silaContext, String labwareIdentifier, String labwareType);

        void Rinse(AsyncCallbackSiLAContext silaContext, String rinseFrequency, Int32 rinseVolume);

        void Seal(AsyncCallbackSiLAContext silaContext);

        void SetAnalogOutput(AsyncCallbackSiLAContext silaContext, Int32 index, Double value);

        void SetConfiguration(AsyncCallbackSiLAContext silaContext, Int32 configLevel, String password, String configXML);

        /// <summary>
        /// Takes only the context, with no argument naming a language.
        /// </summary>
        void SetLanguage(AsyncCallbackSiLAContext silaContext);

        /// <summary>
        /// The parameters arrive as an XML string, as do tagsXML in SetTag and configXML in
        /// SetConfiguration, so any checking of that content happens in the implementation.
        /// </summary>
        void SetParameters(AsyncCallbackSiLAContext silaContext, String paramsXML);

        void SetDigitalOutput(AsyncCallbackSiLAContext silaContext, Int32 index, Boolean value);

        void SetTag(AsyncCallbackSiLAContext silaContext, String tagsXML);

        void Shake(AsyncCallbackSiLAContext silaContext, String shakeDuration);

        void Spin(AsyncCallbackSiLAContext silaContext, String duration);

        /// <summary>
        /// waitForCompletion is passed together with the temperature, while StopTemperatureControl
        /// takes only the context.
        /// </summary>
        void StartTemperatureControl(AsyncCallbackSiLAContext silaContext, Double temperature, Boolean waitForCompletion);

        void StopMethod(AsyncCallbackSiLAContext silaContext);

        void StopMotion(AsyncCallbackSiLAContext silaContext);

        void StopTemperatureControl(AsyncCallbackSiLAContext silaContext);

        void StoreAtPosition(AsyncCallbackSiLAContext silaContext, Int32 position, String labwareType);

        void StoreImage(AsyncCallbackSiLAContext silaContext, String filename);

        /// <summary>
        /// interval is a string while counterStart and counterEnd are integers, and nothing here
        /// requires the two counters to be in order.
        /// </summary>
        void StoreImageSeries(AsyncCallbackSiLAContext silaContext, String filename, String interval, Int32 counterStart, Int32 counterEnd);

        void Tare(AsyncCallbackSiLAContext silaContext);

        void TeachPosition(AsyncCallbackSiLAContext silaContext, Int32 positionNumber);

        void TransferLiquid(AsyncCallbackSiLAContext silaContext, Int32 volume, String source, String destination);

        void TransferTube(AsyncCallbackSiLAContext silaContext, Int32 fromPosition, Int32 toPosition);

        void UnRegisterStatusEventURI(AsyncCallbackSiLAContext silaContext, String eventReceiverURI);

        void UpStack(AsyncCallbackSiLAContext silaContext, Int32 stackNumber);

        void Wash(AsyncCallbackSiLAContext silaContext, Int32 index);

        void Weigh(AsyncCallbackSiLAContext silaContext);

        void WriteCode(AsyncCallbackSiLAContext silaContext, String code);

        /// <summary>
        /// The code series is described by prefix, suffix, codeLength and the integer range from
        /// rangeStart to rangeEnd. The signature does not check that the range is ordered or that
        /// the generated codes fit codeLength.
        /// </summary>
        void WriteCodeSeries(AsyncCallbackSiLAContext silaContext, String prefix, String suffix, Int32 codeLength, Int32 rangeStart, Int32 rangeEnd);
    }
}
