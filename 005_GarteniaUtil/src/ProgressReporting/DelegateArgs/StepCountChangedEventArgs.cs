/*
 * Event data pairing a step count before a change with the count after it.
 */
namespace Gartenia.Util.ProgressReporting.DelegateArgs
{
	public class StepCountChangedEventArgs : EventArgs
	{
		public uint OldStepCount { get; }

		public uint NewStepCount { get; }

		public StepCountChangedEventArgs(uint oldStepCount, uint newStepCount)
		{
			OldStepCount = oldStepCount;
			NewStepCount = newStepCount;
		}
	}
}
