namespace Gartenia.Util.ProgressReporting
{
	/// <summary>
	/// What a long-running operation reports about its progress.
	/// </summary>
	public interface IProgressReporter
	{
		void SetActivityName(string activityName);

		void SetTotalSteps(uint totalSteps);

		void Step();

		void Reset();
	}
}
