namespace Gartenia.Util.ProgressReporting.DelegateArgs
{
	/// <summary>
	/// Handler signature for events that carry ActivityNameChangedEventArgs.
	/// </summary>
	public delegate void ActivityNameChangedHandler(object sender, ActivityNameChangedEventArgs e);
}
