/*
 * Enumerates build outcomes from not started through failed or deleted, plus refreshing, unknown
 * and excluded markers.
 */
namespace GarvaRo.TFSBuildInspectionModel
{
    public enum ExtendedBuildStatus
    {
        None,
        NotStarted,
        InProgress,
        Stopped,
        Succeeded,
        PartiallySucceeded,
        Failed,
        Deleted,
        Refreshing,
        Unknown,
        Excluded,
    }
}
