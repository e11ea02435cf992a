using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using GarvaRo.BuildInspectorVSPackage;
using GarvaRo.VisualStudio;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.Controls;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TeamFoundation.Build;
using Xunit;

namespace GarvaRo.BuildInspector.Tests
{
    /// <summary>
    /// The adapters as the tool window gets them: composed from the Adapters folder beside the
    /// package assembly, picked by DTE version and given the collection URL of the project context.
    /// </summary>
    public class AdapterTests
    {
        /// <summary>
        /// ComposeParts in Adapter fills this list. Each Lazy value is created only when Value is
        /// read, and its metadata carries the Version that picks one.
        /// </summary>
        [ImportMany]
        IEnumerable<Lazy<IVisualStudioAdapter, IVisualStudioAdapterData>> Adapters;

        readonly TfsTeamProjectCollection collection = StandInServer.NewCollection("Web");
        readonly BuildDefinition definition;
        readonly VsTeamFoundationBuild buildWindows = new VsTeamFoundationBuild();

        public AdapterTests()
        {
            definition = collection.AddDefinition("Web", "Web.CI");
            // GlobalProvider is static and shared by every test. AddService replaces the entry for
            // the type, so each new test instance points the adapters at its own buildWindows.
            ServiceProvider.GlobalProvider.AddService(typeof(IVsTeamFoundationBuild), buildWindows);
        }

        private IVisualStudioAdapter Adapter(string version)
        {
            // The catalog path is taken from the location of the assembly holding
            // BaseHierarchyNodeExtentions. The adapter assemblies must therefore sit in an
            // Adapters folder beside it.
            string adapterFolder = Path.Combine(Path.GetDirectoryName(typeof(BaseHierarchyNodeExtentions).Assembly.Location), "Adapters");
            new CompositionContainer(new AggregateCatalog(new DirectoryCatalog(adapterFolder))).ComposeParts(this);
            // Composition runs again on every call and resets Adapters. For "11.0" only the export
            // whose metadata Version is "11.0" is taken. First throws, and so fails the test, when
            // no adapter declares the version.
            IVisualStudioAdapter adapter = this.Adapters.Where(c => c.Metadata.Version == version).First().Value;
            adapter.TeamProjectCollectionUrl = collection.Uri;
            return adapter;
        }

        [Theory]
        [InlineData("10.0", "VS2010Adapter")]
        [InlineData("11.0", "VS2012Adapter")]
        public void The_adapter_is_picked_by_the_Visual_Studio_version(string version, string adapterName)
        {
            Assert.Equal(adapterName, Adapter(version).GetType().Name);
        }

        [Theory]
        [InlineData("10.0")]
        [InlineData("11.0")]
        public void Queue_New_Build_queues_a_build_of_the_definition(string version)
        {
            Adapter(version).QueueNewBuild(definition.Uri);

            // Single also proves that exactly one build was queued.
            Assert.Same(definition, collection.BuildServer.Queue.Single().BuildDefinition);
            Assert.Equal(QueueStatus.Queued, collection.BuildServer.Queue.Single().Status);
        }

        [Fact]
        public void Find_in_Team_Explorer_points_Team_Explorer_at_the_collection_and_project()
        {
            VsTeamExplorer teamExplorer2010 = new VsTeamExplorer();
            ServiceProvider.GlobalProvider.AddService(typeof(IVsTeamExplorer), teamExplorer2010);
            TeamFoundationContextManager context2012 = new TeamFoundationContextManager();
            ServiceProvider.GlobalProvider.AddService(typeof(ITeamFoundationContextManager), context2012);
            TeamExplorer teamExplorer2012 = new TeamExplorer();
            ServiceProvider.GlobalProvider.AddService(typeof(ITeamExplorer), teamExplorer2012);

            // Both adapters run against the same registered services. The asserts below read the
            // VsTeamExplorer for the 10.0 adapter, and the context manager and TeamExplorer for
            // the 11.0 adapter.
            Adapter("10.0").FindInTeamExplorer("Web", "Web.CI");
            Adapter("11.0").FindInTeamExplorer("Web", "Web.CI");

            // Both adapters are expected to pass on the artifact URI of the version control
            // server's team project.
            string projectUri = collection.VersionControlServer.GetTeamProject("Web").ArtifactUri.ToString();
            Assert.Equal(collection.Uri.ToString(), teamExplorer2010.ServerUri);
            Assert.Equal("Web", teamExplorer2010.ProjectName);
            Assert.Equal(projectUri, teamExplorer2010.ProjectArtifactUri);
            Assert.Same(collection, context2012.Collection);
            Assert.Equal(projectUri, context2012.ProjectUri);
            // Single shows that one navigation happened in all, to the page whose ID the test
            // fixes.
            Assert.Equal(new Guid("1E2A0673-A07D-41DE-9937-E43B873DA613"), teamExplorer2012.NavigatedPages.Single());
        }

        [Theory]
        [InlineData("10.0")]
        [InlineData("11.0")]
        public void Open_Build_Explorer_shows_the_definitions_completed_builds(string version)
        {
            Adapter(version).OpenBuildExplorer("Web", "Web.CI");

            Assert.Equal("Web", buildWindows.BuildExplorer.CompletedView.TeamProject);
            Assert.Equal("Web.CI", buildWindows.BuildExplorer.CompletedView.DefinitionName);
        }

        [Theory]
        [InlineData("10.0")]
        [InlineData("11.0")]
        public void Edit_Build_Definition_opens_the_definition(string version)
        {
            Adapter(version).EditBuildDefinition(definition.Uri);

            Assert.Equal(new[] { definition.Uri }, buildWindows.DefinitionManager.OpenedDefinitions);
        }

        [Theory]
        [InlineData("10.0")]
        [InlineData("11.0")]
        public void Open_Build_Detail_opens_the_build(string version)
        {
            Uri buildUri = definition.AddBuild("Web_1", BuildStatus.Succeeded, 1, 10).Uri;

            Adapter(version).OpenBuildDetail(buildUri);

            Assert.Equal(new[] { buildUri }, buildWindows.DetailsManager.OpenedBuilds);
        }

        [Theory]
        [InlineData("10.0")]
        [InlineData("11.0")]
        public void Manage_build_controllers_shows_the_controller_manager(string version)
        {
            Adapter(version).ShowControllerManager();

            Assert.True(buildWindows.ControllerManager.Shown);
        }
    }
}
