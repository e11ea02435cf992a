/*
 * Checks the GetBuildCustomInfo, GetLatestBuild and GetLatestGoodBuild extensions. Each test
 * builds a fresh collection with one definition and a few builds, each with a status, a changeset
 * and a start time. It then asserts which build or parsed values come back, including the
 * fallbacks used when the definition's stored URI no longer fits.
 */
using GarvaRo.TFSBuildInspectionModel;
using Microsoft.TeamFoundation.Build.Client;
using Xunit;

namespace GarvaRo.BuildInspector.Tests
{
    public class BuildExtensionsTests
    {
        [Fact]
        public void GetBuildCustomInfo_reads_ancestors_and_warnings_from_the_information_nodes()
        {
            var collection = StandInServer.NewCollection("P");
            BuildDetail build = collection.AddDefinition("P", "A.CI").AddBuild("A_1", BuildStatus.Succeeded, 1, 10);
            build.AddInformationNode("BuildAncestorInfo", "BuildAncestorInfo:Lib_1,Core_2");
            build.AddInformationNode("TotalNumberOfWarnings", "TotalNumberOfWarnings:12");
            // A node with no Name or Message fields is added last, so the assertions only pass if
            // such a node is skipped without disturbing the two values already read.
            build.Information.Nodes.Add(new BuildInformationNode());

            BuildCustomInfo info = build.GetBuildCustomInfo();

            // The node's own name and colon are stripped from the message, leaving just the
            // comma-separated list.
            Assert.Equal("Lib_1,Core_2", info.BuildAncestorInfo);
            // "TotalNumberOfWarnings:12" becomes the number 12, not the string "12".
            Assert.Equal(12, info.NumberOfWarnings);
        }

        [Fact]
        public void GetLatestBuild_uses_LastBuildUri_and_falls_back_to_the_newest_build_when_the_server_does_not_know_it()
        {
            var collection = StandInServer.NewCollection("P");
            BuildDefinition definition = collection.AddDefinition("P", "A.CI");
            BuildDetail older = definition.AddBuild("A_1", BuildStatus.Succeeded, 1, 20);
            // A_2 is newest by both changeset (2 against 1) and start time (10 against 20 minutes
            // ago), even though it failed.
            BuildDetail newest = definition.AddBuild("A_2", BuildStatus.Failed, 2, 10);
            definition.LastBuildUri = older.Uri;

            Assert.Same(older, definition.GetLatestBuild());

            // No build on the server has this URI, so the lookup must fall back instead of
            // returning null.
            definition.LastBuildUri = new System.Uri("vstfs:///Build/Build/unknown");

            Assert.Same(newest, definition.GetLatestBuild());
        }

        [Fact]
        public void GetLatestGoodBuild_falls_back_when_the_stored_good_build_no_longer_succeeded()
        {
            var collection = StandInServer.NewCollection("P");
            BuildDefinition definition = collection.AddDefinition("P", "A.CI");
            BuildDetail good = definition.AddBuild("A_1", BuildStatus.Succeeded, 1, 30);
            BuildDetail retried = definition.AddBuild("A_2", BuildStatus.Succeeded, 2, 20);
            definition.AddBuild("A_3", BuildStatus.Failed, 3, 10);
            definition.LastGoodBuildUri = good.Uri;

            Assert.Same(good, definition.GetLatestGoodBuild());

            // A Stopped stored build no longer counts as good, and PartiallySucceeded does not
            // count either; with A_3 failed, no build qualifies and the result is null.
            good.Status = BuildStatus.Stopped;
            retried.Status = BuildStatus.PartiallySucceeded;

            Assert.Null(definition.GetLatestGoodBuild());

            // LastGoodBuildUri still points at A_1, so the fallback must find A_2 on its own.
            retried.Status = BuildStatus.Succeeded;

            Assert.Same(retried, definition.GetLatestGoodBuild());
        }
    }
}
