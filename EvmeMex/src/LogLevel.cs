using System;

/// <summary>
/// How important a log line is; lower values are more important. Logger writes a line only
/// when its level is at or below Logger.MaximumLevel. Spellings that mean the same level share
/// one value.
/// </summary>
public enum LogLevel
{
	CRITICAL = 0,
	Error = 1,
	ERROR = Error,
	Exception = Error,
	Warning = 2,
	Warn = Warning,
	Status = 3,
	STATUS = Status,
	Info = 4,
	INFO = Info,
	Loading = 5,
	Params = 6,
	TraceProgress = 7,
	Verbose = 8,
	Debug = 9,
	DEBUG = Debug,
	DEBUG_1 = 10,
	DebugLow = 11,
	DebugMinMax = 12,
	DebugMax = 13,
	debug10 = 14,
	debug11 = 15,
}
