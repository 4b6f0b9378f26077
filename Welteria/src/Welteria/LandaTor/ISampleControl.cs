/*
 * The contract for a control that shows samples from one stream. VideoSampleControl implements it,
 * and that control owns each sample it shows.
 */
using System;
using System.Windows.Forms;
using Welteria.CCTVModel;

namespace Welteria.LandaTor
{
    public interface ISampleControl
    {
        ISample GetSample();
        void SetCurrentTime(SvSampleTime currentTime);
        SvSampleTime GetCurrentTime();
        Boolean ShowSample(ISample sample);
        IStream Stream { get; }

        void Play();
        /// <summary>
        /// In VideoSampleControl, this returns the time last passed to SetCurrentTime.
        /// </summary>
        SvSampleTime Pause();
        double GetBufferFillLevel();
        void Flush();
        void ShowBufferingMessage();
        void HideBufferingMessage();
    }
}
