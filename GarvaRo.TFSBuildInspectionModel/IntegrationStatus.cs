/*
 * Enumerates integrated or not integrated, plus refreshing, unknown and excluded markers.
 */
namespace GarvaRo.TFSBuildInspectionModel
{
    public enum IntegrationStatus
    {
        NotIntegrated,
        Integrated,
        Refreshing,
        Unknown,
        Excluded,
    }
}
