using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Welteria;
using Welteria.CCTVModel;
using Welteria.LandaTor;
using Welteria.LandaTor.MVC.Controller;
using Welteria.LandaTor.PlaybackAlgorithm;
using Welteria.LandaTor.PlaybackController;
using Xunit;
using static Viewer.Tests.RecordingFixture;

namespace Viewer.Tests
{
    /// <summary>
    /// Records what it is shown, as the window's sample controls would; audio goes to one control.
    /// </summary>
    class RecordingSampleHandler : ISampleHandler, ISampleControl
    {
        public readonly List<ISample> Shown = new List<ISample>();
        public readonly List<ISample> Audio = new List<ISample>();
        public bool Playing;

        public void SampleAvailable(ISample sample) { lock (Shown) Shown.Add(sample); }
        public bool TrySampleAvailable(ISample sample) { SampleAvailable(sample); return true; }
        public ISampleControl GetControl(IStream stream) { return stream.StreamType == StreamType.Audio ? this : null; }

        public ISample[] TakeShown()
        {
            lock (Shown)
            {
                ISample[] shown = Shown.ToArray();
                Shown.Clear();
                return shown;
            }
        }

        public bool ShowSample(ISample sample) { lock (Audio) Audio.Add(sample); return true; }
        public void Play() { Playing = true; }
        public SvSampleTime Pause() { Playing = false; return SvSampleTime.Empty; }
        public void Flush() { }
        public ISample GetSample() { return null; }
        public void SetCurrentTime(SvSampleTime currentTime) { }
        public SvSampleTime GetCurrentTime() { return SvSampleTime.Empty; }
        public IStream Stream { get { return null; } }
        public double GetBufferFillLevel() { return 0; }
        public void ShowBufferingMessage() { }
        public void HideBufferingMessage() { }
    }

    /// <summary>
    /// Loads, steps, seeks and plays the fixture's recording (camera 1 at 5 frames/s, camera 2 at
    /// 10 frames/s, audio, 2 s) through LandaTorController, as the window drives it.
    /// </summary>
    public class PlaybackTests : IClassFixture<RecordingFixture>, IDisposable
    {
        readonly RecordingFixture recording;
        readonly LandaTorModel model = new LandaTorModel(new DecoderCollection(null, null, null));
        readonly RecordingSampleHandler handler = new RecordingSampleHandler();
        readonly AutoResetEvent halted = new AutoResetEvent(false);
        readonly LandaTorController controller;

        public PlaybackTests(RecordingFixture recording)
        {
            this.recording = recording;
            Welteria.LandaTor.Config.LandaTorConfig.Current.LogFilePath = Path.Combine(recording.Folder, "events.csv");
            controller = new LandaTorController(model, handler);
            // The controller mirrors a halt of the player by setting the model's speed to 0.
            model.PlaybackSpeedChanged += (s, e) => { if (e.Value == 0) halted.Set(); };
        }

        public void Dispose()
        {
            controller.CloseVideo();
            controller.Dispose();
        }

        static string Shown(IEnumerable<ISample> samples)
        {
            return string.Join(" ", samples.Select(s => s.Parent.Number + "@" +
                (s.TimeStamp.PlaybackTime - RecordingFixture.Start) / TimeSpan.TicksPerMillisecond));
        }

        TaskResult Load(string path)
        {
            TaskResult result = controller.LoadVideo(new LoadDefinition(path, DecoderInfo.Unknown)).Begin();
            controller.HandleLoadCompleted(result);
            return result;
        }

        [Fact]
        public void LoadShowsFirstFrameOfBothCamerasThenSeeksByFrameAndCloses()
        {
            Assert.Equal(TaskStatus.Success, Load(recording.Path2Cameras).TaskStatus);
            Assert.Equal(LoadState.Loaded, model.LoadState);
            Assert.Equal("1@0 2@0", Shown(handler.TakeShown()));

            // At 1.35 s camera 1 shows its frame of 1.2 s and camera 2 its frame of 1.3 s.
            Assert.Equal("1@1200 2@1300", Shown(controller.GoToTime(Ms(1350), this)));
            Assert.Equal(Ms(1300), model.CurrentClockTime.PlaybackTime);

            controller.CloseVideo();
            Assert.Equal(LoadState.NotLoaded, model.LoadState);
            Assert.Empty(model.KnownTracks);
            Assert.Empty(model.SelectedStreams);
            Assert.Null(model.Decoder);
        }

        [Fact]
        public void PlayForwardAtSpeedsOneAndFourThenBackwardHaltsAtEachEnd()
        {
            Assert.Equal(TaskStatus.Success, Load(recording.Path2Cameras).TaskStatus);
            foreach (double speed in new[] { 1.0, 4.0 })
            {
                controller.GoToTime(Ms(0), this);
                handler.TakeShown();
                DateTime started = DateTime.Now;
                model.PlaybackSpeed = speed;
                Assert.True(halted.WaitOne(10000));
                double seconds = (DateTime.Now - started).TotalSeconds;
                Assert.InRange(seconds, 1.6 / speed, 5.0 / speed);
                Assert.Equal(0, model.PlaybackSpeed);
                Assert.Equal(Ms(1900), model.CurrentClockTime.PlaybackTime);
                ISample[] shown = handler.TakeShown();
                Assert.Equal(9 + 19, shown.Length);
                Assert.Equal(shown.OrderBy(s => s.TimeStamp.PlaybackTime).Select(s => s.TimeStamp.PlaybackTime), shown.Select(s => s.TimeStamp.PlaybackTime));
            }
            // Playing on from the end halts at once.
            model.PlaybackSpeed = 1;
            Assert.True(halted.WaitOne(2000));
            Assert.Equal(0, model.PlaybackSpeed);
            // Audio played along at speed 1, and stopped at the end.
            Assert.NotEmpty(handler.Audio);
            Assert.False(handler.Playing);

            // Backwards at speed 4 the 28 steps back to the start take about half a second.
            DateTime reversed = DateTime.Now;
            model.PlaybackSpeed = -4;
            Assert.True(halted.WaitOne(10000));
            Assert.InRange((DateTime.Now - reversed).TotalSeconds, 0.4, 1.25);
            Assert.Equal(Ms(0), model.CurrentClockTime.PlaybackTime);
            ISample[] back = handler.TakeShown();
            Assert.True(back.First().TimeStamp.PlaybackTime > back.Last().TimeStamp.PlaybackTime);
            Assert.Equal(Ms(0), back.Last().TimeStamp.PlaybackTime);
        }

        [Fact]
        public void NavigatorMergesStreamsOfDifferentFrameRatesInTimeOrder()
        {
            // Loaded without showing anything, so the streams are still at their start.
            Assert.Equal(TaskStatus.Success, new LoadTask(new LoadDefinition(recording.Path2Cameras, DecoderInfo.Unknown), model).Begin().TaskStatus);
            StreamsTrack track = new StreamsTrack("merge");
            track.AddStream(model.KnownStreams[1]);
            track.AddStream(model.KnownStreams[0]);
            TrackNavigator navigator = new TrackNavigator(track, TimeSpan.FromSeconds(1));
            List<string> merged = new List<string>();
            SSIResult next;
            while ((next = navigator.NextVideoSample(NavigationTime.MaxValue)).Result &&
                next.Sample.Sample.SampleState == SampleState.ValidData)
            {
                merged.Add(Shown(new[] { next.Sample.Sample }));
            }
            // Camera 1 (5 frames/s) is stream 1 here, so at equal times camera 2 (stream 0) comes first.
            Assert.Equal(30, merged.Count);
            Assert.Equal("2@0 1@0 2@100 2@200 1@200 2@300", string.Join(" ", merged.Take(6)));
            Assert.Equal("2@1800 1@1800 2@1900", string.Join(" ", merged.Skip(27)));

            // With camera 1 made inactive, a step back from past the end lands on camera 2's last
            // frame.
            navigator.SetActiveStreams(new[] { 0 });
            Assert.Equal("2@1900", Shown(navigator.StepBackward().Select(s => s.Sample)));

            // Asked for a sample before its current one but no earlier than the current time, a
            // stream answers that it has searched back to that time.
            SuperStream camera = new SuperStream(0, model.KnownStreams[0]);
            SuperSample found;
            Assert.True(camera.GoToTime(new NavigationTime(Ms(1000)), out found));
            Assert.False(camera.GetPrevious(found.Time, out found));
            Assert.Equal(Ms(1000), found.Time.Ticks);
        }
    }
}

namespace Viewer.Tests
{
    public class OperationThreadTests
    {
        [Fact]
        public void RunsEnslottedOperationsAndAllowsOneInstanceAtATime()
        {
            int failures = 0;
            OperationThread thread = new OperationThread();
            thread.OperationException += (s, e) => failures++;
            Assert.Throws<Exception>(() => new OperationThread());
            SlottedFunction fn = new SlottedFunction(new Func<int, int>(x => x * 2), this, new object[] { 21 });
            thread.Enslot(fn);
            Assert.True(fn.Complete.WaitOne(5000));
            Assert.Equal(42, fn.Result);
            Assert.False(fn.Failed);
            Thread.Sleep(20);
            Assert.Equal(0, failures);

            // Operations run in the order their slots were registered, also in places that earlier
            // slots left, and an operation replaced while an earlier one runs is the one that runs.
            // Each records its number; those given true wait for the gate while the next queue up.
            List<int> order = new List<int>();
            AutoResetEvent running = new AutoResetEvent(false), gate = new AutoResetEvent(false);
            Func<int, bool, SlottedFunction> op = (n, wait) => new SlottedFunction(new Action(() =>
            {
                order.Add(n);
                if (wait) { running.Set(); gate.WaitOne(); }
            }), this, null);
            thread.Enslot(op(1, true), 1);
            Assert.True(running.WaitOne(5000));
            thread.Enslot(op(2, true), 2);
            thread.Enslot(op(3, false), 3);
            gate.Set();
            Assert.True(running.WaitOne(5000));
            thread.Enslot(op(30, true), 3);
            gate.Set();
            Assert.True(running.WaitOne(5000));
            thread.Enslot(op(4, false), 4);
            SlottedFunction last = op(5, false);
            thread.Enslot(last, 5);
            gate.Set();
            Assert.True(last.Complete.WaitOne(5000));
            Assert.Equal(new[] { 1, 2, 30, 4, 5 }, order);
            thread.Dispose();
            // The refused second instance did not count, so a new one can start once the first has gone.
            new OperationThread().Dispose();
        }
    }
}
