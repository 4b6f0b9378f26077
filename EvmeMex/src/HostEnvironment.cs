/// <summary>
/// Where the viewer runs: on its own, licensed through a licence key server, inside the Cabinet
/// host, or driven by another program over IPC.
/// </summary>
public enum HostEnvironment
{
	Local,
	LicenseKeyServer,
	Cabinet,
	IPC
}
