namespace DungeonMans
{
	/// <summary>
	/// A boss whose fight is driven by its own script (dialog, phases, set pieces) on top of the
	/// usual monster behaviour. strDialogPhase records where in its script the fight is.
	/// </summary>
	public class dmScriptedEventBoss : dmMonster
	{
		public string strDialogPhase;

		public dmScriptedEventBoss() : base()
		{
		}
	}
}
