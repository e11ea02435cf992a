/*
 * Drives Team Foundation Server build features from inside Visual Studio, exported through MEF as
 * an IVisualStudioAdapter with Version metadata "11.0". Setting TeamProjectCollectionUrl connects
 * to a project collection and caches its build and version-control services. QueueNewBuild and
 * FindInTeamExplorer rely on those cached services, so that property must be set before either is
 * called. The other methods ignore the cached fields and fetch the IVsTeamFoundationBuild service
 * from the shell's global service provider on every call.
 */
using System;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.VersionControl.Client;


namespace GarvaRo.VisualStudio {
    /// <summary>
    /// The Version metadata lets an importer that holds several adapter exports pick one by that
    /// value.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IVisualStudioAdapter))]
    [System.ComponentModel.Composition.ExportMetadata("Version", "11.0")]
    public class VS2012Adapter : IVisualStudioAdapter {

        System.Uri _TeamProjectCollectionUrl;
        public System.Uri TeamProjectCollectionUrl {
            get { return _TeamProjectCollectionUrl; }
            // Each assignment reconnects: it gets the collection for the new URL and replaces all
            // three cached fields, so later calls use the new collection's services.
            set {
                _TeamProjectCollectionUrl = value;
                TeamProjectCollection = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(_TeamProjectCollectionUrl);
                BuildServer = (IBuildServer)TeamProjectCollection.GetService(typeof(IBuildServer));
                VersionControlServer = TeamProjectCollection.GetService<VersionControlServer>();
            }
        }

        /// <summary>
        /// Null until TeamProjectCollectionUrl is first assigned; always set together with the two
        /// fields below.
        /// </summary>
        TfsTeamProjectCollection TeamProjectCollection;
        IBuildServer BuildServer;
        VersionControlServer VersionControlServer;



        public void QueueNewBuild(Uri BuildDefinitionUri) {
            // Looks up definitions with a one-element URI array and queues the first match.
            var buildDefinition = BuildServer.QueryBuildDefinitionsByUri(new Uri[] { BuildDefinitionUri }).FirstOrDefault();
            BuildServer.QueueBuild(buildDefinition);
        }

        public void OpenBuildExplorer(string teamProject, string buildDefinitionName) {
            var teamFoundationBuild = (Microsoft.VisualStudio.TeamFoundation.Build.IVsTeamFoundationBuild)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(Microsoft.VisualStudio.TeamFoundation.Build.IVsTeamFoundationBuild));
            // Shows completed builds for the given project and definition, with the date filter
            // set to any date.
            teamFoundationBuild.BuildExplorer.CompletedView.Show(teamProject, buildDefinitionName, null, Microsoft.TeamFoundation.Build.Controls.DateFilter.AnyDate);
        }
        public void FindInTeamExplorer(string teamProject, string buildDefinitionName) {
            var tfsContextMgr = (ITeamFoundationContextManager)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(ITeamFoundationContextManager));
            // The project name is resolved to its artifact URI because SetContext takes a URI
            // string along with the cached collection.
            var teamProjectUri = VersionControlServer.TryGetTeamProject(teamProject).ArtifactUri.ToString();
            // The context switch comes before navigation so that Team Explorer opens against this
            // collection and project.
            tfsContextMgr.SetContext(TeamProjectCollection, teamProjectUri);

            var teamExplorer = (Microsoft.TeamFoundation.Controls.ITeamExplorer)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(Microsoft.TeamFoundation.Controls.ITeamExplorer));
            teamExplorer.NavigateToPage(new Guid("1E2A0673-A07D-41DE-9937-E43B873DA613"), null);
            var buildsPageExt = (Microsoft.TeamFoundation.Build.Controls.Extensibility.IBuildsPageExt)teamExplorer.CurrentPage.GetExtensibilityService(typeof(Microsoft.TeamFoundation.Build.Controls.Extensibility.IBuildsPageExt));
        }
        public void EditBuildDefinition(Uri buildDefinitionUri) {
            var teamFoundationBuild = (Microsoft.VisualStudio.TeamFoundation.Build.IVsTeamFoundationBuild)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(Microsoft.VisualStudio.TeamFoundation.Build.IVsTeamFoundationBuild));
            // Opens the definition editor directly from the URI, with no lookup through the cached
            // build server.
            teamFoundationBuild.DefinitionManager.OpenDefinition(buildDefinitionUri);
        }
        public void OpenBuildDetail(Uri buildUri) {
            var teamFoundationBuild = (Microsoft.VisualStudio.TeamFoundation.Build.IVsTeamFoundationBuild)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(Microsoft.VisualStudio.TeamFoundation.Build.IVsTeamFoundationBuild));
            teamFoundationBuild.DetailsManager.OpenBuild(buildUri);
        }
        public void ShowControllerManager() {
            var teamFoundationBuild = (Microsoft.VisualStudio.TeamFoundation.Build.IVsTeamFoundationBuild)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(Microsoft.VisualStudio.TeamFoundation.Build.IVsTeamFoundationBuild));
            teamFoundationBuild.ControllerManager.Show();
        }
    }
}
