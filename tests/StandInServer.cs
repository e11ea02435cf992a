/*
 * Fills the TFS object model that the extension tests run against. Calls go in order:
 * NewCollection, then AddDefinition on the collection, then AddBuild on the definition, then
 * AddInformationNode on a build. Each step registers its object with the parent's build server, so
 * later lookups can find it. Open wraps the collection's URI in a BuildDefinitionCollection.
 * WaitForRefresh blocks until background work clears the rows' dirty flags.
 */
using System;
using System.Linq;
using System.Threading;
using GarvaRo.TFSBuildInspectionModel;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Xunit;

namespace GarvaRo.BuildInspector.Tests
{
    /// <summary>Fills the TFS stand-in: each test gets a collection of its own.</summary>
    static class StandInServer
    {
        public static TfsTeamProjectCollection NewCollection(params string[] projects)
        {
            // A new GUID in the path gives every call a URL that no other collection uses.
            TfsTeamProjectCollection collection = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri("http://localhost:8080/tfs/" + Guid.NewGuid().ToString("N")));
            collection.Projects.AddRange(projects.Select(p => new ProjectInfo(p)));
            return collection;
        }

        public static BuildDefinition AddDefinition(this TfsTeamProjectCollection collection, string project, string name)
        {
            BuildDefinition definition = new BuildDefinition(collection.BuildServer, project, name);
            // The mapping follows the pattern "$/project/name", for example "$/P/A.CI".
            definition.Workspace.Mappings.Add(new WorkspaceMapping("$/" + project + "/" + name, WorkspaceMappingType.Map));
            collection.BuildServer.Definitions.Add(definition);
            return definition;
        }

        public static BuildDetail AddBuild(this BuildDefinition definition, string buildNumber, BuildStatus status, int changeset, int startedMinutesAgo)
        {
            // Changeset 2 becomes "C2". A build started 20 minutes ago finishes 19 minutes ago, so
            // a larger startedMinutesAgo means an older build.
            BuildDetail build = new BuildDetail(definition, buildNumber)
            {
                Status = status,
                SourceGetVersion = "C" + changeset,
                StartTime = DateTime.Now.AddMinutes(-startedMinutesAgo),
                FinishTime = DateTime.Now.AddMinutes(1 - startedMinutesAgo)
            };
            ((BuildServer)definition.BuildServer).Builds.Add(build);
            return build;
        }

        public static void AddInformationNode(this BuildDetail build, string name, string message)
        {
            BuildInformationNode node = new BuildInformationNode();
            // GetBuildCustomInfo's test passes a message that repeats the name as a prefix, such
            // as "TotalNumberOfWarnings:12".
            node.Fields["Name"] = name;
            node.Fields["Message"] = message;
            build.Information.Nodes.Add(node);
        }

        public static BuildDefinitionCollection Open(TfsTeamProjectCollection collection)
        {
            // Only the URL is set, so the collection is identified by the collection's URI alone.
            return new BuildDefinitionCollection { TeamProjectCollectionUrl = collection.Uri };
        }

        /// <summary>Waits for the collection's background worker to finish the given rows.</summary>
        public static void WaitForRefresh(params BuildDefinitionRow[] rows)
        {
            // SpinUntil polls for up to 10000 ms and returns false on timeout, which turns a stuck
            // refresh into a failed assertion. With no rows, All is true at once.
            Assert.True(SpinWait.SpinUntil(() => rows.All(r => !r.IsDirty), 10000), "the refresh did not finish");
        }
    }
}
