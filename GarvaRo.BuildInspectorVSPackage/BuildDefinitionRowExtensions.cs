/*
 * Finds the Team Explorer tree node for a build definition row, then either selects it or invokes
 * a named method on the node's parent hierarchy with the node as argument. On a row's first call
 * it refreshes Team Explorer, points it at the row's server and team project, and starts an
 * asynchronous refresh of the root node. It also searches the tree synchronously and caches any
 * node it finds. The refresh callback repeats the search under the team project node and performs
 * the requested action. On later calls the cached node is used directly.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fasterflect;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using GarvaRo.TFSBuildInspectionModel;
using Microsoft.VisualStudio.Shell;

namespace GarvaRo.BuildInspectorVSPackage
{
    public static class BuildDefinitionRowExtensions
    {
        /// <summary>
        /// Caches the tree node found for each row, so later calls skip the refresh and search;
        /// entries are never removed. The refresh callback writes to it from another thread.
        /// </summary>
        static ConcurrentDictionary<BuildDefinitionRow, BaseHierarchyNode> RowUIMap = new ConcurrentDictionary<BuildDefinitionRow, BaseHierarchyNode>();
 

        private static void RefreshCallBack(System.IAsyncResult ar)
        {
            // AsyncState is the list built in InvokeAction, holding the team project node, the row
            // and the method name in that order; the indexes here depend on that order.
            var row = (ar.AsyncState as List<object>)[1] as BuildDefinitionRow;
            var MethodName = (ar.AsyncState as List<object>)[2] as string;
            var refreshedNode = (ar.AsyncState as List<object>)[0] as BaseHierarchyNode;
            List<BaseHierarchyNode> data = refreshedNode.GetChildNodesRecursively<BaseHierarchyNode>();
            // Takes the first node named exactly as the definition.
            BaseHierarchyNode selectedNode = data.Where(node => node != null && node.Name == row.BuildDefinitionName).FirstOrDefault();
            if (selectedNode != null)
            {
                // The synchronous search in InvokeAction may already have added this row; TryAdd
                // keeps the node added first.
                RowUIMap.TryAdd(row, selectedNode);
                if (MethodName == "Select")
                {
                    selectedNode.Select();
                }
                else
                {
                    // Fasterflect looks up the method by name on the parent hierarchy's runtime
                    // type and calls it with the node.
                    selectedNode.ParentHierarchy.CallMethod(MethodName, selectedNode);
                }
            }
        }


        /// <summary>
        /// Returns null when the Team Explorer window or hierarchy is missing, when the team
        /// project node is not found, or when no node carries the definition's name.
        /// </summary>
        public static BaseHierarchyNode InvokeAction(this BuildDefinitionRow row,string MethodName)
        {

            IVsTeamExplorer teamExplorer = Package.GetGlobalService(typeof(IVsTeamExplorer)) as IVsTeamExplorer;
            if (teamExplorer.TeamExplorerWindow == null || teamExplorer.TeamExplorerUIHierarchy == null)
            {
                System.Windows.MessageBox.Show("Team Explorer Pane is not available.");
                return null;
            }
            else
            {
                // A cached null counts as not cached, so the row takes the refresh-and-search path
                // again.
                if (!RowUIMap.ContainsKey(row) || RowUIMap[row]==null)
                {

                    teamExplorer.RefreshTeamExplorerView();
                    // Both calls take the same server URI, team project name and project artifact
                    // URI, all read from the row's parent connections.
                    teamExplorer.QuerySetCurrentServerAndProject(row.Parent.BuildServer.TeamFoundationServer.Uri.ToString(), row.TeamProject, row.Parent.VersionControlServer.GetTeamProject(row.TeamProject).ArtifactUri.ToString());
                    teamExplorer.SetCurrentServerAndProject(row.Parent.BuildServer.TeamFoundationServer.Uri.ToString(), row.TeamProject, row.Parent.VersionControlServer.GetTeamProject(row.TeamProject).ArtifactUri.ToString());
                    var packageTeamExplorerTeamProjectNode = teamExplorer.GetTeamProjectNode(row.TeamProject);
                    if (packageTeamExplorerTeamProjectNode == null)
                        return null;
                    var packageTeamExplorerRootNode = teamExplorer.GetRootNode();
                    // The callback receives the team project node, not the root, so its later
                    // search covers only that project's subtree.
                    packageTeamExplorerRootNode.BeginRefresh(new System.AsyncCallback(RefreshCallBack), new List<object>() { packageTeamExplorerTeamProjectNode, row, MethodName }); 
                    List<BaseHierarchyNode> data = packageTeamExplorerRootNode.GetChildNodesRecursively<BaseHierarchyNode>();
                    BaseHierarchyNode selectedNode = data.Where(node => node != null && node.Name == row.BuildDefinitionName).FirstOrDefault();
                    if (selectedNode != null)
                    {
                        RowUIMap.TryAdd(row, selectedNode);
                    }
                    // On this path the node is only returned; the select or method call happens
                    // when the refresh callback runs.
                    return selectedNode;
                }
                else
                {
                    if (MethodName == "Select")
                    {
                        RowUIMap[row].Select();
                    }
                    else
                    {
                        RowUIMap[row].ParentHierarchy.CallMethod(MethodName, RowUIMap[row]);
                    }
                    return RowUIMap[row];
                }
            }
        }

    }
}
