using System.Windows;

namespace GarvaRo.BuildInspectorVSPackage
{
    public partial class App : Application
    {
    }
}
