using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GarvaRo.TFSBuildInspectionModel;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Xunit;

namespace GarvaRo.BuildInspector.Tests
{
    public class BuildDefinitionCollectionTests
    {
        [Fact]
        public void Setting_the_url_loads_every_projects_definitions_sorted_and_refreshing()
        {
            var collection = StandInServer.NewCollection("Web", "Tools");
            collection.AddDefinition("Web", "Web.CI");
            collection.AddDefinition("Web", "Api.Service.Nightly");
            collection.AddDefinition("Tools", "Installer");
            collection.AddDefinition("Tools", "Api.CI");
            // Other is not among the collection's projects, so Hidden.CI must not become a row.
            collection.AddDefinition("Other", "Hidden.CI");

            BuildDefinitionCollection bdc = StandInServer.Open(collection);

            // Names split at the dots: Line is the first part and Extension the last. So
            // Api.Service.Nightly gives Api and Nightly, and Installer, which has no dot, gives
            // Installer and an empty Extension. The expected order is Nightly first, then the two
            // CI rows with Api before Web, then the empty extension.
            Assert.Equal(new[] { "Api.Service.Nightly", "Api.CI", "Web.CI", "Installer" }, bdc.Select(r => r.Name));
            Assert.Equal(new[] { "Api", "Api", "Web", "Installer" }, bdc.Select(r => r.Line));
            Assert.Equal(new[] { "Nightly", "CI", "CI", "" }, bdc.Select(r => r.Extension));
            Assert.Equal(bdc, bdc.AllBuildDefinitions);
            // Until an AsyncRefresh has run, every status of every row reads Refreshing.
            Assert.All(bdc, r =>
            {
                Assert.True(r.Visible);
                Assert.Equal(BuildDefinitionStatus.Refreshing, r.Status);
                Assert.Equal(ExtendedBuildStatus.Refreshing, r.LatestBuildStatus);
                Assert.Equal(UpdateStatus.Refreshing, r.LatestGoodBuildIsUpdated);
            });
        }

        [Fact]
        public void AsyncRefresh_computes_each_rows_statuses_from_builds_and_changesets()
        {
            var collection = StandInServer.NewCollection("P");
            BuildDefinition upToDate = collection.AddDefinition("P", "UpToDate.CI");
            BuildDetail retained = upToDate.AddBuild("UpToDate_1", BuildStatus.Succeeded, 10, 30);
            // KeepForever is what makes the row report IsRetained. Broken_2 is left without it and
            // reports IsNotRetained.
            retained.KeepForever = true;
            retained.Reason = BuildReason.BatchedCI;
            retained.DropLocation = @"\\drops\UpToDate_1";
            BuildDefinition broken = collection.AddDefinition("P", "Broken.CI");
            broken.AddBuild("Broken_1", BuildStatus.Succeeded, 20, 30);
            // The row reads Broken_2 as its latest build, so its latest status is Failed. The
            // earlier success of Broken_1 gives the row OkIfDelete. The ScheduleForced reason is
            // reported as Schedule.
            broken.AddBuild("Broken_2", BuildStatus.Failed, 20, 10).Reason = BuildReason.ScheduleForced;
            BuildDefinition stale = collection.AddDefinition("P", "Stale.CI");
            // Stale_1's third argument is 5, below changeset 30, which touches $/P/Stale.CI.
            // UpToDate_1's 10 equals the changeset under its own path. The two rows are expected
            // Outdated and Updated.
            stale.AddBuild("Stale_1", BuildStatus.Succeeded, 5, 30);
            // Never.CI has no builds, so its row's statuses stay Unknown or None.
            BuildDefinition neverBuilt = collection.AddDefinition("P", "Never.CI");
            collection.VersionControlServer.Changesets.Add(new Changeset(10, "$/P/UpToDate.CI/a.cs"));
            collection.VersionControlServer.Changesets.Add(new Changeset(20, "$/P/Broken.CI/b.cs"));
            // Changeset 30 also touches a path outside every definition's folder.
            collection.VersionControlServer.Changesets.Add(new Changeset(30, "$/P/Stale.CI/c.cs", "$/P/Elsewhere/d.cs"));
            BuildDefinitionCollection bdc = StandInServer.Open(collection);
            BuildDefinitionRow[] rows = bdc.ToArray();

            bdc.AsyncRefresh();
            StandInServer.WaitForRefresh(rows);

            BuildDefinitionRow ok = rows.Single(r => r.Name == "UpToDate.CI");
            Assert.Equal(BuildDefinitionStatus.Ok, ok.Status);
            Assert.Equal(ExtendedBuildStatus.Succeeded, ok.LatestBuildStatus);
            Assert.Equal(ExtendedBuildRetention.IsRetained, ok.LatestBuildRetention);
            Assert.Equal(ExtendedBuildReason.BatchedCI, ok.LatestBuildReason);
            Assert.Equal(UpdateStatus.Updated, ok.LatestBuildIsUpdated);
            Assert.Equal(IntegrationStatus.Integrated, ok.LatestGoodBuildIsIntegrated);
            Assert.Equal(retained.Uri, ok.LatestBuildUri);
            Assert.Equal(retained.DropLocation, ok.LatestBuildDropLocation);

            BuildDefinitionRow failed = rows.Single(r => r.Name == "Broken.CI");
            Assert.Equal(BuildDefinitionStatus.OkIfDelete, failed.Status);
            Assert.Equal(ExtendedBuildStatus.Failed, failed.LatestBuildStatus);
            Assert.Equal(ExtendedBuildRetention.IsNotRetained, failed.LatestBuildRetention);
            Assert.Equal(ExtendedBuildReason.Schedule, failed.LatestBuildReason);
            Assert.Equal(UpdateStatus.Updated, failed.LatestGoodBuildIsUpdated);

            BuildDefinitionRow outdated = rows.Single(r => r.Name == "Stale.CI");
            Assert.Equal(BuildDefinitionStatus.OkButQueue, outdated.Status);
            Assert.Equal(UpdateStatus.Outdated, outdated.LatestBuildIsUpdated);
            Assert.Equal(ExtendedBuildReason.None, outdated.LatestBuildReason);

            BuildDefinitionRow none = rows.Single(r => r.Name == "Never.CI");
            Assert.Equal(ExtendedBuildStatus.None, none.LatestBuildStatus);
            Assert.Equal(BuildDefinitionStatus.Unknown, none.Status);
            Assert.Equal(ExtendedBuildRetention.Unknown, none.LatestBuildRetention);
            Assert.Equal(UpdateStatus.Unknown, none.LatestGoodBuildIsUpdated);
            Assert.Equal(IntegrationStatus.Unknown, none.LatestGoodBuildIsIntegrated);
        }

        [Fact]
        public void Status_rules_for_failed_partial_and_unreadable_builds()
        {
            var collection = StandInServer.NewCollection("P");
            collection.AddDefinition("P", "Failed.CI").AddBuild("F_1", BuildStatus.Failed, 3, 10);
            BuildDefinition partial = collection.AddDefinition("P", "Partial.CI");
            partial.AddBuild("P_1", BuildStatus.Succeeded, 1, 30);
            partial.AddBuild("P_2", BuildStatus.PartiallySucceeded, 2, 10);
            collection.AddDefinition("P", "Running.CI").AddBuild("R_1", BuildStatus.InProgress, 4, 10);
            BuildDetail labelled = collection.AddDefinition("P", "Label.CI").AddBuild("L_1", BuildStatus.Succeeded, 5, 10);
            // The get version is a label spec, the L form of a version spec, rather than a
            // changeset. So whether the build is current cannot be told: LatestBuildIsUpdated is
            // Unknown while the status is OkButQueue.
            labelled.SourceGetVersion = "LRelease@$/P";
            BuildDefinition deleted = collection.AddDefinition("P", "Deleted.CI");
            BuildDetail gone = deleted.AddBuild("D_1", BuildStatus.Failed, 6, 10);
            gone.IsDeleted = true;
            // LastBuildUri names a build that is marked deleted, and the row reports Deleted for
            // it.
            deleted.LastBuildUri = gone.Uri;
            BuildDefinitionCollection bdc = StandInServer.Open(collection);

            bdc.AsyncRefresh();
            StandInServer.WaitForRefresh(bdc.ToArray());

            Dictionary<string, BuildDefinitionRow> rows = bdc.ToDictionary(r => r.Name);
            // Partial.CI's latest build only partly succeeded after a full success, and its status
            // is still Failed. The in-progress build of Running.CI leaves its status Unknown.
            Assert.Equal(BuildDefinitionStatus.Failed, rows["Failed.CI"].Status);
            Assert.Equal(BuildDefinitionStatus.Failed, rows["Partial.CI"].Status);
            Assert.Equal(ExtendedBuildStatus.PartiallySucceeded, rows["Partial.CI"].LatestBuildStatus);
            Assert.Equal(BuildDefinitionStatus.Unknown, rows["Running.CI"].Status);
            Assert.Equal(ExtendedBuildStatus.InProgress, rows["Running.CI"].LatestBuildStatus);
            Assert.Equal(UpdateStatus.Unknown, rows["Label.CI"].LatestBuildIsUpdated);
            Assert.Equal(BuildDefinitionStatus.OkButQueue, rows["Label.CI"].Status);
            Assert.Equal(ExtendedBuildStatus.Deleted, rows["Deleted.CI"].LatestBuildStatus);
        }

        [Fact]
        public void Integration_follows_whether_each_ancestor_is_still_its_definitions_latest_good_build()
        {
            var collection = StandInServer.NewCollection("P");
            BuildDefinition library = collection.AddDefinition("P", "Library.CI");
            library.AddBuild("Library_1", BuildStatus.Succeeded, 1, 30);
            // Library_2 is expected to be Library.CI's latest good build, and Library_1 is not.
            library.AddBuild("Library_2", BuildStatus.Succeeded, 2, 20);
            BuildDefinition current = collection.AddDefinition("P", "Current.CI");
            // The BuildAncestorInfo node lists ancestor build names after the colon, separated by
            // commas.
            current.AddBuild("Current_1", BuildStatus.Succeeded, 2, 10).AddInformationNode("BuildAncestorInfo", "BuildAncestorInfo:Library_2");
            BuildDefinition behind = collection.AddDefinition("P", "Behind.CI");
            // Behind lists Library_1, which is no longer its definition's latest good build, so
            // the row is NotIntegrated.
            behind.AddBuild("Behind_1", BuildStatus.Succeeded, 2, 10).AddInformationNode("BuildAncestorInfo", "BuildAncestorInfo:Library_2, Library_1");
            BuildDefinition missing = collection.AddDefinition("P", "Missing.CI");
            // Elsewhere_9 matches no build in the collection, which also gives NotIntegrated.
            missing.AddBuild("Missing_1", BuildStatus.Succeeded, 2, 10).AddInformationNode("BuildAncestorInfo", "BuildAncestorInfo:Elsewhere_9");
            BuildDefinitionCollection bdc = StandInServer.Open(collection);

            bdc.AsyncRefresh();
            StandInServer.WaitForRefresh(bdc.ToArray());

            Dictionary<string, BuildDefinitionRow> rows = bdc.ToDictionary(r => r.Name);
            Assert.Equal(IntegrationStatus.Integrated, rows["Current.CI"].LatestGoodBuildIsIntegrated);
            Assert.Equal(IntegrationStatus.NotIntegrated, rows["Behind.CI"].LatestGoodBuildIsIntegrated);
            Assert.Equal(IntegrationStatus.NotIntegrated, rows["Missing.CI"].LatestGoodBuildIsIntegrated);
        }

        /// <summary>A busy UI thread: what is posted to it waits until the test runs it.</summary>
        class BusyContext : SynchronizationContext
        {
            /// <summary>
            /// Post only queues the callback, so nothing posted runs until the test calls it. Post
            /// may come from another thread than the test's, so every use of Posted is locked.
            /// </summary>
            public readonly List<Action> Posted = new List<Action>();
            public override void Post(SendOrPostCallback d, object state) { lock (Posted) Posted.Add(() => d(state)); }
        }

        [Fact]
        public void Refresh_of_selected_rows_touches_only_those_rows()
        {
            var collection = StandInServer.NewCollection("P");
            collection.AddDefinition("P", "A.CI").AddBuild("A_1", BuildStatus.Failed, 1, 10);
            collection.AddDefinition("P", "B.CI").AddBuild("B_1", BuildStatus.Failed, 1, 10);
            BuildDefinitionCollection bdc = StandInServer.Open(collection);
            BuildDefinitionRow a = bdc.Single(r => r.Name == "A.CI");
            BuildDefinitionRow b = bdc.Single(r => r.Name == "B.CI");
            BusyContext ui = new BusyContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            // AsyncRefresh starts with BusyContext as the current context, so whatever it posts
            // back waits in Posted.
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                bdc.AsyncRefresh(new List<BuildDefinitionRow> { a });
                // Only a is requested, so b keeps its Refreshing statuses.
                StandInServer.WaitForRefresh(a);

                Assert.Equal(BuildDefinitionStatus.Failed, a.Status);
                Assert.Equal(BuildDefinitionStatus.Refreshing, b.Status);
                Assert.Equal(ExtendedBuildStatus.Refreshing, b.LatestBuildStatus);

                // The pass has found the stack empty, and its completion waits on the UI thread.
                Assert.True(SpinWait.SpinUntil(() => { lock (ui.Posted) return ui.Posted.Count == 1; }, 10000));
                // b is requested after the first pass has emptied its stack but before that pass's
                // completion has run on the UI context. The final assertion requires that b still
                // gets refreshed.
                bdc.AsyncRefresh(new List<BuildDefinitionRow> { b });
                // Runs the first pass's posted completion.
                ui.Posted[0]();
                StandInServer.WaitForRefresh(b);
            }
            finally
            {
                // The previous context is restored so later code on this thread does not post into
                // BusyContext.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.Equal(BuildDefinitionStatus.Failed, b.Status);
        }

        /// <summary>
        /// InvokeRequired is always true and BeginInvoke only queues, like a WinForms control whose
        /// messages are handled later. The handler's target is this object.
        /// </summary>
        class WinFormsListener : ISynchronizeInvoke
        {
            public readonly List<Action> Queued = new List<Action>();
            public readonly List<NotifyCollectionChangedEventArgs> Received = new List<NotifyCollectionChangedEventArgs>();
            public bool InvokeRequired { get { return true; } }
            public IAsyncResult BeginInvoke(Delegate method, object[] args) { Queued.Add(() => method.DynamicInvoke(args)); return null; }
            public object EndInvoke(IAsyncResult result) { return null; }
            public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
            public void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { Received.Add(e); }
        }

        [Fact]
        public void A_queued_WinForms_style_listener_gets_Reset_as_later_changes_may_come_first()
        {
            SafeObservableCollection<string> items = new SafeObservableCollection<string>();
            WinFormsListener listener = new WinFormsListener();
            items.CollectionChanged += listener.OnCollectionChanged;

            items.Add("a");
            items.RemoveAt(0);
            // Both notifications run only after Add and RemoveAt have finished, when the list is
            // empty again. An Add event with its index would describe a state the list no longer
            // has, so both arrive as Reset.
            listener.Queued.ForEach(call => call());

            Assert.Equal(2, listener.Received.Count);
            Assert.All(listener.Received, e => Assert.Equal(NotifyCollectionChangedAction.Reset, e.Action));
        }

        [Fact]
        public void Exclude_then_Include_through_the_collection()
        {
            var collection = StandInServer.NewCollection("P");
            collection.AddDefinition("P", "A.CI").AddBuild("A_1", BuildStatus.Succeeded, 1, 10);
            BuildDefinitionCollection bdc = StandInServer.Open(collection);
            BuildDefinitionRow row = bdc.Single();

            // The row is excluded before the refresh, so the refresh marks it Excluded instead of
            // reading its build.
            bdc.Exclude(new List<BuildDefinitionRow> { row });
            bdc.AsyncRefresh();
            StandInServer.WaitForRefresh(row);

            Assert.False(row.Visible);
            Assert.Equal(BuildDefinitionStatus.Excluded, row.Status);
            Assert.Equal(ExtendedBuildStatus.Excluded, row.LatestBuildStatus);
            Assert.Equal(ExtendedBuildStatus.Excluded, row.CurrentBuildStatus);
            Assert.Equal(IntegrationStatus.Excluded, row.LatestGoodBuildIsIntegrated);

            // Include makes the row visible and sets its statuses back to Refreshing at once,
            // without a refresh.
            bdc.Include(new List<BuildDefinitionRow> { row });

            Assert.True(row.Visible);
            Assert.Equal(BuildDefinitionStatus.Refreshing, row.Status);
            Assert.Equal(ExtendedBuildReason.Refreshing, row.LatestBuildReason);

            bdc.AsyncRefresh(new List<BuildDefinitionRow> { row });
            StandInServer.WaitForRefresh(row);

            // A_1 succeeded, so the row reads Ok once refreshed.
            Assert.Equal(BuildDefinitionStatus.Ok, row.Status);
        }

        [Theory]
        [InlineData(BuildServerVersion.V3)]
        [InlineData(BuildServerVersion.V2)]
        public void updateAllBuildInQueue_sets_each_rows_queued_build_and_current_status(BuildServerVersion version)
        {
            var collection = StandInServer.NewCollection("P", "Q");
            // The theory runs once against a V3 build server and once against a V2 one.
            collection.BuildServer.BuildServerVersion = version;
            BuildController controller = new BuildController("Controller");
            BuildDefinition running = collection.AddDefinition("P", "Running.CI");
            BuildDefinition waiting = collection.AddDefinition("Q", "Waiting.CI");
            BuildDefinition done = collection.AddDefinition("P", "Done.CI");
            BuildDefinition canceled = collection.AddDefinition("Q", "Canceled.CI");
            BuildDefinition excluded = collection.AddDefinition("P", "Excluded.CI");
            collection.AddDefinition("P", "Idle.CI");
            // All five queued definitions share one controller. Idle.CI has no controller and no
            // queued build.
            foreach (BuildDefinition d in new[] { running, waiting, done, canceled, excluded }) d.BuildController = controller;
            IQueuedBuild inProgress = collection.BuildServer.QueueBuild(running);
            ((QueuedBuild)inProgress).Status = QueueStatus.InProgress;
            QueuedBuild completed = (QueuedBuild)collection.BuildServer.QueueBuild(done);
            completed.Status = QueueStatus.Completed;
            // The completed queue entry is expected to give its build's status,
            // PartiallySucceeded, as the row's current status.
            completed.Build = done.AddBuild("Done_1", BuildStatus.PartiallySucceeded, 1, 5);
            collection.BuildServer.QueueBuild(waiting);
            // The canceled entry is expected to show as Stopped.
            collection.BuildServer.QueueBuild(canceled).Cancel();
            // Excluded.CI's build is queued, but its row reports Excluded. The build still counts
            // among the five in AllBuildInQueue.
            collection.BuildServer.QueueBuild(excluded);
            BuildDefinitionCollection bdc = StandInServer.Open(collection);
            Dictionary<string, BuildDefinitionRow> rows = bdc.ToDictionary(r => r.Name);
            bdc.Exclude(new List<BuildDefinitionRow> { rows["Excluded.CI"] });

            // This is called directly, with no AsyncRefresh, and the rows are read as soon as it
            // returns.
            bdc.updateAllBuildInQueue();

            Assert.Same(inProgress, rows["Running.CI"].QueuedBuild);
            Assert.Equal(ExtendedBuildStatus.InProgress, rows["Running.CI"].CurrentBuildStatus);
            Assert.Equal(ExtendedBuildStatus.NotStarted, rows["Waiting.CI"].CurrentBuildStatus);
            Assert.Equal(ExtendedBuildStatus.PartiallySucceeded, rows["Done.CI"].CurrentBuildStatus);
            Assert.Equal(ExtendedBuildStatus.Stopped, rows["Canceled.CI"].CurrentBuildStatus);
            Assert.Equal(ExtendedBuildStatus.Excluded, rows["Excluded.CI"].CurrentBuildStatus);
            Assert.Null(rows["Idle.CI"].QueuedBuild);
            Assert.Equal(ExtendedBuildStatus.None, rows["Idle.CI"].CurrentBuildStatus);
            Assert.Equal(5, bdc.AllBuildInQueue.Length);
            // With a V2 server, Agents gets the shared controller once for each of the five queued
            // builds. With a V3 server it never gets it.
            Assert.Equal(version == BuildServerVersion.V3 ? 0 : 5, bdc.Agents.Count(a => a == controller));
        }
    }
}
