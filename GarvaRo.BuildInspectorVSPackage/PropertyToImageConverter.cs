/*
 * Turns build-inspection enum values into WPF images for data binding, and the converter parameter
 * string picks which enum the bound value is read as. Convert goes through a chain of string
 * comparisons, casts the value to the matching enum, and maps each case to an embedded resource
 * image. That image passes through one of two ToBitMapImage overloads, which write the
 * System.Drawing image into a MemoryStream and load a BitmapImage from it. Any parameter outside
 * the chain, or an enum value with no case, gives null. ConvertBack hands its input back
 * unchanged.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Runtime.Remoting;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.TeamFoundation.Client;
using GarvaRo.TFSBuildInspectionModel;

namespace GarvaRo.BuildInspectorVSPackage
{
    /// <summary>
    /// Has no fields, so one instance can serve every binding, with each binding naming its column
    /// through the converter parameter.
    /// </summary>
    public class PropertyToImageConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The parameter is cast with (string), so a non-string parameter throws
        /// InvalidCastException, while a null parameter matches no branch and returns null. The
        /// value is unboxed by the enum cast, so a null value with a matching parameter throws
        /// NullReferenceException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Each branch is an if whose body is a single switch with no default, so an unmatched
            // case leaves the whole chain and reaches the final return null. For example,
            // parameter "LatestBuildRetention" with IsRetained returns the Retention image.
            if ((string)parameter == "LatestBuildRetention")
                switch ((ExtendedBuildRetention)value)
                {
                    // Refreshing always maps to the refreshing icon and Unknown to the warning
                    // icon, in every branch.
                    case ExtendedBuildRetention.IsRetained:
                        return ToBitMapImage(Images.Resource1.Retention);

                    case ExtendedBuildRetention.Refreshing:
                        return ToBitMapImage(Images.Resource1.Refreshing);

                    case ExtendedBuildRetention.Unknown:
                        return ToBitMapImage(Images.Resource1.warning);
                }

            else if ((string)parameter == "LatestBuildReason")
                switch ((ExtendedBuildReason)value)
                {
                    // Only BatchedCI and Schedule have their own icons. Every other reason outside
                    // Refreshing and Unknown returns null.
                    case ExtendedBuildReason.BatchedCI:
                        return ToBitMapImage(Images.Resource1.BatchedCI);

                    case ExtendedBuildReason.Schedule:
                        return ToBitMapImage(Images.Resource1.Scheduled);

                    case ExtendedBuildReason.Refreshing:
                        return ToBitMapImage(Images.Resource1.Refreshing);

                    case ExtendedBuildReason.Unknown:
                        return ToBitMapImage(Images.Resource1.warning);
                }


            else if ((string)parameter == "LatestBuildIsUpdated")
                switch ((UpdateStatus)value)
                {
                    // Updated shows the GetLatest image and Outdated shows NotGetLatest. The
                    // LatestGoodBuildIsUpdated branch further down uses this same mapping.
                    case UpdateStatus.Updated:
                        return ToBitMapImage(Images.Resource1.GetLatest);

                    case UpdateStatus.Outdated:
                        return ToBitMapImage(Images.Resource1.NotGetLatest);

                    case UpdateStatus.Refreshing:
                        return ToBitMapImage(Images.Resource1.Refreshing);

                    case UpdateStatus.Unknown:
                        return ToBitMapImage(Images.Resource1.warning);
                }

            else if ((string)parameter == "CurrentBuildStatus")
                switch ((ExtendedBuildStatus)value)
                {
                    // CurrentBuildStatus and LatestBuildStatus map every ExtendedBuildStatus value
                    // to the same image, so an edit to one branch leaves the two columns out of
                    // step unless it is repeated in the other.
                    case ExtendedBuildStatus.Deleted:
                        return ToBitMapImage(Images.Resource1.Delete);

                    case ExtendedBuildStatus.Failed:
                        return ToBitMapImage(Images.Resource1.Failed);

                    case ExtendedBuildStatus.InProgress:
                        return ToBitMapImage(Images.Resource1.Running);
                    // NotStarted is drawn with the Queued image, because a build that has not
                    // started is shown as waiting in the queue.
                    case ExtendedBuildStatus.NotStarted:
                        return ToBitMapImage(Images.Resource1.Queued);

                    case ExtendedBuildStatus.PartiallySucceeded:
                        return ToBitMapImage(Images.Resource1.Partially);

                    case ExtendedBuildStatus.Stopped:
                        return ToBitMapImage(Images.Resource1.Stopped);

                    case ExtendedBuildStatus.Succeeded:
                        return ToBitMapImage(Images.Resource1.Succeeded);

                    case ExtendedBuildStatus.Refreshing:
                        return ToBitMapImage(Images.Resource1.Refreshing);

                    case ExtendedBuildStatus.Unknown:
                        return ToBitMapImage(Images.Resource1.warning);

                }

            else if ((string)parameter == "LatestBuildStatus")
                switch ((ExtendedBuildStatus)value)
                    {
                        case ExtendedBuildStatus.Deleted:
                            return ToBitMapImage(Images.Resource1.Delete);

                        case ExtendedBuildStatus.Failed:
                            return ToBitMapImage(Images.Resource1.Failed);

                        case ExtendedBuildStatus.InProgress:
                            return ToBitMapImage(Images.Resource1.Running);

                        case ExtendedBuildStatus.NotStarted:
                            return ToBitMapImage(Images.Resource1.Queued);

                        case ExtendedBuildStatus.PartiallySucceeded:
                            return ToBitMapImage(Images.Resource1.Partially);

                        case ExtendedBuildStatus.Stopped:
                            return ToBitMapImage(Images.Resource1.Stopped);

                        case ExtendedBuildStatus.Succeeded:
                            return ToBitMapImage(Images.Resource1.Succeeded);

                        case ExtendedBuildStatus.Refreshing:
                            return ToBitMapImage(Images.Resource1.Refreshing);

                        case ExtendedBuildStatus.Unknown:
                            return ToBitMapImage(Images.Resource1.warning);

                    }

            else if ((string)parameter == "LatestGoodBuildIsUpdated")
                switch ((UpdateStatus)value)
                {
                    // Uses the same four mappings as the LatestBuildIsUpdated branch, but for the
                    // last good build rather than the latest one.
                    case UpdateStatus.Updated:
                        return ToBitMapImage(Images.Resource1.GetLatest);
                    case UpdateStatus.Outdated:
                        return ToBitMapImage(Images.Resource1.NotGetLatest);
                    case UpdateStatus.Refreshing:
                        return ToBitMapImage(Images.Resource1.Refreshing);
                    case UpdateStatus.Unknown:
                        return ToBitMapImage(Images.Resource1.warning);

                }

            else if ((string)parameter == "LatestGoodBuildIsIntegrated")
                switch ((IntegrationStatus)value)
                {
                    // Only Integrated has its own icon. Any other integration value outside
                    // Refreshing and Unknown returns null.
                    case IntegrationStatus.Integrated:
                        return ToBitMapImage(Images.Resource1.Integrated);

                    case IntegrationStatus.Refreshing:
                        return ToBitMapImage(Images.Resource1.Refreshing);

                    case IntegrationStatus.Unknown:
                        return ToBitMapImage(Images.Resource1.warning);

                }

            else if ((string)parameter == "Status")
                switch ((BuildDefinitionStatus)value)
                {
                    // Build definition status has its own enum with OkButQueue and OkIfDelete, separate
                    // from ExtendedBuildStatus.
                    case BuildDefinitionStatus.Ok:
                        // Ok reuses the Succeeded build image and Failed reuses the Failed build
                        // image, so definition rows and build rows share icons for these outcomes.
                        return ToBitMapImage(Images.Resource1.Succeeded);

                    case BuildDefinitionStatus.OkButQueue:
                        return ToBitMapImage(Images.Resource1.DoQueue);

                    case BuildDefinitionStatus.OkIfDelete:
                        return ToBitMapImage(Images.Resource1.DoDelete);

                    case BuildDefinitionStatus.Failed:
                        return ToBitMapImage(Images.Resource1.Failed);

                    case BuildDefinitionStatus.Refreshing:
                        return ToBitMapImage(Images.Resource1.Refreshing);

                    case BuildDefinitionStatus.Unknown:
                        return ToBitMapImage(Images.Resource1.warning);

                }

            // Reached for an unrecognised parameter string and for any enum value that has no case
            // in its branch.
            return null;
        }

        /// <summary>
        /// Overload for Icon resources. C# picks between the two overloads by the static type of
        /// the resource property passed in.
        /// </summary>
        private BitmapImage ToBitMapImage(System.Drawing.Icon icon)
        {
            // The stream is never disposed. It stays referenced through StreamSource, so the
            // BitmapImage can still read from it when EndInit loads the image.
            MemoryStream ms = new MemoryStream();
            BitmapImage bmp = new BitmapImage();



            bmp.BeginInit();
            // Icon.Save writes the icon in icon file format, and the BitmapImage decoder
            // recognises that format from the stream contents.
            icon.Save(ms);

            // Saving leaves the stream position at the end. Without rewinding to zero, the decoder
            // would start reading at the end and find no data.
            ms.Seek(0, SeekOrigin.Begin);

            // StreamSource must be set between BeginInit and EndInit. EndInit then reads the
            // stream and builds the image.
            bmp.StreamSource = ms;
            bmp.EndInit();
            return bmp;
        }
        /// <summary>
        /// Overload for Bitmap resources. It follows the same BeginInit, save, rewind,
        /// StreamSource, EndInit order as the Icon overload.
        /// </summary>
        private BitmapImage ToBitMapImage(System.Drawing.Bitmap bmp)
        {
            MemoryStream ms = new MemoryStream();
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The bitmap is encoded in BMP format so that the WPF decoder can read the stream. The
            // Icon overload has no format argument because Icon.Save writes only icon format.
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            ms.Seek(0, SeekOrigin.Begin);
            bitmap.StreamSource = ms;
            bitmap.EndInit();

            return bitmap;
        }

        /// <summary>
        /// Returns its input untouched. No image-to-enum mapping exists, so a binding that writes
        /// back would pass the image itself to the source property.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value;
        }





    }

}
