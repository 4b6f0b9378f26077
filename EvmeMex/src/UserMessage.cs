/*
 * Lets code ask the user something without holding a window of its own. Every Show overload fills
 * in defaults (no owner, empty caption, an OK button, no icon) and passes them to the
 * five-argument overload. That overload logs the message, wraps its arguments in an Item and hands
 * it to the ShowMessage subscriber, whose answer becomes Show's result.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// A message for the user, handed to the ShowMessage handler.
/// </summary>
public interface IUserMessage
{
	IWin32Window Owner { get; }
	string Message { get; }
	string Caption { get; }
	MessageBoxButtons Buttons { get; }
	MessageBoxIcon Icon { get; }
}

public delegate DialogResult UserMessageEventHandler ( IUserMessage message );

/// <summary>
/// Messages for the user. The program's start subscribes ShowMessage to show them; with no
/// subscriber a message is only logged and Show returns DialogResult.None.
/// </summary>
public static class UserMessage
{
	public static event UserMessageEventHandler ShowMessage;

	/// <summary>
	/// A private settable implementation, so subscribers see the message only through the read-only
	/// IUserMessage.
	/// </summary>
	class Item : IUserMessage
	{
		public IWin32Window Owner { get; set; }
		public string Message { get; set; }
		public string Caption { get; set; }
		public MessageBoxButtons Buttons { get; set; }
		public MessageBoxIcon Icon { get; set; }
	}

	public static DialogResult Show ( string message )
	{
		return Show ( null, message, "", MessageBoxButtons.OK, MessageBoxIcon.None );
	}

	public static DialogResult Show ( string message, string caption )
	{
		return Show ( null, message, caption, MessageBoxButtons.OK, MessageBoxIcon.None );
	}

	public static DialogResult Show ( string message, string caption, MessageBoxButtons buttons )
	{
		return Show ( null, message, caption, buttons, MessageBoxIcon.None );
	}

	public static DialogResult Show ( string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon )
	{
		return Show ( null, message, caption, buttons, icon );
	}

	public static DialogResult Show ( IWin32Window owner, string message, string caption )
	{
		return Show ( owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.None );
	}

	public static DialogResult Show ( IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon )
	{
		// This runs before the subscriber check, but Logger drops it at its default MaximumLevel:
		// Info is 4 and Status is 3.
		Logger.WriteLine ( LogLevel.Info, "UserMessage > {0}: {1}", caption, message );

		// Read once into a local so the null check and the call see the same delegate. With
		// several subscribers, only the last one's DialogResult comes back.
		UserMessageEventHandler handler = ShowMessage;
		if ( handler == null )
			return DialogResult.None;

		return handler ( new Item { Owner = owner, Message = message, Caption = caption, Buttons = buttons, Icon = icon } );
	}
}
