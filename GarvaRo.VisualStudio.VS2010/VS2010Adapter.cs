/*
 * Connects Visual Studio 2010 to a Team Foundation Server collection so callers can queue builds
 * and open build and Team Explorer windows through IVisualStudioAdapter, exported via MEF with
 * version metadata "10.0". Setting TeamProjectCollectionUrl connects to the collection and caches
 * its build and version control services. QueueNewBuild and FindInTeamExplorer use those cached
 * services, so the URL must be set before either is called. The other methods get Visual Studio
 * services from the global service provider on each call.
 */
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.Shell;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.TeamFoundation.Common;
using Microsoft.VisualStudio.TeamFoundation.Build;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Build.Controls;

namespace GarvaRo.VisualStudio
{
    [Export(typeof(IVisualStudioAdapter))]
    [ExportMetadata("Version", "10.0")] //2010
    public class VS2010Adapter : IVisualStudioAdapter
    {
        private TfsTeamProjectCollection TeamProjectCollection;
        private IBuildServer BuildServer;
        private VersionControlServer VersionControlServer;

        private Uri _TeamProjectCollectionUrl;
        public Uri TeamProjectCollectionUrl {
            get {
                return _TeamProjectCollectionUrl;
            }
                // Every assignment reconnects and replaces all three cached service references, so
                // they always match the most recent URL.
                set {
                _TeamProjectCollectionUrl = value;

                TeamProjectCollection = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(_TeamProjectCollectionUrl );
                BuildServer = (IBuildServer)TeamProjectCollection.GetService(typeof(IBuildServer));
                VersionControlServer = TeamProjectCollection.GetService<VersionControlServer>();
            }
        }

        public void QueueNewBuild(Uri BuildDefinitionUri) {
            // The definition is resolved from its URI because QueueBuild takes a definition
            // object; if no definition matches, FirstOrDefault yields null and that null is what
            // gets queued.
            var buildDefinition = BuildServer.QueryBuildDefinitionsByUri(new[] { BuildDefinitionUri })
                .FirstOrDefault();
            BuildServer.QueueBuild(buildDefinition);
        }

        public void OpenBuildExplorer(string teamProject, string buildDefinitionName)
        {
            IVsTeamFoundationBuild teamFoundationBuild = (IVsTeamFoundationBuild)ServiceProvider.GlobalProvider.GetService(typeof(IVsTeamFoundationBuild));

            teamFoundationBuild.BuildExplorer.CompletedView.Show(teamProject, buildDefinitionName, null, default(DateFilter));
        }

        public void FindInTeamExplorer(string teamProject, string buildDefinitionName) {
            IVsTeamExplorer vsTeamExplorer = (IVsTeamExplorer)ServiceProvider.GlobalProvider.GetService(typeof(IVsTeamExplorer));
            // Team Explorer needs the project's artifact URI along with the collection URL, so the
            // project name is resolved through the cached version control server.
            var TeamProjectArtifactUri =
                VersionControlServer.TryGetTeamProject(teamProject).ArtifactUri.ToString();
            vsTeamExplorer.SetCurrentServerAndProject(
                serverUri: _TeamProjectCollectionUrl.ToString(),
                projectName: teamProject,
                projectArtifactUri: TeamProjectArtifactUri
                );
        }

        public void EditBuildDefinition(Uri buildDefinitionUri) {
            // The build service is fetched again on every call rather than cached, so these
            // methods do not depend on TeamProjectCollectionUrl having been set.
            IVsTeamFoundationBuild teamFoundationBuild = (IVsTeamFoundationBuild)ServiceProvider.GlobalProvider.GetService(typeof(IVsTeamFoundationBuild));
            teamFoundationBuild.DefinitionManager.OpenDefinition(buildDefinitionUri);
        }

        public void OpenBuildDetail(Uri buildUri) {
            IVsTeamFoundationBuild teamFoundationBuild = (IVsTeamFoundationBuild)ServiceProvider.GlobalProvider.GetService(typeof(IVsTeamFoundationBuild));
            teamFoundationBuild.DetailsManager.OpenBuild(buildUri);
        }

        public void ShowControllerManager() {
            IVsTeamFoundationBuild teamFoundationBuild = (IVsTeamFoundationBuild)ServiceProvider.GlobalProvider.GetService(typeof(IVsTeamFoundationBuild));
            teamFoundationBuild.ControllerManager.Show();
        }
    }
}
