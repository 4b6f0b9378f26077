using System.Linq;

namespace Welteria.LandaTor.Export.DVD.DVDAuthoring
{
    /// <summary>
    /// Used to create a progress callback function.
    /// </summary>
    /// <param name="sender">Usually the DVD writer object.</param>
    /// <param name="stage">The current stage of the process. Stage 0 is the creation of an ISO.</param>
    /// <param name="progress">A value from 0 - 1 signifying progress so far.</param>
    public delegate bool SV_MultiStageProgressHandler(object sender, int stage, int totalStages, double progress);
}
