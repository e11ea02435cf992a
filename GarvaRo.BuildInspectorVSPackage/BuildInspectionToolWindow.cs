using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace GarvaRo.BuildInspectorVSPackage
{
    /// <summary>
    /// The "Build Inspector" tool window; its content is the inspector control.
    /// </summary>
    [Guid("3f1a7ed2-0281-4137-b6f4-5c5dd34cf0f9")]
    public class BuildInspectionToolWindow : ToolWindowPane
    {
        public BuildInspectionToolWindow() : base(null)
        {
            this.Caption = "Build Inspector";
            this.Content = new TFSBuildInspectorWPFUserControl();
        }

        /// <summary>
        /// The window's frame exists from here on, and with it the selection tracking that feeds
        /// the Properties window.
        /// </summary>
        public override void OnToolWindowCreated()
        {
            base.OnToolWindowCreated();
            ((TFSBuildInspectorWPFUserControl)this.Content).TrackSelection = (ITrackSelection)this.GetService(typeof(STrackSelection));
        }
    }
}
