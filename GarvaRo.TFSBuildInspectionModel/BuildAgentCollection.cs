using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;

namespace GarvaRo.TFSBuildInspectionModel
{
    /// <summary>
    /// The build agents of the collection, replaced as a whole by each Refresh.
    /// </summary>
    public class BuildAgentCollection : SafeObservableCollection<BuildAgentRow>
    {
        #region fields

        private Uri _TeamProjectCollectionUrl;

        public IBuildServer BuildServer { get; private set; }

        public Uri TeamProjectCollectionUrl
        {
            get { return _TeamProjectCollectionUrl; }
            set
            {
                _TeamProjectCollectionUrl = value;
                BuildServer = (IBuildServer)TfsTeamProjectCollectionFactory.GetTeamProjectCollection(_TeamProjectCollectionUrl).GetService(typeof(IBuildServer));
                Items.Clear();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        #endregion fields

        /// <summary>
        /// Reloads the agents and returns the names of the build definitions that an agent started
        /// or stopped running since the previous Refresh. Before a collection is set it returns an
        /// empty list, because the timer starts before Team Explorer has a project context.
        /// </summary>
        public List<string> Refresh()
        {
            if (BuildServer == null) return new List<string>();
            IBuildAgent[] agents = BuildServer.QueryBuildAgents(BuildServer.CreateBuildAgentSpec()).Agents;
            List<BuildAgentRow> rows = agents.Select(a => new BuildAgentRow(a, BuildServer)).ToList();
            var before = Items.Select(r => new { r.ControllerName, r.AgentName, r.BuildDefinitionName }).ToList();
            var after = rows.Select(r => new { r.ControllerName, r.AgentName, r.BuildDefinitionName }).ToList();
            List<string> changed = before.Except(after).Union(after.Except(before)).Select(a => a.BuildDefinitionName)
                                         .Where(n => n != null).Distinct().ToList();
            Items.Clear();
            foreach (BuildAgentRow row in rows) Items.Add(row);
            // Rows were replaced in the inner Items list, which raises no per-item events.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return changed;
        }
    }
}
