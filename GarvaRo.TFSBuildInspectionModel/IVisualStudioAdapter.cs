using System;

namespace GarvaRo.VisualStudio
{
    /// <summary>
    /// The actions the tool window sends to Visual Studio; each version of Visual Studio has its own
    /// adapter, exported through MEF with IVisualStudioAdapterData metadata.
    /// </summary>
    public interface IVisualStudioAdapter
    {
        Uri TeamProjectCollectionUrl { get; set; }
        void QueueNewBuild(Uri BuildDefinitionUri);
        void OpenBuildExplorer(string teamProject, string buildDefinitionName);
        void FindInTeamExplorer(string teamProject, string buildDefinitionName);
        void EditBuildDefinition(Uri buildDefinitionUri);
        void OpenBuildDetail(Uri buildUri);
        void ShowControllerManager();
    }

    /// <summary>
    /// The adapter's export metadata: the DTE version of the Visual Studio it was built for.
    /// </summary>
    public interface IVisualStudioAdapterData
    {
        string Version { get; }
    }
}
