/*
 * Covers the shared SiLA library. DynamicAssemblyGenerator's types carry the contract namespace
 * given to it, and CreateFrom copies a generated object into the library's own type by member
 * name. SiLAServiceProviderConfiguration.LoadFromFile reads devices from XML and throws on a file
 * that breaks its schema. The config files are written to temporary paths and deleted after
 * loading.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Schema;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceContracts;
using Quasavel.SiLA.Common.ServiceHosting;
using Xunit;

namespace Quasavel.Tests.SiLACommon
{
    public class SiLACommonTests
    {
        /// <summary>
        /// {0} is the port text and {1} holds optional trailing elements, so one template serves
        /// both the valid file and the rejected ones.
        /// </summary>
        private const string Device = "<Device><SiLANamespace>http://sila.coop</SiLANamespace><PluginDllPath>Plugins/Dev.dll</PluginDllPath>"
                                      + "<DeviceId>dev1</DeviceId><Port>{0}</Port><UrlName>Reader</UrlName>{1}</Device>";

        [Fact]
        public void GeneratedTypesUseTheGivenContractNamespace()
        {
            var types = new DynamicAssemblyGenerator().GenerateTypes("http://example.org/sila");

            // The generator returns a map from each library type to its generated type, with seven
            // entries here.
            Assert.Equal(7, types.Count);
            Assert.All(types, pair => Assert.StartsWith("Quasavel.SiLA.DynamicGenerated", pair.Value.Namespace));
            var contract = (ServiceContractAttribute)types[typeof(ISiLAEventReceiver)].GetCustomAttributes(typeof(ServiceContractAttribute), false).Single();
            Assert.Equal("http://example.org/sila", contract.Namespace);
            var stateContract = (DataContractAttribute)types[typeof(State)].GetCustomAttributes(typeof(DataContractAttribute), false).Single();
            Assert.Equal("http://example.org/sila", stateContract.Namespace);
        }

        [Fact]
        public void ConversionsCopyGeneratedTypesByMemberName()
        {
            var types = new DynamicAssemblyGenerator().GenerateTypes("http://sila.coop");
            dynamic generated = Activator.CreateInstance(types[typeof(SiLAReturnValue)]);
            generated.returnCode = 3;
            generated.message = "done";
            // The 90 seconds are set as an ISO 8601 duration, PT1M30S, as the ToString check below
            // shows.
            generated.duration = Duration.FromSeconds(90).GetISO8601Duration();
            dynamic identification = Activator.CreateInstance(types[typeof(DeviceIdentification)]);
            identification.SiLADeviceClass = 14;
            identification.DeviceName = "reader";
            identification.SiLASubDeviceClass = new[] { 1, 2 };

            SiLAReturnValue copy = SiLAReturnValue.CreateFrom((object)generated);
            // deviceClass was never set on the source object here and prints as 0.
            Assert.Equal("returnCode=3, message=done, duration=PT1M30S, deviceClass=0", copy.ToString());
            Assert.Equal(TimeSpan.FromSeconds(90), Duration.FromISO8601(copy.duration).DurationTime);
            DeviceIdentification identificationCopy = DeviceIdentification.CreateFrom((object)identification);
            Assert.Equal(14, identificationCopy.SiLADeviceClass);
            Assert.Equal("reader", identificationCopy.DeviceName);
            // The comparison is with a hand-built identification that includes the sub-device
            // classes 1 and 2, so those must arrive in the copy as well.
            Assert.True(new DeviceIdentification { SiLADeviceClass = 14, DeviceName = "reader", SiLASubDeviceClass = new[] { 1, 2 } }.Equals(identificationCopy));
            // The generated enum value maps back to the library's State by its number.
            Assert.Equal(State.paused, Enums.GetStateFrom(Enum.ToObject(types[typeof(State)], (int)State.paused)));
        }

        [Fact]
        public void LoadFromFileReadsTheDevices()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<ServiceConfig>" + string.Format(Device, 8080, "<DeviceAddress>COM1</DeviceAddress>") + "</ServiceConfig>");

            var device = SiLAServiceProviderConfiguration.LoadFromFile(path).DeviceInstances.Single();
            // The file is deleted right after loading, before the asserts run.
            File.Delete(path);

            Assert.Equal(new object[] { "http://sila.coop", "Plugins/Dev.dll", "dev1", 8080, "Reader", "COM1" },
                         new object[] { device.SiLANamespace, device.PluginDllPath, device.DeviceId, device.Port, device.UrlName, device.DeviceAddress });
        }

        [Theory]
        [InlineData("8080", "")]
        [InlineData("port", "<DeviceAddress>COM1</DeviceAddress>")]
        public void LoadFromFileRejectsAFileThatBreaksTheSchema(string port, string deviceAddress)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<ServiceConfig>" + string.Format(Device, port, deviceAddress) + "</ServiceConfig>");

            Assert.Throws<XmlSchemaValidationException>(() => SiLAServiceProviderConfiguration.LoadFromFile(path));
            // This is reached only when the expected exception was thrown.
            File.Delete(path);
        }
    }
}
