namespace DungeonMans
{
	/// <summary>
	/// Academy curator in the museum. The Academy's research turns into mysterious items of rank 1
	/// to 5, which she keeps; a hero who walks up to her can have one of a chosen rank revealed.
	/// </summary>
	public class NPCAcademyCurator : dmTownsmans
	{
		public NPCAcademyCurator()
		{
			bDontSwapWithHero = true;
		}

		/// <summary>
		/// Only the hero walking into her starts a conversation; it never enters her tile.
		/// </summary>
		public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
		{
			if (encroacher != theGame.dungeonMans)
			{
				return base.EncroachedBy(encroacher, theGame);
			}

			bool bHasItems = false;
			for (int iRank = 0; iRank < dmGazetteer.museumIdentifiedItemsCount.Length; iRank++)
			{
				if (dmGazetteer.museumIdentifiedItemsCount[iRank] > 0)
				{
					bHasItems = true;
				}
			}

			if (bHasItems)
			{
				theGame.museumIdentifyItemsDialog.OpenDialog();
				// The dialog opens on the lowest rank that has items.
				while (!theGame.museumIdentifyItemsDialog.HasItemsOfRank(theGame.museumIdentifyItemsDialog.iSelectedItemRank + 1))
				{
					theGame.museumIdentifyItemsDialog.iSelectedItemRank++;
				}
			}
			else
			{
				dmDialogBox dialog = new dmDialogBox(this, "Welcome to the museum! When the Academy's research turns up mysterious items, bring me your curiosity and I will reveal them for you.", new string[] { "I'll be back." });
				theGame.SpawnDialog(dialog);
			}
			return false;
		}
	}
}
