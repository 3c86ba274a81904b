/*
 * Drives the P2Config main window against the P2_Service Windows service through the Harness. It
 * checks how the status label, the Actions menu, the elapsed-time panel and Apply follow the
 * service's state. Each test opens a window inside a using block, so the Harness is disposed when
 * the test ends. UI changes are mostly awaited with Harness.PumpUntil rather than fixed delays.
 * Dialogs a test expects are registered with Harness.Answer before the action that raises them,
 * and account loads are observed in the service's log through LoadedAccounts.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using Xunit;

namespace PortablePersonality.Tests
{
    /// <summary>
    /// With the stand-in P2Service: the status, Actions > Start / Stop, and
    /// what Apply does with the service.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void Status_FollowsServiceStartedAndStoppedOutside()
        {
            using (Harness window = new Harness(true))
            {
                ConfigGUI gui = window.Open();
                Label status = window.Get<Label>("m_labelServiceStatus");
                // Waits for the first status reading before touching the service, so the later
                // change to Running can only come from the outside Start.
                Harness.PumpUntil(() => status.Text == "Not Running");
                // This controller is separate from the form, so the form must notice the service's
                // changes itself rather than through its own menu.
                ServiceController outside = ServiceController.GetServices().Single(s => s.ServiceName == "P2_Service");

                outside.Start();
                Harness.PumpUntil(() => status.Text == "Running");
                Assert.Equal(Color.Green, status.ForeColor);
                Assert.True(window.Get<MenuItem>("menuItemCtrlServStop").Enabled);
                Assert.False(window.Get<MenuItem>("menuItemCtrlServStart").Enabled);
                StatusBarPanel elapsed = window.Get<StatusBarPanel>("m_panelElapsedTime");
                // Under a day the panel shows hh:mm:ss, e.g. 00:00:03.
                Assert.Matches(@"^\d\d:\d\d:\d\d$", elapsed.Text);

                // running for more than a day: d.hh:mm:ss
                typeof(ConfigGUI).GetField("m_timeElapsedSinceStart", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(gui, new TimeSpan(1, 2, 3, 4, 500));
                // The text before the override starts with '0'. A leading '1' shows the panel was
                // redrawn from the new value of 1 day 2 h 3 min 4.5 s.
                Harness.PumpUntil(() => elapsed.Text != "" && elapsed.Text[0] == '1');
                // This starts as 1.02:03:04, and the 0\d allows for seconds that pass before the
                // check.
                Assert.Matches(@"^1\.02:03:0\d$", elapsed.Text);

                outside.Stop();
                Harness.PumpUntil(() => status.Text == "Not Running");
                Assert.Equal(Color.Red, status.ForeColor);
                Assert.True(window.Get<MenuItem>("menuItemCtrlServStart").Enabled);
                // Stopping clears the elapsed time rather than leaving the last value.
                Assert.Equal("", window.Get<StatusBarPanel>("m_panelElapsedTime").Text);
            }
        }

        [Fact]
        public void Actions_StartAndStopTheService()
        {
            using (Harness window = new Harness(true))
            {
                window.Open();
                Label status = window.Get<Label>("m_labelServiceStatus");
                Harness.PumpUntil(() => status.Text == "Not Running");

                window.Get<MenuItem>("menuItemCtrlServStart").PerformClick();
                // Checked straight after the click: while the start is in progress, the progress
                // bar is shown and Cancel is disabled.
                Assert.True(window.Get<ProgressBar>("m_progressBar").Visible);
                Assert.False(window.Get<Button>("btnCancel").Enabled);
                // Cancel coming back on marks the end of the start, not just the status change.
                Harness.PumpUntil(() => status.Text == "Running" && window.Get<Button>("btnCancel").Enabled);
                // Exactly one process named P2Service must exist after the start.
                Assert.Single(Process.GetProcessesByName("P2Service"));
                // A service that has just started shows less than ten seconds.
                Assert.Matches(@"^00:00:0\d$", window.Get<StatusBarPanel>("m_panelElapsedTime").Text);
                Assert.False(window.Get<ProgressBar>("m_progressBar").Visible);

                window.Get<MenuItem>("menuItemCtrlServStop").PerformClick();
                Harness.PumpUntil(() => status.Text == "Not Running");
                Assert.Empty(Process.GetProcessesByName("P2Service"));
                Assert.Equal("", window.Get<StatusBarPanel>("m_panelElapsedTime").Text);
            }
        }

        [Fact]
        public void Actions_StartFailing_ShowsError()
        {
            using (Harness window = new Harness(true))
            {
                // an image that mono cannot run: an assembly with no entry point
                Harness.SetServiceValue("ImagePath", typeof(ServiceController).Assembly.Location);
                // Opened after the ImagePath change, so the window works against the changed
                // registration.
                window.Open();
                Label status = window.Get<Label>("m_labelServiceStatus");
                Harness.PumpUntil(() => status.Text == "Not Running");

                // Registered before the click. The error may arrive after the click returns, hence
                // the wait on its Count.
                var error = Harness.Answer("Error", DialogResult.OK);
                window.Get<MenuItem>("menuItemCtrlServStart").PerformClick();
                Harness.PumpUntil(() => error.Count > 0);

                // Once the failed start is over the Start item is enabled again, and the status
                // stays Not Running.
                Harness.PumpUntil(() => window.Get<MenuItem>("menuItemCtrlServStart").Enabled);
                Assert.Equal("Not Running", status.Text);
            }
        }

        [Fact]
        public void Apply_StoppedService_AsksToStartIt()
        {
            using (Harness window = new Harness(true))
            {
                window.Open();
                Label status = window.Get<Label>("m_labelServiceStatus");
                window.Type("m_textBoxAccountName", "alice1234");
                window.Type("m_textBoxPassword", "secret123");
                window.Get<Button>("m_btnAddAccount").PerformClick();
                var question = Harness.Answer("Start service?", DialogResult.Yes);
                window.Get<Button>("btnApply").PerformClick();

                // Checked right after the click without waiting, so the question is asked within
                // the Apply click itself.
                Assert.NotEmpty(question);
                // Answering Yes starts the service, whose load then lists the new account alone.
                Harness.PumpUntil(() => status.Text == "Running");
                Harness.PumpUntil(() => LoadedAccounts().Contains("alice1234"));
            }
        }

        [Fact]
        public void Apply_RunningService_ReloadsChangedAccountsOnly()
        {
            using (Harness window = new Harness(true, "alice1234", "secret123"))
            {
                // the service runs before P2Config starts
                ServiceController.GetServices().Single(s => s.ServiceName == "P2_Service").Start();
                // Waiting for this log line before Open ensures the first load, with alice1234
                // alone, has finished.
                Harness.PumpUntil(() => LoadedAccounts().Contains("alice1234"));
                window.Open();
                Label status = window.Get<Label>("m_labelServiceStatus");
                Harness.PumpUntil(() => status.Text == "Running");

                window.Type("m_textBoxAccountName", "bobby5678");
                window.Type("m_textBoxPassword", "secret456");
                window.Get<Button>("m_btnAddAccount").PerformClick();
                window.Get<Button>("btnApply").PerformClick();
                // Each element is one load's full list, so the reload after Apply names both
                // accounts, comma-separated.
                Harness.PumpUntil(() => LoadedAccounts().Contains("alice1234, bobby5678"));

                // unchanged: OK sends nothing
                int reloads = LoadedAccounts().Length;
                window.Get<Button>("btnOkay").PerformClick();
                // A fixed wait, because the check is that nothing happens: it gives any reload
                // sent by OK time to reach the log.
                Thread.Sleep(1000);
                Assert.Equal(reloads, LoadedAccounts().Length);
            }
        }

        /// <summary>
        /// The account names the stand-in service logged at each load.
        /// </summary>
        private static string[] LoadedAccounts()
        {
            const string c_loaded = "Accounts loaded: ";
            // The log is read afresh at each call. Each matching line keeps only the text after
            // the marker, so a line ending in "Accounts loaded: alice1234, bobby5678" gives
            // "alice1234, bobby5678". Lines without the marker are dropped.
            return File.ReadAllLines(Harness.ServiceLog).Where(line => line.Contains(c_loaded))
                       .Select(line => line.Substring(line.IndexOf(c_loaded) + c_loaded.Length)).ToArray();
        }
    }
}
