/*
 * Extension methods that read data from TFS builds and build definitions. GetBuildCustomInfo scans
 * a build's information nodes for two named messages, parses the text after the first colon, and
 * caches the result per build URI in a static dictionary shared by all callers. GetLatestBuild and
 * GetLatestGoodBuild first fetch the build the definition points to. On any exception, or a result
 * they cannot use, they query all of the definition's builds instead and take the one with the
 * latest start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;

namespace GarvaRo.TFSBuildInspectionModel
{
    public static class BuildExtensions
    {
        /// <summary>
        /// Keyed by build URI; once a build is cached, later changes to its information nodes are
        /// never re-read.
        /// </summary>
        static Dictionary<Uri, BuildCustomInfo> customInfos = new Dictionary<Uri, BuildCustomInfo>();
        public static BuildCustomInfo GetBuildCustomInfo(this IBuildDetail bd)
        {
            if (customInfos.ContainsKey(bd.Uri))
                return customInfos[bd.Uri];

            BuildCustomInfo buildCustomInfo = new BuildCustomInfo();
            foreach (IBuildInformationNode informationNode in bd.Information.Nodes)
            {
                if (informationNode.Fields.ContainsKey("Name"))
                {
                    string name = informationNode.Fields["Name"];

                    if (name != null && name.Equals("BuildAncestorInfo"))
                    {
                        string msg = informationNode.Fields["Message"];
                        // For a message such as "Warnings:12", only the text between the first and
                        // second colon is kept.
                        string[] parts = msg.Split(':');
                        if(parts.Length > 1)
                            buildCustomInfo.BuildAncestorInfo = parts[1];
                    }
                    if (name != null && name.Equals("TotalNumberOfWarnings"))
                    {
                        string msg = informationNode.Fields["Message"];
                        string[] parts = msg.Split(':');
                        // int.Parse throws on non-numeric text, and the build is then left
                        // uncached because the Add below is skipped.
                        if (parts.Length > 1)
                            buildCustomInfo.NumberOfWarnings = int.Parse(parts[1]);
                    }
                }
            }
            customInfos.Add(bd.Uri, buildCustomInfo);
            return buildCustomInfo;
        }

        public static IBuildDetail GetLatestBuild(this IBuildDefinition buildDefinition)
        {
            try
            {
                IBuildDetail result = buildDefinition.BuildServer.GetBuild(buildDefinition.LastBuildUri);
                // Throwing on null sends a missing build down the same query fallback as a failed
                // lookup.
                if (result != null)
                    return result;
                else
                    throw new Exception();
            }
            catch (Exception)
            {
                IBuildDetailSpec allBuildsSpec = buildDefinition.BuildServer.CreateBuildDetailSpec(buildDefinition);
                IBuildQueryResult result = buildDefinition.BuildServer.QueryBuilds(allBuildsSpec);

                // The latest start time sorts last; returns null when the definition has no
                // builds.
                return result.Builds.OrderBy(b => b.StartTime).LastOrDefault();
            }
        }

        public static IBuildDetail GetLatestGoodBuild(this IBuildDefinition buildDefinition)
        {
            try
            {
                IBuildDetail result = buildDefinition.BuildServer.GetBuild(buildDefinition.LastGoodBuildUri);
                // Any status other than Succeeded also falls through to the query.
                if (result != null && result.Status==BuildStatus.Succeeded)
                    return result;
                else
                    throw new Exception();
            }
            catch (Exception)
            {
                IBuildDetailSpec allBuildsSpec = buildDefinition.BuildServer.CreateBuildDetailSpec(buildDefinition);
                allBuildsSpec.Status = BuildStatus.Succeeded;
                IBuildQueryResult result = buildDefinition.BuildServer.QueryBuilds(allBuildsSpec);

                // Keeps only succeeded builds before taking the one with the latest start time.
                return result.Builds.Where(b => b.Status==BuildStatus.Succeeded).OrderBy(b => b.StartTime).LastOrDefault();
            }
        }
    }
}
