/*
 * Each test clears its setting, shows the dialog, clicks its accept button once it is shown, and
 * checks the value saved: "true" for the accepted EULA, "1" once the What's New tick box is
 * checked.
 */
using System.Linq;
using System.Windows.Forms;
using IxriVia.Forms;
using SolvaTra.Common.Config;
using SolvaTra.Common.Eula;
using Xunit;

namespace SolvaTra.Tests
{
    /// <summary>The start-up dialogs keep the user's answer where the add-in module reads it.</summary>
    [Collection("Environment")]
    public class StartupDialogsTests
    {
        [Fact]
        public void AcceptedEulaIsKeptInTheSettingTheModuleReads()
        {
            ConfigManager.SetSetting(ConfigManager.SettingName.AgreeToEula, null);
            using (var form = new EulaForm(false, true))
            {
                // The click runs from Shown, inside ShowDialog's loop, so the dialog closes by
                // itself.
                form.Shown += (sender, e) => form.AcceptButton.PerformClick();
                bool agree;
                form.ShowDialog(out agree);
                Assert.True(agree);
            }
            Assert.Equal("true", ConfigManager.GetSetting(ConfigManager.SettingName.AgreeToEula));
        }

        [Fact]
        public void WhatsNewTickBoxIsKeptAsTheFlagTheModuleSkipsOn()
        {
            ConfigManager.SetSetting(ConfigManager.SettingName.WhatsNewDisplay, null);
            using (var form = new WhatsNew("SolvaTra"))
            {
                form.Shown += (sender, e) =>
                {
                    form.Controls.OfType<CheckBox>().Single().Checked = true;
                    form.AcceptButton.PerformClick();
                };
                // ShowWhatsNew returns true after the accept; the stored flag is checked below.
                Assert.True(form.ShowWhatsNew());
            }
            Assert.Equal("1", ConfigManager.GetSetting(ConfigManager.SettingName.WhatsNewDisplay));
        }
    }
}
