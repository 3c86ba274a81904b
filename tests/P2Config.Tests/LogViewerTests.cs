using System;
using System.Diagnostics;
using System.Windows.Forms;

using Xunit;

namespace PortablePersonality.Tests
{
    /// <summary>
    /// Logs > Open Log Viewer, with the Event Viewer and User32 stand-ins.
    /// </summary>
    public class LogViewerTests
    {
        [Fact]
        public void OpenLogViewer_StartsViewerOnceUntilItExits()
        {
            using (Harness window = new Harness(true))
            {
                window.Open();
                MenuItem openViewer = window.Get<MenuItem>("menuItemLogsOpenViewer");

                openViewer.PerformClick();
                Process viewer = window.Get<Process>("m_procEventViewer");
                // The first click starts the viewer and keeps its process in m_procEventViewer.
                Assert.False(viewer.HasExited);

                openViewer.PerformClick();      // brought to the front, not started again
                Assert.Same(viewer, window.Get<Process>("m_procEventViewer"));

                viewer.Kill();                  // the user closes it
                // The field is cleared by the window's own handling, so events must be pumped.
                Harness.PumpUntil(() => window.Get<Process>("m_procEventViewer") == null);
                openViewer.PerformClick();
                // Once the field is cleared, a click starts a new viewer.
                Assert.False(window.Get<Process>("m_procEventViewer").HasExited);
            }
        }
    }
}
