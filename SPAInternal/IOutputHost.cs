/*
 * Contract for an output host that reports whether it can print, and prints.
 */
namespace SPAInternal
{
	public interface IOutputHost
	{
		bool CanPrint { get; }

		void Print();
	}
}
