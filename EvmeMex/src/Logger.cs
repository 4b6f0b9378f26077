using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The application log. A line is written when its level is at or below MaximumLevel and, for
/// a tagged line, when its tag is one of those set in TagFilter. Written lines go to the file
/// given to SetFile and to the Message event.
/// </summary>
public static class Logger
{
	public delegate void MessageEventHandler ( LogLevel level, string message );

	/// <summary>
	/// The log sink handed to the decoder engine.
	/// </summary>
	public delegate void LoggingCallback ( int level, string message );

	public static event MessageEventHandler Message;

	static LogLevel maximumLevel = LogLevel.Status;
	static StreamWriter writer;
	static readonly object sync = new object ();

	public static LogLevel MaximumLevel
	{
		get { return maximumLevel; }
		set { maximumLevel = value; }
	}

	/// <summary>
	/// The tags whose lines are written. Empty until Set; untagged lines are not filtered.
	/// </summary>
	public static class TagFilter
	{
		static HashSet<string> tags = new HashSet<string> ( StringComparer.OrdinalIgnoreCase );

		/// <summary>
		/// Replaces the tags with those in the text, separated by spaces, commas or semicolons.
		/// </summary>
		public static void Set ( string text )
		{
			HashSet<string> newTags = new HashSet<string> ( StringComparer.OrdinalIgnoreCase );
			if ( text != null )
			{
				foreach ( string tag in text.Split ( new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries ) )
					newTags.Add ( tag );
			}
			tags = newTags;
		}

		internal static bool Passes ( string tag )
		{
			return tag == null || tags.Contains ( tag );
		}
	}

	/// <summary>
	/// Appends the log to the file at path, creating it if needed. Throws if the file cannot be opened.
	/// </summary>
	public static void SetFile ( string path )
	{
		StreamWriter newWriter = new StreamWriter ( path, true );
		newWriter.AutoFlush = true;
		lock ( sync )
		{
			if ( writer != null )
				writer.Dispose ();
			writer = newWriter;
		}
	}

	public static void WriteLine ( string format, params object[] args )
	{
		Write ( null, LogLevel.Info, format, args );
	}

	public static void WriteLine ( LogLevel level, string format, params object[] args )
	{
		Write ( null, level, format, args );
	}

	public static void WriteLine ( string tag, LogLevel level, string format, params object[] args )
	{
		Write ( tag, level, format, args );
	}

	public static void WriteLineNative ( int level, string message )
	{
		Write ( null, (LogLevel)level, message, null );
	}

	static void Write ( string tag, LogLevel level, string format, object[] args )
	{
		if ( level > maximumLevel || !TagFilter.Passes ( tag ) )
			return;

		string message = ( args == null || args.Length == 0 ) ? format : String.Format ( format, args );
		if ( tag != null )
			message = tag + " > " + message;

		lock ( sync )
		{
			if ( writer != null )
				writer.WriteLine ( "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message );
		}

		MessageEventHandler handler = Message;
		if ( handler != null )
			handler ( level, message );
	}
}
