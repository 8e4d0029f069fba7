namespace Gartenia.Util.ProgressReporting.DelegateArgs
{
	/// <summary>
	/// Handler signature for events that carry StepCountChangedEventArgs.
	/// </summary>
	public delegate void StepCountChangedHandler(object sender, StepCountChangedEventArgs e);
}
