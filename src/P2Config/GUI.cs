/*
 * Runs a Windows Forms dialog that edits a service's account list, kept in the service's registry
 * key, and starts, stops and watches that service. The constructor looks up the service,
 * InitSettings loads the name/password pairs into m_listUserAccounts plus a snapshot array, and
 * GUI_OnLoad mirrors the list into the list view, whose items stay index-parallel with
 * m_listUserAccounts. Text box colour doubles as state: gray shows a hint, red marks invalid
 * input, black marks input ready to add. Commit writes the list back and, when the list changed
 * and the service runs, sends it a custom command. Start and stop run on worker threads that
 * report back through Invoke, while a timer polls the service status.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using System.Reflection;
using System.IO;

using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;

using Microsoft.Win32;

using PortablePersonality.Protocol;

namespace PortablePersonality
{
    /// <summary>
    /// Main window and entry point. All fields are used on the UI thread, except m_serviceCtrl,
    /// which the start and stop worker threads also use.
    /// </summary>
    public class ConfigGUI : System.Windows.Forms.Form
    {
        #region --<<class variables >>--

        /// <summary>
        /// Compared against ServiceController.ServiceName in the constructor. c_serviceRegPath
        /// below must name the registry key of this same service.
        /// </summary>
        private const string c_serviceNameInternal      = "P2_Service";
        private const string c_serviceName              = "Portable Personality";
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE. ReadServiceRegProperty and SetServiceRegProperty both
        /// open this key.
        /// </summary>
        private const string c_serviceRegPath           = @"SYSTEM\CurrentControlSet\Services\P2_Service";
        private const int c_serviceTimeout              = 30;       // s the service may take to start or stop

        /// <summary>
        /// Hint texts shown in gray. The TextChanged handlers compare against the first two so that
        /// putting a hint back does not count as user input.
        /// </summary>
        private const string c_initialAccountName                   = "Enter Account Name..";
        private const string c_initialPassword                      = "Enter Password..";
        private const string c_initialListViewItemText              = "Add Account Names..";

        // interop
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        //ListViewItem
        private System.Windows.Forms.ListViewItem m_initialListViewItem = null;

        // status flags
        private ServiceControllerStatus m_currentStatus;
        /// <summary>
        /// When false, UpdateServiceStatus appends " - Not Configured" to the status label and
        /// disables both start and stop menu items. CommitToRegistry sets it to true.
        /// </summary>
        private bool m_bIsConfigured                                = true;

        // elapsed time
        private TimeSpan        m_timeElapsedSinceStart;

        // About-Dialog
        private AboutDlg m_aboutDlg                                 = null;

        // data management
        private List<P2UserAccount> m_listUserAccounts              = null;
        /// <summary>
        /// Snapshot of the account list as last loaded or handed to the service. Commit compares
        /// the live list against it to decide whether the running service gets the reload command.
        /// </summary>
        private P2UserAccount[] m_arrUserAccountsOri                = null;

        // reference to service controller
        private ServiceController m_serviceCtrl                     = null;
        /// <summary>
        /// Set by OpenEventViewer and reset to null by the Exited handler, so a second request
        /// either brings the viewer forward or starts a new one.
        /// </summary>
        private Process m_procEventViewer                           = null;

        // reference to statusBarPanel "progress"
        private StatusBarPanel m_statusBarPanelProgress             = null;

        // reference to point 
        private Point m_toolTipAccountNameLocation;
        /// <summary>
        /// Form coordinates where the validation tooltips pop up. They are computed once in
        /// GUI_OnLoad.
        /// </summary>
        private Point m_toolTipPasswordLocation;
                
        #endregion

        #region --<<user interface variables >>--

        private System.Windows.Forms.MenuItem menuItemLogs;
        private System.Windows.Forms.MenuItem menuItemLogsOpenViewer;
        private System.Windows.Forms.MenuItem menuItemCtrlServStart;
        private System.Windows.Forms.MenuItem menuItemCtrlServStop;
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_tabPageAccount;
        private System.Windows.Forms.Button m_btnRemoveAccount;
        private System.Windows.Forms.Button m_btnAddAccount;
        private System.Windows.Forms.TextBox m_textBoxAccountName;
        private System.Windows.Forms.TextBox m_textBoxPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelAccountName;
        private System.Windows.Forms.ListView m_listViewAccountNames;
        private System.Windows.Forms.Timer timerTimeElapsed;
        private System.Windows.Forms.MenuItem menuItemHelp;
        private System.Windows.Forms.MenuItem menuItemHelpAbout;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.Button btnOkay;
        private System.Windows.Forms.Button btnCancel;
        private StatusBarPanel m_panelElapsedTime;
        private StatusBarPanel m_panelProgress;
        private MenuItem menuItemCtrlServ;
        private MainMenu mainMenu;
        private StatusBarPanel m_panelServiceStatus;
        private Label label1;
        private StatusBar m_statusBar;
        private System.Windows.Forms.Timer timerServiceStatus;
        private TransparentLabel m_labelServiceStatus;
        private ProgressBar m_progressBar;
        /// <summary>
        /// Owns the timers, tooltips, image list and main menu created in InitializeComponent;
        /// Dispose releases them through it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ToolTip m_toolTipPassword;
        private ToolTip m_toolTipAccountName;
        private ImageList m_iconList;

        #endregion
        
        #region --<<Contructors and Destructors>>--

        /// <summary>
        /// Order matters here. Controls must exist before the service check touches the menu items,
        /// and InitSettings must fill m_listUserAccounts before GUI_OnLoad reads it.
        /// </summary>
        public ConfigGUI()
        {
            InitializeComponent();

            // retrieve service controller
            // check if service is actually installed
            try
            {
                Trace.WriteLine("Searching Service");
                // Service names are unique on a machine, so at most one entry matches and ends up
                // in m_serviceCtrl.
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController service in services)
                {
                    if (service.ServiceName == c_serviceNameInternal)
                    {
                        Trace.WriteLine("Service found");
                        m_serviceCtrl = service;
                    }
                }
            }
            catch (Exception ex)
            {
                // The wrapped exception leaves the constructor, so no window is shown; Main
                // catches it and shows the message.
                throw new Exception("Cannot start Service Manager.\n" + ex.Message);  
            }
            // Without the service, m_serviceCtrl stays null. The start/stop menu items are
            // disabled here, and InitSettings never starts the status timer, so
            // UpdateServiceStatus cannot re-enable them.
            if (m_serviceCtrl == null)
            {
                Trace.WriteLine("Warning: Service not found");
                MessageBox.Show("Portable Personality is not installed. Most functionalities will not work when" +
                    " the service is not installed!", "Portable Personality not installed",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                menuItemCtrlServStart.Enabled = false;
                menuItemCtrlServStop.Enabled = false;
                m_labelServiceStatus.Text = "P2 Service not installed!";
                m_labelServiceStatus.ForeColor = System.Drawing.Color.Red;
            }

            // initialize settings according to service settings
            InitSettings();

            // last, initialize GUI
            GUI_OnLoad();
        }

        /// <summary>
        /// Process.Close only frees the Process component's resources; the event viewer window
        /// itself stays open.
        /// </summary>
        ~ConfigGUI()
        {
            if (m_procEventViewer != null)
                m_procEventViewer.Close();
        }

        #endregion

        #region --<<Miscellaneous>>--

        [STAThread]
        static void Main(string[] args)
        {
            // Any exception from the constructor or the message loop ends up in the message box
            // below, after which Main returns and the program exits.
            try
            {
                Application.EnableVisualStyles();
                Application.Run(new ConfigGUI());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot start Service Manager.\n" + ex.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region --<<GUI event handlers >>--

        /// <summary>
        /// Callback for OK-Button OnClick
        /// </summary>
        private void btnOkay_Click(object sender, System.EventArgs e)
        {
            // save configuration file
            Commit();
            // Commit reports its own failures and returns nothing, so the dialog closes even when
            // saving failed.
            Close();
        }

        /// <summary>
        /// Callback for Apply-Button OnClick
        /// </summary>
        private void btnApply_Click(object sender, System.EventArgs e)
        {
            // save configuration file
            Commit();
        }

        /// <summary>
        /// Callback for timerServiceStatus tick event
        /// </summary>
        private void timerServiceStatus_Tick(object sender, System.EventArgs e)
        {
            UpdateServiceStatus();
        }

        /// <summary>
        /// Callback for timerTimeElapsed tick event
        /// </summary>
        private void timerTimeElapsed_Tick(object sender, System.EventArgs e)
        {
            UpdateTimeElapsed();
        }

        /// <summary>
        /// Callback for service control button click event
        /// </summary>
        private void btnServiceCtrl_Click(object sender, System.EventArgs e)
        {
            // Stopped and Running toggle through StartService and StopService, and Paused resumes
            // only if the service allows it. Pending states are ignored until they settle.
            switch (m_serviceCtrl.Status)
            {
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.PausePending:
                    // do nothing
                    break;
                case ServiceControllerStatus.Paused:
                    // continue service
                    if (m_serviceCtrl.CanPauseAndContinue)
                        m_serviceCtrl.Continue();
                    break;
                case ServiceControllerStatus.Running:
                    StopService();
                    break;
                case ServiceControllerStatus.Stopped:
                    StartService();
                    break;
            }
        }

        /// <summary>
        /// Callback for btnCancel.Click-Event
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// stop service
        /// </summary>
        private void menuItemCtrlServStop_Click(object sender, System.EventArgs e)
        {
            StopService();
        }

        /// <summary>
        /// start service
        /// </summary>
        private void menuItemCtrlServStart_Click(object sender, System.EventArgs e)
        {
            StartService();
        }

        /// <summary>
        /// open log viewer
        /// </summary>
        private void menuItemLogsOpenViewer_Click(object sender, System.EventArgs e)
        {
            OpenEventViewer();
        }

        /// <summary>
        /// callback for log viewer process exit
        /// </summary>
        private void eventViewerPrc_Exited(object sender, System.EventArgs e)
        {
            // Exited is raised only because OpenEventViewer sets EnableRaisingEvents. Clearing the
            // field lets the next request start a fresh viewer.
            m_procEventViewer = null;
        }

        /// <summary>
        /// Callback for Btn Info onClick
        /// </summary>
        private void menuItemHelpAbout_Click(object sender, EventArgs e)
        {
            // The dialog is created once in InitSettings with both version strings and then shown
            // modally each time.
            m_aboutDlg.ShowDialog(this);
        }

        /// <summary>
        /// Callback for Tab switching
        /// </summary>
        private void m_tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Entering the Accounts tab puts both text boxes back to their gray hints and discards
            // any partial input.
            if (m_tabControl.SelectedTab == m_tabPageAccount)
            {
                TabPageAccount_OnEnter();
            }
        }
        #endregion

        #region --<<Private Methods>>--

        /// <summary>
        /// Initialize settings from service registry
        /// </summary>
        private void InitSettings()
        {
            // check for valid service registry settings
            try
            {
                object servProp = null;
                string versionCtrl = "unknown";
                string versionServ = "unknown";
                Assembly assembly;

                // get version of P2Config
                assembly = this.GetType().Assembly;
                versionCtrl = assembly.GetName().Version.ToString();
                Trace.WriteLine("versionCtrl = " + versionCtrl);

                // get version of P2Service
                if (null != (servProp = ReadServiceRegProperty("ImagePath")))
                {
                    string srvPath = (string)servProp;
                    // Quotes are trimmed from both ends, so a quoted ImagePath such as
                    // "\"...\\P2Service.exe\"" becomes a plain file path for FileInfo.
                    srvPath = srvPath.Trim(new char[] { '\"' });
                    try
                    {
                        FileInfo fiSrv = new FileInfo(srvPath);
                        // LoadFrom loads the service executable into this process only to read its
                        // assembly version.
                        assembly = Assembly.LoadFrom(fiSrv.FullName);
                        versionServ = assembly.GetName().Version.ToString();
                    }
                    catch (Exception ex)
                    {
                        // no .NET assembly (arguments, native image): the version stays unknown
                        Trace.TraceWarning("Reading the version of P2Service failed with exception: " + ex.ToString());
                    }
                }
                Trace.WriteLine("versionServ = " + versionServ);

                // init version strings in dialog About
                m_aboutDlg = new AboutDlg(versionCtrl, versionServ);

                // display user settings
                if (null != (servProp = ReadServiceRegProperty("accounts")))
                {
                    // A multi-string registry value comes back as string[], holding account name
                    // and password alternately.
                    string[] accounts = (string[])servProp;
                    // Integer division drops an unpaired trailing entry. For example, 5 strings
                    // give 2 accounts from entries 0/1 and 2/3, and entry 4 is ignored.
                    int length = accounts.Length / 2;

                    // initialize account list
                    m_listUserAccounts = new List<P2UserAccount>(length);

                    for (int i = 0; i < length; i++)
                    {
                        m_listUserAccounts.Add(new P2UserAccount(accounts[i*2], accounts[i*2+1]));
                    }

                    // update reference copies
                    m_arrUserAccountsOri = new P2UserAccount[length];
                    // The snapshot holds the same P2UserAccount references as the list; only the
                    // array itself is separate.
                    m_listUserAccounts.CopyTo(m_arrUserAccountsOri);
                }
                else
                {
                    // A missing value or unreadable key gives empty collections, so GUI_OnLoad
                    // shows the placeholder item instead of failing.
                    m_listUserAccounts = new List<P2UserAccount>();
                    m_arrUserAccountsOri = new P2UserAccount[0];
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. Fields assigned before the failure keep their
                // values and later ones keep their defaults.
                Trace.TraceWarning("Loading Settings from registry failed with exception: "+ex.ToString());
            }

            // Status polling runs only when the service was found. The designer sets no Interval,
            // so the Forms timer uses its default of 100 ms.
            if (m_serviceCtrl != null)
            {
                // check for service status
                timerServiceStatus.Enabled = true;
                timerServiceStatus.Start();
            }
        }

        /// <summary>
        /// Add User
        /// </summary>
        private void AddAccount()
        {
            // Black means both boxes passed validation in their TextChanged handlers. A gray hint
            // or a red invalid entry leads to the error box below.
            if (m_textBoxAccountName.ForeColor == System.Drawing.Color.Black 
                && m_textBoxPassword.ForeColor == System.Drawing.Color.Black)
            {
                // configure ListView item
                P2UserAccount userAccount = new P2UserAccount(m_textBoxAccountName.Text, m_textBoxPassword.Text);
                ListViewItem item = new System.Windows.Forms.ListViewItem(userAccount.AccountName);
                item.Tag = userAccount;
                item.ImageIndex = 0;

                // check if account name already exists
                if (m_listViewAccountNames.Items.Contains(item))
                {
                    MessageBox.Show("An Account with the same name already exists", "Account Name taken",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return;
                }
                else
                {
                    // check if initial item already there, if so clear it
                    if (m_listViewAccountNames.Items[0] == m_initialListViewItem)
                    {
                        // The placeholder is the only item at this point. Clearing it and
                        // restoring black text, large icons and the enabled state undoes what
                        // GUI_OnLoad and RemoveSelectedAccount set for the empty list.
                        m_listViewAccountNames.Items.Clear();
                        m_listViewAccountNames.ForeColor = System.Drawing.Color.Black;

                        // ugly bug fix to allow this ListView to switch views
                        m_listViewAccountNames.View = System.Windows.Forms.View.LargeIcon;
                        m_listViewAccountNames.Enabled = true;
                    }

                    // confgure apply button
                    btnApply.Enabled = true;

                    // configure info lists
                    m_listUserAccounts.Add(userAccount);
                    // Both collections are appended together, so index i names the same account in
                    // the list view and in m_listUserAccounts; RemoveSelectedAccount depends on
                    // this.
                    m_listViewAccountNames.Items.Add(item);

                    // setup tabPage
                    TabPageAccount_OnEnter();

                    // clear selected indices and highlight last item
                    m_listViewAccountNames.SelectedIndices.Clear();
                    // The new item is the last one, so Count-1 selects it; the earlier
                    // TabPageAccount_OnEnter call has already reset the text boxes.
                    m_listViewAccountNames.SelectedIndices.Add(m_listViewAccountNames.Items.Count-1);
                    m_listViewAccountNames.Select();
                }
            }
            else
            {
                MessageBox.Show("Type in a valid account name and password", "Invalid Credentials",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Remove Account
        /// </summary>
        private void RemoveSelectedAccount()
        {
            // With nothing selected the method does nothing and the Apply button keeps its state.
            if (m_listViewAccountNames.SelectedIndices.Count != 0)
            {
                // remove from the highest index down, so lower indices stay valid
                int[] selectedIndices = new int[m_listViewAccountNames.SelectedIndices.Count];
                m_listViewAccountNames.SelectedIndices.CopyTo(selectedIndices, 0);
                // Example: the selection {3, 1} sorts to {1, 3}. The loop removes index 3 and then
                // 1, so removing 3 does not shift the position of 1.
                Array.Sort(selectedIndices);

                for (int n = selectedIndices.Length - 1; n >= 0; n--)
                {
                    int i = selectedIndices[n];

                    // configure apply button
                    btnApply.Enabled = true;

                    // configure info lists
                    m_listViewAccountNames.Items.RemoveAt(i);
                    // The same index is removed from the account list to keep both collections
                    // parallel.
                    m_listUserAccounts.RemoveAt(i);

                    // restore warning if no elements are in list
                    if (m_listViewAccountNames.Items.Count == 0)
                    {
                        m_listViewAccountNames.ForeColor = System.Drawing.Color.Gray;
                        // Once the last account is gone the placeholder comes back in a disabled
                        // list, so it cannot be selected or removed. The return ends the loop; no
                        // indices are left by then.
                        m_listViewAccountNames.Items.Add(m_initialListViewItem);

                        // ugly bug fix to allow this ListView to switch views
                        m_listViewAccountNames.View = System.Windows.Forms.View.List;
                        m_listViewAccountNames.Enabled = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// OnEnter-Callback for "Account"-tabPage of the m_tabControl
        /// </summary>
        private void TabPageAccount_OnEnter()
        {
            // Text is set before the colour, and the TextChanged handler ignores the hint text, so
            // this reset is not treated as typing.
            m_textBoxAccountName.Text = c_initialAccountName;
            m_textBoxAccountName.ForeColor = System.Drawing.Color.Gray;

            // Masking is switched off so the hint is readable; the password TextChanged handler
            // switches it back on at the first typed character.
            m_textBoxPassword.PasswordChar = '\0';
            m_textBoxPassword.ForeColor = System.Drawing.Color.Gray;
            m_textBoxPassword.Text = c_initialPassword;
        }

        /// <summary>
        /// OnLoad Callback of P2Config GUI
        /// </summary>
        private void GUI_OnLoad()
        {
            // Recover when Apply Button has been pressed once
            btnApply.Enabled = false;

            // remove and save control of elapsed time
            m_panelElapsedTime.Text = "";
            // The service is assumed stopped until UpdateServiceStatus sees Running and StartTimer
            // fills in the time.
            m_panelElapsedTime.ToolTipText = "Service is currently not running";

            // remove and save control of panel progress
            m_statusBarPanelProgress = m_statusBar.Panels[1];
            // The progress panel is taken out at startup and kept. StartService and StopService
            // insert it at index 1, and the Finish methods remove index 1 again, so each insert
            // must be matched by exactly one removal.
            m_statusBar.Panels.RemoveAt(1);
            // The progress bar is a separate form control placed over the status bar, visible only
            // while the progress panel is inserted.
            m_progressBar.Visible = false;

            // initialize runtimeProperties
            m_toolTipAccountName.Active = false;
            m_toolTipAccountNameLocation = m_textBoxAccountName.Location;
            // The tooltips appear 20 pixels right of and 55 pixels below each text box's location.
            m_toolTipAccountNameLocation.Y += 55;
            m_toolTipAccountNameLocation.X += 20;

            m_toolTipPassword.Active = false;
            m_toolTipPasswordLocation = m_textBoxPassword.Location;
            m_toolTipPasswordLocation.Y += 55;
            m_toolTipPasswordLocation.X += 20;

            // init listViewItem
            m_initialListViewItem = new ListViewItem();
            // The Tag is a string rather than a P2UserAccount. AddAccount recognises the
            // placeholder by comparing references with this field.
            m_initialListViewItem.Tag = c_initialListViewItemText;
            m_initialListViewItem.Text = c_initialListViewItemText;
            m_initialListViewItem.BackColor = m_listViewAccountNames.BackColor;
            m_initialListViewItem.ForeColor = System.Drawing.Color.Gray;

            // initialize m_listViewAccountNames-Content:
            m_listViewAccountNames.BeginUpdate();
            m_listViewAccountNames.Items.Clear();
            if (m_listUserAccounts.Count != 0)
            {
                m_listViewAccountNames.ForeColor = Color.Black;
                foreach (P2UserAccount userAccount in m_listUserAccounts)
                {
                    ListViewItem item = new ListViewItem(userAccount.AccountName);
                    item.Tag = userAccount;
                    item.ImageIndex = 0;
                    m_listViewAccountNames.Items.Add(item);
                }
            }
            else
            {
                m_listViewAccountNames.ForeColor = Color.Gray;
                // The list keeps one item even when empty; AddAccount relies on Items[0] existing.
                m_listViewAccountNames.Items.Add(m_initialListViewItem);

                // ugly bug fix to allow this ListView to switch views
                m_listViewAccountNames.View = System.Windows.Forms.View.List;
                m_listViewAccountNames.Enabled = false;
            }
            m_listViewAccountNames.EndUpdate();

            // retrieve last tab and initialize it
            m_tabControl.SelectedTab = m_tabPageAccount;
            // Both boxes start with their hints, the same as when the tab is entered again later.
            TabPageAccount_OnEnter();
        }

        /// <summary>
        /// Return value of a property of service registry entry
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private object ReadServiceRegProperty(string property)
        {
            try
            {
                // Both registry helpers open the service key again on each call and do not cache
                // it.
                RegistryKey regKeyMachine = Registry.LocalMachine;
                // The key is opened with write access. A missing key throws below, and a
                // permission failure throws from OpenSubKey; both end in the catch.
                RegistryKey subkey = regKeyMachine.OpenSubKey(c_serviceRegPath, true);
                if (subkey != null)
                {
                    // GetValue returns null for a missing value name, so callers cannot tell "not
                    // set" from "not readable".
                    return subkey.GetValue(property);
                }
                else
                    throw new Exception("Cannot access Registry Key " + regKeyMachine.ToString() + @"\" + c_serviceRegPath);
            }
            catch (Exception)
            {
                // Every failure is turned into null, so callers only test for null.
                return null;
            }
        }

        /// <summary>
        /// Set a new value for a given property of the serivce registry entry
        /// </summary>
        private bool SetServiceRegProperty(string property, object value)
        {
            try
            {
                RegistryKey regKeyMachine = Registry.LocalMachine;
                RegistryKey subkey = regKeyMachine.OpenSubKey(c_serviceRegPath, true);
                if (subkey != null)
                {
                    // A string[] argument is stored as a multi-string value, the form InitSettings
                    // reads back.
                    subkey.SetValue(property, value);
                    subkey.Close();
                    return true;
                }
                else
                    throw new Exception("Cannot access Registry Key " + regKeyMachine.ToString() + @"\" + c_serviceRegPath );
            }
            catch (Exception)
            {
                // Callers learn only that writing failed; CommitToRegistry turns this into its own
                // error message.
                return false;
            }
        }

        /// <summary>
        /// Updates the reference copy of the account list with its current content.
        /// </summary>
        private void UpdateOldProperties()
        {
            // update properties
            m_arrUserAccountsOri = new P2UserAccount[m_listUserAccounts.Count];
            // Snapshot of the current list, used by Commit's change check.
            m_listUserAccounts.CopyTo(m_arrUserAccountsOri);
        }

        /// <summary>
        /// Commit current content of this configuration file to registry
        /// </summary>
        private void Commit()
        {
            // A pending valid entry is offered for adding first, so it is included in the registry
            // write that follows.
            try
            {
                // check for unfinished account insertion
                CheckUnfinishedAccount();

                // save current config to registry
                if (CommitToRegistry())
                {
                    // if service is not running --> ask for starting
                    if (m_serviceCtrl != null)
                    {
                        // StartPending counts as running here, so a starting service gets the
                        // change check rather than a start prompt.
                        if (   m_serviceCtrl.Status != ServiceControllerStatus.Running
                            && m_serviceCtrl.Status != ServiceControllerStatus.StartPending)
                        {
                            if (   DialogResult.Yes
                                == MessageBox.Show(this, "Portable Personality is currently not running. "
                                                        + "Do you want to start it now?",
                                                        "Start service?", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                            {
                                // StartService returns at once while a worker thread does the
                                // start. The snapshot is updated without waiting for the result.
                                StartService();

                                // update properties
                                UpdateOldProperties();
                            }
                            // Apply is disabled whatever the answer, because the registry already
                            // holds the list. FinishStartingService enables it again after a start
                            // attempt.
                            btnApply.Enabled = false;
                        }
                        else
                        {
                            // let the running service reload its accounts
                            try
                            {
                                // The command is sent only when the list differs from the
                                // snapshot. An unchanged list just disables Apply.
                                if (!Tools.IsEqual(m_listUserAccounts.ToArray(),
                                                    m_arrUserAccountsOri, true))
                                {
                                    // update properties
                                    m_arrUserAccountsOri = new P2UserAccount[m_listUserAccounts.Count];
                                    // The snapshot is updated before the command is sent. If
                                    // ExecuteCommand throws, the list already counts as delivered,
                                    // and an unchanged repeat Apply will not resend it.
                                    m_listUserAccounts.CopyTo(m_arrUserAccountsOri);

                                    // execute command
                                    m_serviceCtrl.ExecuteCommand(128);
                                    // ExecuteCommand above sends custom code 128. Windows accepts
                                    // custom service control codes only in the range 128 to 255.
                                    Trace.WriteLine("Execute Service Command: RELOAD_ACCOUNTS");
                                }

                                // update properties
                                btnApply.Enabled = false;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(this, "Updating Portable Personality failed.\n" + ex.Message, "Communication with Service failed",
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                                // Returning here keeps Apply enabled so the user can try again.
                                return;
                            }
                        }
                    }
                    else
                    {
                        // update properties
                        UpdateOldProperties();
                        // With no service installed, committing only means writing the registry
                        // and updating the snapshot.
                        btnApply.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from status queries and from the unfinished-account step, which
                // the inner handlers do not cover.
                MessageBox.Show(this, "Applying the new settings failed.\n" + ex.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks for for unfinished account raising a MessageBox for the pending Name & Password
        /// of text boxes and finishing the task by adding them to the account list.
        /// </summary>
        private void CheckUnfinishedAccount()
        {
            // Both boxes black means a valid name and password were typed but never added.
            if (m_textBoxAccountName.ForeColor == Color.Black
                && m_textBoxPassword.ForeColor == Color.Black)
            {
                if (DialogResult.Yes == MessageBox.Show("You did not add account \""
                                                      + m_textBoxAccountName.Text
                                                      + "\" to the list. Would you like do that first?", "Unfinished Account",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                {
                    // AddAccount adds the entry and resets the boxes. Answering No leaves the text
                    // in place, and that entry is not committed.
                    AddAccount();
                }
            }
        }
        /// <summary>
        /// Commit this configuration to the P2 Service registry entry.
        /// </summary>
        private bool CommitToRegistry()
        {
            Trace.WriteLine("Committing values to Registry");

            try
            {
                // commit account list
                string[] accounts = new string[m_listUserAccounts.Count*2];
                // Flattens account i into slots 2i and 2i+1. For example, two accounts give
                // [name0, pass0, name1, pass1], the layout InitSettings reads back.
                for (int i = 0; i < m_listUserAccounts.Count; i++)
                {
                    accounts[2*i] = m_listUserAccounts[i].AccountName;
                    accounts[2*i+1] = m_listUserAccounts[i].Password;
                }
                // A false result is turned into an exception so the catch below shows one message
                // for every failure.
                if (!SetServiceRegProperty("accounts", accounts))
                    throw new Exception("Cannot access Registry Key " + Registry.LocalMachine.ToString() + @"\" + c_serviceRegPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Cannot commit information to Registry.\n" + ex.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On false, Commit skips all service handling and Apply stays enabled.
                return false;
            }

            m_bIsConfigured = true;
            Trace.WriteLine("Committing values to Registry was successful");

            return true;
        }

        /// <summary>
        /// Update status bar entry of service status
        /// </summary>
        private void UpdateServiceStatus()
        {
            // No service means no status to show; the label set in the constructor stays.
            if (m_serviceCtrl == null)
                return;

            // update service status
            m_serviceCtrl.Refresh();

            // set status
            if (m_serviceCtrl.Status != m_currentStatus)
            {
                // m_currentStatus starts at the enum default 0, which is no
                // ServiceControllerStatus value (they run from Stopped = 1 to Paused = 7), so the
                // first poll always updates the display. Later polls act only on changes.
                Trace.WriteLine("Status changed to " + m_serviceCtrl.Status.ToString());

                // check if service is running, start timer if so
                if (m_serviceCtrl.Status == ServiceControllerStatus.Running)
                {
                    // Each transition to Running starts the elapsed timer again, seeded from the
                    // service process start time.
                    StartTimer();
                }

                // Recorded before the switch, so the next tick compares against this status.
                m_currentStatus = m_serviceCtrl.Status;

                // Pending states disable both menu items, Paused enables both, and Running and
                // Stopped enable only the action that makes sense.
                switch (m_serviceCtrl.Status)
                {
                    case ServiceControllerStatus.ContinuePending:
                        m_labelServiceStatus.ForeColor = System.Drawing.Color.Orange;
                        m_labelServiceStatus.Text = "Continueing";
                        menuItemCtrlServStop.Enabled = menuItemCtrlServStart.Enabled = false;
                        break;
                    case ServiceControllerStatus.Paused:
                        m_labelServiceStatus.ForeColor = System.Drawing.Color.Red;
                        m_labelServiceStatus.Text = "Paused";
                        menuItemCtrlServStop.Enabled = menuItemCtrlServStart.Enabled = true;
                        break;
                    case ServiceControllerStatus.PausePending:
                        m_labelServiceStatus.ForeColor = System.Drawing.Color.Orange;
                        m_labelServiceStatus.Text = "Pausing";
                        menuItemCtrlServStop.Enabled = menuItemCtrlServStart.Enabled = false;
                        break;
                    case ServiceControllerStatus.Running:
                        m_labelServiceStatus.ForeColor = System.Drawing.Color.Green;
                        m_labelServiceStatus.Text = "Running";
                        menuItemCtrlServStop.Enabled = true;
                        menuItemCtrlServStart.Enabled = false;
                        break;
                    case ServiceControllerStatus.StartPending:
                        m_labelServiceStatus.ForeColor = System.Drawing.Color.Orange;
                        m_labelServiceStatus.Text = "Starting";
                        menuItemCtrlServStop.Enabled = menuItemCtrlServStart.Enabled = false;
                        break;
                    case ServiceControllerStatus.Stopped:
                        m_labelServiceStatus.ForeColor = System.Drawing.Color.Red;
                        m_labelServiceStatus.Text = "Not Running";
                        menuItemCtrlServStop.Enabled=false;
                        menuItemCtrlServStart.Enabled = true;
                        // Leaving Running through Stopped clears the elapsed-time panel.
                        StopTimer();
                        break;
                    default:
                        m_labelServiceStatus.ForeColor = System.Drawing.Color.Gray;
                        m_labelServiceStatus.Text = "unknown";
                        menuItemCtrlServStop.Enabled = menuItemCtrlServStart.Enabled = false;
                        break;
                }

                // check if configured
                if (!m_bIsConfigured)
                {
                    // This check runs only on status changes, so the suffix is added at most once
                    // per change.
                    Trace.WriteLine("UpdateServiceStatus(): Not configured");

                    m_labelServiceStatus.Text += " - Not Configured";
                    menuItemCtrlServStop.Enabled = menuItemCtrlServStart.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Open Event Log Viewer
        /// </summary>
        private void OpenEventViewer()
        {
            // Only one viewer is started per dialog; later requests reuse it until its Exited
            // handler clears the field.
            if (m_procEventViewer == null)
            {
                m_procEventViewer = Process.Start(@"C:\Windows\system32\eventvwr.msc");
                // Needed for Exited to be raised at all.
                m_procEventViewer.EnableRaisingEvents = true;
                m_procEventViewer.Exited += new EventHandler(eventViewerPrc_Exited);
            }
            else
            {
                // An already running viewer is brought to the front through its main window
                // handle.
                SetForegroundWindow(m_procEventViewer.MainWindowHandle);
            }
        }

        /// <summary>
        /// Timer update for time elapsed for current instance
        /// </summary>
        private void UpdateTimeElapsed()
        {
            m_timeElapsedSinceStart = m_timeElapsedSinceStart.Add(new TimeSpan(0, 0, 1));
            // TimeSpan prints as [d.]hh:mm:ss[.fffffff]. Only a '.' after the last ':' is cut, so
            // the day separator survives: "1.02:03:04.5000000" is cut at index 10 and becomes
            // "1.02:03:04". A value with no fraction is left unchanged.
            string elapsedText = m_timeElapsedSinceStart.ToString();
            int cutIndex;
            // cut the fraction of a second, after the seconds ([d.]hh:mm:ss.fffffff)
            if (-1 != (cutIndex = elapsedText.IndexOf('.', elapsedText.LastIndexOf(':'))))
                elapsedText = elapsedText.Substring(0, cutIndex);

            // set panel
            m_panelElapsedTime.Text = elapsedText;

            // change ToolTip if needed
            if (m_timeElapsedSinceStart.Days == 0)
            {
                // Under one day the text has no day part.
                m_panelElapsedTime.ToolTipText = "Time elapsed since start of service [hh:mm:ss]";
            }
            else
            {
                m_panelElapsedTime.ToolTipText = "Time elapsed since start of service [d.hh:mm:ss]";
            }
        }

        /// <summary>
        /// Starts elapsed timer by calculating an initial value which is
        /// based on process start time of service.
        /// </summary>
        private void StartTimer()
        {
            // Matched by process name. The timer starts only if exactly one such process exists;
            // none or several leave the panel as it is.
            Process[] prcServices = Process.GetProcessesByName("P2Service");

            if (prcServices.Length == 1)
            {
                // The seed keeps its fraction of a second; each tick then adds whole seconds and
                // UpdateTimeElapsed cuts the fraction off for display.
                m_timeElapsedSinceStart = DateTime.Now.Subtract(prcServices[0].StartTime);
                // Shows the time right away instead of waiting one second for the first tick.
                UpdateTimeElapsed();
                timerTimeElapsed.Start();
            }
        }

        /// <summary>
        /// Stops elapsed timer and clears up status bar.
        /// </summary>
        private void StopTimer()
        {
            // Clearing text and tooltip leaves the panel blank while the service is not running.
            timerTimeElapsed.Stop();
            m_panelElapsedTime.Text = "";
            m_panelElapsedTime.ToolTipText = "";
        }

        /// <summary>
        /// IndexOf implementation for object arrays based on object.Equals semantic.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static int IndexOf(object[] array, object search)
        {
            // Linear search using each element's Equals. Returns the first matching index, or -1
            // when nothing matches or the array is empty.
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Equals(search))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Stops the service through the use of a parallel thread
        /// </summary>
        private void StopService()
        {
            // Only Running or StartPending is stopped; other states return without changes.
            if (m_serviceCtrl.Status == ServiceControllerStatus.Running
                || m_serviceCtrl.Status == ServiceControllerStatus.StartPending)
            {
                // prepare progress bar
                m_statusBar.Panels.Insert(1, m_statusBarPanelProgress);
                // The animation speed starts the marquee; the Finish methods set it back to 0.
                m_progressBar.Visible = true;
                m_progressBar.MarqueeAnimationSpeed = 250;

                // Stopping can take up to c_serviceTimeout seconds, so the wait runs off the UI
                // thread. FinishStoppingService restores the controls afterwards.
                Thread stopServiceThread = new Thread(StopServiceThread);
                stopServiceThread.Name = "Stop Service Thread";
                stopServiceThread.Start();
            }
        }

        /// <summary>
        /// Starts the service through the use of a parallel thread
        /// </summary>
        private void StartService()
        {
            // Only a Stopped service is started.
            if (m_serviceCtrl.Status == ServiceControllerStatus.Stopped)
            {
                Trace.WriteLine("Starting service...");

                // disable buttons
                btnOkay.Enabled = false;
                btnApply.Enabled = false;
                btnCancel.Enabled = false;
                // Buttons and menu items stay disabled until FinishStartingService runs, so no
                // second start, commit or close can begin meanwhile.
                menuItemCtrlServStart.Enabled = false;
                menuItemCtrlServStop.Enabled = false;

                // prepare progress bar
                m_statusBar.Panels.Insert(1, m_statusBarPanelProgress);
                m_progressBar.Visible = true;
                // Value is reset and the marquee speed set so the bar animates while the start is
                // pending.
                m_progressBar.Value = 0;
                m_progressBar.MarqueeAnimationSpeed = 250;
                m_progressBar.Enabled = true;

                // disable timer which would query for the service status
                timerServiceStatus.Stop();

                // While the worker waits, the status timer is stopped so its polling cannot
                // re-enable the menu items mid-start.
                Thread startServiceThread = new Thread(StartServiceThread);
                startServiceThread.Name = "Start Service Thread";
                startServiceThread.Start();
            }
        }

        /// <summary>
        /// Callback for finished start process
        /// </summary>
        private void FinishStartingService()
        {
            // Called from the worker thread, so the call is passed to the UI thread. Invoke blocks
            // the worker until the UI part has run.
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidHandler(FinishStartingService));
            }
            else
            {
                // reset progress bar
                m_progressBar.MarqueeAnimationSpeed = 0;
                m_progressBar.Visible = false;
                // Removes the progress panel StartService inserted at index 1.
                m_statusBar.Panels.RemoveAt(1);

                // enable buttons
                btnOkay.Enabled = true;
                // Apply is enabled again whatever the outcome.
                btnApply.Enabled = true;
                btnCancel.Enabled = true;

                // check status
                if (m_serviceCtrl.Status == ServiceControllerStatus.Running)
                {
                    // The status is read again here and decides between success and the error
                    // message.
                    StartTimer();
                    menuItemCtrlServStop.Enabled = true;

                    Trace.WriteLine("Service started.");
                }
                else
                {
                    // After a failed start the Start item is offered again.
                    menuItemCtrlServStart.Enabled = true;

                    MessageBox.Show(this, "Cannot start Service.\n", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // start service refresh timer again
                timerServiceStatus.Start();
            }
        }

        /// <summary>
        /// Callback for finished stop process
        /// </summary>
        private void FinishStoppingService()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidHandler(FinishStoppingService));
            }
            else
            {
                // reset progress bar
                m_progressBar.MarqueeAnimationSpeed = 0;
                m_progressBar.Visible = false;
                // Removes the progress panel StopService inserted at index 1.
                m_statusBar.Panels.RemoveAt(1);

                // enable buttons
                btnOkay.Enabled = true;
                btnApply.Enabled = true;

                // check status
                if (m_serviceCtrl.Status == ServiceControllerStatus.Stopped)
                {
                    // A successful stop clears the elapsed time and offers Start again.
                    StopTimer();
                    menuItemCtrlServStart.Enabled = true;

                    Trace.WriteLine("Service stopped.");
                }
                else
                {
                    // The service is still up, so Stop stays available for another try.
                    menuItemCtrlServStop.Enabled = true;

                    MessageBox.Show(this, "Cannot stop Service.\n", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // start service refresh timer again
                timerServiceStatus.Start();
            }
        }

        /// <summary>
        /// Executed as a seperate thread
        /// </summary>
        private void StartServiceThread()
        {
            try
            {
                // After a short pause and a Refresh, WaitForStatus polls for up to
                // c_serviceTimeout seconds and throws System.ServiceProcess.TimeoutException if
                // Running is not reached.
                m_serviceCtrl.Start();
                Thread.Sleep(100);
                m_serviceCtrl.Refresh();
                m_serviceCtrl.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(c_serviceTimeout));
            }
            catch { }
            finally
            {
                // The finally block restores the UI even after a timeout or failed start, because
                // FinishStartingService checks the real status itself.
                FinishStartingService();
            }
        }

        /// <summary>
        /// Executed as a seperate thread
        /// </summary>
        private void StopServiceThread()
        {
            try
            {
                // Same pattern as StartServiceThread, waiting for Stopped instead.
                m_serviceCtrl.Stop();
                Thread.Sleep(100);
                m_serviceCtrl.Refresh();
                m_serviceCtrl.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(c_serviceTimeout));
            }
            catch { }
            finally
            {
                // Always reached, so the progress panel inserted by StopService is always removed
                // again.
                FinishStoppingService();
            }
        }

        #region --<<GUI event handlers>>--
        //
        // -- PRIVATE --
        //
        private void m_btnRemoveAccount_Click(object sender, EventArgs e)
        {
            RemoveSelectedAccount();
        }

        private void m_btnAddAccount_Click(object sender, EventArgs e)
        {
            AddAccount();
        }

        /// <summary>
        /// Pressing Enter in either text box adds the account, the same as the + button.
        /// </summary>
        private void m_textBoxAccountName_KeyPress(object sender, KeyPressEventArgs e)
        {
            // catch enter hit
            if (e.KeyChar == '\r')
            {
                AddAccount();
            }
        }

        /// <summary>
        /// Callback for m_textBoxAccountName.TextChanged-Event
        /// </summary>
        private void m_textBoxAccountName_TextChanged(object sender, EventArgs e)
        {
            // The sender is the account name box; this handler is wired only to it.
            TextBox txtBox = (TextBox)sender;

            /* check for input:
             * - invalid input -> red
             * - valid input -> black
             * - already existent -> red
             */
            // check for initial input and empty string
            if ((txtBox.Text != c_initialAccountName) && (txtBox.Text != ""))
            {
                // Gray here means typing began while the hint was still shown, for example after
                // tabbing in without a click. Only the last character is kept: "Enter Account
                // Name..x" becomes "x". Setting Text re-raises TextChanged for the new text.
                if (txtBox.ForeColor == Color.Gray)
                {
                    // init with pressed 'enter'
                    txtBox.Text = txtBox.Text.Remove(0, (txtBox.Text.Length - 1));
                }

                // The PpConverter check decides red or black. The tooltip names 8-16 alphanumeric
                // characters, and the designer caps the box at 16 characters.
                if (!PpConverter.IsValidUsernameFormat(txtBox.Text))
                {
                    txtBox.ForeColor = Color.Red;

                    // process ToolTip
                    if (!m_toolTipAccountName.Active)
                    {
                        // The Active flag keeps the tooltip from popping up again on each
                        // keystroke while the input stays invalid.
                        m_toolTipAccountName.Active = true;
                        m_toolTipAccountName.SetToolTip(txtBox, "User name must consist of 8-16 alphanumeric characters");
                        m_toolTipAccountName.Show("User name must consist of 8-16 alphanumeric characters", this, m_toolTipAccountNameLocation, 2000);
                    }
                }
                else
                {
                    txtBox.ForeColor = Color.Black;
                    m_toolTipPassword.RemoveAll();
                    m_toolTipAccountName.Active = false;
                }

                // if account name is valid, check if already existent
                if (txtBox.ForeColor == Color.Black)
                {
                    // Duplicates are checked only after the format passes. The text is compared
                    // with each P2UserAccount through the account's Equals.
                    if (IndexOf(m_listUserAccounts.ToArray(), txtBox.Text) != -1)
                    {
                        txtBox.ForeColor = Color.Red;
                        
                        // process ToolTip
                        if (!m_toolTipAccountName.Active)
                        {
                            m_toolTipAccountName.Active = true;
                            m_toolTipAccountName.SetToolTip(txtBox, @"Account name already exists");
                            m_toolTipAccountName.Show(@"Account name already exists", this, m_toolTipAccountNameLocation, 2000);
                        }
                    }
                    else
                    {
                        txtBox.ForeColor = Color.Black;
                        m_toolTipAccountName.Active = false;
                        m_toolTipAccountName.RemoveAll();
                    }
                }
            }
        }

        /// <summary>
        /// Callback for Textbox On-Click-Events in order to clear
        /// information text.
        /// </summary>
        private void m_textBoxAccountName_Click(object sender, EventArgs e)
        {
            // Clicking on the hint empties the box. The empty text raises TextChanged, which
            // ignores it.
            TextBox txtBox = (TextBox)sender;
            if (txtBox.ForeColor == Color.Gray)
            {
                txtBox.Text = "";
            }
        }

        /// <summary>
        /// Callback for Textbox On-Leave-Events in order to set information text
        /// </summary>
        private void m_textBoxAccountName_Leave(object sender, EventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            // Only an empty box gets its hint back; invalid red text stays in place.
            if (txtBox.Text == "")
            {
                txtBox.Text = c_initialAccountName;
                txtBox.ForeColor = Color.Gray;
            }
            m_toolTipAccountName.RemoveAll();
        }

        //
        // -- TEXTBOX PASSWORD --
        //
        private void m_textBoxPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            // catch enter hit
            if (e.KeyChar == '\r')
            {
                AddAccount();
            }
        }

        /// <summary>
        /// Callback for m_textBoxPassword.TextChanged-Event
        /// </summary>
        private void m_textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            // The sender is the password box; this handler is wired only to it.
            TextBox txtBox = (TextBox)sender;

            /* check for input:
             * - invalid input -> red
             * - valid input -> black
             */
            if ((txtBox.Text != c_initialPassword) && (txtBox.Text != ""))
            {
                // init password text box
                if (txtBox.ForeColor == Color.Gray)
                {
                    // init with pressed 'enter'
                    txtBox.Text = txtBox.Text.Remove(0, txtBox.Text.Length - 1);
                    // The first typed character turns masking on; the hint was shown unmasked.
                    txtBox.PasswordChar = '*';
                }

                // Passwords go through the same format check as account names.
                if (!PpConverter.IsValidUsernameFormat(txtBox.Text))
                {
                    txtBox.ForeColor = Color.Red;
                    if (!m_toolTipPassword.Active)
                    {
                        m_toolTipPassword.Active = true;
                        m_toolTipPassword.SetToolTip(txtBox, "Password must consist of 8-16 alphanumeric characters");
                        m_toolTipPassword.Show("Password must consist of 8-16 alphanumeric characters", this, m_toolTipPasswordLocation, 2000);
                    }
                }
                else
                {
                    m_toolTipPassword.Active = false;
                    m_toolTipPassword.RemoveAll();
                    txtBox.ForeColor = Color.Black;
                }
            }
        }

        /// <summary>
        /// Callback for Textbox On-Click-Events in order to clear
        /// information text.
        /// </summary>
        private void m_textBoxPassword_Click(object sender, EventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            if (txtBox.ForeColor == Color.Gray)
            {
                txtBox.Text = "";
            }
        }

        /// <summary>
        /// Callback for Textbox On-Leave-Events in order to set information text
        /// </summary>
        private void m_textBoxPassword_Leave(object sender, EventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            // Anything not black, whether red or still gray, is replaced by the hint, so an
            // invalid password is discarded when focus leaves.
            if (txtBox.ForeColor != Color.Black)
            {
                txtBox.Text = c_initialPassword;
                txtBox.ForeColor = Color.Gray;
                txtBox.PasswordChar = '\0';
            }
            m_toolTipPassword.RemoveAll();
        }
        #endregion

        #endregion

        #region --<<Windows Form Designer generated code>>--

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only an explicit Dispose, not finalization, releases the components container and
			// with it the timers, tooltips, image list and menu.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigGUI));
            this.menuItemLogs = new System.Windows.Forms.MenuItem();
            this.menuItemLogsOpenViewer = new System.Windows.Forms.MenuItem();
            this.menuItemCtrlServStart = new System.Windows.Forms.MenuItem();
            this.menuItemCtrlServStop = new System.Windows.Forms.MenuItem();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_tabPageAccount = new System.Windows.Forms.TabPage();
            this.m_btnRemoveAccount = new System.Windows.Forms.Button();
            this.m_btnAddAccount = new System.Windows.Forms.Button();
            this.m_textBoxAccountName = new System.Windows.Forms.TextBox();
            this.m_textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelAccountName = new System.Windows.Forms.Label();
            this.m_listViewAccountNames = new System.Windows.Forms.ListView();
            this.m_iconList = new System.Windows.Forms.ImageList(this.components);
            this.timerTimeElapsed = new System.Windows.Forms.Timer(this.components);
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuItemHelpAbout = new System.Windows.Forms.MenuItem();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnOkay = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_panelElapsedTime = new System.Windows.Forms.StatusBarPanel();
            this.m_panelProgress = new System.Windows.Forms.StatusBarPanel();
            this.menuItemCtrlServ = new System.Windows.Forms.MenuItem();
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.m_panelServiceStatus = new System.Windows.Forms.StatusBarPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.m_statusBar = new System.Windows.Forms.StatusBar();
            this.timerServiceStatus = new System.Windows.Forms.Timer(this.components);
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_toolTipPassword = new System.Windows.Forms.ToolTip(this.components);
            this.m_toolTipAccountName = new System.Windows.Forms.ToolTip(this.components);
            this.m_labelServiceStatus = new PortablePersonality.TransparentLabel();
            this.m_tabControl.SuspendLayout();
            this.m_tabPageAccount.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_panelElapsedTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_panelProgress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_panelServiceStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // menuItemLogs
            // 
            this.menuItemLogs.Index = 1;
            this.menuItemLogs.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemLogsOpenViewer});
            this.menuItemLogs.Text = "&Logs";
            // 
            // menuItemLogsOpenViewer
            // 
            this.menuItemLogsOpenViewer.Index = 0;
            this.menuItemLogsOpenViewer.Text = "Open Log &Viewer";
            this.menuItemLogsOpenViewer.Click += new System.EventHandler(this.menuItemLogsOpenViewer_Click);
            // 
            // menuItemCtrlServStart
            // 
            this.menuItemCtrlServStart.Index = 0;
            this.menuItemCtrlServStart.Text = "St&art";
            this.menuItemCtrlServStart.Click += new System.EventHandler(this.menuItemCtrlServStart_Click);
            // 
            // menuItemCtrlServStop
            // 
            this.menuItemCtrlServStop.Index = 1;
            this.menuItemCtrlServStop.Text = "St&op";
            this.menuItemCtrlServStop.Click += new System.EventHandler(this.menuItemCtrlServStop_Click);
            // 
            // m_tabControl
            // 
            this.m_tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tabControl.Controls.Add(this.m_tabPageAccount);
            this.m_tabControl.Location = new System.Drawing.Point(7, 7);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(409, 274);
            this.m_tabControl.TabIndex = 26;
            this.m_tabControl.SelectedIndexChanged += new System.EventHandler(this.m_tabControl_SelectedIndexChanged);
            // 
            // m_tabPageAccount
            // 
            this.m_tabPageAccount.Controls.Add(this.m_btnRemoveAccount);
            this.m_tabPageAccount.Controls.Add(this.m_btnAddAccount);
            this.m_tabPageAccount.Controls.Add(this.m_textBoxAccountName);
            this.m_tabPageAccount.Controls.Add(this.m_textBoxPassword);
            this.m_tabPageAccount.Controls.Add(this.labelPassword);
            this.m_tabPageAccount.Controls.Add(this.labelAccountName);
            this.m_tabPageAccount.Controls.Add(this.m_listViewAccountNames);
            this.m_tabPageAccount.Location = new System.Drawing.Point(4, 22);
            this.m_tabPageAccount.Name = "m_tabPageAccount";
            this.m_tabPageAccount.Padding = new System.Windows.Forms.Padding(3);
            this.m_tabPageAccount.Size = new System.Drawing.Size(401, 248);
            this.m_tabPageAccount.TabIndex = 0;
            this.m_tabPageAccount.Text = "Accounts";
            this.m_tabPageAccount.UseVisualStyleBackColor = true;
            // 
            // m_btnRemoveAccount
            // 
            this.m_btnRemoveAccount.Location = new System.Drawing.Point(34, 160);
            this.m_btnRemoveAccount.Name = "m_btnRemoveAccount";
            this.m_btnRemoveAccount.Size = new System.Drawing.Size(20, 20);
            this.m_btnRemoveAccount.TabIndex = 6;
            this.m_btnRemoveAccount.Text = "-";
            this.m_btnRemoveAccount.UseVisualStyleBackColor = true;
            this.m_btnRemoveAccount.Click += new System.EventHandler(this.m_btnRemoveAccount_Click);
            // 
            // m_btnAddAccount
            // 
            this.m_btnAddAccount.Location = new System.Drawing.Point(8, 160);
            this.m_btnAddAccount.Name = "m_btnAddAccount";
            this.m_btnAddAccount.Size = new System.Drawing.Size(20, 20);
            this.m_btnAddAccount.TabIndex = 5;
            this.m_btnAddAccount.Text = "+";
            this.m_btnAddAccount.UseVisualStyleBackColor = true;
            this.m_btnAddAccount.Click += new System.EventHandler(this.m_btnAddAccount_Click);
            // 
            // m_textBoxAccountName
            // 
            this.m_textBoxAccountName.ForeColor = System.Drawing.Color.Gray;
            this.m_textBoxAccountName.Location = new System.Drawing.Point(208, 185);
            this.m_textBoxAccountName.MaxLength = 16;
            this.m_textBoxAccountName.Name = "m_textBoxAccountName";
            this.m_textBoxAccountName.Size = new System.Drawing.Size(188, 20);
            this.m_textBoxAccountName.TabIndex = 1;
            this.m_textBoxAccountName.Click += new System.EventHandler(this.m_textBoxAccountName_Click);
            this.m_textBoxAccountName.Leave += new System.EventHandler(this.m_textBoxAccountName_Leave);
            this.m_textBoxAccountName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_textBoxAccountName_KeyPress);
            this.m_textBoxAccountName.TextChanged += new System.EventHandler(this.m_textBoxAccountName_TextChanged);
            // 
            // m_textBoxPassword
            // 
            this.m_textBoxPassword.ForeColor = System.Drawing.Color.Gray;
            this.m_textBoxPassword.Location = new System.Drawing.Point(208, 216);
            this.m_textBoxPassword.MaxLength = 16;
            this.m_textBoxPassword.Name = "m_textBoxPassword";
            this.m_textBoxPassword.Size = new System.Drawing.Size(188, 20);
            this.m_textBoxPassword.TabIndex = 2;
            this.m_textBoxPassword.Click += new System.EventHandler(this.m_textBoxPassword_Click);
            this.m_textBoxPassword.Leave += new System.EventHandler(this.m_textBoxPassword_Leave);
            this.m_textBoxPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_textBoxPassword_KeyPress);
            this.m_textBoxPassword.TextChanged += new System.EventHandler(this.m_textBoxPassword_TextChanged);
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(118, 219);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(84, 13);
            this.labelPassword.TabIndex = 2;
            this.labelPassword.Text = "Enter Password:";
            // 
            // labelAccountName
            // 
            this.labelAccountName.AutoSize = true;
            this.labelAccountName.Location = new System.Drawing.Point(93, 188);
            this.labelAccountName.Name = "labelAccountName";
            this.labelAccountName.Size = new System.Drawing.Size(109, 13);
            this.labelAccountName.TabIndex = 1;
            this.labelAccountName.Text = "Enter Account Name:";
            // 
            // m_listViewAccountNames
            // 
            this.m_listViewAccountNames.Alignment = System.Windows.Forms.ListViewAlignment.Left;
            this.m_listViewAccountNames.HideSelection = false;
            this.m_listViewAccountNames.LabelWrap = false;
            this.m_listViewAccountNames.LargeImageList = this.m_iconList;
            this.m_listViewAccountNames.Location = new System.Drawing.Point(5, 5);
            this.m_listViewAccountNames.Name = "m_listViewAccountNames";
            this.m_listViewAccountNames.ShowGroups = false;
            this.m_listViewAccountNames.Size = new System.Drawing.Size(390, 148);
            this.m_listViewAccountNames.TabIndex = 0;
            this.m_listViewAccountNames.UseCompatibleStateImageBehavior = false;
            // 
            // m_iconList
            // 
            this.m_iconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_iconList.ImageStream")));
            this.m_iconList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_iconList.Images.SetKeyName(0, "user");
            // 
            // timerTimeElapsed
            // 
            this.timerTimeElapsed.Interval = 1000;
            this.timerTimeElapsed.Tick += new System.EventHandler(this.timerTimeElapsed_Tick);
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Index = 2;
            this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemHelpAbout});
            this.menuItemHelp.Text = "&Help";
            // 
            // menuItemHelpAbout
            // 
            this.menuItemHelpAbout.Index = 0;
            this.menuItemHelpAbout.Text = "About Portable &Personality";
            this.menuItemHelpAbout.Click += new System.EventHandler(this.menuItemHelpAbout_Click);
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(339, 288);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 24;
            this.btnApply.Text = "Apply";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnOkay
            // 
            this.btnOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOkay.Location = new System.Drawing.Point(163, 288);
            this.btnOkay.Name = "btnOkay";
            this.btnOkay.Size = new System.Drawing.Size(75, 23);
            this.btnOkay.TabIndex = 22;
            this.btnOkay.Text = "OK";
            this.btnOkay.Click += new System.EventHandler(this.btnOkay_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(251, 288);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 23;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // m_panelElapsedTime
            // 
            this.m_panelElapsedTime.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.m_panelElapsedTime.Name = "m_panelElapsedTime";
            this.m_panelElapsedTime.ToolTipText = "Time elapsed since last start of Service";
            this.m_panelElapsedTime.Width = 80;
            // 
            // m_panelProgress
            // 
            this.m_panelProgress.Name = "m_panelProgress";
            this.m_panelProgress.Width = 120;
            // 
            // menuItemCtrlServ
            // 
            this.menuItemCtrlServ.Index = 0;
            this.menuItemCtrlServ.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemCtrlServStart,
            this.menuItemCtrlServStop});
            this.menuItemCtrlServ.Text = "&Actions";
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemCtrlServ,
            this.menuItemLogs,
            this.menuItemHelp});
            // 
            // m_panelServiceStatus
            // 
            this.m_panelServiceStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.m_panelServiceStatus.Name = "m_panelServiceStatus";
            this.m_panelServiceStatus.ToolTipText = "Current Status of P2 Service";
            this.m_panelServiceStatus.Width = 219;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, -50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 20;
            // 
            // m_statusBar
            // 
            this.m_statusBar.Location = new System.Drawing.Point(0, 320);
            this.m_statusBar.Name = "m_statusBar";
            this.m_statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.m_panelServiceStatus,
            this.m_panelProgress,
            this.m_panelElapsedTime});
            this.m_statusBar.ShowPanels = true;
            this.m_statusBar.Size = new System.Drawing.Size(419, 23);
            this.m_statusBar.SizingGrip = false;
            this.m_statusBar.TabIndex = 25;
            // 
            // timerServiceStatus
            // 
            this.timerServiceStatus.Tick += new System.EventHandler(this.timerServiceStatus_Tick);
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new System.Drawing.Point(222, 324);
            this.m_progressBar.MarqueeAnimationSpeed = 0;
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(110, 18);
            this.m_progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.m_progressBar.TabIndex = 30;
            // 
            // m_toolTipAccountName
            // 
            this.m_toolTipAccountName.AutoPopDelay = 5000;
            this.m_toolTipAccountName.InitialDelay = 100;
            this.m_toolTipAccountName.ReshowDelay = 100;
            // 
            // m_labelServiceStatus
            // 
            this.m_labelServiceStatus.Location = new System.Drawing.Point(6, 325);
            this.m_labelServiceStatus.Name = "m_labelServiceStatus";
            this.m_labelServiceStatus.Size = new System.Drawing.Size(200, 15);
            this.m_labelServiceStatus.TabIndex = 29;
            this.m_labelServiceStatus.Text = "Querying P2 Service Status...";
            // 
            // ConfigGUI
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(419, 343);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_labelServiceStatus);
            this.Controls.Add(this.m_tabControl);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnOkay);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_statusBar);
            this.Menu = this.mainMenu;
            this.Name = "ConfigGUI";
            this.Text = "Portable Personality Configuration";
            this.m_tabControl.ResumeLayout(false);
            this.m_tabPageAccount.ResumeLayout(false);
            this.m_tabPageAccount.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_panelElapsedTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_panelProgress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_panelServiceStatus)).EndInit();
            this.ResumeLayout(false);

		}
        #endregion

        /// <summary>
        /// Parameterless delegate used to pass FinishStartingService and FinishStoppingService to
        /// Invoke.
        /// </summary>
        private delegate void VoidHandler();

		#endregion

    }
}
