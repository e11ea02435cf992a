/*
 * Enumerates whether a build is retained, plus refreshing, unknown and excluded markers.
 */
namespace GarvaRo.TFSBuildInspectionModel
{
    public enum ExtendedBuildRetention
    {
        IsNotRetained,
        IsRetained,
        Refreshing,
        Unknown,
        Excluded,
    }
}
