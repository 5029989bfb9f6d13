/*
 * Checks the proxy page of the settings form and the sharing of GlobalCache between instances. The
 * proxy test types values into the shown form and clicks OK while a timer collects and closes each
 * message box. It then builds a request to see the saved proxy and its login in use, and the
 * finally clears UseProxy so later tests go direct.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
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
        public void ProxySettings_WrongPortIsRefusedWithItsMessage_ASavedProxyAndItsLoginAreUsedByTheRequests()
        {
            var messages = new System.Collections.Generic.List<string>();
            using (var form = new SolvaTra.CredentialManagement.Forms.SettingsForm())
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            try
            {
                // Every 200 ms, each open message box's text is recorded and the box closed, so
                // the OK click can return.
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
                // The refused port saves no proxy at all.
                Assert.Null(ConfigManager.GetProxy());

                // A proxy that requires authentication gets the user and password typed.
                find("port").Text = "8899";
                ((System.Windows.Forms.CheckBox)find("authenticationRequired")).Checked = true;
                find("user").Text = "u";
                find("password").Text = "p w";
                ok.PerformClick();
                // Still one message: the valid port raised no new box.
                Assert.Single(messages);
                var request = RestCallHelper.CreateRequest("http://velnodor.test/rest/date");
                Assert.Equal(new Uri("http://127.0.0.1:8899/"), request.Proxy.GetProxy(request.RequestUri));
                var credentials = (NetworkCredential)request.Proxy.Credentials;
                Assert.Equal(new[] { "u", "p w" }, new[] { credentials.UserName, credentials.Password });
                // The typed password must not appear as plain text in the saved user settings.
                Assert.DoesNotContain("p w", File.ReadAllText(Path.Combine(CommonUtilities.AppDataPath, "UserSettings.config")));
            }
            finally
            {
                ConfigManager.SetSetting(Setting.UseProxy, null);
            }
        }

        [Fact]
        public void GlobalCache_ChangeInOneInstance_IsSeenByAnother()
        {
            // A fresh random host, so no earlier run can have put this URL in the cache.
            string url = "https://" + Guid.NewGuid().ToString("N") + ".test/";
            using (var word = new GlobalCache())
            using (var excel = new GlobalCache())
            {
                // A known project is set first, so the later set to "Project" is a change.
                word.LastUsedProject = new ProducteevProject("p0", "Before", "n1");
                Assert.DoesNotContain(url, excel.ServerUrls);
                word.ServerUrls = word.ServerUrls.Concat(new[] { url }).ToArray();
                word.LastUsedProject = new ProducteevProject("p1", "Project", "n1");
                // The other instance gets up to 5 s, 50 polls of 100 ms, to see the change.
                for (int i = 0; i < 50 && !excel.ServerUrls.Contains(url); i++) Thread.Sleep(100);
                Assert.Contains(url, excel.ServerUrls);
                Assert.Equal("Project", excel.LastUsedProject.Name);
            }
        }
    }
}
