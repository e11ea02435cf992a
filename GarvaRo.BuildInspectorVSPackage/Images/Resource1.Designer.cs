//------------------------------------------------------------------------------
// Strongly typed access to the status icons of Resource1.resx, in the form the resource
// designer gives it; keep it in step with the .resx.
//------------------------------------------------------------------------------

namespace GarvaRo.BuildInspectorVSPackage.Images
{
    internal class Resource1
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("GarvaRo.BuildInspectorVSPackage.Images.Resource1", typeof(Resource1).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static global::System.Drawing.Icon GetIcon(string name)
        {
            return (global::System.Drawing.Icon)ResourceManager.GetObject(name, Culture);
        }

        internal static global::System.Drawing.Icon Retention { get { return GetIcon("Retention"); } }
        internal static global::System.Drawing.Icon Refreshing { get { return GetIcon("Refreshing"); } }
        internal static global::System.Drawing.Icon warning { get { return GetIcon("warning"); } }
        internal static global::System.Drawing.Icon BatchedCI { get { return GetIcon("BatchedCI"); } }
        internal static global::System.Drawing.Icon Scheduled { get { return GetIcon("Scheduled"); } }
        internal static global::System.Drawing.Icon GetLatest { get { return GetIcon("GetLatest"); } }
        internal static global::System.Drawing.Icon NotGetLatest { get { return GetIcon("NotGetLatest"); } }
        internal static global::System.Drawing.Icon Delete { get { return GetIcon("Delete"); } }
        internal static global::System.Drawing.Icon Failed { get { return GetIcon("Failed"); } }
        internal static global::System.Drawing.Icon Running { get { return GetIcon("Running"); } }
        internal static global::System.Drawing.Icon Queued { get { return GetIcon("Queued"); } }
        internal static global::System.Drawing.Icon Partially { get { return GetIcon("Partially"); } }
        internal static global::System.Drawing.Icon Stopped { get { return GetIcon("Stopped"); } }
        internal static global::System.Drawing.Icon Succeeded { get { return GetIcon("Succeeded"); } }
        internal static global::System.Drawing.Icon Integrated { get { return GetIcon("Integrated"); } }
        internal static global::System.Drawing.Icon DoQueue { get { return GetIcon("DoQueue"); } }
        internal static global::System.Drawing.Icon DoDelete { get { return GetIcon("DoDelete"); } }
    }
}
