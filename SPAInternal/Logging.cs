namespace SPAInternal
{
	public enum LogType
	{
		Verbose,
		Info,
		Warning,
		Error,
		Off,
		Trace = Verbose,
		Detailed = Verbose,
		LogDebug = Verbose,
		FILE = Verbose,
		LogInfo = Info,
		ERROR = Error
	}
}
