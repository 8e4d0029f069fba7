/*
 * Tracks an activity's progress as a name, a total step count and a current step count, raising an
 * event for each when it changes. Each mutator saves the old value, assigns the new one and then
 * notifies. The notify helpers return early when old equals new, so handlers see only real
 * changes. Step and Steps raise the total when the current count passes it. Finish and Reset move
 * only the current count.
 */
using Gartenia.Util.ProgressReporting.DelegateArgs;

namespace Gartenia.Util.ProgressReporting
{
	public class ProgressReporter : IProgressReporter
	{
		public string ActivityName { get; private set; }

		public uint TotalSteps { get; private set; }

		public uint CurrentSteps { get; private set; }

		public event ActivityNameChangedHandler? ActivityNameChanged;

		public event StepCountChangedHandler? TotalStepCountChanged;

		public event StepCountChangedHandler? CurrentStepCountChanged;

		/// <summary>
		/// Starting values raise no events, and CurrentSteps begins at zero.
		/// </summary>
		public ProgressReporter(string activityName = "", uint totalSteps = 0)
		{
			ActivityName = activityName;
			TotalSteps = totalSteps;
		}

		public void SetActivityName(string activityName)
		{
			var old = ActivityName;
			ActivityName = activityName;
			NotifyActivityNameChanged(old, ActivityName);
		}

		public void SetTotalSteps(uint totalSteps)
		{
			var old = TotalSteps;
			TotalSteps = totalSteps;
			NotifyTotalStepCountChanged(old, TotalSteps);
		}

		public void Step()
		{
			var old = CurrentSteps;
			// With total 3 and current 3, Step makes current 4. That sets total to 4 and fires
			// TotalStepCountChanged(3, 4) before CurrentStepCountChanged(3, 4).
			if (++CurrentSteps > TotalSteps)
			{
				SetTotalSteps(CurrentSteps);
			}
			NotifyCurrentStepCountChanged(old, CurrentSteps);
		}

		public void Steps(uint stepCount)
		{
			var old = CurrentSteps;
			if ((CurrentSteps += stepCount) > TotalSteps)
			{
				SetTotalSteps(CurrentSteps);
			}
			NotifyCurrentStepCountChanged(old, CurrentSteps);
		}

		public void Finish()
		{
			var old = CurrentSteps;
			CurrentSteps = TotalSteps;
			NotifyCurrentStepCountChanged(old, CurrentSteps);
		}

		public void Reset()
		{
			var old = CurrentSteps;
			CurrentSteps = 0;
			NotifyCurrentStepCountChanged(old, CurrentSteps);
		}

		private void NotifyActivityNameChanged(string oldActivityName, string newActivityName)
		{
			if (oldActivityName == newActivityName)
			{
				return;
			}
			ActivityNameChangedEventArgs eventArgs = new ActivityNameChangedEventArgs(oldActivityName, newActivityName);
			ActivityNameChanged?.Invoke(this, eventArgs);
		}

		private void NotifyTotalStepCountChanged(uint oldStepCount, uint newStepCount)
		{
			if (oldStepCount == newStepCount)
			{
				return;
			}
			StepCountChangedEventArgs eventArgs = new StepCountChangedEventArgs(oldStepCount, newStepCount);
			TotalStepCountChanged?.Invoke(this, eventArgs);
		}

		private void NotifyCurrentStepCountChanged(uint oldStepCount, uint newStepCount)
		{
			if (oldStepCount == newStepCount)
			{
				return;
			}
			StepCountChangedEventArgs eventArgs = new StepCountChangedEventArgs(oldStepCount, newStepCount);
			CurrentStepCountChanged?.Invoke(this, eventArgs);
		}
	}
}
