/*
 * Holds a build's ancestor text, empty by default, and warning count, int.MaxValue by default.
 */
namespace GarvaRo.TFSBuildInspectionModel
{
  public class BuildCustomInfo
  {
    public BuildCustomInfo()
    {
      BuildAncestorInfo = "";
      NumberOfWarnings  = int.MaxValue;
    }

    public string BuildAncestorInfo { get; set; }
    public int    NumberOfWarnings  { get; set; }
  }
}
