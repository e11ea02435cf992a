// Stand-in for Visual Studio and Team Explorer (Microsoft.VisualStudio.Shell, the Team Foundation Build
// and Team Explorer services of Visual Studio 2010 and 2012). The real assemblies need a running Visual
// Studio, so this is a plain stand-in: ServiceProvider.GlobalProvider is a registry that the host or a
// test fills, and the Team Explorer classes record what they were asked to open or show. Only called members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.Build.Controls;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Common;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        public static class OutputWindowPaneGuid
        {
            /// <summary>The stand-in's own key for the General pane.</summary>
            public static readonly Guid GeneralPane_guid = new Guid("6a1c3f3e-5d7b-4b0e-9a55-2f1f3c1b7d01");
        }
    }
}

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>The services of the running Visual Studio, by type or by the type's GUID.</summary>
    public class ServiceProvider : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static readonly ServiceProvider GlobalProvider = new ServiceProvider();

        /// <summary>
        /// AddService has no counterpart on Visual Studio's ServiceProvider. A second call for the
        /// same type replaces the earlier service.
        /// </summary>
        public void AddService(Type serviceType, object service)
        {
            services[serviceType] = service;
        }

        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }

        public object GetService(Guid serviceGuid)
        {
            // Visual Studio passes the GUID to the shell. Here it only matches the Type.GUID of a
            // registered type, and the first such type wins.
            return services.Where(s => s.Key.GUID == serviceGuid).Select(s => s.Value).FirstOrDefault();
        }
    }

    public abstract class Package
    {
        private readonly Dictionary<Type, ToolWindowPane> toolWindows = new Dictionary<Type, ToolWindowPane>();

        public static object GetGlobalService(Type serviceType)
        {
            return ServiceProvider.GlobalProvider.GetService(serviceType);
        }

        /// <summary>Visual Studio calls it once it has sited the package.</summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>Visual Studio gives each pane its window frame (Frame) when it creates the pane.</summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            ToolWindowPane pane;
            // Unlike Visual Studio, this stub ignores id and keeps one pane per type. It also
            // never sets the pane's Frame, so Frame stays null.
            if (!toolWindows.TryGetValue(toolWindowType, out pane) && create)
            {
                pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
                toolWindows.Add(toolWindowType, pane);
                pane.OnToolWindowCreated();
            }
            return pane;
        }
    }

    public class ToolWindowPane
    {
        /// <summary>
        /// This stub ignores the provider; GetService below always asks GlobalProvider instead.
        /// </summary>
        public ToolWindowPane(IServiceProvider provider)
        {
        }

        public string Caption { get; set; }
        public object Content { get; set; }
        public object Frame { get; set; }

        public virtual void OnToolWindowCreated()
        {
        }

        protected object GetService(Type serviceType)
        {
            return ServiceProvider.GlobalProvider.GetService(serviceType);
        }
    }

    /// <summary>The objects that a window hands to the Properties window.</summary>
    public class SelectionContainer : ISelectionContainer
    {
        public System.Collections.ICollection SelectableObjects { get; set; }
        public System.Collections.ICollection SelectedObjects { get; set; }

        public int CountObjects(uint dwFlags, out uint pc)
        {
            pc = (uint)Objects(dwFlags).Length;
            return 0;
        }

        public int GetObjects(uint dwFlags, uint cObjects, object[] apUnkObjects)
        {
            Array.Copy(Objects(dwFlags), apUnkObjects, cObjects);
            return 0;
        }

        public int SelectObjects(uint cSelect, object[] apUnkSelect, uint dwFlags)
        {
            SelectedObjects = apUnkSelect.Take((int)cSelect).ToArray();
            return 0;
        }

        private object[] Objects(uint dwFlags)
        {
            // GETOBJS_ALL is 1, GETOBJS_SELECTED 2.
            System.Collections.ICollection objects = dwFlags == 1 ? SelectableObjects : SelectedObjects;
            return objects == null ? new object[0] : objects.Cast<object>().ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        public ProvideToolWindowAttribute(Type toolType)
        {
            ToolType = toolType;
        }

        public Type ToolType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
            LoadGuid = new Guid(cmdUiContextGuid);
        }

        public Guid LoadGuid { get; private set; }
    }
}

namespace Microsoft.TeamFoundation.Common
{
    /// <summary>A node of Team Explorer's tree; a collapsed node shows no children until it is expanded.</summary>
    public class BaseHierarchyNode
    {
        private readonly List<BaseHierarchyNode> children = new List<BaseHierarchyNode>();
        private BaseHierarchyNode parent;

        public BaseHierarchyNode(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsExpanded { get; private set; }
        public bool IsSelected { get; private set; }
        public object ParentHierarchy { get; set; }
        public object NestedHierarchy { get; set; }

        public BaseHierarchyNode FirstChild
        {
            get { return IsExpanded ? children.FirstOrDefault() : null; }
        }

        public BaseHierarchyNode NextSibling
        {
            get { return parent == null ? null : parent.children.ElementAtOrDefault(parent.children.IndexOf(this) + 1); }
        }

        public BaseHierarchyNode AddChild(BaseHierarchyNode child)
        {
            child.parent = this;
            children.Add(child);
            return child;
        }

        public void Expand(bool expand)
        {
            IsExpanded = expand;
        }

        public void Select()
        {
            IsSelected = true;
        }

        public IAsyncResult BeginRefresh(AsyncCallback callback, object state)
        {
            // This stub refreshes nothing. The callback only runs after an empty task has
            // finished.
            Task refresh = Task.Factory.StartNew(s => { }, state);
            refresh.ContinueWith(t => callback(t));
            return refresh;
        }
    }

    public interface IVsTeamExplorer
    {
        object TeamExplorerWindow { get; }
        object TeamExplorerUIHierarchy { get; }
        void RefreshTeamExplorerView();
        bool QuerySetCurrentServerAndProject(string serverUri, string projectName, string projectArtifactUri);
        void SetCurrentServerAndProject(string serverUri, string projectName, string projectArtifactUri);
        BaseHierarchyNode GetTeamProjectNode(string projectName);
        BaseHierarchyNode GetRootNode();
    }

    /// <summary>Visual Studio 2010's Team Explorer: remembers the server and project it was pointed at.</summary>
    public class VsTeamExplorer : IVsTeamExplorer
    {
        public readonly BaseHierarchyNode RootNode = new BaseHierarchyNode("Team Explorer");
        public object TeamExplorerWindow { get; set; }
        public object TeamExplorerUIHierarchy { get; set; }
        public string ServerUri { get; private set; }
        public string ProjectName { get; private set; }
        public string ProjectArtifactUri { get; private set; }

        /// <summary>
        /// This stub does nothing here, while Visual Studio redraws its Team Explorer tree.
        /// </summary>
        public void RefreshTeamExplorerView()
        {
        }

        public bool QuerySetCurrentServerAndProject(string serverUri, string projectName, string projectArtifactUri)
        {
            return true;
        }

        public void SetCurrentServerAndProject(string serverUri, string projectName, string projectArtifactUri)
        {
            ServerUri = serverUri;
            ProjectName = projectName;
            ProjectArtifactUri = projectArtifactUri;
        }

        public BaseHierarchyNode GetTeamProjectNode(string projectName)
        {
            RootNode.Expand(true);
            BaseHierarchyNode node = RootNode.FirstChild;
            while (node != null && node.Name != projectName) node = node.NextSibling;
            return node;
        }

        public BaseHierarchyNode GetRootNode()
        {
            return RootNode;
        }
    }
}

namespace Microsoft.TeamFoundation.Build.Controls
{
    public enum DateFilter { AnyDate, Today, Last24Hours, Last48Hours, LastWeek }
}

namespace Microsoft.TeamFoundation.Build.Controls.Extensibility
{
    public interface IBuildsPageExt { }
}

namespace Microsoft.VisualStudio.TeamFoundation.Build
{
    public interface IVsTeamFoundationBuild
    {
        BuildExplorer BuildExplorer { get; }
        DefinitionManager DefinitionManager { get; }
        DetailsManager DetailsManager { get; }
        ControllerManager ControllerManager { get; }
    }

    /// <summary>Visual Studio's build windows: each part records what it was asked to open or show.</summary>
    public class VsTeamFoundationBuild : IVsTeamFoundationBuild
    {
        public VsTeamFoundationBuild()
        {
            BuildExplorer = new BuildExplorer();
            DefinitionManager = new DefinitionManager();
            DetailsManager = new DetailsManager();
            ControllerManager = new ControllerManager();
        }

        public BuildExplorer BuildExplorer { get; private set; }
        public DefinitionManager DefinitionManager { get; private set; }
        public DetailsManager DetailsManager { get; private set; }
        public ControllerManager ControllerManager { get; private set; }
    }

    public class BuildExplorer
    {
        public readonly CompletedView CompletedView = new CompletedView();
    }

    public class CompletedView
    {
        public string TeamProject { get; private set; }
        public string DefinitionName { get; private set; }
        public DateFilter DateFilter { get; private set; }

        /// <summary>
        /// This stub ignores qualityFilter and shows nothing; it only keeps the other three
        /// arguments for tests to read.
        /// </summary>
        public void Show(string teamProject, string definitionName, string qualityFilter, DateFilter dateFilter)
        {
            TeamProject = teamProject;
            DefinitionName = definitionName;
            DateFilter = dateFilter;
        }
    }

    public class DefinitionManager
    {
        public readonly List<Uri> OpenedDefinitions = new List<Uri>();

        public void OpenDefinition(Uri definitionUri)
        {
            OpenedDefinitions.Add(definitionUri);
        }
    }

    public class DetailsManager
    {
        public readonly List<Uri> OpenedBuilds = new List<Uri>();

        public void OpenBuild(Uri buildUri)
        {
            OpenedBuilds.Add(buildUri);
        }
    }

    public class ControllerManager
    {
        public bool Shown { get; private set; }

        public void Show()
        {
            Shown = true;
        }
    }
}

namespace Microsoft.TeamFoundation.Controls
{
    public interface ITeamExplorerPage
    {
        object GetExtensibilityService(Type serviceType);
    }

    public interface ITeamExplorer
    {
        ITeamExplorerPage CurrentPage { get; }
        ITeamExplorerPage NavigateToPage(Guid pageId, object context);
    }

    /// <summary>Visual Studio 2012's Team Explorer: remembers the pages it navigated to.</summary>
    public class TeamExplorer : ITeamExplorer
    {
        public readonly List<Guid> NavigatedPages = new List<Guid>();
        public ITeamExplorerPage CurrentPage { get; private set; }

        public ITeamExplorerPage NavigateToPage(Guid pageId, object context)
        {
            NavigatedPages.Add(pageId);
            CurrentPage = new TeamExplorerPage();
            return CurrentPage;
        }
    }

    /// <summary>A page of the stand-in offers no extensibility services.</summary>
    public class TeamExplorerPage : ITeamExplorerPage
    {
        public object GetExtensibilityService(Type serviceType)
        {
            return null;
        }
    }
}

namespace Microsoft.TeamFoundation.Client
{
    public interface ITeamFoundationContextManager
    {
        void SetContext(TfsTeamProjectCollection collection, string projectUri);
    }

    /// <summary>Visual Studio 2012's Team Explorer context: the collection and project last set.</summary>
    public class TeamFoundationContextManager : ITeamFoundationContextManager
    {
        public TfsTeamProjectCollection Collection { get; private set; }
        public string ProjectUri { get; private set; }

        public void SetContext(TfsTeamProjectCollection collection, string projectUri)
        {
            Collection = collection;
            ProjectUri = projectUri;
        }
    }
}
