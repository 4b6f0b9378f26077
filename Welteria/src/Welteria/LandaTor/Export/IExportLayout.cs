using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// A screen layout applied to each exported sample. When FixedSize is false, ContainerSize is
    /// not meaningful, and ActiveRegion gives the image placement as fractions of the container,
    /// each from 0 to 1.
    /// </summary>
    public interface IExportLayout
    {
        /// <summary>
        /// Returns the friendly name of the layout.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns a description of the layout.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// No longer used!
        /// </summary>
        [Obsolete()]
        Image Thumbnail { get; }

        /// <summary>
        /// Transforms an existing VideoSample into one according to the layout.
        /// </summary>
        /// <param name="sample">The sample to lay out.</param>
        /// <param name="hourCorrection">The number of hours by which to offset the recording time (necessary for exports).</param>
        VideoSample Transform(VideoSample sample, int hourCorrection);

        /// <summary>
        /// Returns whether the fixed size for this layout.
        /// </summary>
        bool FixedSize { get; }

        /// <summary>
        /// Returns whether to show export metadata for this layout.
        /// </summary>
        bool ShowMetadata { get; }

        /// <summary>
        /// Returns whether the aspect ratio corrections should be applied for this layout. This is no longer used!.
        /// </summary>
        bool ApplyAspectRatioCorrection { get; }

        /// <summary>
        /// Returns the container size if FixedSize is true.
        /// </summary>
        Size ContainerSize { get; }

        /// <summary>
        /// Returns the active region (from 0 to 1) in which the image will be placed.
        /// </summary>
        RectangleF ActiveRegion { get; }
    }
}
