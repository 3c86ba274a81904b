using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;
using Xunit;

namespace PortablePersonality.Tests
{
    /// <summary>
    /// Drives a ConfigGUI as the program creates it, against a registry of the test run's own
    /// (Mono reads MONO_REGISTRY_PATH once a process, so each test starts from a fresh
    /// P2_Service key in it), the stand-in P2Service and the stand-in Service Control Manager.
    /// Disposing closes the window and ends the service and viewer processes.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        #region --<<class variables >>--

        private const string c_serviceRegPath   = @"SYSTEM\CurrentControlSet\Services\P2_Service";
        private const int c_timeout             = 20000;

        public static readonly string ServiceImage = Path.Combine(
            Path.GetDirectoryName(typeof(Harness).Assembly.Location), "P2Service.exe");
        public static readonly string ServiceLog = Path.ChangeExtension(ServiceImage, ".log");

        private ConfigGUI m_gui = null;

        #endregion

        #region --<<Contructors and Destructors>>--

        static Harness()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
                Path.Combine(Path.GetTempPath(), "p2config-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// A fresh P2_Service key: registered by the stand-in's own install command, with
        /// these accounts (name, password, ...), or none when not installed.
        /// </summary>
        public Harness(bool installed, params string[] accounts)
        {
            // Services from an earlier test are ended first, so none keeps running against the new
            // key.
            StopServices();
            Registry.LocalMachine.DeleteSubKeyTree(c_serviceRegPath, false);
            if (installed)
            {
                RunService("install");
                if (accounts.Length > 0)
                    SetServiceValue("accounts", accounts);
            }
            // This comes after install, which itself logs, so the log holds only what the test
            // causes.
            File.Delete(ServiceLog);
        }

        public void Dispose()
        {
            if (m_gui != null)
            {
                // The viewer is killed before the window is disposed, so no viewer outlives the
                // test.
                Process viewer = Get<Process>("m_procEventViewer");
                if (viewer != null && !viewer.HasExited)
                    viewer.Kill();
                m_gui.Dispose();
            }
            StopServices();
        }

        #endregion

        #region --<<Public Methods>>--

        /// <summary>
        /// Creates the window as Main does, and shows it.
        /// </summary>
        public ConfigGUI Open()
        {
            m_gui = new ConfigGUI();
            m_gui.Show();
            // Lets the window's load and show handlers run before the test acts.
            Application.DoEvents();
            return m_gui;
        }

        /// <summary>
        /// A private field of the window (its controls, its state).
        /// </summary>
        public T Get<T>(string field)
        {
            // A misspelled field name gives null from GetField and a NullReferenceException here.
            return (T)typeof(ConfigGUI).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_gui);
        }

        /// <summary>
        /// Types text into a text box key by key, as a user does after tabbing into it.
        /// </summary>
        public void Type(string textBox, string text)
        {
            TextBox box = Get<TextBox>(textBox);
            // One character at a time, so text-change handlers see each intermediate text.
            foreach (char key in text)
                box.Text += key;
        }

        /// <summary>
        /// Raises a control's event (Click, Leave, KeyPress ...) through its On... method.
        /// </summary>
        public void Raise(string control, string onEvent, EventArgs e)
        {
            // The On... methods are protected, hence NonPublic. Found on Control, they serve any
            // control and still dispatch to overrides.
            typeof(Control).GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Get<Control>(control), new object[] { e });
        }

        /// <summary>
        /// Answers the next modal window with this caption (a message box, the About dialog)
        /// with the result, once it is open. The list returned is empty until then; then it
        /// holds the caption and the texts of the window's controls.
        /// </summary>
        public static List<string> Answer(string caption, DialogResult result)
        {
            List<string> seen = new List<string>();
            // A Windows Forms timer ticks on the UI thread, and modal dialogs keep pumping its
            // messages. So it fires while the click that opened the dialog is still blocked.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    // Modal keeps a non-modal form with the same caption from being answered.
                    if (form.Text == caption && form.Modal)
                    {
                        timer.Stop();
                        seen.Add(caption);
                        foreach (Control control in form.Controls)
                            seen.Add(control.Text);
                        // Setting DialogResult on a modal form closes it and ends its ShowDialog
                        // with this result.
                        form.DialogResult = result;
                        return;
                    }
                }
            };
            timer.Start();
            return seen;
        }

        /// <summary>
        /// Runs the window's events until the condition holds (fails after the timeout).
        /// </summary>
        public static void PumpUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Fails the test after c_timeout, 20 s.
                Assert.True(watch.ElapsedMilliseconds < c_timeout, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Sets a value of the service's key, written to disk at once for other processes.
        /// </summary>
        public static void SetServiceValue(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(c_serviceRegPath, true))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// A value of the service's key.
        /// </summary>
        public static object ReadServiceValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(c_serviceRegPath))
            {
                return key.GetValue(name);
            }
        }

        /// <summary>
        /// Runs the stand-in P2Service with these arguments and waits for it.
        /// </summary>
        public static void RunService(string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + ServiceImage + "\" " + arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo))
            {
                // Stderr is read to the end before waiting, so a full pipe cannot block the child
                // while this waits on it.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, error);
            }
        }

        /// <summary>
        /// Ends every P2Service process.
        /// </summary>
        public static void StopServices()
        {
            foreach (Process process in Process.GetProcessesByName("P2Service"))
            {
                process.Kill();
                // Waiting keeps a dying process from racing the next test's key deletion and log
                // deletion.
                process.WaitForExit();
            }
        }

        #endregion
    }
}
