/*
 * Enumerates outdated or updated, plus refreshing, unknown and excluded markers.
 */
namespace GarvaRo.TFSBuildInspectionModel
{
    public enum UpdateStatus
    {
        Outdated,
        Updated,
        Refreshing,
        Unknown,
        Excluded,
    }
}
