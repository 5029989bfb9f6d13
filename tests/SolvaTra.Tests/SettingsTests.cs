using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Config;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using Xunit;
using Setting = SolvaTra.Common.Config.ConfigManager.SettingName;

namespace SolvaTra.Tests
{
    [Collection("Environment")]
    public class SettingsTests
    {
        [Fact]
        public void ProxySettings_WrongPortIsRefusedWithItsMessage_ASavedProxyIsUsedByTheRequests()
        {
            var messages = new System.Collections.Generic.List<string>();
            using (var form = new SolvaTra.CredentialManagement.Forms.SettingsForm())
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            try
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var box in MessageBoxes.Open())
                    {
                        messages.Add(MessageBoxes.TextOf(box));
                        box.Close();
                    }
                };
                timer.Start();
                form.Show();
                Func<string, System.Windows.Forms.Control> find = name => form.Controls.Find(name, true).Single();
                ((System.Windows.Forms.CheckBox)find("useProxy")).Checked = true;
                find("address").Text = "127.0.0.1";
                find("port").Text = "88a";
                var ok = (System.Windows.Forms.Button)find("okButton");
                ok.PerformClick();
                Assert.Equal(new[] { "Port must contain digits only." }, messages);
                Assert.Null(ConfigManager.GetProxy());

                find("port").Text = "8899";
                ok.PerformClick();
                Assert.Single(messages);
                Assert.Equal(new Uri("http://127.0.0.1:8899/"), ConfigManager.GetProxy().Address);
                var request = RestCallHelper.CreateRequest("http://velnodor.test/rest/date");
                Assert.Equal(new Uri("http://127.0.0.1:8899/"), request.Proxy.GetProxy(request.RequestUri));
            }
            finally
            {
                ConfigManager.SetSetting(Setting.UseProxy, null);
            }
        }

        [Fact]
        public void Setting_IsKeptInTheUserSettingsFile()
        {
            string old = ConfigManager.GetSetting(Setting.WhatsNewDisplayedVersion);
            string value = Guid.NewGuid().ToString("N");
            try
            {
                ConfigManager.SetSetting(Setting.WhatsNewDisplayedVersion, value);
                Assert.Equal(value, ConfigManager.GetSetting(Setting.WhatsNewDisplayedVersion));
                XDocument file = XDocument.Load(Path.Combine(CommonUtilities.AppDataPath, "UserSettings.config"));
                Assert.Contains(file.Root.Elements("Setting"), e => (string)e.Attribute("Name") == "WhatsNewDisplayedVersion" && e.Value == value);
            }
            finally
            {
                ConfigManager.SetSetting(Setting.WhatsNewDisplayedVersion, old);
            }
        }

        [Fact]
        public void GlobalCache_ChangeInOneInstance_IsSeenByAnother()
        {
            string url = "https://" + Guid.NewGuid().ToString("N") + ".test/";
            using (var word = new GlobalCache())
            using (var excel = new GlobalCache())
            {
                word.LastUsedProject = new ProducteevProject("p0", "Before", "n1");
                Assert.DoesNotContain(url, excel.ServerUrls);
                word.ServerUrls = word.ServerUrls.Concat(new[] { url }).ToArray();
                word.LastUsedProject = new ProducteevProject("p1", "Project", "n1");
                for (int i = 0; i < 50 && !excel.ServerUrls.Contains(url); i++) Thread.Sleep(100);
                Assert.Contains(url, excel.ServerUrls);
                Assert.Equal("Project", excel.LastUsedProject.Name);
            }
        }

        [Fact]
        public void SocialConfiguration_KeepsOneValuePerName()
        {
            string name = "k" + Guid.NewGuid().ToString("N");
            SocialConfigurationManager.SetConfiguration(name, "1");
            SocialConfigurationManager.SetConfiguration(name + "b", "2");
            SocialConfigurationManager.SetConfiguration(name, "3");
            Assert.Equal("3", SocialConfigurationManager.GetConfiguration(name));
            Assert.Equal("2", SocialConfigurationManager.GetConfiguration(name + "b"));
            Assert.Null(SocialConfigurationManager.GetConfiguration(name + "c"));
        }

        [Fact]
        public void Proxy_IsBuiltFromTheSettings()
        {
            Setting[] names = { Setting.UseProxy, Setting.ProxyServer, Setting.ProxyPort };
            string[] old = names.Select(ConfigManager.GetSetting).ToArray();
            try
            {
                ConfigManager.SetSetting(Setting.UseProxy, "true");
                ConfigManager.SetSetting(Setting.ProxyServer, "127.0.0.1");
                ConfigManager.SetSetting(Setting.ProxyPort, "3128");
                WebProxy proxy = ConfigManager.GetProxy();
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
                Assert.True(proxy.UseDefaultCredentials);
                ConfigManager.SetSetting(Setting.UseProxy, "false");
                Assert.Null(ConfigManager.GetProxy());
            }
            finally
            {
                for (int i = 0; i < names.Length; i++) ConfigManager.SetSetting(names[i], old[i]);
            }

            var authenticated = new ProxyConfiguration(true, "127.0.0.1", 3128) { RequireAuthentication = true, User = "u", Password = "p w" };
            Assert.NotEqual("p w", authenticated.EncryptedPassword);
            var credentials = (NetworkCredential)authenticated.GetWebProxyObject().Credentials;
            Assert.Equal("u", credentials.UserName);
            Assert.Equal("p w", credentials.Password);
        }
    }
}
