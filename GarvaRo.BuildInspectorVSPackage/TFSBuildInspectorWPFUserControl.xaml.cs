/*
 * Hosts a Visual Studio tool window control with two grids: one lists build definitions from a
 * Team Foundation Server project collection, the other lists build agents. The constructor loads a
 * version-matched adapter through MEF, binds both grids to grouped and sorted views, and follows
 * Team Explorer's active project collection through a dynamic event. When the collection changes,
 * its URL is handed to the definition list, the agent list and the adapter, and the definition
 * list reloads asynchronously. A 15-second timer refreshes the agents and then reloads the
 * definitions they report. Context-menu handlers act on the grid's rows, and tooltip handlers
 * build their text when the tooltip opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using GarvaRo.TFSBuildInspectionModel;

using Microsoft.TeamFoundation.Client;

using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Build.Client;

using System.Diagnostics;
using System.Collections.ObjectModel;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using GarvaRo.VisualStudio;

using System.IO;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using System.Windows.Media;
using System.Windows.Threading;
namespace GarvaRo.BuildInspectorVSPackage
{
    /// <summary>
    /// Interaction logic for TFSBuildInspectorWPFUserControl.xaml
    /// </summary>
    public partial class TFSBuildInspectorWPFUserControl : UserControl
    {
        #region MEF Fields
        /// <summary>
        /// Kept as a field so the adapters, which are lazily created by this container, can still
        /// be built after the constructor ends.
        /// </summary>
        CompositionContainer _container;
        /// <summary>
        /// Filled by ComposeParts with every adapter export found in the Adapters folder; each
        /// item's metadata carries the Visual Studio version it targets.
        /// </summary>
        [ImportMany]
        IEnumerable<Lazy<IVisualStudioAdapter, IVisualStudioAdapterData>> Adapters;
        #endregion

        #region Local Fields
        /// <summary>
        /// Null when no adapter matched or composition failed, so every action that uses it checks
        /// for null first.
        /// </summary>
        private IVisualStudioAdapter VisualStudioAdapter;
        /// <summary>
        /// Public so other windows, such as the definition selection dialog, can work on the same
        /// list the grid shows.
        /// </summary>
        public BuildDefinitionCollection BDC = null;
        /// <summary>
        /// Its Refresh returns the names of the build definitions that need reloading, which
        /// RefreshAgents passes on to BDC.
        /// </summary>
        private BuildAgentCollection BAC = null;
        public dynamic alaki;
        /// <summary>
        /// The tool window's selection tracking, set by the window once its frame exists.
        /// </summary>
        public ITrackSelection TrackSelection;
        #endregion

        #region Constructor

        /// <summary>
        /// Setup order matters: the adapter must be resolved before the project context handler
        /// runs, and both collections must exist before that handler sets their URLs.
        /// </summary>
        public TFSBuildInspectorWPFUserControl()
        {

            // Must run first, because dataGrid1 and dataGrid2 are created by the XAML and used
            // below.
            InitializeComponent();

            // In the designer there is no Visual Studio shell, so the code stops before any DTE,
            // MEF or timer work; the grids then stay unbound.
            if (DesignerProperties.GetIsInDesignMode(this)) { return; }
            
            //Get Visual Studio Version
            string version = ((EnvDTE.DTE)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.
                GetService(typeof(EnvDTE.DTE).GUID)).Version;

            // An aggregate catalog that combines multiple catalogs
            AggregateCatalog catalog = new AggregateCatalog();
            
            // Adds all the parts found in the Adapters folder beside this assembly
            string adapterFolder = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), "Adapters");
            // Only assemblies in the Adapters folder next to the package assembly are searched, so
            // adapters for several Visual Studio versions can sit side by side there.
            catalog.Catalogs.Add(new DirectoryCatalog(adapterFolder));

            // Create the CompositionContainer with the parts in the catalog
            _container = new CompositionContainer(catalog);
            // Composition and the adapter lookup are guarded so that a missing or broken adapter
            // only disables the adapter actions and does not stop the window from loading.
            try
            {
                // Fills the ImportMany Adapters field of this instance from the catalog.
                _container.ComposeParts(this);

                // The adapter is picked by matching its metadata Version to the host's DTE
                // version, so only an adapter built for the running Visual Studio is used. If none
                // matches, First throws, the catch below logs it, and VisualStudioAdapter stays
                // null, so every menu action that calls it does nothing.
                this.VisualStudioAdapter = this.Adapters.Where(c => c.Metadata.Version == version).
                    First().Value;
                
            }
            catch (Exception ex)
            {
                // All three lines go to the BuildInspector pane of the Output window, where the
                // user can see why the adapter actions do nothing.
                WriteLineToOutputWindow("Could not load Visual Studio Adapter.");
                WriteLineToOutputWindow(ex.Message);
                WriteLineToOutputWindow(ex.StackTrace);
            }

            // Create the BuildDefinitions Collection
            this.BDC = new BuildDefinitionCollection();
            // Create a ListCollectionView over the BuildDefinitions.
            ListCollectionView view = new ListCollectionView(this.BDC);
            // Apply a GroupDescription, so that objects are grouped, based on the criteria defined in the
            // GroupDescription. In this case, they are grouped by extension and line.
            view.GroupDescriptions.Add(new PropertyGroupDescription("Extension"));
            // Added after Extension, so the Line groups are nested inside each Extension group.
            view.GroupDescriptions.Add(new PropertyGroupDescription("Line"));
            // Apply a SortDescription, so that objects are sorted based on the criteria defined in the
            // SortDescription. In this case, they are sorted by extension, line and definition name.
            view.SortDescriptions.Add(new SortDescription("Extension", ListSortDirection.Ascending));
            // The sort keys repeat the group keys in the same order, so the groups themselves
            // appear in ascending order, and Name then orders the rows inside each innermost
            // group.
            view.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
            // For example, rows named "B" and "A" in the same Extension and Line group are shown
            // as "A", "B".
            view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            // Bind the DataGrid to the ListCollectionView.
            this.dataGrid1.ItemsSource = view;

            // Create the Build Agents Collection
            this.BAC = new BuildAgentCollection();
            // The agent grid follows the same pattern: one grouping level per controller.
            ListCollectionView viewAgent = new ListCollectionView(this.BAC);
            viewAgent.GroupDescriptions.Add(new PropertyGroupDescription("ControllerName"));
            // Sorting on ControllerName first keeps the controller groups in order, and AgentName
            // then orders the agents inside each group.
            viewAgent.SortDescriptions.Add(new SortDescription("ControllerName", ListSortDirection.Ascending));
            viewAgent.SortDescriptions.Add(new SortDescription("AgentName", ListSortDirection.Ascending));
            this.dataGrid2.ItemsSource = viewAgent;


            // Get the DTE

            EnvDTE.IVsExtensibility ext = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.IVsExtensibility)) as EnvDTE.IVsExtensibility;
            // The Team Foundation extension object is reached through the DTE and used as dynamic,
            // so none of its types are needed at compile time.
            EnvDTE.DTE dte = ext.GetGlobalsObject(null).DTE;
            dynamic tfsExt = dte.GetObject("Microsoft.VisualStudio.TeamFoundation.TeamFoundationServerExt");
            // If Team Explorer is already connected, the handler runs at once so the grids load
            // without waiting for the next context change.
            if (!string.IsNullOrEmpty(tfsExt.ActiveProjectContext.DomainUri))
            {
                // The handler reads everything from its sender, so passing tfsExt as the sender is
                // enough; the event args are never used.
                TfsExt_ProjectContextChanged(tfsExt, null);
            }
            // The explicit EventHandler cast gives the method group a delegate type, which a
            // dynamic event subscription cannot infer by itself.
            tfsExt.ProjectContextChanged += (EventHandler)this.TfsExt_ProjectContextChanged;

            // The timer is created by its field initializer, which runs before this constructor
            // body, so it is ready to be wired here.
            this.dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // A 15-second period, which sets how often agents, and the definitions they report,
            // are polled.
            this.dispatcherTimer.Interval = new TimeSpan(0,0,15);
            this.dispatcherTimer.Start();
        }


        #endregion


        #region Local variables
            /// <summary>
            /// The timer is a DispatcherTimer, so Tick runs on the UI thread and can touch the
            /// collections bound to the grids.
            /// </summary>
            private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        #endregion


        #region Event Handlers

        /// <summary>
        /// Called both by the constructor and by Team Explorer's ProjectContextChanged event, with
        /// the TFS extension object as the sender.
        /// </summary>
        void TfsExt_ProjectContextChanged(object sender, EventArgs e)
        {
            dynamic tfsExt = sender;
            // An empty DomainUri means no collection is connected, and the current lists are left
            // as they are.
            if (string.IsNullOrEmpty(tfsExt.ActiveProjectContext.DomainUri))
            {
                return;
            }
            Uri uri = new Uri(tfsExt.ActiveProjectContext.DomainUri);
            // The work is done only when the collection really changes, so repeated events for the
            // same server do not reload the grid.
            if (!uri.Equals(this.BDC.TeamProjectCollectionUrl))
            {
                this.BDC.TeamProjectCollectionUrl = uri;
                // The definition list is reloaded here, but the agents are not refreshed by this
                // handler; they are filled by RefreshAgents on the next timer tick or button
                // press.
                this.BDC.AsyncRefresh();
                this.BAC.TeamProjectCollectionUrl = uri;
                // The adapter's actions work on the same collection; without an adapter the
                // window still lists the builds.
                if (this.VisualStudioAdapter != null)
                {
                    this.VisualStudioAdapter.TeamProjectCollectionUrl = uri;
                }
            }
        }

        /// <summary>
        /// Calls the overload that takes no row list, unlike the row-specific refreshes used
        /// elsewhere in this class.
        /// </summary>
        private void RefreshAllButton_Click(object sender, RoutedEventArgs e)
        {
            this.BDC.AsyncRefresh();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs every 15 seconds on the UI thread.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.RefreshAgents();
        }

        private void findInTeamExplorerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // CurrentItem is the single row with focus, so this action and the other single-row
            // actions ignore any wider multi-row selection.
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            if (datarow != null && this.VisualStudioAdapter != null)
            {
                // The adapter finds the definition by its team project and definition name.
                this.VisualStudioAdapter.FindInTeamExplorer(datarow.TeamProject, datarow.BuildDefinitionName);
            }
        }

        private void openBuildExplorerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            if (datarow != null && this.VisualStudioAdapter != null)
            {
                // The adapter receives the same team project and definition name pair used for
                // finding the definition in Team Explorer.
                this.VisualStudioAdapter.OpenBuildExplorer(datarow.TeamProject, datarow.BuildDefinitionName);
            }
        }

        private void editBuildDefinitionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            if (datarow != null && this.VisualStudioAdapter != null)
            {
                // Editing and queueing identify the definition by its URI rather than by project
                // and name.
                this.VisualStudioAdapter.EditBuildDefinition(datarow.BuildDefinitionUri);
            }
        }

        private void queueNewBuildMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            if (datarow != null && this.VisualStudioAdapter != null)
            {
                // Queues a build for the focused row's definition through the adapter.
                this.VisualStudioAdapter.QueueNewBuild(datarow.BuildDefinitionUri);
            }
        }

        /// <summary>
        /// Needs no adapter: it uses only the shell's selection tracking and the DTE, so it works
        /// even when no adapter loaded.
        /// </summary>
        private void propertiesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            if (datarow != null)
            {
                // The Properties window shows the objects that the window's selection holds.
                SelectionContainer selection = new SelectionContainer();
                // Both the selectable and the selected sets hold just this row, so the Properties
                // window shows exactly one object.
                selection.SelectableObjects = selection.SelectedObjects = new object[] { datarow };
                // TrackSelection must already have been set by the hosting window before this menu
                // item is used.
                this.TrackSelection.OnSelectChange(selection);
                ((EnvDTE.DTE)ServiceProvider.GlobalProvider.GetService(typeof(EnvDTE.DTE).GUID)).ExecuteCommand("View.PropertiesWindow");
            }
        }

        /// <summary>
        /// Unlike the single-row actions, this one works on every selected row.
        /// </summary>
        private void RefreshMenuItem_Click(object sender, RoutedEventArgs e)
        {
            List<BuildDefinitionRow> refreshRequiredList = new List<BuildDefinitionRow>();
            // Each selected item is cast to BuildDefinitionRow, because the grid holds only rows
            // of that type.
            foreach (BuildDefinitionRow r in this.dataGrid1.SelectedItems)
            {
                refreshRequiredList.Add(r);
            }
            // Only the chosen rows are reloaded; the other rows keep their current values.
            this.BDC.AsyncRefresh(refreshRequiredList);
        }

        private void selectallMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Selects every row, so a following Refresh or Exclude applies to the whole grid.
            this.dataGrid1.SelectAll();
        }

        private void collapsAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Works on the visual tree, so only groups that have been rendered are affected.
            this.SetGroupsExpanded(this.dataGrid1, false);
        }

        private void expandAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.SetGroupsExpanded(this.dataGrid1, true);
        }

        /// <summary>
        /// Every group of the grid is an Expander (see the GroupStyle); a collapsed group keeps its
        /// inner groups in the visual tree, so they are reached too.
        /// </summary>
        private void SetGroupsExpanded(DependencyObject parent, bool isExpanded)
        {
            // A depth-first walk over the visual tree that starts at the grid.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                Expander expander = child as Expander;
                if (expander != null)
                {
                    expander.IsExpanded = isExpanded;
                }
                // The walk goes on into every child, including the Expanders, so nested Line
                // groups inside Extension groups are reached in the same call.
                this.SetGroupsExpanded(child, isExpanded);
            }
        }

        private void excludeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            List<BuildDefinitionRow> selectedItems = new List<BuildDefinitionRow>();
            foreach (BuildDefinitionRow datarow in this.dataGrid1.SelectedItems)
            {

                selectedItems.Add(datarow);
            }
            // The whole selection is passed in one call to the collection's Exclude method.
            this.BDC.Exclude(selectedItems);
        }

        private void openLatestBuildDetailMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            // The latest build detail opens whenever the row has a latest build.
            if (datarow != null && datarow.LatestBuildUri != null && this.VisualStudioAdapter != null)
            {
                this.VisualStudioAdapter.OpenBuildDetail(datarow.LatestBuildUri);
            }
        }

        private void openDropLocation_Click(object sender, RoutedEventArgs e)
        {
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            if (datarow != null && !string.IsNullOrEmpty(datarow.LatestBuildDropLocation))
            {
                Process p = new Process();
                // The drop location is passed to the shell as the file name, so a folder path
                // opens in the shell's file browser.
                p.StartInfo.FileName = datarow.LatestBuildDropLocation;
                p.Start();
            }
        }

        private void stopBuildMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            if (datarow != null)
            {
                // The first queued build for this definition is matched by definition URI;
                // FirstOrDefault gives null when the definition has nothing queued.
                IQueuedBuild q = this.BDC.AllBuildInQueue.Where(q2 => q2.BuildDefinition.Uri == datarow.BuildDefinitionUri).FirstOrDefault();
                if (q != null)
                {
                    // A build that is still waiting, or waiting to retry, is cancelled in the
                    // queue, while a running build is stopped; any other status leaves the build
                    // alone.
                    if (q.Status == QueueStatus.Retry || q.Status == QueueStatus.Queued)
                    {
                        q.Cancel();
                    }
                    else if (q.Status == QueueStatus.InProgress)
                    {
                        q.Build.Stop();
                    }
                }
            }
        }

        private void openCurrentBuildDetailMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BuildDefinitionRow datarow = this.dataGrid1.CurrentItem as BuildDefinitionRow;
            if (datarow != null)
            {
                IQueuedBuild q = this.BDC.AllBuildInQueue.Where(q2 => q2.BuildDefinition.Uri == datarow.BuildDefinitionUri).FirstOrDefault();
                // Only an in-progress entry is used, because its Build object carries the URI of
                // the running build to open.
                if (q != null && q.Status == QueueStatus.InProgress && this.VisualStudioAdapter != null)
                {
                    this.VisualStudioAdapter.OpenBuildDetail(q.Build.Uri);
                }
            }
        }

        private void ManageControllerButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.VisualStudioAdapter != null)
            {
                // Opens the adapter's controller manager when an adapter is loaded.
                this.VisualStudioAdapter.ShowControllerManager();
            }
        }

        private void RefreshAllAgentsButton_Click(object sender, RoutedEventArgs e)
        {
            // Does the same work as a timer tick, on demand.
            this.RefreshAgents();
        }

        /// <summary>
        /// First refreshes the agents, then reloads only the definitions that the agent refresh
        /// reports by name.
        /// </summary>
        private void RefreshAgents()
        {
            List<string> refreshRequiredBuildDefinitions = this.BAC.Refresh();
            // For example, if Refresh returns the names "Nightly" and "CI", only the rows with
            // those BuildDefinitionName values are reloaded; rows with any other name are skipped.
            this.BDC.AsyncRefresh(this.BDC.Where(r => refreshRequiredBuildDefinitions.Contains(r.BuildDefinitionName)).ToList());
        }

        /// <summary>
        /// The tooltip text is set each time the tooltip opens, so it always reflects the row's
        /// status at that moment rather than when the row was bound.
        /// </summary>
        private void StatusIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Image image = sender as Image;
            BuildDefinitionRow datarow = image.DataContext as BuildDefinitionRow;
            // Any status that is not listed in the switch clears the tooltip.
            switch (datarow.Status)
            {
                case BuildDefinitionStatus.Ok:
                    image.ToolTip = "Succeeded";
                    break;
                case BuildDefinitionStatus.OkButQueue:
                    // Corresponds to the OkButQueue state.
                    image.ToolTip = "Succeeded but needed to queue new build";
                    break;
                case BuildDefinitionStatus.OkIfDelete:
                    // Corresponds to the OkIfDelete state.
                    image.ToolTip = "Succeeded but another build of the same source codes is failed and could be deleted";
                    break;
                case BuildDefinitionStatus.Failed:
                    image.ToolTip = "Failed";
                    break;
                case BuildDefinitionStatus.Refreshing:
                    image.ToolTip = "loading...";
                    break;
                case BuildDefinitionStatus.Excluded:
                    image.ToolTip = "Excluded";
                    break;
                default:
                    image.ToolTip = null;
                    break;
            }
        }

        private void LatestBuildRetentionIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Image image = sender as Image;
            BuildDefinitionRow datarow = image.DataContext as BuildDefinitionRow;
            // Only retained builds, rows that are refreshing and excluded rows get a text; every
            // other retention value clears the tooltip.
            switch (datarow.LatestBuildRetention)
            {
                case ExtendedBuildRetention.IsRetained:
                    image.ToolTip = "Keep forever";
                    break;
                case ExtendedBuildRetention.Refreshing:
                    image.ToolTip = "loading...";
                    break;
                case ExtendedBuildRetention.Excluded:
                    image.ToolTip = "Excluded";
                    break;
                default:
                    image.ToolTip = null;
                    break;
            }
        }

        private void LatestBuildReasonIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Image image = sender as Image;
            BuildDefinitionRow datarow = image.DataContext as BuildDefinitionRow;
            // Only the batched CI and schedule build reasons are named; any other reason clears
            // the tooltip.
            switch (datarow.LatestBuildReason)
            {
                case ExtendedBuildReason.BatchedCI:
                    image.ToolTip = "BatchedCI";
                    break;
                case ExtendedBuildReason.Schedule:
                    image.ToolTip = "Schedule";
                    break;
                case ExtendedBuildReason.Refreshing:
                    image.ToolTip = "loading...";
                    break;
                case ExtendedBuildReason.Excluded:
                    image.ToolTip = "Excluded";
                    break;
                default:
                    image.ToolTip = null;
                    break;
            }
        }

        private void LatestBuildStatusIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Image image = sender as Image;
            BuildDefinitionRow datarow = image.DataContext as BuildDefinitionRow;
            // Finished states include the latest build's finish time in the text; waiting,
            // running, refreshing, deleted and excluded states show a plain label.
            switch (datarow.LatestBuildStatus)
            {
                case ExtendedBuildStatus.Deleted:
                    image.ToolTip = "the latest Build is Deleted";
                    break;

                case ExtendedBuildStatus.Failed:
                    // The finish time is appended using its default string form.
                    image.ToolTip = "Failed at " + datarow.LatestBuildFinishTime;
                    break;

                case ExtendedBuildStatus.InProgress:
                    image.ToolTip = "InProgress";
                    break;

                case ExtendedBuildStatus.NotStarted:
                    image.ToolTip = "NotStarted";
                    break;

                case ExtendedBuildStatus.PartiallySucceeded:
                    image.ToolTip = "PartiallySucceeded at " + datarow.LatestBuildFinishTime;
                    break;

                case ExtendedBuildStatus.Stopped:
                    image.ToolTip = "Stopped at " + datarow.LatestBuildFinishTime;
                    break;

                case ExtendedBuildStatus.Succeeded:
                    image.ToolTip = "Succeeded at " + datarow.LatestBuildFinishTime;
                    break;

                case ExtendedBuildStatus.Refreshing:
                    image.ToolTip = "loading...";
                    break;

                case ExtendedBuildStatus.Excluded:
                    image.ToolTip = "Excluded";
                    break;

                default:
                    image.ToolTip = null;
                    break;
            }
        }

        private void LatestBuildIsUpdatedIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Image image = sender as Image;
            BuildDefinitionRow datarow = image.DataContext as BuildDefinitionRow;
            // Only Updated, Outdated and Excluded produce a text; any other value clears the
            // tooltip.
            switch (datarow.LatestBuildIsUpdated)
            {
                case UpdateStatus.Updated:
                    image.ToolTip = "Latest Source is built";
                    break;
                case UpdateStatus.Outdated:
                    image.ToolTip = "Sources are changed after the latest build. It needs to queue another build.";
                    break;
                case UpdateStatus.Excluded:
                    image.ToolTip = "Excluded";
                    break;

                default:
                    image.ToolTip = null;
                    break;
            }
        }

        private void LatestGoodBuildIsUpdatedIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Image image = sender as Image;
            BuildDefinitionRow datarow = image.DataContext as BuildDefinitionRow;
            // Works like the latest-build check, but compares the sources with the latest
            // successful build.
            switch (datarow.LatestGoodBuildIsUpdated)
            {
                case UpdateStatus.Updated:
                    image.ToolTip = "Latest Source is built successfully";
                    break;
                case UpdateStatus.Outdated:
                    image.ToolTip = "Sources are changed after the latest Good build. It needs to queue another build.";
                    break;
                case UpdateStatus.Refreshing:
                    image.ToolTip = "loading...";
                    break;
                case UpdateStatus.Excluded:
                    image.ToolTip = "Excluded";
                    break;
                default:
                    image.ToolTip = null;
                    break;
            }
        }

        private void LatestGoodBuildIsIntegratedIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Image image = sender as Image;
            BuildDefinitionRow datarow = image.DataContext as BuildDefinitionRow;
            // Reports whether the latest good build is integrated with the other related builds.
            switch (datarow.LatestGoodBuildIsIntegrated)
            {
                case IntegrationStatus.Integrated:
                    image.ToolTip = "is integrated with other related builds";
                    break;
                case IntegrationStatus.NotIntegrated:
                    image.ToolTip = "is not integrated with other related builds";
                    break;
                case IntegrationStatus.Refreshing:
                    image.ToolTip = "loading...";
                    break;
                case IntegrationStatus.Excluded:
                    image.ToolTip = "Excluded";
                    break;
                default:
                    image.ToolTip = null;
                    break;
            }
        }

        private void CurrentBuildStatusIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Image image = sender as Image;
            BuildDefinitionRow datarow = image.DataContext as BuildDefinitionRow;
            // Describes the build currently in the queue, not the latest finished build.
            switch (datarow.CurrentBuildStatus)
            {
                case ExtendedBuildStatus.Deleted:
                    image.ToolTip = "Deleted";
                    break;
              
                case ExtendedBuildStatus.Failed:
                    image.ToolTip = "Failed";
                    break;
                
                case ExtendedBuildStatus.InProgress:
                    // For a running build, the start time comes from the queued entry's Build
                    // object.
                    image.ToolTip = "InProgress since "+datarow.QueuedBuild.Build.StartTime;
                    break;
                
                case ExtendedBuildStatus.NotStarted:
                    // For a build still waiting for an agent, the time comes from the queue entry
                    // itself.
                    image.ToolTip = "Waiting for agent since" + datarow.QueuedBuild.QueueTime;
                    break;
                
                case ExtendedBuildStatus.PartiallySucceeded:
                    image.ToolTip = "PartiallySucceeded";
                    break;
               
                case ExtendedBuildStatus.Stopped:
                    image.ToolTip = "Stopped";
                    break;

                case ExtendedBuildStatus.Succeeded:
                    image.ToolTip = "Succeeded";
                    break;

                case ExtendedBuildStatus.Refreshing:
                    image.ToolTip = "loading...";
                    break;

                case ExtendedBuildStatus.Excluded:
                    image.ToolTip = "Excluded";
                    break;

                default:
                    image.ToolTip = null;
                    break;
            }
        }

        private void includeButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the same BDC instance, so the choices made in it apply directly
            // to the list this grid shows.
            GarvaRo.BuildInspectorVSPackage.Inspector.BuildDefinitionSelectionWindow selectionWindow =
                new Inspector.BuildDefinitionSelectionWindow(this.BDC);
            // Shown modally: the handler waits until the dialog closes.
            selectionWindow.ShowDialog();


        }

        #endregion

        /// <summary>
        /// Writes to a pane titled BuildInspector, created under the General pane GUID, and brings
        /// that pane forward.
        /// </summary>
        private void WriteLineToOutputWindow(string msg)
        {
            Guid customGuid = Microsoft.VisualStudio.VSConstants.OutputWindowPaneGuid.GeneralPane_guid;
            string customTitle = "BuildInspector";
            ((IVsOutputWindow)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsOutputWindow))).CreatePane(ref customGuid, customTitle, 1, 0);
            IVsOutputWindowPane customPane;
            ((IVsOutputWindow)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsOutputWindow))).GetPane(ref customGuid, out customPane);
            // Activating the pane brings it to the front of the Output window, so the message is
            // visible at once.
            customPane.Activate();
            // The newline comes before the text, so each message starts on its own line after
            // whatever the pane already holds.
            customPane.OutputString("\n" + msg);
        }




       

    }
}
