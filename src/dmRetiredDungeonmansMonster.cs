using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
	/// <summary>
	/// A retired hero of an earlier run, out in the world as an ally: made from the hero when they
	/// retire (CopyFromHero), saved to the wandering heroes folder and later met on the overworld,
	/// sometimes ambushed by monsters that must all die, or arriving to save a hero in trouble.
	/// </summary>
	public class dmRetiredDungeonmansMonster : dmMonster
	{
		public bool bBeingAmbushed;                 // some of the monsters on its need-to-die list still live
		public int turnsBetweenHealingPotionUse;    // counts down every turn of its AI
		string strRetiredHeroSprite;
		List<dmCreature> creaturesThatNeedToDie;
		List<int> idsOfCreaturesThatNeedToDie;      // only between loading and PostLoadCleanup

		public dmRetiredDungeonmansMonster() : base()
		{
			creaturesThatNeedToDie = new List<dmCreature>();
		}

		/// <summary>
		/// Becomes a copy of the hero: name, look, class and title, level, health, stats, masteries,
		/// perks, powers and the gear the hero has equipped (as fresh items with the same
		/// enchantments).
		/// </summary>
		public void CopyFromHero(dmHero hero)
		{
			dmGame theGame = dmUtilities.theGame;

			Name = hero.Name;
			strRetiredHeroSprite = hero.strHeroSprite;
			if (!string.IsNullOrEmpty(strRetiredHeroSprite))
			{
				AssignSprite(theGame.theRenderer.GetSpriteByName(strRetiredHeroSprite));
			}
			strCharacterClassArch = hero.strCharacterClassArch;
			strFriendlyClassName = hero.strFriendlyClassName;
			gender = hero.gender;
			iLevel = hero.iLevel;

			// Base stats without the hero's perks, which are copied below and add their part
			// again.
			for (int i = 0; i < baseStats.Length; i++)
			{
				int iStat = hero.GetBaseStat((CharacterStat)i);
				foreach (dmPerk perk in hero.GetPerks())
				{
					iStat -= perk.statModifiers[i];
				}
				baseStats[i] = iStat;
			}

			masteries.Clear();
			foreach (dmMastery heroMastery in hero.masteries)
			{
				dmMastery mastery = new dmMastery();
				mastery.InitFromArchetype(heroMastery);
				mastery.iPointsSpentByPlayer = heroMastery.iPointsSpentByPlayer;
				mastery.iMasteryLevel = heroMastery.iMasteryLevel;
				mastery.SetMasteryInfo(theGame);
				masteries.Add(mastery);
			}

			foreach (dmPerk perk in hero.GetPerks())
			{
				AssignPerk(perk);
			}

			// The hero's gear, item by item; an item in two slots is copied once.
			Dictionary<dmEquippable, dmItem> copies = new Dictionary<dmEquippable, dmItem>();
			for (ESlot slot = ESlot.ES_Head; slot <= ESlot.ES_Last; slot++)
			{
				dmEquippable heroItem = hero.equippedItems[(int)slot];
				if (heroItem == null || heroItem is dmBirdEgg)
				{
					continue;
				}
				dmItem copy;
				if (!copies.TryGetValue(heroItem, out copy))
				{
					copy = theGame.SpawnItemFromArchetype(heroItem.ArchetypeName);
					if (copy == null)
					{
						continue;
					}
					copy.iMagicPlusToItem = heroItem.iMagicPlusToItem;
					foreach (dmMagicModifier mod in heroItem.magicModifiers)
					{
						copy.AddEnchantment(mod);
					}
					copy.bIsIdentified = true;
					copies.Add(heroItem, copy);
					AddItemToInventoryList(copy);
				}
				EquipItemInSlot(copy, slot);
			}

			foreach (dmSpecialPower power in hero.specialPowers)
			{
				if (power != null && !strPowersToLoad.Contains(power.ArchetypeName))
				{
					strPowersToLoad.Add(power.ArchetypeName);
				}
			}
			LoadUpSpecialPowers(theGame);

			RecalculateBecauseOfPerkChange();
			maxHealth = hero.maxHealth;
			health = maxHealth;
		}

		/// <summary>
		/// Monsters ambushing this hero; it is being ambushed until they are all dead.
		/// </summary>
		public void AddCreaturesToNeedToDieList(IEnumerable<dmCreature> creatures)
		{
			if (creatures == null)
			{
				return;
			}
			foreach (dmCreature c in creatures)
			{
				if (c != null && !creaturesThatNeedToDie.Contains(c))
				{
					creaturesThatNeedToDie.Add(c);
				}
			}
			bBeingAmbushed = creaturesThatNeedToDie.Count > 0;
		}

		public override void Update(dmGame theGame)
		{
			if (creaturesThatNeedToDie.Count > 0)
			{
				creaturesThatNeedToDie.RemoveAll(c => c.bDead || c.bRemove || c.health <= 0);
			}
			bBeingAmbushed = creaturesThatNeedToDie.Count > 0;

			base.Update(theGame);
		}

		/// <summary>
		/// Keeps the stats copied from the hero instead of a monster's defaults.
		/// </summary>
		public override void RecalculateStats()
		{
			RecalculateAndCacheCombatStats();
		}

		#region Save Game

		public override void WriteToSaveGame(EvlatroWriter_XML writer)
		{
			writer.WriteStartElement("dmRetiredDungeonmansMonster");
			writer.WriteIfNotNullOrEmpty("herosprite", strRetiredHeroSprite);
			writer.WriteIfNonZero("potionturns", turnsBetweenHealingPotionUse);
			foreach (dmCreature c in creaturesThatNeedToDie)
			{
				writer.WriteElementString("needtodie", c.m_id.ToString());
			}
			writer.WriteEndElement();

			base.WriteToSaveGame(writer);
		}

		public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmRetiredDungeonmansMonster")
			{
				if (reader.IsEmptyElement)
				{
					reader.Read();
				}
				else
				{
					reader.Read();
					while (reader.NodeType != XmlNodeType.EndElement)
					{
						switch (reader.Name)
						{
							case "herosprite":
								strRetiredHeroSprite = reader.ReadElementContentAsString();
								break;
							case "potionturns":
								turnsBetweenHealingPotionUse = reader.ReadElementContentAsInt();
								break;
							case "needtodie":
								if (idsOfCreaturesThatNeedToDie == null)
								{
									idsOfCreaturesThatNeedToDie = new List<int>();
								}
								idsOfCreaturesThatNeedToDie.Add(reader.ReadElementContentAsInt());
								break;
							default:
								reader.ReadElementContentAsString();
								break;
						}
					}
					reader.ReadEndElement();
				}
			}

			base.ReadFromSaveGame(reader, theGame);
		}

		public override void PostLoadCleanup(dmGame theGame)
		{
			base.PostLoadCleanup(theGame);

			if (!string.IsNullOrEmpty(strRetiredHeroSprite))
			{
				AssignSprite(theGame.theRenderer.GetSpriteByName(strRetiredHeroSprite));
			}

			// Ambushers are found again by id once every actor is loaded.
			if (idsOfCreaturesThatNeedToDie != null)
			{
				foreach (int id in idsOfCreaturesThatNeedToDie)
				{
					dmCreature c = dmUtilities.GetGameActorByID(id) as dmCreature;
					if (c != null)
					{
						creaturesThatNeedToDie.Add(c);
					}
				}
				idsOfCreaturesThatNeedToDie = null;
			}
			bBeingAmbushed = creaturesThatNeedToDie.Count > 0;
		}

		#endregion
	}
}
