// Stand-in for P2Service.exe, the Portable Personality Windows service (P2_Service) that
// P2Config configures. It is not the service: it runs until it is stopped, logs to
// P2Service.log beside itself, and on command 128 (RELOAD_ACCOUNTS) reads the key's
// "accounts" value again and logs the account names it loaded. "install" registers it
// as P2_Service in the registry (ImagePath = this file, and ServiceName, the name's spelling
// that Mono's registry does not keep) and "uninstall" removes that key.
using System;
using System.IO;
using System.IO.Pipes;

using Microsoft.Win32;

namespace PortablePersonality
{
    public static class P2Service
    {
        #region --<<class variables >>--

        private const string c_serviceNameInternal  = "P2_Service";
        private const string c_serviceRegPath       = @"SYSTEM\CurrentControlSet\Services\P2_Service";
        private const int c_commandReloadAccounts   = 128;

        #endregion

        #region --<<Miscellaneous>>--

        static void Main(string[] args)
        {
            string imagePath = typeof(P2Service).Assembly.Location;
            if (args.Length == 1 && args[0] == "install")
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(c_serviceRegPath))
                {
                    key.SetValue("ImagePath", imagePath);
                    key.SetValue("ServiceName", c_serviceNameInternal);
                }
                Log("Service installed: " + imagePath);
                return;
            }
            if (args.Length == 1 && args[0] == "uninstall")
            {
                Registry.LocalMachine.DeleteSubKeyTree(c_serviceRegPath, false);
                Log("Service uninstalled");
                return;
            }

            Log("Service started");
            LoadAccounts();

            // serve the commands handed on by the service controller
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(c_serviceNameInternal, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    int command = pipe.ReadByte();
                    if (command == c_commandReloadAccounts)
                        LoadAccounts();
                    else
                        Log("Unknown command " + command);
                }
            }
        }

        #endregion

        #region --<<Private Methods>>--

        /// <summary>
        /// Reads the accounts (name, password, name, password ...) from the registry
        /// and logs their names.
        /// </summary>
        private static void LoadAccounts()
        {
            string[] accounts = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(c_serviceRegPath))
            {
                if (key != null)
                    accounts = key.GetValue("accounts") as string[];
            }

            string names = "";
            for (int i = 0; accounts != null && i + 1 < accounts.Length; i += 2)
                names += ((names.Length == 0) ? "" : ", ") + accounts[i];
            Log("Accounts loaded: " + names);
        }

        /// <summary>
        /// Appends a line to P2Service.log beside this program.
        /// </summary>
        private static void Log(string message)
        {
            File.AppendAllText(Path.ChangeExtension(typeof(P2Service).Assembly.Location, ".log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message + Environment.NewLine);
        }

        #endregion
    }
}
