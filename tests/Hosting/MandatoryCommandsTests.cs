/*
 * Drives one hosted reader through the SiLA mandatory commands in a fixed order, since each call
 * depends on the state the one before left behind. Before Reset, Initialize is refused with 9.
 * Reset moves the device to standby, a lock makes a call with another lock id fail, and Initialize
 * reaches idle, where Pause, DoContinue and Abort of a Delay are tried. Asynchronous commands
 * answer 2 on the SOAP call and deliver 3 later in the response event, which Response waits for by
 * request id.
 */
using Xunit;
using static Quasavel.Tests.Hosting.SiLAHostRun;

namespace Quasavel.Tests.Hosting
{
    [Collection("Controller")]
    public class MandatoryCommandsTests
    {
        /// <summary>
        /// The mandatory commands over SOAP through the state machine: Off, Reset to standby, lock,
        /// Initialize to idle, Pause/DoContinue, Abort of a running Delay; response events carry the results.
        /// </summary>
        [Fact]
        public void MandatoryCommands_AnswerByStateLockAndRequestId()
        {
            // The device host listens on port 18410 and this client's event receiver on 18411,
            // which is the port plus one.
            using (var sila = new SiLAHostRun(18410))
            {
                // GetDeviceIdentification is synchronous, so its code 1 and the device name come
                // back in the SOAP answer itself rather than in an event.
                var identification = sila.Call("GetDeviceIdentification", 1);
                Assert.Equal(1, Code(identification));
                Assert.Equal("Quasavel LabElite ID Reader", Value(identification, "DeviceName"));
                Assert.Equal(9, Code(sila.Call("Initialize", 2)));          // wrong state: not reset yet
                Assert.Equal(6, Code(sila.Reset(0)));                       // request id 0

                Assert.Equal(2, Code(sila.Reset(3)));
                Assert.Equal(3, sila.Response(3).Item2.returnCode);
                Assert.Equal("standby", Value(sila.Call("GetStatus", ("requestId", 4)), "state"));

                Assert.Equal(2, Code(sila.Call("LockDevice", 5, "L1", ("lockTimeout", "PT60S"), ("eventReceiverURI", sila.ReceiverUrl), ("PMSId", "PMS"))));
                Assert.Equal(3, sila.Response(5).Item2.returnCode);
                Assert.Equal(5, Code(sila.Call("Initialize", 6, "L2")));    // wrong lock id
                Assert.Equal(2, Code(sila.Call("UnlockDevice", 7, "L1")));
                Assert.Equal(3, sila.Response(7).Item2.returnCode);

                Assert.Equal(2, Code(sila.Call("Initialize", 8)));
                Assert.Equal(3, sila.Response(8).Item2.returnCode);
                Assert.Equal("idle", Value(sila.Call("GetStatus", ("requestId", 9)), "state"));

                Assert.Equal(2, Code(sila.Call("Pause", 10)));
                Assert.Equal(3, sila.Response(10).Item2.returnCode);
                Assert.Equal(2, Code(sila.Call("DoContinue", 11)));
                Assert.Equal(3, sila.Response(11).Item2.returnCode);

                // The two-second Delay is still running when Abort arrives; only Abort's response
                // event is awaited here.
                Assert.Equal(2, Code(sila.Call("Delay", 12, "", ("duration", "PT2S"))));
                Assert.Equal(2, Code(sila.Call("Abort", 13)));
                Assert.Equal(3, sila.Response(13).Item2.returnCode);
            }
        }
    }
}
