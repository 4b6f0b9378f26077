/*
 * Holds the settings for one export: the time span, the streams, the configuration to apply, where
 * the result goes and an hour correction. Each value is set by a constructor and is read-only
 * afterwards, except Destination, which can be replaced later.
 */
using Welteria.CCTVModel;
using Welteria.LandaTor.Export.Layouts;

namespace Welteria.LandaTor.Export
{
    public class ExportDefinition
    {
        /// <summary>
        /// Same as the other constructor, with an hour correction of 0.
        /// </summary>
        public ExportDefinition(SvSampleTime startTime, SvSampleTime endTime, IStream[] streams, ExportConfiguration exportConfiguration, ExportDestination destination)
        {
            StartTime = startTime;
            EndTime = endTime;
            // The array is stored by reference, so later changes to the caller's array show
            // through Streams.
            Streams = streams;
            Configuration = exportConfiguration;
            Destination = destination;
            HourCorrection = 0;
        }

        public ExportDefinition(SvSampleTime startTime, SvSampleTime endTime, int hourCorrection, IStream[] streams, ExportConfiguration exportConfiguration, ExportDestination destination)
        {
            StartTime = startTime;
            EndTime = endTime;
            Streams = streams;
            Configuration = exportConfiguration;
            Destination = destination;
            HourCorrection = hourCorrection;
        }

        public int HourCorrection
        {
            get;
            private set;
        }

        public SvSampleTime StartTime
        {
            get;
            private set;
        }

        public SvSampleTime EndTime
        {
            get;
            private set;
        }

        public IStream[] Streams
        {
            get;
            private set;
        }

        public ExportConfiguration Configuration
        {
            get;
            private set;
        }

        public ExportDestination Destination
        {
            get;
            set;
        }
    }
}
