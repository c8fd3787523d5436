namespace AGX
{
	/// <summary>
	/// The default is to move to the next node with no delay.
	/// </summary>
	public struct NodeActionData
	{
		public NodeActionData(NodeAction nodeAction)
		{
			this.NodeAction = nodeAction;
			this.TargetNodeID = -1;
			this.MillisecondsTillContinue = 0;
		}

		public float MillisecondsTillContinue;

		public NodeAction NodeAction;

		public int TargetNodeID;
	}

	/// <summary>
	/// Continue honors MillisecondsTillContinue; ContinueNow moves on in the same update; Stay
	/// repeats the node next update; Stop halts the script. The other names are the game's nodes'
	/// words for one of these four.
	/// </summary>
	public enum NodeAction
	{
		Continue,
		ContinueNow,  
		Stay,
		Stop,
		Proceed = Continue, Next = Continue, End = Continue, Finished = Continue, Move = Continue,
		EndProcessing = Continue, Stall = Continue,
		ContinueToNextNodeImmediately = ContinueNow,
		Wait = Stay, Waiting = Stay, Running = Stay, ProcessNextFrame = Stay, Complete = Stay,
		Kill = Stop, ErrorEnd = Stop, LogicError = Stop
	}
	
	public enum ScriptState
	{
		Stopped,
		Running
	}	
}
