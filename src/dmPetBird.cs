using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
	/// <summary>
	/// The hero's battlebird, hatched from the egg in the bird egg pocket. It carries a copy of the
	/// egg's BirdStatInfo while it is out: toughness adds health, swiftness adds speed, the melee or
	/// ranged leaning and its champion points (pluck) add damage to those attacks, and it knows the
	/// powers it has learned. Its stats go back to the egg when it leaves the world or falls; a
	/// fallen bird is wounded until healed at the Academy.
	/// </summary>
	public class dmPetBird : dmMonster
	{
		BirdStatInfo myStatInfo;

		// What the bird's leanings added last time, so rescaling never stacks them.
		int iBaseAPGainBeforeLeanings = -1;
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

		/// <summary>
		/// Takes on the egg's stats and the powers they grant. The stat leanings take effect when
		/// the bird is next scaled to its level, which the egg does right after.
		/// </summary>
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

		/// <summary>
		/// The bird grows along with the hero.
		/// </summary>
		public void SetNewLevel(int iLevel)
		{
			ScaleMonsterToThreatLevel(iLevel, true);
		}

		/// <summary>
		/// Toughness (a negative tough/swift value) adds up to half again the bird's health, and
		/// swiftness adds up to 25 action points a turn. A melee leaning (positive) or a ranged one
		/// (negative) adds up to 50% damage to those attacks, and each champion point adds 2% to
		/// both.
		/// </summary>
		void ApplyBirdStatLeanings()
		{
			int iToughSwift = myStatInfo.birdStats[(int)EBirdStatAxis.toughspeedy];
			int iRangedMelee = myStatInfo.birdStats[(int)EBirdStatAxis.rangedmelee];

			if (iToughSwift < 0)
			{
				bool bWasFull = health >= maxHealth;
				maxHealth += maxHealth * (-iToughSwift) / 200;
				if (bWasFull)
				{
					health = maxHealth;
				}
			}

			if (iBaseAPGainBeforeLeanings < 0)
			{
				iBaseAPGainBeforeLeanings = baseAPGainPerTurn;
			}
			baseAPGainPerTurn = iBaseAPGainBeforeLeanings + (iToughSwift > 0 ? iToughSwift / 4 : 0);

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

		/// <summary>
		/// Besides its own powers, the bird knows every power it has learned and not had sealed.
		/// </summary>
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

		/// <summary>
		/// Teaches the bird a power at once, unless it has been sealed away. Unless silent, the log
		/// says so. Returns whether the bird now knows the power.
		/// </summary>
		public bool GrantPowerImmediately(string strPower, bool bSilent)
		{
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
			return specialPowers.Exists(p => p != null && p.ArchetypeName == strPower);
		}

		/// <summary>
		/// Console helper: sets the tough/swift and ranged/melee leanings (each -100 to 100) and
		/// keeps them on the egg.
		/// </summary>
		public void DebugSetStats(int iToughSwift, int iRangedMelee)
		{
			myStatInfo.birdStats[(int)EBirdStatAxis.toughspeedy] = Math.Max(-100, Math.Min(100, iToughSwift));
			myStatInfo.birdStats[(int)EBirdStatAxis.rangedmelee] = Math.Max(-100, Math.Min(100, iRangedMelee));
			ScaleMonsterToThreatLevel(iLevel, true);
			sprite = DetermineSpriteForBirdStats(myStatInfo);
			if (dmUtilities.theGame.dungeonMans != null)
			{
				dmUtilities.theGame.dungeonMans.UpdateActiveEggStatsWithCurrentPet();
			}
		}

		/// <summary>
		/// The first time a bird hatches, the hero is asked to name it (through its egg).
		/// </summary>
		public void NameBirdOnFirstHatching()
		{
			dmHero hero = dmUtilities.theGame.dungeonMans;
			dmBirdEgg egg = (hero != null) ? hero.GetItemForSlot(ESlot.ES_BirdEggPocket) as dmBirdEgg : null;
			if (egg != null)
			{
				egg.RenameBird();
			}
		}

		/// <summary>
		/// A fallen bird is wounded, and its egg keeps that.
		/// </summary>
		public override void Died(dmActor killer)
		{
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

		/// <summary>
		/// The look of a bird from its leanings: pet_bird_{tough|swift|plain}_{ranged|melee|plain}.
		/// </summary>
		public static dmSprite DetermineSpriteForBirdStats(BirdStatInfo info)
		{
			int iToughSwift = info.birdStats[(int)EBirdStatAxis.toughspeedy];
			int iRangedMelee = info.birdStats[(int)EBirdStatAxis.rangedmelee];

			string strBody = iToughSwift <= -34 ? "tough" : (iToughSwift >= 34 ? "swift" : "plain");
			string strStyle = iRangedMelee <= -34 ? "ranged" : (iRangedMelee >= 34 ? "melee" : "plain");

			return dmUtilities.theGame.theRenderer.GetSpriteByName("pet_bird_" + strBody + "_" + strStyle);
		}

		/// <summary>
		/// A stat axis in words: the first label for a negative value, the second for a positive
		/// one, e.g. "Tough 40", "Swift 15" or "Balanced Tough / Swift".
		/// </summary>
		public static string GetFriendlyStatDisplay(int iValue, string strNegativeLabel, string strPositiveLabel)
		{
			if (iValue < 0)
			{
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
