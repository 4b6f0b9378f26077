using System.Diagnostics;

namespace UsbLibrary
{
	#region Event Handlers
	
	//Represents the method that handles the DataReceived event
	//of a USB device.
	internal delegate void DataReceivedEventHandler(
object sender, DataReceivedEventArgs args);
	
	
	//Represents the method that handles the DataSend event
	//of a USB device.
	internal delegate void DataSendEventHandler(
object sender, DataSendEventArgs args);
	
	#endregion
}
