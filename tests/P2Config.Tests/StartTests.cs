/*
 * Checks what the P2Config window shows on opening, with the service installed or not, and what
 * Help > About reports. Accounts handed to the Harness after the installed flag, as name and
 * password pairs, are expected in the account list, and ListView contents are compared through
 * Texts. Each dialog a test expects is registered with Harness.Answer first, and the returned
 * collection is then searched for the dialog's text.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Xunit;

namespace PortablePersonality.Tests
{
    /// <summary>
    /// The start (service installed or not), and Help > About.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Start_Installed_ShowsStatusAndStoredAccounts()
        {
            using (Harness window = new Harness(true, "alice1234", "secret123", "bobby5678", "secret456"))
            {
                window.Open();
                Label status = window.Get<Label>("m_labelServiceStatus");
                // Waits for the status check to finish before reading the rest of the window.
                Harness.PumpUntil(() => status.Text == "Not Running");

                Assert.Equal(Color.Red, status.ForeColor);
                Assert.True(window.Get<MenuItem>("menuItemCtrlServStart").Enabled);
                Assert.False(window.Get<MenuItem>("menuItemCtrlServStop").Enabled);
                ListView list = window.Get<ListView>("m_listViewAccountNames");
                // Only the names appear as items, in the order they were given; the passwords are
                // not listed.
                Assert.Equal(new[] { "alice1234", "bobby5678" }, Texts(list));
                // Every item uses the image list's single icon, at index 0.
                Assert.All(list.Items.Cast<ListViewItem>(), item => Assert.Equal(0, item.ImageIndex));
                Assert.Single(window.Get<ImageList>("m_iconList").Images);
            }
        }

        [Fact]
        public void Start_NotInstalled_WarnsAndDisablesActions()
        {
            using (Harness window = new Harness(false))
            {
                // Registered before Open because the warning appears while the window opens.
                var warning = Harness.Answer("Portable Personality not installed", DialogResult.OK);
                window.Open();

                Assert.NotEmpty(warning);
                Label status = window.Get<Label>("m_labelServiceStatus");
                // With no service, the label shows this text instead of a running state, and both
                // Actions items are disabled.
                Assert.Equal("P2 Service not installed!", status.Text);
                Assert.Equal(Color.Red, status.ForeColor);
                Assert.False(window.Get<MenuItem>("menuItemCtrlServStart").Enabled);
                Assert.False(window.Get<MenuItem>("menuItemCtrlServStop").Enabled);
                // The list holds only a prompt item instead of accounts.
                Assert.Equal(new[] { "Add Account Names.." }, Texts(window.Get<ListView>("m_listViewAccountNames")));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void About_ShowsVersionsOfConfigAndService(bool installed)
        {
            using (Harness window = new Harness(installed))
            {
                // Without the service, the not-installed warning shown on opening must be answered
                // first.
                if (!installed)
                    Harness.Answer("Portable Personality not installed", DialogResult.OK);
                window.Open();
                // The expected version is read from the service's image file. With no service the
                // dialog shows unknown.
                string serviceVersion = installed ? AssemblyName.GetAssemblyName(Harness.ServiceImage).Version.ToString()
                                                  : "unknown";

                for (int i = 0; i < 2; i++)     // the same dialog again at each click
                {
                    var about = Harness.Answer("About Portable Personality", DialogResult.OK);
                    window.Get<MenuItem>("menuItemHelpAbout").PerformClick();

                    // The config version comes from the ConfigGUI assembly itself.
                    Assert.Contains("P2Config version: " + typeof(ConfigGUI).Assembly.GetName().Version, about);
                    Assert.Contains("P2Service version: " + serviceVersion, about);
                }
            }
        }

        [Fact]
        public void Start_ImagePathWithArguments_ShowsAccountsAndUnknownVersion()
        {
            using (Harness window = new Harness(true, "alice1234", "secret123"))
            {
                // The ImagePath is quoted and carries an argument, so it is no longer a bare file
                // path.
                Harness.SetServiceValue("ImagePath", "\"" + Harness.ServiceImage + "\" -service");
                window.Open();
                // Accounts still load with this form of the path.
                Assert.Equal(new[] { "alice1234" }, Texts(window.Get<ListView>("m_listViewAccountNames")));

                var about = Harness.Answer("About Portable Personality", DialogResult.OK);
                window.Get<MenuItem>("menuItemHelpAbout").PerformClick();
                // The service version, however, is not read from such a path and shows unknown.
                Assert.Contains("P2Service version: unknown", about);
            }
        }

        internal static string[] Texts(ListView list)
        {
            // Returns the item texts in list order, so Assert.Equal against an array checks the
            // order as well.
            return list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
        }
    }
}
