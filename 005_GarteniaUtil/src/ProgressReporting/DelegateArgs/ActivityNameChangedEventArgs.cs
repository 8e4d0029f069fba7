/*
 * Event data pairing an activity's name before a change with its name after.
 */
namespace Gartenia.Util.ProgressReporting.DelegateArgs
{
	public class ActivityNameChangedEventArgs : EventArgs
	{
		public string OldName { get; }

		public string NewName { get; }

		public ActivityNameChangedEventArgs(string oldName, string newName)
		{
			OldName = oldName;
			NewName = newName;
		}
	}
}
