using System;
using System.Drawing;
using System.Windows.Forms;

namespace PortablePersonality
{
    /// <summary>
    /// Label with a transparent background, laid over the status bar for the service status.
    /// </summary>
    public class TransparentLabel : System.Windows.Forms.Label
    {
        #region --<<Contructors and Destructors>>--

        public TransparentLabel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        #endregion
    }
}
