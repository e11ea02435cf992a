/*
 * Collects every descendant of a Team Explorer hierarchy node that is of type T, walking
 * depth-first and also descending into the root of a nested hierarchy when one is present.
 * Collapsed nodes are expanded so their children can be walked, then collapsed again afterwards.
 * Nodes whose runtime type is named ProjectNode are never expanded or collapsed here. The nested
 * hierarchy's root is read by reflection from a property named HierarchyNode.
 */
using System.Collections.Generic;
using Microsoft.TeamFoundation.Common;
using Fasterflect;


namespace GarvaRo.BuildInspectorVSPackage
{
    public static class BaseHierarchyNodeExtentions
    {
        /// <summary>
        /// Results are in pre-order, with each match listed before its own descendants; the
        /// starting node itself is never added.
        /// </summary>
        public static List<T> GetChildNodesRecursively<T>(this BaseHierarchyNode node) where T: BaseHierarchyNode
        {
            var result = new List<T>();
            BaseHierarchyNode childItem = node.FirstChild;
            while (childItem != null)
            {
                var orginalStatusExpanded = childItem.IsExpanded;
                // The original state is saved first, so only nodes that were collapsed get
                // collapsed again once their subtree has been walked.
                if (!orginalStatusExpanded && childItem.GetType().Name != "ProjectNode")
                {
                    childItem.Expand(true);
                }
                if (childItem is T)
                    result.Add(childItem as T);
                result.AddRange(childItem.GetChildNodesRecursively<T>());
                if (!orginalStatusExpanded && childItem.GetType().Name != "ProjectNode")
                {
                    childItem.Expand(false);
                }
                childItem = childItem.NextSibling;
            }
            var nestedHierarchy = node.NestedHierarchy;
            if (nestedHierarchy != null)
            {

                // This is null, and the nested branch is skipped, when the property's value is not
                // a BaseHierarchyNode.
                BaseHierarchyNode nestedHierarchyNode = nestedHierarchy.GetPropertyValue("HierarchyNode") as BaseHierarchyNode;
                if (nestedHierarchyNode != null)
                {
                    var orginalStatusExpanded = nestedHierarchyNode.IsExpanded;
                    if (!orginalStatusExpanded && nestedHierarchyNode.GetType().Name != "ProjectNode")
                    {
                        nestedHierarchyNode.Expand(true);
                    }
                    // Only the descendants of the nested root are added, not the root itself.
                    result.AddRange(nestedHierarchyNode.GetChildNodesRecursively<T>());
                    if (!orginalStatusExpanded && nestedHierarchyNode.GetType().Name != "ProjectNode")
                    {
                        nestedHierarchyNode.Expand(false);
                    }
                }
            }
            return result;
        }
    }
}
