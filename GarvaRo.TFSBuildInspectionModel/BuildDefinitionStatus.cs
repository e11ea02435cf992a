/*
 * Enumerates the status values reported for a build definition.
 */
namespace GarvaRo.TFSBuildInspectionModel
{
    public enum BuildDefinitionStatus
    {
        Ok,
        OkButQueue,
        OkIfDelete,
        Failed,
        Refreshing,
        Unknown,
        Excluded,
    }
}
