/*
 * Checks GetChildNodesRecursively on one hand-built tree. The walk must list nodes under collapsed
 * folders and under a nested hierarchy, and skip the children of team project nodes. It must also
 * leave every node expanded or collapsed as it found it.
 */
using System.Linq;
using GarvaRo.BuildInspectorVSPackage;
using Microsoft.TeamFoundation.Common;
using Xunit;

namespace GarvaRo.BuildInspector.Tests
{
    public class BaseHierarchyNodeExtentionsTests
    {
        /// <summary>Team Explorer's team project nodes, which the walk never expands.</summary>
        class ProjectNode : BaseHierarchyNode
        {
            public ProjectNode(string name) : base(name) { }
        }

        [Fact]
        public void GetChildNodesRecursively_walks_collapsed_and_nested_nodes_and_restores_their_state()
        {
            BaseHierarchyNode root = new BaseHierarchyNode("Builds");
            root.Expand(true);
            BaseHierarchyNode folder = root.AddChild(new BaseHierarchyNode("Folder"));
            folder.AddChild(new BaseHierarchyNode("Web.CI"));
            BaseHierarchyNode open = root.AddChild(new BaseHierarchyNode("Open"));
            open.Expand(true);
            open.AddChild(new BaseHierarchyNode("Api.CI"));
            // Project's child, Unloaded, must not appear in the result, since the walk never
            // expands a ProjectNode.
            ProjectNode project = (ProjectNode)root.AddChild(new ProjectNode("Project"));
            project.AddChild(new BaseHierarchyNode("Unloaded"));
            BaseHierarchyNode nestedRoot = new BaseHierarchyNode("Nested");
            nestedRoot.AddChild(new BaseHierarchyNode("Tools.CI"));
            // The nested root hangs off Host through an object with a HierarchyNode property. Its
            // children are listed right after Host, but the nested root itself is not.
            root.AddChild(new BaseHierarchyNode("Host")).NestedHierarchy = new { HierarchyNode = nestedRoot };

            var nodes = root.GetChildNodesRecursively<BaseHierarchyNode>();

            Assert.Equal(new[] { "Folder", "Web.CI", "Open", "Api.CI", "Project", "Host", "Tools.CI" }, nodes.Select(n => n.Name));
            Assert.False(folder.IsExpanded);
            Assert.True(open.IsExpanded);
            Assert.False(nestedRoot.IsExpanded);
            // The type argument filters the result, so only the one ProjectNode comes back.
            Assert.Same(project, root.GetChildNodesRecursively<ProjectNode>().Single());
        }
    }
}
