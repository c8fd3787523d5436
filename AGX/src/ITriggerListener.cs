namespace AGX
{
	/// <summary>
	/// Told the name of each script just before RunScript starts it.
	/// </summary>
	public interface ITriggerListener
	{
		void OnTrigger(string TriggerName);
	}
}
