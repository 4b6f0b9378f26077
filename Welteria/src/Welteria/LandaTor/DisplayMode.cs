/*
 * Which streams are shown. Values after AllStreams count up from zero.
 */
using System.Reflection;

namespace Welteria.LandaTor
{
	[Obfuscation(Feature = "rename", Exclude = true)]
	public enum DisplayMode
	{
		AllStreams = 0,
		OneStream,
		SelectedStreams,
        SelectedStreamsAndNewStreams

	}
}
