namespace SPAInternal
{
	public interface ISPAAutomation
	{
		bool Initialize();

		bool DoScore(string fileName);

		/// <summary>
		/// These Run methods return void, so callers get no success flag.
		/// </summary>
		void RunLongestPath();

		void RunScheduleCompare();

		void RunCircularDependencyCheck();

		void RunDCMAAssessment();

		/// <summary>
		/// Return to main frame.
		/// </summary>
		void Return();
	}
}
