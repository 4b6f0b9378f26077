using System;
using Welteria.LandaTor;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.Export;
using Welteria.LandaTor.Export.UI;
using Welteria.CCTVModel;
using System.Windows.Forms;
using Newtonsoft.Json;
using Welteria.LandaTor.Export.FileFormats;
using System.Runtime.Serialization.Json;


namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// Wraps an IStream for export. Identity members are forwarded unchanged, and read failures are
    /// absorbed so the export loop gets a null sample instead of an exception.
    /// </summary>
    class ExportStreamWrapper : IStream
    {
        IStream stream;

        public ExportStreamWrapper(IStream underlyingStream)
        {
            if (underlyingStream == null)
            {
                throw new ArgumentNullException("underlyingStream");
            }
            stream = underlyingStream;

            // Re-raises the inner stream's rename through this wrapper. The sender passed on is
            // still the underlying stream, not the wrapper.
            stream.NameChanged += new EventHandler<EventArgs<string>>(stream_NameChanged);
        }

        public ITrack Parent
        {
            get { return UnderlyingStream.Parent; }
        }

        void stream_NameChanged(object sender, EventArgs<string> e)
        {
            OnNameChanged(sender, e);
        }
        
        protected virtual void OnNameChanged(object sender, EventArgs<string> e)
        {
            if (NameChanged != null)
            {
                NameChanged(sender, e);
            }
        }

        public string Name
        {
            get { return stream.Name; }
        }

        public event EventHandler<EventArgs<string>> NameChanged;

        public int Number
        {
            get { return stream.Number; }
        }

        public void Abort() {
            stream.Abort();
        }

        public StreamType StreamType
        {
            get { return stream.StreamType; }
        }

        /// <summary>
        /// Returns null at end of stream, on ObjectFailedException, or on any other error.
        /// CCTVModelException is retried immediately, at most 5 times in all, so a stream that
        /// keeps throwing it gives null too. Catch order decides which handler a derived
        /// exception type hits.
        /// </summary>
        public ISample GetNextSample(SvGetSampleParams getSampleParams) {
            int tries = 0;
            while (true) {
                try {
                    return stream.GetNextSample(getSampleParams);
                } catch (EndOfStreamAfterEndException) {
                    return null;
                } catch (ObjectFailedException) {
                    return null;
                }  catch (CCTVModelException) {
                    if (++tries >= 5)
                        return null;
                    continue;
                } catch (Exception) {
                    return null;
                } 
            }
        }

        /// <summary>
        /// Mirrors GetNextSample: null on end, failure or unknown errors, and at most 5 tries on
        /// CCTVModelException.
        /// </summary>
        public ISample GetPreviousSample(SvGetSampleParams getSampleParams) {
            int tries = 0;
            while (true) {
                try {
                    return stream.GetPreviousSample(getSampleParams);
                } catch (EndOfStreamAfterEndException) {
                    return null;
                } catch (ObjectFailedException) {
                    return null;
                }  catch (CCTVModelException) {
                    if (++tries >= 5)
                        return null;
                    continue;
                } catch (Exception) {
                    return null;
                } 
            }
        }

        /// <summary>
        /// Makes at most 5 seek attempts. Each OperationNotDone or BeforeStart failure moves the
        /// requested time one second later and writes it back into seekParams, so the caller sees
        /// the shifted time. Example: a request at T that fails five times leaves seekParams at
        /// T plus five seconds. Other exception types propagate at once.
        /// </summary>
        public ISample GoToTime(SvSeekParams seekParams)
        {
            int tries = 0;
            Exception lastException = null;
            while (tries < 5)
            {
                try
                {
                    return stream.GoToTime(seekParams);
                }
                catch (OperationNotDoneException ex)
                {
                    seekParams.timeStamp = new SvSampleTime(seekParams.timeStamp.PlaybackTime + TimeSpan.TicksPerSecond);
                    lastException = ex;
                    tries++;
                }
                catch (EndOfStreamBeforeStartException ex)
                {
                    seekParams.timeStamp = new SvSampleTime(seekParams.timeStamp.PlaybackTime + TimeSpan.TicksPerSecond);
                    lastException = ex;
                    tries++;
                }              
            }
            // After five failures the last caught exception is rethrown. The throw statement
            // restarts its stack trace here.
            if (lastException != null)
            {
                throw lastException;
            }
            return null;

        }

        public IStream UnderlyingStream
        {
            get { return stream; }
        }
    }
}
