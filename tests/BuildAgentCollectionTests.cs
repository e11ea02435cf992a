/*
 * Tests BuildAgentCollection.Refresh. It fills the collection with one row per agent of the build
 * server. It returns the names of the definitions whose builds' agent reservations changed since
 * the previous refresh. Without a collection URL it returns and holds nothing.
 */
using System;
using System.Linq;
using GarvaRo.TFSBuildInspectionModel;
using Microsoft.TeamFoundation.Build.Client;
using Xunit;

namespace GarvaRo.BuildInspector.Tests
{
    public class BuildAgentCollectionTests
    {
        [Fact]
        public void Refresh_lists_the_agents_and_returns_the_definitions_whose_agent_state_changed()
        {
            var collection = StandInServer.NewCollection("P");
            BuildDetail webBuild = collection.AddDefinition("P", "Web.CI").AddBuild("Web_1", BuildStatus.InProgress, 1, 5);
            BuildDetail apiBuild = collection.AddDefinition("P", "Api.CI").AddBuild("Api_1", BuildStatus.InProgress, 1, 5);
            BuildDetail toolsBuild = collection.AddDefinition("P", "Tools.CI").AddBuild("Tools_1", BuildStatus.InProgress, 1, 5);
            BuildController east = new BuildController("East");
            BuildAgent agent1 = new BuildAgent("Agent1", east) { ReservedForBuild = webBuild.Uri };
            BuildAgent agent2 = new BuildAgent("Agent2", east);
            BuildAgent agent3 = new BuildAgent("Agent3", new BuildController("West")) { ReservedForBuild = toolsBuild.Uri };
            collection.BuildServer.Agents.AddRange(new[] { agent1, agent2, agent3 });
            BuildAgentCollection bac = new BuildAgentCollection { TeamProjectCollectionUrl = collection.Uri };

            // On the first refresh every reservation counts as a change. Agent1 holds Web_1 and
            // Agent3 holds Tools_1, while Agent2 holds nothing and adds no name.
            Assert.Equal(new[] { "Web.CI", "Tools.CI" }, bac.Refresh());
            Assert.Equal(new[] { "Agent1/East", "Agent2/East", "Agent3/West" }, bac.Select(r => r.AgentName + "/" + r.ControllerName));

            agent1.ReservedForBuild = null;
            agent2.ReservedForBuild = apiBuild.Uri;

            // Freeing Agent1 changes Web.CI, and reserving Agent2 changes Api.CI. The order of the
            // result is not fixed, so it is sorted before comparing. A third refresh with nothing
            // changed returns no names.
            Assert.Equal(new[] { "Web.CI", "Api.CI" }, bac.Refresh().OrderByDescending(n => n));
            Assert.Empty(bac.Refresh());
            Assert.Equal(3, bac.Count);
        }

        [Fact]
        public void Refresh_before_a_collection_is_set_returns_an_empty_list()
        {
            BuildAgentCollection bac = new BuildAgentCollection();

            Assert.Empty(bac.Refresh());
            Assert.Empty(bac);
        }
    }
}
