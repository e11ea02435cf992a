/*
 * Models one build definition as a grid row whose status columns are filled from the build and
 * version control servers reached through the parent BuildDefinitionCollection. Exclude and
 * Include switch every status column between Excluded and Refreshing. Refresh fills the
 * latest-build columns from the definition's latest and latest good builds, and RefreshQueue fills
 * CurrentBuildStatus from the collection's queue snapshot. Each derived value goes through
 * Determine, so a missing build or a failing server call becomes that column's Unknown instead of
 * an exception, and every status setter goes through Set, which raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace GarvaRo.TFSBuildInspectionModel
{
    /// <summary>
    /// One build definition of the collection with the statuses its grid row shows. Changes are
    /// notified, so the icons follow a refresh made on the background worker.
    /// </summary>
    public class BuildDefinitionRow : INotifyPropertyChanged
    {
        #region fields

        /// <summary>
        /// The wrapped definition; Name is copied from it once, while BuildDefinitionName,
        /// TeamProject and BuildDefinitionUri read it on every get.
        /// </summary>
        private readonly IBuildDefinition BuildDefinition;
        private bool _Visible;
        private BuildDefinitionStatus _Status;
        private ExtendedBuildRetention _LatestBuildRetention;
        private ExtendedBuildReason _LatestBuildReason;
        private ExtendedBuildStatus _LatestBuildStatus;
        private DateTime _LatestBuildFinishTime;
        private Uri _LatestBuildUri;
        private string _LatestBuildDropLocation;
        private UpdateStatus _LatestBuildIsUpdated;
        private UpdateStatus _LatestGoodBuildIsUpdated;
        private IntegrationStatus _LatestGoodBuildIsIntegrated;
        private ExtendedBuildStatus _CurrentBuildStatus;
        private IQueuedBuild _QueuedBuild;

        public event PropertyChangedEventHandler PropertyChanged;

        public BuildDefinitionCollection Parent { get; private set; }
        public string Name { get; private set; }
        public string Line { get; private set; }
        public string Extension { get; private set; }
        public string BuildDefinitionName { get { return BuildDefinition.Name; } }
        public string TeamProject { get { return BuildDefinition.TeamProject; } }
        public Uri BuildDefinitionUri { get { return BuildDefinition.Uri; } }
        /// <summary>
        /// Not set through Set, so changing it raises no PropertyChanged; Refresh clears it on
        /// every call, including the early return for an excluded row.
        /// </summary>
        public bool IsDirty { get; set; }

        public bool Visible { get { return _Visible; } private set { Set(ref _Visible, value); } }
        public BuildDefinitionStatus Status { get { return _Status; } private set { Set(ref _Status, value); } }
        public ExtendedBuildRetention LatestBuildRetention { get { return _LatestBuildRetention; } private set { Set(ref _LatestBuildRetention, value); } }
        public ExtendedBuildReason LatestBuildReason { get { return _LatestBuildReason; } private set { Set(ref _LatestBuildReason, value); } }
        public ExtendedBuildStatus LatestBuildStatus { get { return _LatestBuildStatus; } private set { Set(ref _LatestBuildStatus, value); } }
        public DateTime LatestBuildFinishTime { get { return _LatestBuildFinishTime; } private set { Set(ref _LatestBuildFinishTime, value); } }
        public Uri LatestBuildUri { get { return _LatestBuildUri; } private set { Set(ref _LatestBuildUri, value); } }
        public string LatestBuildDropLocation { get { return _LatestBuildDropLocation; } private set { Set(ref _LatestBuildDropLocation, value); } }
        public UpdateStatus LatestBuildIsUpdated { get { return _LatestBuildIsUpdated; } private set { Set(ref _LatestBuildIsUpdated, value); } }
        public UpdateStatus LatestGoodBuildIsUpdated { get { return _LatestGoodBuildIsUpdated; } private set { Set(ref _LatestGoodBuildIsUpdated, value); } }
        public IntegrationStatus LatestGoodBuildIsIntegrated { get { return _LatestGoodBuildIsIntegrated; } private set { Set(ref _LatestGoodBuildIsIntegrated, value); } }
        public ExtendedBuildStatus CurrentBuildStatus { get { return _CurrentBuildStatus; } private set { Set(ref _CurrentBuildStatus, value); } }
        public IQueuedBuild QueuedBuild { get { return _QueuedBuild; } private set { Set(ref _QueuedBuild, value); } }

        #endregion fields

        #region constructors

        /// <summary>
        /// Line is the name up to its first '.', Extension the text after its last '.'; a name
        /// without a '.' is its own Line and has an empty Extension. Every status starts as
        /// Refreshing until the first refresh.
        /// </summary>
        public BuildDefinitionRow(IBuildDefinition buildDefinition, BuildDefinitionCollection parent)
        {
            BuildDefinition = buildDefinition;
            Parent = parent;
            Name = buildDefinition.Name;
            // For "Main.Dev.CI", Line is "Main" and Extension is "CI"; for "Main", Line is "Main"
            // and Extension is empty.
            Line = Name.Split('.')[0];
            Extension = Name.Contains('.') ? Name.Substring(Name.LastIndexOf('.') + 1) : string.Empty;
            Include();
        }

        #endregion constructors

        public void Exclude()
        {
            Visible = false;
            SetAllStatuses(false);
        }

        /// <summary>
        /// Every status goes back to Refreshing and stays there until the next Refresh and
        /// RefreshQueue; data columns keep their old values meanwhile.
        /// </summary>
        public void Include()
        {
            Visible = true;
            SetAllStatuses(true);
        }

        /// <summary>
        /// Reads the latest and the latest good build of the definition. An excluded row is left
        /// alone; whatever the server can't tell, or a column without a build, is Unknown.
        /// </summary>
        public void Refresh()
        {
            if (!Visible)
            {
                IsDirty = false;
                return;
            }
            IBuildDetail latestBuild = null;
            IBuildDetail latestGoodBuild = null;
            // Kept apart from a null result, so a server failure shows as Unknown while a
            // definition that has never built shows as None.
            bool latestBuildFailed = false;
            try { latestBuild = BuildDefinition.GetLatestBuild(); }
            catch (Exception) { latestBuildFailed = true; }
            // A failure here is swallowed: latestGoodBuild stays null, and every column derived
            // from it becomes Unknown through Determine.
            try { latestGoodBuild = BuildDefinition.GetLatestGoodBuild(); }
            catch (Exception) { }

            // A deleted latest build is Deleted whatever its status; otherwise the BuildStatus
            // maps to the ExtendedBuildStatus of the same name.
            if (latestBuildFailed) LatestBuildStatus = ExtendedBuildStatus.Unknown;
            else if (latestBuild == null) LatestBuildStatus = ExtendedBuildStatus.None;
            else LatestBuildStatus = latestBuild.IsDeleted ? ExtendedBuildStatus.Deleted : ToExtendedBuildStatus(latestBuild.Status);
            LatestBuildFinishTime = latestBuild == null ? default(DateTime) : latestBuild.FinishTime;
            LatestBuildUri = latestBuild == null ? null : latestBuild.Uri;
            LatestBuildDropLocation = latestBuild == null ? null : latestBuild.DropLocation;
            LatestBuildRetention = Determine(latestBuild, b => b.KeepForever ? ExtendedBuildRetention.IsRetained : ExtendedBuildRetention.IsNotRetained, ExtendedBuildRetention.Unknown);
            // BatchedCI stays BatchedCI, Schedule and ScheduleForced both become Schedule, and any
            // other reason, such as Manual or IndividualCI, becomes None.
            LatestBuildReason = Determine(latestBuild, b => b.Reason == BuildReason.BatchedCI ? ExtendedBuildReason.BatchedCI
                                                          : b.Reason == BuildReason.Schedule || b.Reason == BuildReason.ScheduleForced ? ExtendedBuildReason.Schedule
                                                          : ExtendedBuildReason.None, ExtendedBuildReason.Unknown);
            LatestBuildIsUpdated = Determine(latestBuild, IsUpdated, UpdateStatus.Unknown);
            // Must be assigned before Status, because GetStatus reads the LatestGoodBuildIsUpdated
            // property; setting Status first would judge it by the previous refresh's value, or by
            // Refreshing right after Include.
            LatestGoodBuildIsUpdated = Determine(latestGoodBuild, IsUpdated, UpdateStatus.Unknown);
            LatestGoodBuildIsIntegrated = Determine(latestGoodBuild, IsIntegrated, IntegrationStatus.Unknown);
            // Status needs a latest build; the latest good build may be null and is passed on only
            // for the same-source check.
            Status = Determine(latestBuild, b => GetStatus(b, latestGoodBuild), BuildDefinitionStatus.Unknown);
            IsDirty = false;
        }

        /// <summary>
        /// Takes the first build in the collection's queue snapshot for this definition. An
        /// excluded row keeps Excluded.
        /// </summary>
        public void RefreshQueue()
        {
            // Assigned before the Visible check, so QueuedBuild stays current for an excluded row
            // while CurrentBuildStatus keeps Excluded. Uri's == compares by value, and with
            // several queued builds for one definition the first in the snapshot wins.
            QueuedBuild = Parent.AllBuildInQueue.FirstOrDefault(q => q.BuildDefinition.Uri == BuildDefinitionUri);
            if (!Visible) return;
            if (QueuedBuild == null)
            {
                CurrentBuildStatus = ExtendedBuildStatus.None;
                return;
            }
            switch (QueuedBuild.Status)
            {
                case QueueStatus.InProgress:
                    CurrentBuildStatus = ExtendedBuildStatus.InProgress;
                    break;
                case QueueStatus.Queued:
                case QueueStatus.Retry:
                case QueueStatus.Postponed:
                    CurrentBuildStatus = ExtendedBuildStatus.NotStarted;
                    break;
                case QueueStatus.Canceled:
                    CurrentBuildStatus = ExtendedBuildStatus.Stopped;
                    break;
                case QueueStatus.Completed:
                    CurrentBuildStatus = ToExtendedBuildStatus(QueuedBuild.Build.Status);
                    break;
                default:
                    CurrentBuildStatus = ExtendedBuildStatus.Unknown;
                    break;
            }
        }

        /// <summary>
        /// The checks run in this order. A succeeded latest build is Ok only when the latest good
        /// build is Updated; Outdated or Unknown give OkButQueue. A failed latest build at "C120"
        /// whose latest good build also got "C120" gives OkIfDelete; with the good build at "C118"
        /// it gives Failed. InProgress, NotStarted and None reach Unknown unless the same-source
        /// test matches first.
        /// </summary>
        private BuildDefinitionStatus GetStatus(IBuildDetail latestBuild, IBuildDetail latestGoodBuild)
        {
            if (latestBuild.Status == BuildStatus.Succeeded)
                return LatestGoodBuildIsUpdated == UpdateStatus.Updated ? BuildDefinitionStatus.Ok : BuildDefinitionStatus.OkButQueue;
            // The failed build can be deleted when a good build was made from the same sources.
            if (latestGoodBuild != null && latestGoodBuild.SourceGetVersion == latestBuild.SourceGetVersion)
                return BuildDefinitionStatus.OkIfDelete;
            if (latestBuild.Status == BuildStatus.Failed || latestBuild.Status == BuildStatus.PartiallySucceeded || latestBuild.Status == BuildStatus.Stopped)
                return BuildDefinitionStatus.Failed;
            return BuildDefinitionStatus.Unknown;
        }

        /// <summary>
        /// Outdated when a mapped folder of the definition's workspace has a changeset newer than the
        /// one the build got ("C" and its number).
        /// </summary>
        private UpdateStatus IsUpdated(IBuildDetail build)
        {
            // SourceGetVersion is read as "C" plus a changeset number, so "C1234" gives 1234; any
            // other form makes int.Parse throw, which Determine turns into Unknown.
            int builtChangeset = int.Parse(build.SourceGetVersion.Substring(1));
            // Only Map entries count; cloaked folders are skipped. With maxCount 1 each query
            // returns just the newest changeset under the folder: built at 100 with 105 newest
            // under a mapped folder gives Outdated. Any stops at the first outdated mapping, and a
            // workspace without Map entries is Updated.
            bool changedSince = BuildDefinition.Workspace.Mappings.Where(m => m.MappingType == WorkspaceMappingType.Map).Any(m =>
                Parent.VersionControlServer.QueryHistory(m.ServerItem, VersionSpec.Latest, 0, RecursionType.Full, null, null, null, 1, false, false)
                    .Cast<Changeset>().Any(c => c.ChangesetId > builtChangeset));
            return changedSince ? UpdateStatus.Outdated : UpdateStatus.Updated;
        }

        /// <summary>
        /// Integrated when every ancestor build named in BuildAncestorInfo is still the latest good
        /// build of its own definition.
        /// </summary>
        private IntegrationStatus IsIntegrated(IBuildDetail latestGoodBuild)
        {
            // "A_1, B_2" gives two build numbers; an empty list gives none, and All over none is
            // true, so the build counts as Integrated. A null BuildAncestorInfo throws and
            // Determine reports Unknown.
            string[] ancestors = latestGoodBuild.GetBuildCustomInfo().BuildAncestorInfo.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return ancestors.All(a => IsLatestGoodBuild(a.Trim())) ? IntegrationStatus.Integrated : IntegrationStatus.NotIntegrated;
        }

        private bool IsLatestGoodBuild(string buildNumber)
        {
            // The query is limited to this row's team project, so an ancestor built in another
            // project is not found and counts as not current.
            IBuildDetailSpec spec = Parent.BuildServer.CreateBuildDetailSpec(TeamProject);
            spec.BuildNumber = buildNumber;
            // When several builds share the number the first returned is used; none found gives
            // false.
            IBuildDetail ancestor = Parent.BuildServer.QueryBuilds(spec).Builds.FirstOrDefault();
            if (ancestor == null) return false;
            IBuildDetail latestGoodBuild = ancestor.BuildDefinition.GetLatestGoodBuild();
            return latestGoodBuild != null && latestGoodBuild.Uri == ancestor.Uri;
        }

        /// <summary>
        /// A null build returns unknown without calling compute; any exception thrown by compute,
        /// including a server error, also returns unknown.
        /// </summary>
        private static T Determine<T>(IBuildDetail build, Func<IBuildDetail, T> compute, T unknown)
        {
            if (build == null) return unknown;
            try { return compute(build); }
            catch (Exception) { return unknown; }
        }

        private static ExtendedBuildStatus ToExtendedBuildStatus(BuildStatus status)
        {
            // Maps by name, so ExtendedBuildStatus needs a member named like each reported
            // BuildStatus value; a name it lacks makes Enum.Parse throw ArgumentException.
            return (ExtendedBuildStatus)Enum.Parse(typeof(ExtendedBuildStatus), status.ToString());
        }

        /// <summary>
        /// Only the status columns are reset; finish time, Uri, drop location and QueuedBuild keep
        /// the values of the last refresh, also after Exclude.
        /// </summary>
        private void SetAllStatuses(bool refreshing)
        {
            Status = refreshing ? BuildDefinitionStatus.Refreshing : BuildDefinitionStatus.Excluded;
            LatestBuildRetention = refreshing ? ExtendedBuildRetention.Refreshing : ExtendedBuildRetention.Excluded;
            LatestBuildReason = refreshing ? ExtendedBuildReason.Refreshing : ExtendedBuildReason.Excluded;
            LatestBuildStatus = refreshing ? ExtendedBuildStatus.Refreshing : ExtendedBuildStatus.Excluded;
            LatestBuildIsUpdated = refreshing ? UpdateStatus.Refreshing : UpdateStatus.Excluded;
            LatestGoodBuildIsUpdated = refreshing ? UpdateStatus.Refreshing : UpdateStatus.Excluded;
            LatestGoodBuildIsIntegrated = refreshing ? IntegrationStatus.Refreshing : IntegrationStatus.Excluded;
            CurrentBuildStatus = refreshing ? ExtendedBuildStatus.Refreshing : ExtendedBuildStatus.Excluded;
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, also when the value is unchanged, so each
        /// Refresh notifies every column. CallerMemberName supplies the setter's property name, and
        /// the handler is copied first so an unsubscribe between the null check and the call cannot
        /// leave it null.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
