/*
 * Lists log severity levels from Verbose through Error, plus Off.
 */
namespace SPAInternal
{
	public enum LogType
	{
		Verbose,
		Info,
		Warning,
		Error,
		Off
	}
}
