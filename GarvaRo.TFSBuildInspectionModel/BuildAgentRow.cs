using Microsoft.TeamFoundation.Build.Client;

namespace GarvaRo.TFSBuildInspectionModel
{
    /// <summary>
    /// One build agent, its controller and the build definition whose build it is running, if any.
    /// </summary>
    public class BuildAgentRow
    {
        public BuildAgentRow(IBuildAgent agent, IBuildServer buildServer)
        {
            AgentName = agent.Name;
            ControllerName = agent.Controller.Name;
            if (agent.ReservedForBuild != null)
            {
                BuildDefinitionName = buildServer.GetBuild(agent.ReservedForBuild).BuildDefinition.Name;
            }
        }

        public string AgentName { get; private set; }
        public string ControllerName { get; private set; }
        public string BuildDefinitionName { get; private set; }
    }
}
