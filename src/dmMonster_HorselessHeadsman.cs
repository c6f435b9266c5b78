namespace DungeonMans
{
	/// <summary>
	/// The Horseless Headsman, boss of the Halloween hollow. Beating him is remembered on the hero
	/// ("have_defeated_horseless_headsmans"), which ends his ghost's haunting of the Academy.
	/// </summary>
	public class dmMonster_HorselessHeadsman : dmMonster
	{
		public dmMonster_HorselessHeadsman() : base()
		{
		}

		public override void Died(dmActor killer)
		{
			dmHero hero = dmUtilities.theGame.dungeonMans;
			if (!bDead && hero != null)
			{
				hero.SetScriptVar_Old("have_defeated_horseless_headsmans", "true", dmScriptVar.EVarFlags_Action.action_none);
			}
			base.Died(killer);
		}
	}
}
