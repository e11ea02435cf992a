// Stand-in for Team Foundation Server's client API (Microsoft.TeamFoundation.Client, .Server,
// .Framework.Client and .VersionControl.Client), which is not served as a package: one in-memory server
// per collection URL, with its team projects, build server, version control history and event
// subscriptions. Tests and the host fill it through the public constructors and lists. Only called members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>One collection of the server and the services that GetService hands out.</summary>
    public class TfsTeamProjectCollection
    {
        private readonly List<object> services;

        public TfsTeamProjectCollection(Uri uri)
        {
            Uri = uri;
            BuildServer = new BuildServer(this);
            VersionControlServer = new VersionControlServer(this);
            services = new List<object> { BuildServer, VersionControlServer, new CommonStructureService(this), new EventService(), new Registration() };
        }

        public Uri Uri { get; private set; }
        public readonly List<ProjectInfo> Projects = new List<ProjectInfo>();
        public BuildServer BuildServer { get; private set; }
        public VersionControlServer VersionControlServer { get; private set; }

        public object GetService(Type serviceType)
        {
            return services.FirstOrDefault(serviceType.IsInstanceOfType);
        }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }
    }

    public static class TfsTeamProjectCollectionFactory
    {
        private static readonly Dictionary<Uri, TfsTeamProjectCollection> collections = new Dictionary<Uri, TfsTeamProjectCollection>();

        /// <summary>The same URL always gives the same collection.</summary>
        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri uri)
        {
            lock (collections)
            {
                TfsTeamProjectCollection collection;
                if (!collections.TryGetValue(uri, out collection))
                {
                    collection = new TfsTeamProjectCollection(uri);
                    collections.Add(uri, collection);
                }
                return collection;
            }
        }
    }
}

namespace Microsoft.TeamFoundation.Server
{
    public class ProjectInfo
    {
        public ProjectInfo(string name)
        {
            Name = name;
            // This stub builds the project URI from the escaped name, whereas the server gives
            // each team project a URI ending in a GUID.
            Uri = "vstfs:///Classification/TeamProject/" + System.Uri.EscapeDataString(name);
        }

        public string Name { get; private set; }
        public string Uri { get; private set; }
    }

    public interface ICommonStructureService
    {
        ProjectInfo[] ListAllProjects();
    }

    class CommonStructureService : ICommonStructureService
    {
        private readonly Microsoft.TeamFoundation.Client.TfsTeamProjectCollection collection;

        public CommonStructureService(Microsoft.TeamFoundation.Client.TfsTeamProjectCollection collection)
        {
            this.collection = collection;
        }

        public ProjectInfo[] ListAllProjects()
        {
            return collection.Projects.ToArray();
        }
    }

    public class RegistrationEntry { }

    public interface IRegistration
    {
        RegistrationEntry[] GetRegistrationEntries(string toolId);
    }

    /// <summary>No tool registers itself with the stand-in server.</summary>
    class Registration : IRegistration
    {
        public RegistrationEntry[] GetRegistrationEntries(string toolId)
        {
            return new RegistrationEntry[0];
        }
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public enum DeliveryType { EmailHtml, EmailPlaintext, Soap }

    public enum DeliverySchedule { Immediate, Daily, Weekly }

    public class DeliveryPreference
    {
        public DeliveryType Type { get; set; }
        public DeliverySchedule Schedule { get; set; }
        public string Address { get; set; }
    }

    public class Subscription
    {
        public int ID { get; set; }
        public string EventType { get; set; }
        public string ConditionString { get; set; }
        public DeliveryPreference DeliveryPreference { get; set; }
    }

    public interface IEventService
    {
        int SubscribeEvent(string eventType, string filterExpression, DeliveryPreference preference, string classification);
        Subscription[] GetAllEventSubscriptions();
    }

    /// <summary>Keeps the subscriptions; the stand-in server raises no events.</summary>
    class EventService : IEventService
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public int SubscribeEvent(string eventType, string filterExpression, DeliveryPreference preference, string classification)
        {
            Subscription subscription = new Subscription { ID = subscriptions.Count + 1, EventType = eventType, ConditionString = filterExpression, DeliveryPreference = preference };
            subscriptions.Add(subscription);
            return subscription.ID;
        }

        public Subscription[] GetAllEventSubscriptions()
        {
            return subscriptions.ToArray();
        }
    }
}

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType { None, OneLevel, Full }

    public abstract class VersionSpec
    {
        public static readonly VersionSpec Latest = new LatestVersionSpec();
    }

    public sealed class LatestVersionSpec : VersionSpec { }

    public class TeamProject
    {
        public TeamProject(ProjectInfo project)
        {
            Name = project.Name;
            ArtifactUri = new Uri(project.Uri);
        }

        public string Name { get; private set; }
        public Uri ArtifactUri { get; private set; }
    }

    /// <summary>A changeset and the server items it changed.</summary>
    public class Changeset
    {
        public Changeset(int changesetId, params string[] serverItems)
        {
            ChangesetId = changesetId;
            CreationDate = DateTime.Now;
            ServerItems = serverItems.ToList();
        }

        public int ChangesetId { get; private set; }
        public DateTime CreationDate { get; set; }
        public List<string> ServerItems { get; private set; }
    }

    public class VersionControlServer
    {
        private readonly Microsoft.TeamFoundation.Client.TfsTeamProjectCollection collection;

        public VersionControlServer(Microsoft.TeamFoundation.Client.TfsTeamProjectCollection collection)
        {
            this.collection = collection;
        }

        public readonly List<Changeset> Changesets = new List<Changeset>();

        /// <summary>Throws for an unknown project, as the server does.</summary>
        public TeamProject GetTeamProject(string teamProjectName)
        {
            TeamProject project = TryGetTeamProject(teamProjectName);
            if (project == null)
                throw new InvalidOperationException("The team project " + teamProjectName + " does not exist.");
            return project;
        }

        public TeamProject TryGetTeamProject(string teamProjectName)
        {
            ProjectInfo project = collection.Projects.FirstOrDefault(p => p.Name == teamProjectName);
            return project == null ? null : new TeamProject(project);
        }

        /// <summary>
        /// The changesets that changed an item at or under the path, newest first, at most maxCount;
        /// the stand-in keeps only the latest version, so the other arguments change nothing.
        /// </summary>
        public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user,
            VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode)
        {
            string folder = path.TrimEnd('/') + "/";
            return Changesets.Where(c => c.ServerItems.Any(i => string.Equals(i, path, StringComparison.OrdinalIgnoreCase)
                                                            || i.StartsWith(folder, StringComparison.OrdinalIgnoreCase)))
                             .OrderByDescending(c => c.ChangesetId).Take(maxCount).ToList();
        }
    }
}
