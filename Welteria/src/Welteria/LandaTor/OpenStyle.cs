/*
 * Opening by File or by Wizard. File is zero, so it is the default.
 */
namespace Welteria.LandaTor
{
	public enum OpenStyle
	{
		File = 0,
		Wizard
	}


}
