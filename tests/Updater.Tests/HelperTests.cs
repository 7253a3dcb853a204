/*
 * Exercises the updater's static helpers one at a time: file and device hashing, decoding of the
 * update list's short JSON keys, XML and JSON conversion, reading user settings from a
 * configuration document, reading the framework version from the registry, and the alert model's
 * button defaults. Each test builds its own input. The only outside state they touch is a temp
 * file and a registry key, and finally blocks remove both.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Updater.Helpers;
using Updater.Helpers.Alert;
using Xunit;

namespace Updater.Tests
{
    public class HelperTests
    {
        [Fact]
        public void CryptoHelper_HashesFileAndDevice()
        {
            // A real file on disk is needed because CalculateMD5 takes a path, not content.
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "hello");
                // The expected value is the MD5 of the five bytes written, so the helper hashes
                // the file's bytes and formats the digest as 32 lowercase hex digits.
                Assert.Equal("5d41402abc4b2a76b9719d911017c592", CryptoHelper.CalculateMD5(path));
            }
            finally
            {
                // Deleted in finally so a failed assertion still leaves no temp file behind.
                File.Delete(path);
            }

            // An empty path gives an empty string rather than an exception.
            Assert.Equal(string.Empty, CryptoHelper.CalculateMD5(string.Empty));
            var uid = CryptoHelper.GetDeviceUUID();
            // The device id has the same 32-lowercase-hex shape as an MD5 digest, and the next
            // line checks that it stays the same across calls; the request tests rely on this when
            // they compare uid parameters.
            Assert.Matches("^[0-9a-f]{32}$", uid);
            Assert.Equal(uid, CryptoHelper.GetDeviceUUID());
        }

        [Fact]
        public void UpdateList_ReadsShortKeys()
        {
            // Items in the update list use one-letter keys: u, n, h and a map to Url, Filename,
            // Hash and Action.
            var response = JsonConvert.DeserializeObject<UpdaterResponse>(
                "{\"items\":[{\"u\":\"http://127.0.0.1/a.dll\",\"n\":\"App/a.dll\",\"h\":\"0cc175b9c0f1b6a831c399e269772661\",\"a\":\"+\"}]}");

            var item = Assert.Single(response.Items);
            Assert.Equal("http://127.0.0.1/a.dll", item.Url);
            Assert.Equal("App/a.dll", item.Filename);
            Assert.Equal("0cc175b9c0f1b6a831c399e269772661", item.Hash);
            Assert.Equal("+", item.Action);
        }

        [Fact]
        public void SerializationHelper_Xml_RoundTripsAndGivesDefaultWhenMalformed()
        {
            // Only Filename and Action are set, and the round trip through ObjectToXml and
            // XmlToObject must keep both.
            var xml = SerializationHelper.ObjectToXml(new UpdaterItem { Filename = "App/a.dll", Action = "-" });
            var item = SerializationHelper.XmlToObject<UpdaterItem>(xml);

            Assert.Equal("App/a.dll", item.Filename);
            Assert.Equal("-", item.Action);
            // Truncated XML yields null, the default for a class, instead of throwing.
            Assert.Null(SerializationHelper.XmlToObject<UpdaterItem>("<UpdaterItem><Filename>"));
        }

        [Fact]
        public void SerializationHelper_Json_FindsKeysAndValidates()
        {
            // The second argument names a top-level key, and an absent key gives null.
            Assert.Equal("beta", SerializationHelper.JsonToObject<string>("{\"channel\":\"beta\"}", "channel"));
            Assert.Null(SerializationHelper.JsonToObject<string>("{\"channel\":\"beta\"}", "forceupdate"));

            // Surrounding whitespace is accepted, while a bare top-level number and a syntax error
            // are both rejected.
            Assert.True(SerializationHelper.IsValidJson(" {\"forceupdate\":true} "));
            Assert.False(SerializationHelper.IsValidJson("5"));
            Assert.False(SerializationHelper.IsValidJson("{\"forceupdate\":}"));
        }

        [Fact]
        public void SerializationHelper_GetValuesFromXml_ReadsUserSettings()
        {
            var config = XElement.Parse(
                "<configuration><userSettings><Garsatra.Settings>" +
                "<setting name=\"Channel\"><value>beta</value></setting>" +
                "<setting name=\"Build\"><value><string>1.2.3</string></value></setting>" +
                "</Garsatra.Settings></userSettings></configuration>");

            // Settings are found under userSettings by section name, and each requested name
            // becomes a key; Token has no setting element, so it maps to null.
            var values = SerializationHelper.GetValuesFromXml(config, "Garsatra.Settings", new[] { "Channel", "Token" });
            Assert.Equal("beta", values["Channel"]);
            Assert.Null(values["Token"]);
            // The generic overload reads a single setting, and a value wrapped in a nested string
            // element still yields its text.
            Assert.Equal("1.2.3", SerializationHelper.GetValuesFromXml<string>(config, "Garsatra.Settings", "Build"));
            // Without the section the whole result is null, not an empty dictionary.
            Assert.Null(SerializationHelper.GetValuesFromXml(new XElement("configuration"), "Garsatra.Settings", new[] { "Channel" }));
        }

        [Fact]
        public void SystemHelper_ReadsFrameworkVersionFromRegistry()
        {
            // SystemHelper's own path, trailing backslash included: Mono's registry keeps it in the key's name.
            const string path = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\";
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(path))
                {
                    // Release 461808 must map to 4.7.2, while 378388 lies outside the range the
                    // helper handles and makes it throw.
                    key.SetValue("Release", 461808);
                    Assert.Equal(new Version("4.7.2"), SystemHelper.GetFrameworkVersion());

                    key.SetValue("Release", 378388);
                    Assert.Throws<ArgumentOutOfRangeException>(() => SystemHelper.GetFrameworkVersion());
                }
            }
            finally
            {
                // throwOnMissingSubKey is false, so cleanup does not throw if creating the key
                // failed.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void AlertManagerModel_DefaultsButtonAndRunsClickAction()
        {
            var clicked = false;
            var model = new AlertManagerModel("Error", "Update failed", string.Empty, () => clicked = true);

            Assert.Equal("OK", model.ButtonText);
            model.ButtonAction.Execute(null);
            Assert.True(clicked);
        }
    }
}
