/*
 * Loads the SiLAServicePluginChecker assembly, calls its non-public static Main by reflection and
 * checks the exit code for three argument sets. The reader plug-in gives 0, a freshly compiled
 * plug-in that declares an asynchronous custom-set callback Move(int steps) gives -1, and no
 * argument gives -2.
 */
using System.Reflection;
using Quasavel.Tests.SiLAServiceProvider;
using Xunit;

namespace Quasavel.Tests.Hosting
{
    /// <summary>
    /// Runs SiLAServicePluginChecker's Main on Quasavel.TELLEZA.Sila.Drivers's plug-in, on a plug-in whose callback breaks the rules and without
    /// an argument.
    /// </summary>
    public class PluginCheckerTests
    {
        [Theory]
        [InlineData("reader", 0)]
        [InlineData("bad", -1)]
        [InlineData(null, -2)]
        public void Checker_ExitCode(string plugin, int expected)
        {
            // null selects an empty args array, "reader" the path of the assembly holding
            // RenbeTorPlugin, and any other value the path of a plug-in compiled by
            // PluginLoaderTests.
            string[] args = plugin == null ? new string[0]
                : new[] { plugin == "reader" ? typeof(Quasavel.TELLEZA.Sila.Drivers.RenbeTorPlugin).Assembly.Location
                    : PluginLoaderTests.CompilePlugin("CommandSet.custom, CallbackType.asynchronous", "Move(int steps)") };
            // Main is found with NonPublic and Static binding flags, so a Main of another
            // visibility would not be found and this line would throw.
            MethodInfo main = Assembly.Load("SiLAServicePluginChecker")
                .GetType("SiLAServicePluginChecker.SiLAServiceProviderPluginChecker")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(expected, (int)main.Invoke(null, new object[] { args }));
        }
    }
}
