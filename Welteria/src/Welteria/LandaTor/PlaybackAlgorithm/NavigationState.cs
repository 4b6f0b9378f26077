/*
 * Captures a navigator's per-stream active flags, its SetNewStreamsActive setting, its current
 * time and its hash code when constructed. Nothing updates these values afterwards, so they stay a
 * fixed snapshot.
 */
namespace Welteria.LandaTor.PlaybackAlgorithm
{
    public class NavigationState
    {
        bool[] active;
        public NavigationTime currentTime { get; private set; }
        public bool setNewStreamsActive { get; private set; }
        public readonly int navigatorHashCode;

        public NavigationState(TrackNavigator navigator)
        {
            navigatorHashCode = navigator.GetHashCode();
            int count = navigator.StreamCount;
            // The array is sized to the stream count at capture time, so IsStreamActive with an
            // index at or beyond that count throws IndexOutOfRangeException.
            active = new bool[count];
            for (int i = 0; i < count; i++)
            {
                active[i] = navigator.IsStreamActive(i);
            }

            setNewStreamsActive = navigator.SetNewStreamsActive;

            currentTime = navigator.CurrentTime;
        }

        public int StreamCount
        {
            get { return active.Length; }
        }

        public bool IsStreamActive(int trackStreamIndex)
        {
            return active[trackStreamIndex];
        }
    }
}
