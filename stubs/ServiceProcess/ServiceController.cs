// Stand-in for Windows' Service Control Manager, as the System.ServiceProcess.ServiceController
// that P2Config uses; Mono's own throws NotImplementedException off Windows. P2Config references
// it in place of the framework's when it is not built on Windows. It does the manager's work with
// what this machine has: the installed services are the keys under
// HKLM\SYSTEM\CurrentControlSet\Services (Mono's registry) that have an ImagePath (Mono keeps key
// names in lower case only, so a service's own spelling of its name stands in its value ServiceName,
// written where it is registered, as Windows' CreateService keeps it); a service runs
// as a process named after its image file; commands reach it through a named pipe of its name.
// Only the members that P2Config calls are here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;

using Microsoft.Win32;

namespace System.ServiceProcess
{
    /// <summary>
    /// States of a service, with Windows' values.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    /// <summary>
    /// An installed service: its state, and starting, stopping and commanding it.
    /// </summary>
    public class ServiceController
    {
        #region --<<class variables >>--

        private const string c_servicesRegPath  = @"SYSTEM\CurrentControlSet\Services";
        private const int c_startTimeout        = 1000;     // ms a started service must live
        private const int c_commandTimeout      = 5000;     // ms to reach a service with a command
        private const int c_pollInterval        = 250;      // ms between looks at the state

        private string m_serviceName;
        private string m_imagePath;

        // state as last looked at; null until looked at after Refresh()
        private ServiceControllerStatus? m_status = null;

        #endregion

        #region --<<Contructors and Destructors>>--

        private ServiceController(string serviceName, string imagePath)
        {
            m_serviceName = serviceName;
            m_imagePath = imagePath;
        }

        #endregion

        #region --<<Properties>>--

        /// <summary>
        /// Name of the service (its registry key)
        /// </summary>
        public string ServiceName
        {
            get
            {
                return m_serviceName;
            }
        }

        /// <summary>
        /// Running while a process of the image's name lives, else Stopped
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (m_status == null)
                {
                    m_status = (GetProcesses().Length > 0) ? ServiceControllerStatus.Running
                                                           : ServiceControllerStatus.Stopped;
                }
                return m_status.Value;
            }
        }

        /// <summary>
        /// The services run here cannot be paused.
        /// </summary>
        public bool CanPauseAndContinue
        {
            get
            {
                // Fixed at false in this stub; the framework's ServiceController reports whether
                // the service accepts pause and continue.
                return false;
            }
        }

        #endregion

        #region --<<Public Methods>>--

        /// <summary>
        /// The installed services: the keys under the Services key that have an ImagePath.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            List<ServiceController> services = new List<ServiceController>();
            using (RegistryKey servicesKey = Registry.LocalMachine.OpenSubKey(c_servicesRegPath))
            {
                if (servicesKey != null)
                {
                    foreach (string name in servicesKey.GetSubKeyNames())
                    {
                        using (RegistryKey serviceKey = servicesKey.OpenSubKey(name))
                        {
                            string imagePath = serviceKey.GetValue("ImagePath") as string;
                            if (imagePath != null)
                            {
                                services.Add(new ServiceController((string)serviceKey.GetValue("ServiceName", name),
                                                                   imagePath.Trim('"')));
                            }
                        }
                    }
                }
            }
            return services.ToArray();
        }

        /// <summary>
        /// Forgets the state, so that it is looked at again.
        /// </summary>
        public void Refresh()
        {
            m_status = null;
        }

        /// <summary>
        /// Runs the image (a .NET program) under a copy of the mono runtime named after the
        /// image file, so that its process bears that name as on Windows.
        /// </summary>
        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Service " + m_serviceName + " is already running.");

            string runtime = Path.Combine(Path.GetDirectoryName(m_imagePath),
                                          Path.GetFileNameWithoutExtension(m_imagePath));
            if (!File.Exists(runtime))
                File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);

            ProcessStartInfo startInfo = new ProcessStartInfo(runtime, "\"" + m_imagePath + "\"");
            startInfo.UseShellExecute = false;
            Process process = Process.Start(startInfo);
            // The framework's Start returns once the start is requested. This one instead waits up
            // to c_startTimeout and throws if the process has already ended.
            if (process.WaitForExit(c_startTimeout))
            {
                throw new InvalidOperationException("Service " + m_serviceName
                    + " ended at its start with exit code " + process.ExitCode + ".");
            }
            Refresh();
        }

        /// <summary>
        /// Ends the service's processes.
        /// </summary>
        public void Stop()
        {
            // This kills the processes instead of sending a stop request. It does nothing when
            // none runs, where the framework's Stop throws InvalidOperationException.
            foreach (Process process in GetProcesses())
                process.Kill();
            Refresh();
        }

        /// <summary>
        /// Waits until the service has the given state; throws TimeoutException when it has
        /// not got it within the timeout.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Refresh();
            while (Status != desiredStatus)
            {
                if (watch.Elapsed >= timeout)
                    throw new TimeoutException("Service " + m_serviceName + " did not reach the state " + desiredStatus + ".");
                Thread.Sleep(c_pollInterval);
                Refresh();
            }
        }

        /// <summary>
        /// Hands a custom command (128-255) to the running service.
        /// </summary>
        public void ExecuteCommand(int command)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", m_serviceName, PipeDirection.Out))
            {
                pipe.Connect(c_commandTimeout);
                pipe.WriteByte((byte)command);
            }
        }

        /// <summary>
        /// Continuing a paused service: the services run here cannot be paused.
        /// </summary>
        public void Continue()
        {
            throw new InvalidOperationException("Service " + m_serviceName + " cannot be paused and continued.");
        }

        #endregion

        #region --<<Private Methods>>--

        /// <summary>
        /// The processes named after the service's image file
        /// </summary>
        private Process[] GetProcesses()
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(m_imagePath));
        }

        #endregion
    }
}
