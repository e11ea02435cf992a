using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace GarvaRo.BuildInspectorVSPackage
{
    /// <summary>
    /// The class Visual Studio 2010/2012 loads. It registers the Build Inspector tool window and
    /// opens it once Visual Studio has sited the package.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideToolWindow(typeof(BuildInspectionToolWindow))]
    // Loaded as Visual Studio starts, with no solution (NoSolution) or with one (SolutionExists).
    [ProvideAutoLoad("adfc4e64-0397-11d1-9f4e-00a0c911004f")]
    [ProvideAutoLoad("f1536ef8-92ec-443c-9ed7-fdadf150da82")]
    [Guid("72c15310-e818-42bb-bb9f-9a8a4dde40cc")]
    public sealed class BuildInspectorPackage : Package
    {
        protected override void Initialize()
        {
            base.Initialize();
            ToolWindowPane window = this.FindToolWindow(typeof(BuildInspectionToolWindow), 0, true);
            IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
            windowFrame.Show();
        }
    }
}
