/*
 * Enumerates build reason values plus refreshing, unknown and excluded markers.
 */
namespace GarvaRo.TFSBuildInspectionModel
{
    public enum ExtendedBuildReason
    {
        None,
        BatchedCI,
        Schedule,
        Refreshing,
        Unknown,
        Excluded,
    }
}
