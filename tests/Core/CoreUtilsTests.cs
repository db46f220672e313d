using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Core.Communication;
using Quasavel.CodeReader.Core.Utils;
using Xunit;

namespace Quasavel.Tests.Core
{
    public class CoreUtilsTests
    {
        [Theory]
        [InlineData("{RackCode}-{n:D3}.csv", "SampleRackCode-007.csv")]
        [InlineData("{{RackCode}} {Unknown:x}", "{RackCode} {Unknown:x}")]
        [InlineData("{env:QUASAVEL_CORE_TEST}.txt", "from-env.txt")]
        public void NamedFormatResolvesPlaceholders(string namedFormat, string expected)
        {
            Environment.SetEnvironmentVariable("QUASAVEL_CORE_TEST", "from-env");
            var context = new ExportContext();
            NamedParameterStringFormat.ResolveExpressionDelegate resolve = (IFormatProvider fp, string key, ref string fmt) =>
                key == "n" ? 7 : context.ResolveExpression(fp, key, ref fmt);

            var sb = NamedParameterStringFormat.AppendNamedFormat(new StringBuilder(), CultureInfo.InvariantCulture, namedFormat, resolve);

            Assert.Equal(expected, sb.ToString());
        }

        [Fact]
        public void NamedFormatRejectsUnclosedPlaceholder()
        {
            Assert.Throws<FormatException>(() => NamedParameterStringFormat.AppendNamedFormat(
                new StringBuilder(), CultureInfo.InvariantCulture, "{RackCode", (IFormatProvider fp, string key, ref string fmt) => "x"));
        }

        [Theory]
        [InlineData("12:30|a?.csv", "_", "12_30_a_.csv", false)]
        [InlineData("a/b\\c", "", "abc", false)]
        [InlineData("C:\\Out/x|y", "-", "C:\\Out/x-y", true)]
        public void IllegalCharsAreReplaced(string value, string replacement, string expected, bool isPath)
        {
            string result = isPath
                ? FileNameValidator.ReplaceIllegalCharsInPath(value, replacement)
                : FileNameValidator.ReplaceIllegalCharsInFileName(value, replacement);
            Assert.Equal(expected, result);
        }

        [Fact]
        public void NextAvailableFilenameSkipsTakenNumbers()
        {
            string dir = Path.Combine(Path.GetTempPath(), "QuasavelCoreUtilsTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "rack.csv");
                Assert.Equal(path, UniqueFileNameBuilder.NextAvailableFilename(path));
                File.WriteAllText(path, "");
                File.WriteAllText(Path.Combine(dir, "rack (1).csv"), "");
                Assert.Equal(Path.Combine(dir, "rack (2).csv"), UniqueFileNameBuilder.NextAvailableFilename(path));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ErrorResponseCombinesExceptionMessages()
        {
            var response = new SimpleXmlRpcResponse("RunProfile",
                new SimpleXmlRpcException(804, "Wrong data.", new ArgumentException("Bad value.")));
            Assert.Equal("Wrong data. Bad value.", response.ErrorMessage);
            Assert.Equal(804, response.ErrorNumber);
        }

        [Fact]
        public void PulseGeneratorTogglesAndEndsOff()
        {
            int pulses = 0;
            bool last = true;
            var generator = new PulseGenerator { PeriodMilliseconds = 10 };
            generator.PulseMethod = (sender, state) => { last = state; Interlocked.Increment(ref pulses); };

            generator.StartPulseGenerator();
            SpinWait.SpinUntil(() => pulses >= 3, 5000);
            generator.StopPulseGenerator();

            Assert.True(pulses >= 3);
            Assert.False(generator.Started);
            Assert.False(last);
        }
    }
}
