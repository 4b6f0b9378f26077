/*
 * Load progress states. NotLoaded is zero, so it is the default value.
 */
using System.Reflection;

namespace Welteria.LandaTor
{
	[Obfuscation(Feature = "rename", Exclude = true)]
	public enum LoadState
	{
		NotLoaded = 0,
		Loaded,
		LoadInProgress
	}
}
