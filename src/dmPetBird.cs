/*
 * A pet monster whose BirdStatInfo comes from the hero's egg and shapes the creature built on top
 * of it. Scaling to a threat level runs the base scaling first, then layers the bird's leanings
 * onto health, action-point gain and attack damage multipliers. Powers load from the base, then
 * the stat info's sealed list removes some and its unlocked list adds others. Console stat changes
 * and the first death push the current stats back to the hero's active egg. Saving writes the
 * bird's element before the base data, and loading reads it back in that same order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
	// The hero's battlebird, hatched from the egg in the bird egg pocket. Its stats go back to the egg
	// when it leaves the world or falls; a fallen bird is wounded until healed at the Academy.
	public class dmPetBird : dmMonster
	{
		BirdStatInfo myStatInfo;

		// What the bird's leanings added last time, so rescaling never stacks them.
		int iBaseAPGainBeforeLeanings = -1;
		/// <summary>
		/// The multiplier already added to each melee attack; the next pass adds only the
		/// difference, e.g. 0.30 now after 0.26 before adds 0.04.
		/// </summary>
		float fMeleeBonusApplied;
		float fRangedBonusApplied;

		public dmPetBird() : base()
		{
			myStatInfo = new BirdStatInfo();
		}

		public BirdStatInfo GetStatInfo()
		{
			return myStatInfo;
		}

		// The leanings take effect when the egg scales the bird to its level, right after.
		public void BuildFromInfo(BirdStatInfo info)
		{
			myStatInfo.CopyFrom(info);
			LoadUpSpecialPowers(dmUtilities.theGame);
		}

		public override void ScaleMonsterToThreatLevel(int iThreatLevel, bool bForceScaling = false)
		{
			base.ScaleMonsterToThreatLevel(iThreatLevel, bForceScaling);
			ApplyBirdStatLeanings();
		}

		public void SetNewLevel(int iLevel)
		{
			ScaleMonsterToThreatLevel(iLevel, true);
		}

		// A negative tough/swift value is toughness, a negative ranged/melee value a ranged leaning.
		void ApplyBirdStatLeanings()
		{
			int iToughSwift = myStatInfo.birdStats[(int)EBirdStatAxis.toughspeedy];
			int iRangedMelee = myStatInfo.birdStats[(int)EBirdStatAxis.rangedmelee];

			if (iToughSwift < 0)
			{
				bool bWasFull = health >= maxHealth;
				// Integer maths on the lean toward tough: maxHealth 100 with a value of -60 gains
				// 100*60/200 = 30, giving 130. A bird at full health stays full; otherwise health
				// is left as it was.
				maxHealth += maxHealth * (-iToughSwift) / 200;
				if (bWasFull)
				{
					health = maxHealth;
				}
			}

			// The -1 sentinel records the AP gain from the first pass. A swift value of 50 then
			// adds 50/4 = 12 AP per turn, and toughness adds none.
			if (iBaseAPGainBeforeLeanings < 0)
			{
				iBaseAPGainBeforeLeanings = baseAPGainPerTurn;
			}
			baseAPGainPerTurn = iBaseAPGainBeforeLeanings + (iToughSwift > 0 ? iToughSwift / 4 : 0);

			// Champion points add to both bonuses. A ranged/melee value of 40 with 3 points gives
			// a melee bonus of 0.2+0.06 = 0.26 and a ranged bonus of 0.06.
			float fPluck = myStatInfo.championPointsEarned * 0.02f;
			float fMeleeBonus = Math.Max(iRangedMelee, 0) / 200f + fPluck;
			float fRangedBonus = Math.Max(-iRangedMelee, 0) / 200f + fPluck;
			if (meleeAttacks != null)
			{
				foreach (dmDamageModifier attack in meleeAttacks)
				{
					attack.fDamageMultiplier += fMeleeBonus - fMeleeBonusApplied;
				}
			}
			if (rangedAttacks != null)
			{
				foreach (dmDamageModifier attack in rangedAttacks)
				{
					attack.fDamageMultiplier += fRangedBonus - fRangedBonusApplied;
				}
			}
			fMeleeBonusApplied = fMeleeBonus;
			fRangedBonusApplied = fRangedBonus;
		}

		public override void LoadUpSpecialPowers(dmGame theGame)
		{
			base.LoadUpSpecialPowers(theGame);

			specialPowers.RemoveAll(p => p != null && myStatInfo.powersSealedArchetypes.Contains(p.ArchetypeName));
			foreach (string strPower in myStatInfo.powersUnlockedArchetypes)
			{
				AddPowerIfMissing(theGame, strPower);
			}
		}

		void AddPowerIfMissing(dmGame theGame, string strPower)
		{
			// Matching is by archetype name. A name that resolves to nothing, or to a non-power,
			// adds nothing.
			if (specialPowers.Exists(p => p != null && p.ArchetypeName == strPower))
			{
				return;
			}
			dmSpecialPower power = theGame.GetNewGenerationDataArchetype(strPower) as dmSpecialPower;
			if (power != null)
			{
				specialPowers.Add(power);
			}
		}

		public bool GrantPowerImmediately(string strPower, bool bSilent)
		{
			// Fails for empty or sealed names. Otherwise the name is recorded as unlocked even if
			// its archetype cannot be built.
			if (string.IsNullOrEmpty(strPower) || myStatInfo.powersSealedArchetypes.Contains(strPower))
			{
				return false;
			}

			dmGame theGame = dmUtilities.theGame;
			if (!myStatInfo.powersUnlockedArchetypes.Contains(strPower))
			{
				myStatInfo.powersUnlockedArchetypes.Add(strPower);
			}
			AddPowerIfMissing(theGame, strPower);

			if (!bSilent)
			{
				dmSpecialPower power = theGame.ReadUniqueGenerationDataArchetype<dmSpecialPower>(strPower);
				theGame.AddStringToLog("^3" + Name + "^7 learned ^3" + (power != null ? power.GetHotbarableName() : strPower) + "^7!");
			}
			// True only if the power is now actually on the bird, so an unresolvable name returns
			// false while staying in the unlocked list.
			return specialPowers.Exists(p => p != null && p.ArchetypeName == strPower);
		}

		// Console helper.
		public void DebugSetStats(int iToughSwift, int iRangedMelee)
		{
			// Both axes are clamped to -100..100, then the bird is force-rescaled at its current
			// level and its sprite is picked again.
			myStatInfo.birdStats[(int)EBirdStatAxis.toughspeedy] = Math.Max(-100, Math.Min(100, iToughSwift));
			myStatInfo.birdStats[(int)EBirdStatAxis.rangedmelee] = Math.Max(-100, Math.Min(100, iRangedMelee));
			ScaleMonsterToThreatLevel(iLevel, true);
			sprite = DetermineSpriteForBirdStats(myStatInfo);
			if (dmUtilities.theGame.dungeonMans != null)
			{
				dmUtilities.theGame.dungeonMans.UpdateActiveEggStatsWithCurrentPet();
			}
		}

		public void NameBirdOnFirstHatching()
		{
			dmHero hero = dmUtilities.theGame.dungeonMans;
			dmBirdEgg egg = (hero != null) ? hero.GetItemForSlot(ESlot.ES_BirdEggPocket) as dmBirdEgg : null;
			if (egg != null)
			{
				egg.RenameBird();
			}
		}

		public override void Died(dmActor killer)
		{
			// The bDead guard means only the first call marks the bird wounded and updates the
			// egg.
			if (!bDead)
			{
				myStatInfo.bWounded = true;
				if (dmUtilities.theGame.dungeonMans != null)
				{
					dmUtilities.theGame.dungeonMans.UpdateActiveEggStatsWithCurrentPet();
				}
			}
			base.Died(killer);
		}

		public static dmSprite DetermineSpriteForBirdStats(BirdStatInfo info)
		{
			int iToughSwift = info.birdStats[(int)EBirdStatAxis.toughspeedy];
			int iRangedMelee = info.birdStats[(int)EBirdStatAxis.rangedmelee];

			// At -34 or below the body is tough, at 34 or above swift; e.g. -40 and 10 give
			// "pet_bird_tough_plain".
			string strBody = iToughSwift <= -34 ? "tough" : (iToughSwift >= 34 ? "swift" : "plain");
			string strStyle = iRangedMelee <= -34 ? "ranged" : (iRangedMelee >= 34 ? "melee" : "plain");

			return dmUtilities.theGame.theRenderer.GetSpriteByName("pet_bird_" + strBody + "_" + strStyle);
		}

		public static string GetFriendlyStatDisplay(int iValue, string strNegativeLabel, string strPositiveLabel)
		{
			if (iValue < 0)
			{
				// -25 with Tough/Swift gives "^3Tough^7 25"; zero gives "Balanced Tough / Swift".
				return "^3" + strNegativeLabel + "^7 " + (-iValue);
			}
			if (iValue > 0)
			{
				return "^3" + strPositiveLabel + "^7 " + iValue;
			}
			return "Balanced " + strNegativeLabel + " / " + strPositiveLabel;
		}

		#region Save Game

		public override void WriteToSaveGame(EvlatroWriter_XML writer)
		{
			writer.WriteStartElement("dmPetBird");
			writer.WriteElementString("birdstats", myStatInfo.GetSaveDataString());
			writer.WriteEndElement();

			base.WriteToSaveGame(writer);
		}

		public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmPetBird")
			{
				reader.Read();
				// Child elements other than birdstats are read and discarded.
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					switch (reader.Name)
					{
						case "birdstats":
							myStatInfo.LoadFromSaveDataString(reader.ReadElementContentAsString());
							break;
						default:
							reader.ReadElementContentAsString();
							break;
					}
				}
				reader.ReadEndElement();
			}

			base.ReadFromSaveGame(reader, theGame);
		}

		#endregion
	}
}
