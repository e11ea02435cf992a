// Stand-in for Team Foundation Server's build client API (Microsoft.TeamFoundation.Build.Client), which
// is not served as a package: an in-memory build server per collection that the project's calls really
// query. Tests and the host fill it through the public constructors and lists. Only called members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.Build.Client
{
    public enum BuildServerVersion { V1, V2, V3 }

    public enum QueryOptions { None, Definitions }

    [Flags]
    public enum BuildStatus { None = 0, InProgress = 1, Succeeded = 2, PartiallySucceeded = 4, Failed = 8, Stopped = 16, NotStarted = 32, All = 63 }

    public enum BuildReason { Manual, IndividualCI, BatchedCI, Schedule, ScheduleForced }

    public enum QueueStatus { InProgress, Retry, Queued, Postponed, Completed, Canceled }

    public enum WorkspaceMappingType { Map, Cloak }

    public interface IBuildServer
    {
        BuildServerVersion BuildServerVersion { get; }
        TfsTeamProjectCollection TeamFoundationServer { get; }
        IBuildDefinition[] QueryBuildDefinitions(string teamProject, QueryOptions options);
        IBuildDefinition[] QueryBuildDefinitionsByUri(Uri[] definitionUris);
        IQueuedBuild QueueBuild(IBuildDefinition definition);
        IBuildDetail GetBuild(Uri buildUri);
        IBuildDetailSpec CreateBuildDetailSpec(IBuildDefinition definition);
        IBuildDetailSpec CreateBuildDetailSpec(string teamProject);
        IBuildQueryResult QueryBuilds(IBuildDetailSpec spec);
        IQueuedBuildSpec CreateBuildQueueSpec(IEnumerable<Uri> definitionUris);
        IQueuedBuildSpec CreateBuildQueueSpec(string teamProject);
        IQueuedBuildQueryResult QueryQueuedBuilds(IQueuedBuildSpec spec);
        IBuildAgentSpec CreateBuildAgentSpec();
        IBuildAgentQueryResult QueryBuildAgents(IBuildAgentSpec spec);
    }

    public interface IBuildDefinition
    {
        string Name { get; }
        string TeamProject { get; }
        Uri Uri { get; }
        IBuildServer BuildServer { get; }
        Uri LastBuildUri { get; }
        Uri LastGoodBuildUri { get; }
        IBuildController BuildController { get; }
        WorkspaceTemplate Workspace { get; }
    }

    public interface IBuildDetail
    {
        Uri Uri { get; }
        string BuildNumber { get; }
        IBuildDefinition BuildDefinition { get; }
        BuildStatus Status { get; }
        bool IsDeleted { get; }
        DateTime StartTime { get; }
        DateTime FinishTime { get; }
        string DropLocation { get; }
        bool KeepForever { get; }
        BuildReason Reason { get; }
        string SourceGetVersion { get; }
        BuildInformation Information { get; }
        void Stop();
    }

    public interface IBuildInformationNode
    {
        Dictionary<string, string> Fields { get; }
    }

    public interface IQueuedBuild
    {
        IBuildDefinition BuildDefinition { get; }
        QueueStatus Status { get; }
        IBuildDetail Build { get; }
        DateTime QueueTime { get; }
        IBuildController BuildController { get; }
        void Cancel();
    }

    public interface IBuildController
    {
        string Name { get; }
    }

    public interface IBuildAgent
    {
        string Name { get; }
        IBuildController Controller { get; }
        Uri ReservedForBuild { get; }
    }

    public interface IBuildDetailSpec
    {
        BuildStatus Status { get; set; }
        string BuildNumber { get; set; }
    }

    public interface IQueuedBuildSpec { }

    public interface IBuildAgentSpec { }

    public interface IBuildQueryResult
    {
        IBuildDetail[] Builds { get; }
    }

    public interface IQueuedBuildQueryResult
    {
        IQueuedBuild[] QueuedBuilds { get; }
    }

    public interface IBuildAgentQueryResult
    {
        IBuildAgent[] Agents { get; }
    }

    /// <summary>The build server of one collection: its definitions, builds, queue and agents.</summary>
    public class BuildServer : IBuildServer
    {
        public BuildServer(TfsTeamProjectCollection collection)
        {
            TeamFoundationServer = collection;
            // This stub reports V3 until the property is set, whereas the real build server
            // reports the version of the server it is connected to.
            BuildServerVersion = BuildServerVersion.V3;
        }

        public BuildServerVersion BuildServerVersion { get; set; }
        public TfsTeamProjectCollection TeamFoundationServer { get; private set; }
        public readonly List<BuildDefinition> Definitions = new List<BuildDefinition>();
        public readonly List<BuildDetail> Builds = new List<BuildDetail>();
        public readonly List<QueuedBuild> Queue = new List<QueuedBuild>();
        public readonly List<BuildAgent> Agents = new List<BuildAgent>();

        public IBuildDefinition[] QueryBuildDefinitions(string teamProject, QueryOptions options)
        {
            return Definitions.Where(d => d.TeamProject == teamProject).ToArray<IBuildDefinition>();
        }

        public IBuildDefinition[] QueryBuildDefinitionsByUri(Uri[] definitionUris)
        {
            return definitionUris.Select(u => Definitions.FirstOrDefault(d => d.Uri == u)).ToArray<IBuildDefinition>();
        }

        public IQueuedBuild QueueBuild(IBuildDefinition definition)
        {
            // In this stub the entry stays Queued with no Build and nothing ever starts it; on the
            // server a build controller picks it up and runs the build.
            QueuedBuild queued = new QueuedBuild(definition) { BuildController = definition.BuildController };
            Queue.Add(queued);
            return queued;
        }

        /// <summary>Deleted builds are still found by their Uri; an unknown Uri throws, as the server does.</summary>
        public IBuildDetail GetBuild(Uri buildUri)
        {
            BuildDetail build = Builds.FirstOrDefault(b => b.Uri == buildUri);
            if (build == null)
                throw new InvalidOperationException("No build was found for " + buildUri + ".");
            return build;
        }

        public IBuildDetailSpec CreateBuildDetailSpec(IBuildDefinition definition)
        {
            return new BuildDetailSpec { TeamProject = definition.TeamProject, Definition = definition };
        }

        public IBuildDetailSpec CreateBuildDetailSpec(string teamProject)
        {
            return new BuildDetailSpec { TeamProject = teamProject };
        }

        /// <summary>Deleted builds are left out, as the server's default query does.</summary>
        public IBuildQueryResult QueryBuilds(IBuildDetailSpec spec)
        {
            BuildDetailSpec s = (BuildDetailSpec)spec;
            return new QueryResult
            {
                Builds = Builds.Where(b => !b.IsDeleted && b.BuildDefinition.TeamProject == s.TeamProject
                        && (s.Definition == null || b.BuildDefinition.Uri == s.Definition.Uri)
                        && (s.BuildNumber == null || b.BuildNumber == s.BuildNumber)
                        && (b.Status & s.Status) != 0).ToArray<IBuildDetail>()
            };
        }

        public IQueuedBuildSpec CreateBuildQueueSpec(IEnumerable<Uri> definitionUris)
        {
            return new QueuedBuildSpec { DefinitionUris = definitionUris.ToList() };
        }

        public IQueuedBuildSpec CreateBuildQueueSpec(string teamProject)
        {
            return new QueuedBuildSpec { TeamProject = teamProject };
        }

        public IQueuedBuildQueryResult QueryQueuedBuilds(IQueuedBuildSpec spec)
        {
            QueuedBuildSpec s = (QueuedBuildSpec)spec;
            return new QueryResult
            {
                QueuedBuilds = Queue.Where(q => s.DefinitionUris != null ? s.DefinitionUris.Contains(q.BuildDefinition.Uri)
                                                                        : q.BuildDefinition.TeamProject == s.TeamProject).ToArray<IQueuedBuild>()
            };
        }

        public IBuildAgentSpec CreateBuildAgentSpec()
        {
            return new BuildAgentSpec();
        }

        public IBuildAgentQueryResult QueryBuildAgents(IBuildAgentSpec spec)
        {
            return new QueryResult { Agents = Agents.ToArray<IBuildAgent>() };
        }
    }

    public class BuildDefinition : IBuildDefinition
    {
        static int lastId;

        public BuildDefinition(BuildServer buildServer, string teamProject, string name)
        {
            BuildServer = buildServer;
            TeamProject = teamProject;
            Name = name;
            Uri = new Uri("vstfs:///Build/Definition/" + Interlocked.Increment(ref lastId));
            Workspace = new WorkspaceTemplate();
        }

        public string Name { get; private set; }
        public string TeamProject { get; private set; }
        public Uri Uri { get; private set; }
        public IBuildServer BuildServer { get; private set; }
        public Uri LastBuildUri { get; set; }
        public Uri LastGoodBuildUri { get; set; }
        public IBuildController BuildController { get; set; }
        public WorkspaceTemplate Workspace { get; private set; }
    }

    public class WorkspaceTemplate
    {
        public readonly List<WorkspaceMapping> Mappings = new List<WorkspaceMapping>();
    }

    public class WorkspaceMapping
    {
        public WorkspaceMapping(string serverItem, WorkspaceMappingType mappingType)
        {
            ServerItem = serverItem;
            MappingType = mappingType;
        }

        public string ServerItem { get; private set; }
        public WorkspaceMappingType MappingType { get; private set; }
    }

    public class BuildDetail : IBuildDetail
    {
        static int lastId;

        public BuildDetail(IBuildDefinition definition, string buildNumber)
        {
            BuildDefinition = definition;
            BuildNumber = buildNumber;
            Uri = new Uri("vstfs:///Build/Build/" + Interlocked.Increment(ref lastId));
            Information = new BuildInformation();
        }

        public Uri Uri { get; private set; }
        public string BuildNumber { get; private set; }
        public IBuildDefinition BuildDefinition { get; private set; }
        public BuildStatus Status { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }
        public string DropLocation { get; set; }
        public bool KeepForever { get; set; }
        public BuildReason Reason { get; set; }
        public string SourceGetVersion { get; set; }
        public BuildInformation Information { get; private set; }

        public void Stop()
        {
            // This stub sets Stopped at once, whatever the status was; the real call sends a stop
            // request to the server, which stops the running build.
            Status = BuildStatus.Stopped;
        }
    }

    public class BuildInformation
    {
        public readonly List<IBuildInformationNode> Nodes = new List<IBuildInformationNode>();
    }

    public class BuildInformationNode : IBuildInformationNode
    {
        public BuildInformationNode()
        {
            Fields = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Fields { get; private set; }
    }

    public class QueuedBuild : IQueuedBuild
    {
        public QueuedBuild(IBuildDefinition definition)
        {
            BuildDefinition = definition;
            Status = QueueStatus.Queued;
            QueueTime = DateTime.Now;
        }

        public IBuildDefinition BuildDefinition { get; private set; }
        public QueueStatus Status { get; set; }
        public IBuildDetail Build { get; set; }
        public DateTime QueueTime { get; set; }
        public IBuildController BuildController { get; set; }

        public void Cancel()
        {
            Status = QueueStatus.Canceled;
        }
    }

    public class BuildController : IBuildController
    {
        public BuildController(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class BuildAgent : IBuildAgent
    {
        public BuildAgent(string name, IBuildController controller)
        {
            Name = name;
            Controller = controller;
        }

        public string Name { get; private set; }
        public IBuildController Controller { get; private set; }
        public Uri ReservedForBuild { get; set; }
    }

    class BuildDetailSpec : IBuildDetailSpec
    {
        public BuildDetailSpec()
        {
            Status = BuildStatus.All;
        }

        public string TeamProject;
        public IBuildDefinition Definition;
        public BuildStatus Status { get; set; }
        public string BuildNumber { get; set; }
    }

    class QueuedBuildSpec : IQueuedBuildSpec
    {
        public List<Uri> DefinitionUris;
        public string TeamProject;
    }

    class BuildAgentSpec : IBuildAgentSpec { }

    class QueryResult : IBuildQueryResult, IQueuedBuildQueryResult, IBuildAgentQueryResult
    {
        public IBuildDetail[] Builds { get; set; }
        public IQueuedBuild[] QueuedBuilds { get; set; }
        public IBuildAgent[] Agents { get; set; }
    }
}
