namespace Welteria.CCTVModel
{
    /// <summary>
    /// The thread on which decoders and playback carry out their work.
    /// </summary>
    public interface IActivityThread
    {
    }

    public sealed class ActivityThread : IActivityThread
    {
        private static readonly ActivityThread instance = new ActivityThread();

        private ActivityThread()
        {
        }

        public static IActivityThread Instance
        {
            get { return instance; }
        }
    }
}
