/*
 * Keeps an observable list of build definition rows for every team project in a Team Foundation
 * Server project collection, and refreshes those rows on a background worker. Setting the
 * collection URL connects to the server services, loads and sorts the definitions, fills the list
 * and hooks up the worker. AsyncRefresh first reloads the queued builds and agents that all rows
 * share, then marks the given rows dirty and pushes them onto a concurrent stack. The worker pops
 * and refreshes rows until the stack is empty, and its completion handler starts it again if rows
 * arrived too late for that pass. CancelRefresh empties the stack so that waiting rows are
 * skipped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using System.Web.Hosting;
using System.Web.Services;
using System.Xml.Serialization;
using System.ComponentModel;

namespace GarvaRo.TFSBuildInspectionModel
{
    public class BuildDefinitionCollection : SafeObservableCollection<BuildDefinitionRow>, ITFSEventHandlerService, IDisposable
    {
        #region fields

        private Uri _TeamProjectCollectionUrl;

        public IBuildServer BuildServer { get; private set; }

        public TfsTeamProjectCollection TeamProjectCollection { get; private set; }

        public VersionControlServer VersionControlServer { get; private set; }

        public IEventService eventEndpoint { get; private set; }

        public IRegistration RegistrationService { get; private set; }

        /// <summary>
        /// Holds the queued builds from the last updateAllBuildInQueue call. It is replaced as a
        /// whole on each call, before every row's RefreshQueue runs.
        /// </summary>
        public IQueuedBuild[] AllBuildInQueue; 

        public Uri TeamProjectCollectionUrl
        {
            get { return _TeamProjectCollectionUrl; }
            set
            {
                // Drops rows still waiting on the dirty stack, so a worker pass does not go on
                // popping rows of the previous collection after the list is cleared.
                CancelRefresh();
                Items.Clear();
                _TeamProjectCollectionUrl = value;
                TeamProjectCollection = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(_TeamProjectCollectionUrl);
                VersionControlServer = (VersionControlServer)TeamProjectCollection.GetService(typeof(VersionControlServer));
                BuildServer = (IBuildServer)TeamProjectCollection.GetService(typeof(IBuildServer));
                eventEndpoint = (IEventService)TeamProjectCollection.GetService(typeof(IEventService));
                RegistrationService = (IRegistration)TeamProjectCollection.GetService(typeof(IRegistration));
                RegistrationEntry[] regs = RegistrationService.GetRegistrationEntries(String.Empty);
                ICommonStructureService css = TeamProjectCollection.GetService<ICommonStructureService>();
                ProjectInfo[] allProjects = css.ListAllProjects();
                // Each project's definitions become rows, and the rows are sorted by Extension
                // descending, then Line, then Name. For example, rows with Extensions "b", "a" and
                // "b" come out as both "b" rows, ordered by Line and then Name, followed by the
                // "a" row.
                AllBuildDefinitions = allProjects.SelectMany(p => BuildServer.QueryBuildDefinitions(p.Name, QueryOptions.Definitions).Select(b => new BuildDefinitionRow(b, this)),
                                                             (p, b) => new { p, b }).OrderByDescending(a => a.b.Extension).ThenBy(a => a.b.Line).ThenBy(a => a.b.Name).Select(a => a.b).ToList();
                // Rows go straight into Items, and the Reset raised next tells listeners to reload
                // the whole list once.
                foreach (BuildDefinitionRow definition in AllBuildDefinitions) Items.Add(definition);
                OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                // The worker's handlers are attached only here, so no background refresh can run
                // before a URL has been set.
                bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            }
        }

        /// <summary>
        /// On V3 servers this holds the build agents. Otherwise it holds the controller of each
        /// queued build, one entry per queued build, so the same controller can appear more than
        /// once.
        /// </summary>
        public object[] Agents { get; private set; }

        [System.Web.Services.Protocols.SoapDocumentMethod(Action = "http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Notification/03/Notify",
            RequestNamespace = "http://schemas.microsoft.com/TeamFoundation/2005/06/Services/Notification/03")]
        public void Notify(string eventXml, string tfsIdentityXml)
        {
        }

        private void TFSEventSubscribe()
        {
            DeliveryPreference preference = new DeliveryPreference();
            preference.Type = DeliveryType.Soap;
            preference.Schedule = DeliverySchedule.Immediate;
            preference.Address = "http://" + System.Environment.MachineName + ":8085/BuildMonitorServices.asmx";

            tfsEventSubscriptionID = eventEndpoint.SubscribeEvent("BuildCompletionEvent2", @"""RequestedFor"" = 'domainName\GarvaRo'", preference, "General:BuildCompletionEvent2");
        }

        /// <summary>
        /// Besides running refresh passes, this worker is the lock that guards every decision to
        /// start it.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();
        public List<BuildDefinitionRow> AllBuildDefinitions = new List<BuildDefinitionRow>();
        int tfsEventSubscriptionID = 0;
        /// <summary>
        /// Rows wait here for the worker. The order they are pushed in decides the order they are
        /// refreshed.
        /// </summary>
        ConcurrentStack<BuildDefinitionRow> DirtyList = new ConcurrentStack<BuildDefinitionRow>();

        #endregion fields

        #region constructors

        public BuildDefinitionCollection()
        {

        }

        #endregion constructors

        public BuildDefinitionCollection(string teamProjectCollectionUrl)
        {
            // Goes through the property setter, so connecting and loading happen at construction.
            // A malformed URL string makes the Uri constructor throw.
            TeamProjectCollectionUrl= new Uri(teamProjectCollectionUrl);
        }

        private void publishWebService()
        {

            WebServiceHost = new ServiceHost(typeof(BuildDefinitionCollection),
                                                        new Uri("http://localhost:8085/BuildMonitorServices.asmx"));
            WebServiceHost.AddDefaultEndpoints();
            ServiceMetadataBehavior newBehaviour = new ServiceMetadataBehavior();
            newBehaviour.HttpGetEnabled = true;
            newBehaviour.MetadataExporter.PolicyVersion = PolicyVersion.Policy15;
            WebServiceHost.Description.Behaviors.Add(newBehaviour);
            WebServiceHost.Open();
        }

        ServiceHost WebServiceHost;

        public void AsyncRefresh()
        {
            // Copies the current list, so rows added or removed afterwards do not change this
            // request.
            AsyncRefresh(Items.ToList());
        }

        public void Exclude(List<BuildDefinitionRow> rows)
        {
            // Only visible rows are excluded, and in Include only hidden rows are included, so
            // rows already in the target state get no call.
            foreach (BuildDefinitionRow item in rows.Where(r=>r.Visible)) item.Exclude();
        }

        public void Include(List<BuildDefinitionRow> rows)
        {
            foreach (BuildDefinitionRow item in rows.Where(r => !r.Visible)) item.Include();
        }

        public void CancelRefresh()
        {
            // Only rows still waiting are dropped; a row whose Refresh is already running
            // finishes.
            DirtyList.Clear();
        }

        public void AsyncRefresh(List<BuildDefinitionRow> DirtyRows)
        {
            // An empty request returns before the queue query, so it costs no server round trip.
            if (DirtyRows.Count == 0) return;
            // Queue data is reloaded on the caller's thread before any row is queued, so the rows
            // refreshed by this request see it.
            updateAllBuildInQueue();
            foreach (BuildDefinitionRow b in DirtyRows) b.IsDirty = true;
            List<BuildDefinitionRow> arr = new List<BuildDefinitionRow>(DirtyRows);
            // PushRange leaves the last array element on top. Reversing [A,B,C] to [C,B,A] puts A
            // on top, so the worker pops A, B, C in the caller's order.
            arr.Reverse();
            DirtyList.PushRange(arr.ToArray());
            // A running pass keeps popping until the stack is empty, so rows pushed now are meant
            // to be taken by that same pass; a pass that has already found the stack empty starts
            // another when it completes.
            lock (bw)
            {
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            }
        }

        void  bw_DoWork(object sender, DoWorkEventArgs e)
        {
            Refresh();
        }

        void  bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (bw)
            {
                // Restarts the worker when rows were pushed after the last pass found the stack
                // empty but while IsBusy was still true, which kept AsyncRefresh from starting a
                // pass.
                if (!DirtyList.IsEmpty && !bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            }
        }

        public void Refresh()
        {
            // Drains the stack one row at a time until TryPop fails. If it is called directly
            // rather than through the worker, the rows are refreshed on the caller's thread.
            BuildDefinitionRow definition;
            bool popped = DirtyList.TryPop(out definition);
            while (popped)
            {
                definition.Refresh();
                popped = DirtyList.TryPop(out definition);
            }
        }


        public void updateAllBuildInQueue()
        {
            // Serializes queue reloads so that two callers do not replace AllBuildInQueue and
            // Agents at the same time.
            lock (this)
            {
                if (Items.Count > 0)
                {
                    if (BuildServer.BuildServerVersion == BuildServerVersion.V3)
                    {
                        // On V3 servers a single query covers the definition URIs of all rows.
                        IQueuedBuildSpec spec = BuildServer.CreateBuildQueueSpec(Items.Select(r => r.BuildDefinitionUri));
                        AllBuildInQueue = BuildServer.QueryQueuedBuilds(spec).QueuedBuilds;
                        IBuildAgentSpec aSpec = BuildServer.CreateBuildAgentSpec();
                        Agents = BuildServer.QueryBuildAgents(aSpec).Agents;
                    }
                    else
                    {
                        ICommonStructureService css = TeamProjectCollection.GetService<ICommonStructureService>();
                        //Query all the projects
                        ProjectInfo[] allProjects = css.ListAllProjects();
                        // On other server versions each project is queried on its own, and the
                        // results are flattened into one array.
                        AllBuildInQueue = allProjects.SelectMany(p => BuildServer.QueryQueuedBuilds(BuildServer.CreateBuildQueueSpec(p.Name)).QueuedBuilds,(p,b)=>b).ToArray();
                        Agents = AllBuildInQueue.Select(b => b.BuildController).ToArray();
                    }
                    // Iterates over a copy of the list, so every row present at this moment gets
                    // RefreshQueue called with the new data.
                    Items.ToList().ForEach(r => r.RefreshQueue());
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The service host is closed only if one was opened; otherwise Dispose does nothing.
            if (WebServiceHost != null)
            {
                Subscription[] s = eventEndpoint.GetAllEventSubscriptions();
                Subscription[] s2 = eventEndpoint.GetAllEventSubscriptions();
                WebServiceHost.Close();
            }
        }

        #endregion
    }
}
