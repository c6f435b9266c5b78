/*
 * A pig-selling shopkeeper that reuses the dmShopkeeper dialog and restock flow but overrides its
 * hooks. Its greeting has two choices, and the first opens the shop. Its stock is rolled from a
 * pig table chosen by prestige. It restocks from a single Porkloin Inventory item, with a
 * guaranteed level-up capped at prestige 2. When the academy map unloads, it saves its stock into
 * an overworld script var. Unlike the base greeting, it never recalculates shop rank and refills
 * only when empty.
 */
namespace DungeonMans
{
	public class dmPigkeeper : dmShopkeeper
	{
		/// <summary>
		/// Replaces the base greeting without calling CalculateShopRank, so prestige here changes
		/// only through LevelUpMyShop. An empty shop whose script var tapped_out_by_player is
		/// "true" shows the sold-out dialog instead, and that dialog's restock path uses the
		/// overrides below.
		/// </summary>
		protected override void PostShopDialog(dmHero hero)
		{
			dmGame theGame = dmUtilities.theGame;
			if (IsInventoryEmpty())
			{
				if (this.GetScriptVar_String("tapped_out_by_player") == "true")
				{
					TellPlayerThatIHaveNoStuff(hero);
					return;//FORCE DIALOG OVER
				}
				PrepareShopInventory(theGame);
			}
			// Only response index 0 opens the shop in ProcessDialogResponse below; choosing index
			// 1 simply ends the conversation.
			string[] responses = new string[2];
			responses[0] = "Pigs? Yes, I would like to peruse your extended catalog of fine and fancy pigs.";
			responses[1] = "That's all for now!";
			string dialo = "Lookie here, a " + hero.GetFriendlyClassNameWithGender() + " I say woooo yeah whoa what now you doin' here!? Yeeeeeah! Pigs! I know you want some pigs. Pigsssss yeaaah!";
			dmDialogBox box = new dmDialogBox(this, dialo, responses);

			theGame.SpawnDialog(box);
		}

		/// <summary>
		/// One Porkloin Inventory is enough to restock, where the base class needs five purloined
		/// crates.
		/// </summary>
		protected override string GetItemArchetypeToRestockShop(ref int quantityRequired)
		{
			quantityRequired = 1;
			return "item_porkloin_inventory";
		}

		protected override string GetSpriteNameForRestockShop()
		{
			return "porkloin_inventory_sprite";
		}

		/// <summary>
		/// The base handler rolls 1d100 and levels up when the roll is at most this, so 100 makes
		/// every restock a level-up.
		/// </summary>
		protected override int GetShopLevelUpChance()
		{
			return 100;
		}

		public override void PrepareShopInventory(dmGame theGame)
		{
			// Prestige selects which pig sub-table is used, and each pig is then rolled from it at
			// level 0. Size example: 2d3+10 gives 12 to 16, plus prestige, so prestige 2 yields 14
			// to 18 pigs.
			string pigTable = dmUtilities.RollOnTable("shop_pigs", iShopPrestige);
			int iInventorySize = (dmUtilities.RollDice("2d3+10") + iShopPrestige);
			for (int i = 0; i < iInventorySize; ++i)
			{
				dmItem equip = null;
				string itemRoll = dmUtilities.RollOnTable(pigTable, 0);
				// Pigs are added on top of any existing stock; nothing is purged first.
				equip = theGame.SpawnItemFromArchetype(itemRoll, -1);
				equip.bStorebought = true;
				AddItemToInventoryList(equip);
			}
			bHasFilledWithShopInventory = true;
		}

		public override void PrepareShopInventory(dmGame theGame, int iForcedBaseShopRank)
		{
			//bypass iForcedBaseShopRank because its a shop level and thus doesn't really apply to a pig shop
			PrepareShopInventory(theGame);
		}

		/// <summary>
		/// Prestige stops at 2. A batch is added here, and the base restock handler then calls
		/// PrepareShopInventory again, so a level-up adds two batches.
		/// </summary>
		override protected void LevelUpMyShop()
		{
			if (this.iShopPrestige < 2)
			{
				this.iShopPrestige++;
			}
			PrepareShopInventory(dmUtilities.theGame);
		}

		/// <summary>
		/// The base ProcessDialogResponse is not called, so its bed-rental and trash-selling
		/// branches never run for this keeper.
		/// </summary>
		public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
		{
			if(iResponseNum != 0)
            {
				return;
            }
			OpenShop(theGame, theGame.dungeonMans);
		}

		override protected string GetPlayerLineForOfferingPurloinedInventory(bool bHasEnough)
		{
			if (bHasEnough)
			{
				// The count is read from GetItemArchetypeToRestockShop so the offer text shows the
				// required quantity (1); the returned archetype name is discarded.
				int trash = 0;
				GetItemArchetypeToRestockShop(ref trash);
				return "I can give you ^o" + trash.ToString() + " Porkloin Inventory^7, full of pigs that you can sell back to me.";
			}
			return "Maybe one day I'll just happen to come across crates... full of pigs? Will I? Really?";
		}

		/// <summary>
		/// Runs the base unload first. Only when leaving the academy map, it stores the stock in
		/// the overworld script var academy_pigshop. The stock is written in the archetype,count
		/// form from ExportInventoryArchetypesToString, or as "empty", which
		/// LoadInventoryFromString reads back.
		/// </summary>
		public override void OnMapUnload(wgWorldData exitMap)
		{
			base.OnMapUnload(exitMap);
			if(exitMap is dmAcademy)
			{
				dmGazetteer.SetMapScriptVar_String("academy_pigshop", this.ExportInventoryArchetypesToString(), "overworld", dmScriptVar.EVarFlags_Action.action_none);
			}
		}
	}
}
