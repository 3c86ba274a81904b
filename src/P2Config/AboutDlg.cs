/*
 * Shows a fixed-size dialog with a bold title, two version lines and an OK button, which returns
 * DialogResult.OK and also answers Enter. The constructor builds the controls, then fills both
 * version labels from the caller's strings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PortablePersonality
{
    /// <summary>
    /// Dialog "About Portable Personality": the versions of P2Config and of P2Service.
    /// </summary>
    public class AboutDlg : System.Windows.Forms.Form
    {
        #region --<<user interface variables >>--

        private System.Windows.Forms.Label m_labelTitle;
        private System.Windows.Forms.Label m_labelVersionCtrl;
        private System.Windows.Forms.Label m_labelVersionServ;
        private System.Windows.Forms.Button m_btnOk;

        #endregion

        #region --<<Contructors and Destructors>>--

        public AboutDlg(string versionCtrl, string versionServ)
        {
            // Must run first: until it does, the label fields are null and setting Text would
            // throw.
            InitializeComponent();

            // The text is the prefix plus the string as given, so a null version shows only the
            // prefix.
            m_labelVersionCtrl.Text = "P2Config version: " + versionCtrl;
            m_labelVersionServ.Text = "P2Service version: " + versionServ;
        }

        #endregion

        #region --<<Windows Form Designer generated code>>--

        /// <summary>
        /// Lays out the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelTitle = new System.Windows.Forms.Label();
            this.m_labelVersionCtrl = new System.Windows.Forms.Label();
            this.m_labelVersionServ = new System.Windows.Forms.Label();
            this.m_btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_labelTitle
            // 
            this.m_labelTitle.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.m_labelTitle.Location = new System.Drawing.Point(12, 12);
            this.m_labelTitle.Name = "m_labelTitle";
            this.m_labelTitle.Size = new System.Drawing.Size(260, 20);
            this.m_labelTitle.Text = "Portable Personality";
            // 
            // m_labelVersionCtrl
            // 
            this.m_labelVersionCtrl.Location = new System.Drawing.Point(12, 40);
            this.m_labelVersionCtrl.Name = "m_labelVersionCtrl";
            this.m_labelVersionCtrl.Size = new System.Drawing.Size(260, 20);
            // 
            // m_labelVersionServ
            // 
            this.m_labelVersionServ.Location = new System.Drawing.Point(12, 62);
            this.m_labelVersionServ.Name = "m_labelVersionServ";
            this.m_labelVersionServ.Size = new System.Drawing.Size(260, 20);
            // 
            // m_btnOk
            // 
            this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOk.Location = new System.Drawing.Point(105, 92);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(75, 23);
            this.m_btnOk.Text = "OK";
            // 
            // AboutDlg
            // 
            this.AcceptButton = this.m_btnOk;
            this.ClientSize = new System.Drawing.Size(284, 127);
            this.Controls.Add(this.m_labelTitle);
            this.Controls.Add(this.m_labelVersionCtrl);
            this.Controls.Add(this.m_labelVersionServ);
            this.Controls.Add(this.m_btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About Portable Personality";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
