/*
 * Contract for a document that reports whether printing is possible, and prints.
 */
namespace SPAInternal
{
	public interface ISPADocument
	{
		bool CanPrint { get; }

		void Print();
	}
}
