/*
 * Runs a creature's per-turn upkeep and AI turn, copies archetype data into new creatures, and
 * saves and loads creature state as XML. TickDownStatusEffects applies each status effect's
 * damage, healing, drains and per-round powers, then rebuilds the condition text list through
 * ApplyConditionTextForEffectRightNow. TakeAction spends a turn on casting progress, scripted AI
 * hooks or pathing, in that order of precedence. WriteToSaveGame and ReadFromSaveGame must stay in
 * step: the reader matches element names and reads counted runs of elements in the order the
 * writer emits them. Both handle the dmCreature element first and then pass on to the base class.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using static DungeonMans.dmActorSpecialAction;

namespace DungeonMans
{
	public partial class dmCreature : dmUpdateActor
	{
		public virtual void TickDownStatusEffects()
		{
			// The game is fetched once here and used for every log line, emitter and floating
			// number below.
			dmGame theGame = dmUtilities.theGame;
			List<dmStatusEffect> effectsToRemove = new List<dmStatusEffect>();
			// Invisibility and condition text are reset and then rebuilt from the effects that are
			// still active, so an expired invisibility effect stops hiding the creature on this
			// tick.
			bInvisible = false;
			listConditionText.Clear();
			List<string> powersToLaunch = new List<string>();
			// Effects are iterated from a copy, and removals and power launches are deferred until
			// after the loop, because applying damage or removing effects can change statusEffects
			// during iteration.
			List<dmStatusEffect> effectsToTick = new List<dmStatusEffect>();
			dmUtilities.AddAllItemsFrom(effectsToTick, statusEffects);
			foreach (dmStatusEffect effect in effectsToTick)
			{
				// A banner-bound effect is dropped without applying anything this tick if its
				// banner is gone, flagged for removal, or no longer has this creature in range.
				if (effect.bNeedsBanner)
				{
					if (effect.myBanner == null || effect.myBanner.bRemove)
					{
						effect.myBanner = null;
						effectsToRemove.Add(effect);
						continue;
					}
					if (!effect.myBanner.CreatureInRange(this))
					{
						effect.myBanner = null;
						effectsToRemove.Add(effect);
						continue;
					}
				}
				dmActor inflictor = effect.inflictor;
				foreach (dmDamageModifier recurringDamage in effect.RecurringDamage)
				{
					int absorbed = 0;
					int reduction = 0;
					// Recurring damage starts from a base of zero with a null type, so the
					// modifier alone supplies the amount; only a positive result goes on to
					// mitigation and logging.
					DamageData retval = recurringDamage.GetModifiedDamage(0, DamageTypes.DMG_NULL);
					if (retval.iAmountOfDamage > 0)
					{
						// The mitigated amount is written back into retval before the message is
						// built, so a hit fully negated by resistance logs as resisted; absorbed
						// and reduction are filled in through the ref arguments.
						int finalDamage = (retval.iAmountOfDamage = CalculateCombatDamage(retval, inflictor, 0, ref absorbed, ref reduction));
						string text = "";
						text = ((retval.iAmountOfDamage > 0) ? (retval.nonElemental ? ("^3" + Name + "^7 takes " + finalDamage + " damage from " + effect.Name) : ("^3" + Name + "^7 takes " + dmUtilities.CreateDamageString(retval) + " damage from " + effect.Name)) : ("^3" + Name + "^7 resists the damage from " + effect.Name));
						if (absorbed > 0)
						{
							text = text + " ^3(Absorbed: " + absorbed + ")^7";
						}
						text += ".";
						theGame.AddStringToLog(text, this, false);
						// Damage is applied only while the creature is alive and not already
						// pending death, and the inflictor is recorded as killer only when this
						// very hit kills it; the floating number is shown either way.
						if (!bKilledAndNeedToHandleDeadEvent && !bDead)
						{
							TakeDamage(retval, inflictor);
							if (bKilledAndNeedToHandleDeadEvent)
							{
								myKiller = inflictor;
							}
						}
						theGame.CreateFloatingText(finalDamage.ToString(), false, EvlatroColor.Yellow, (Vector2)Location, 1.2000000476837158, 64);
					}
				}
				int healing = effect.GetHealingPerTurn();
				// Non-monsters get half their science bonus added to effect healing: with 10
				// healing and a bonus of 0.4, 10 + (int)(0.4 * 0.5 * 10) = 12.
				if (!(this is dmMonster))
				{
					healing += (int)(GetScienceEffectIncrease() * 0.5f * (float)healing);
				}
				if (healing > 0)
				{
					dmUtilities.HealCreature(this, healing, this, bShowText: false);
				}
				if (effect.strManaDrainPerTurn != null && effect.strManaDrainPerTurn != "")
				{
					int manaDrain = 0;
					// A drain string containing a dot is a fraction of max mana, otherwise a flat
					// amount: "0.25" with maxMana 80 drains 20, while "5" drains 5. A result of
					// zero or less does nothing.
					if (effect.strManaDrainPerTurn.Contains("."))
					{
						float drainFraction = dmUtilities.GetFloatValue(effect.strManaDrainPerTurn);
						manaDrain = (int)((float)maxMana * drainFraction);
					}
					else
					{
						manaDrain = dmUtilities.GetIntValue(effect.strManaDrainPerTurn);
					}
					if (manaDrain > 0)
					{
						GiveMana(manaDrain * -1);
						theGame.AddStringToLog("^3" + Name + "^7 burns off " + manaDrain + " mana!", null, false);
						theGame.SpawnEmitterFromArchetype("burn_mana_emitter").Location = Location;
					}
				}
				if (effect.strStaminaDrainPerTurn != null && effect.strStaminaDrainPerTurn != "")
				{
					int staminaDrain = 0;
					// Same rule as mana drain: a dotted value is a fraction of maxStamina, any
					// other value is a flat stamina loss.
					if (effect.strStaminaDrainPerTurn.Contains("."))
					{
						float staminaFraction = dmUtilities.GetFloatValue(effect.strStaminaDrainPerTurn);
						staminaDrain = (int)((float)maxStamina * staminaFraction);
					}
					else
					{
						staminaDrain = dmUtilities.GetIntValue(effect.strStaminaDrainPerTurn);
					}
					if (staminaDrain > 0)
					{
						GiveStamina(staminaDrain * -1);
						theGame.AddStringToLog("^3" + Name + "^7 loses " + staminaDrain + " Stamina!", null, false);
						theGame.SpawnEmitterFromArchetype("burn_stamina_emitter").Location = Location;
					}
				}
				if (effect.strEffectContinuingText.Length > 0)
				{
					theGame.AddStringToLog("^3" + Name + effect.strEffectContinuingText, null, false);
				}
				// Per-round powers are only collected here and launched after removals, so an
				// effect that expires this tick still fires its power once.
				if (effect.strSpecialPowerPerRound != null)
				{
					powersToLaunch.Add(effect.strSpecialPowerPerRound);
				}
				if (effect.bInvisible)
				{
					bInvisible = true;
				}
				// A shield effect whose absorb pool has been used up is removed even though its
				// duration may not have run out.
				if (effect.bIsShieldEffect && effect.iAbsorbShieldRemaining <= 0)
				{
					effectsToRemove.Add(effect);
				}
				// ActionPointsSpent advances the effect by 100 points for this creature; a false
				// result removes the effect, and only surviving effects refresh their emitter and
				// show condition text.
				if (!effect.ActionPointsSpent(100, this))
				{
					effectsToRemove.Add(effect);
				}
				else
				{
					effect.CheckForAppliedEmitter();
					ApplyConditionTextForEffectRightNow(effect);
				}
			}
			foreach (dmStatusEffect removedEffect in effectsToRemove)
			{
				RemoveStatusEffect(removedEffect);
			}
			foreach (string powerName in powersToLaunch)
			{
				// Each collected power name is turned into a fresh archetype instance; the power
				// is paid for only when it reports a successful launch on the creature's own tile.
				dmSpecialPower power = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(powerName);
				if (power != null && power.LaunchSpecialPower(this, Location, Location, theGame))
				{
					power.PayForPower(this);
				}
			}
		}

		public void ApplyConditionTextForEffectRightNow(dmStatusEffect effect)
		{
			// The label is the effect's status code, or its archetype name when no code is set; a
			// label of "none" hides the effect from the condition list.
			string text = effect.strStatusCode;
			if (text == null || text == "")
			{
				text = effect.ArchetypeName;
			}
			if (!(text == "none"))
			{
				dmConditionText conditionText = new dmConditionText();
				Microsoft.Xna.Framework.Color color = EvlatroColor.Cyan;
				// Red marks harmful effects: an effect type above 2, any recurring damage, a mana
				// or stamina drain, or a wound archetype; all others show cyan.
				if ((int)effect.effectType > 2 || effect.RecurringDamage.Count > 0 || !string.IsNullOrEmpty(effect.strManaDrainPerTurn) || !string.IsNullOrEmpty(effect.strStaminaDrainPerTurn) || effect.ArchetypeName.Contains("p2l_wound"))
				{
					color = Microsoft.Xna.Framework.Color.Red;
				}
				if (effect.bEndlessDuration)
				{
					conditionText.SetConditionText(text, color, effect);
				}
				else
				{
					// Timed effects show whole turns left, with 100 points per turn: 350 remaining
					// displays as 3.
					conditionText.SetConditionText(text, effect.iDurationRemaining / 100, color, effect);
				}
				listConditionText.Add(conditionText);
			}
		}

		/// <summary>
		/// Re-registers a creature's visual and anchored actors with the game after they may have
		/// dropped out of its lists, as after loading. Contains checks keep an actor from being
		/// listed twice, and each collection is skipped when null.
		/// </summary>
		public void RestoreEffectEmitters()
		{
			foreach (dmStatusEffect statusEffect in statusEffects)
			{
				statusEffect.CheckForAppliedEmitter();
			}
			dmGame theGame = dmUtilities.theGame;
			if (anchoredEffects != null)
			{
				foreach (dmUpdateActor anchoredEffect in anchoredEffects)
				{
					if (!theGame.allUpdateActors.Contains(anchoredEffect))
					{
						theGame.allUpdateActors.Add(anchoredEffect);
					}
					if (!theGame.allActors.Contains(anchoredEffect))
					{
						theGame.allActors.Add(anchoredEffect);
					}
				}
			}
			if (anchoredEmitter == null)
			{
				return;
			}
			foreach (dmUpdateActor item in anchoredEmitter)
			{
				if (!theGame.allUpdateActors.Contains(item))
				{
					theGame.allUpdateActors.Add(item);
				}
				if (!theGame.allActors.Contains(item))
				{
					theGame.allActors.Add(item);
				}
			}
		}

		public virtual bool TakeAction(dmGame theGame)
		{
			// Returns false when the creature cannot act this tick and true when it used its turn;
			// a creature with no valid location loses all its AP.
			bOmaeWaMouShindeiru = false;
			if (!Location.IsValid())
			{
				iCurrentAP = 0;
				return false;
			}
			// Fleeing clears any goal object each tick and counts down until the flee condition is
			// lifted.
			if (bIsFleeing)
			{
				goalObject = null;
				iTicksToRemainFleeing--;
				if (iTicksToRemainFleeing <= 0)
				{
					RemoveFleeCondition();
				}
			}
			// A dazed creature has its AP zeroed, so the AP check below ends its turn, while the
			// daze counter still runs down.
			if (bIsDazed)
			{
				iCurrentAP = 0;
				iTicksToRemainDazed--;
				if (iTicksToRemainDazed <= 0)
				{
					RemoveDazeCondition();
				}
			}
			if (iCurrentAP == 0)
			{
				return false;
			}
			// Casting takes precedence over everything else. Once enough rounds have been spent
			// the chambered power fires; a failed attempt still counts as the turn while the power
			// remains set.
			if (powerImCasting != null)
			{
				bool actionTaken = true;
				if (powerImCasting.iRoundsSpentCasting >= powerImCasting.iCastingTime)
				{
					actionTaken = TryUseChamberedSpecialPower(theGame, chamberedEndLoc, chamberedTargetActor, out var _);
					if (!actionTaken && powerImCasting != null)
					{
						actionTaken = true;
					}
				}
				else
				{
					// Channeling scripts are invoked by name through reflection on the chambered
					// power from the second casting round on; round zero, or a power with no
					// script, logs the channeling text or a default message instead.
					if (powerImCasting.iRoundsSpentCasting != 0 && powerImCasting.strScriptOnBeginChanneling != null && powerImCasting.strScriptOnBeginChanneling != "")
					{
						object[] channelParams = new object[3] { this, Location, Location };
						typeof(dmSpecialPower).GetMethod(powerImCasting.strScriptOnBeginChanneling).Invoke(chamberedSpecialPower, channelParams);
						// Queued movement input is discarded so that movement does not run while
						// the channel continues.
						theGame.theInput.MovementQueue.Clear();
					}
					else if (powerImCasting.strChannelingString != null && powerImCasting.strChannelingString != "")
					{
						string text = powerImCasting.strChannelingString;
						text = text.Replace("[attacker]", "^3" + Name + "^7");
						text = text.Replace("[power]", "^3" + powerImCasting.strPowerName + "^7");
						theGame.AddStringToLog(text, this, false);
					}
					else
					{
						theGame.AddStringToLog("^3" + Name + "^7 is casting ^3" + powerImCasting.strPowerName + "^7.", null, false);
					}
					// Every non-firing casting round increments the counter and consumes the turn.
					powerImCasting.iRoundsSpentCasting++;
				}
				if (actionTaken)
				{
					return true;
				}
			}
			if (battleDataCache.strEvaluateTakeAction.Count > 0)
			{
				// The AI hooks run in SortedList order of their priority key. Each name is
				// prefixed with "dmscript_" if missing and resolved by reflection on
				// dmActorSpecialAction.
				SortedList<EAIScriptTakeActionPriority, string> strEvaluateTakeAction = battleDataCache.strEvaluateTakeAction;
				for (int i = 0; i < strEvaluateTakeAction.Values.Count; i++)
				{
					string scriptName = strEvaluateTakeAction.Values[i];
					if (!scriptName.Contains("dmscript_"))
					{
						scriptName = "dmscript_" + scriptName;
					}
					MethodInfo method = typeof(dmActorSpecialAction).GetMethod(scriptName);
					dmSpecialPower scriptOwner = new dmSpecialPower();
					object[] scriptParams = new object[1] { this };
					ESpecialActionResult result = (ESpecialActionResult)method.Invoke(scriptOwner, scriptParams);
					// completed_action ends the turn at once; determined_goal stops checking
					// further hooks but still falls through to the pathing below; any other result
					// tries the next hook.
					if (result == ESpecialActionResult.completed_action)
					{
						return true;
					}
					if (result == ESpecialActionResult.determined_goal)
					{
						break;
					}
				}
			}
			// A valid goal location wins over a goal object; the step afterwards runs even when
			// neither is set, and the turn always counts as taken.
			if (goalLocation.IsValid())
			{
				PlotPathTowardGoalLocation(theGame);
			}
			else if (goalObject != null)
			{
				PlotPathTowardGoalObject(theGame);
			}
			StepTowardDesiredLocation(theGame);
			return true;
		}

		/// <summary>
		/// Linear search without an early exit, so if two items share an ID the last one in the
		/// list is returned; null when none match.
		/// </summary>
		public dmItem FindItemByInventoryID(int inventoryID)
		{
			dmItem result = null;
			foreach (dmItem inventory in inventoryList)
			{
				if (inventory.iInventoryID == inventoryID)
				{
					result = inventory;
				}
			}
			return result;
		}

		public virtual bool CanBlock()
		{
			return true;
		}

		public virtual bool CanParry()
		{
			return true;
		}

		/// <summary>
		/// Always sets the reduction to 0.5 and reports that magic cannot be blocked; subclasses
		/// may override this.
		/// </summary>
		public virtual bool CanBlockMagicAndGetBlockReductionValue(ref float fBlockValue)
		{
			fBlockValue = 0.5f;
			return false;
		}

		public override void InitFromArchetype(dmObject _arc)
		{
			// Creature-level fields are copied before base.InitFromArchetype, and the derived
			// values below (protip name, allegiance, boss flag) are set after it, since they read
			// the state the base call leaves.
			dmCreature archetype = (dmCreature)_arc;
			iLevel = archetype.iLevel;
			baseAPGainPerTurn = archetype.baseAPGainPerTurn;
			rangedAttackSpriteName = archetype.rangedAttackSpriteName;
			rangedAttackParticleName = archetype.rangedAttackParticleName;
			fTooCloseDistance = archetype.fTooCloseDistance;
			iFleeValue = archetype.iFleeValue;
			iRageValue = archetype.iRageValue;
			strNameGeneration = archetype.strNameGeneration;
			strBanterTag = archetype.strBanterTag;
			strWelcomeText = archetype.strWelcomeText;
			gender = archetype.gender;
			strMyAllegiance = archetype.strMyAllegiance;
			iGeneratedThreat = archetype.iGeneratedThreat;
			strBasicAttackParticle = archetype.strBasicAttackParticle;
			strAttackSfx = archetype.strAttackSfx;
			strDieSfx = archetype.strDieSfx;
			strRangedAttackSfx = archetype.strRangedAttackSfx;
			baseDefeatArmor = archetype.baseDefeatArmor;
			baseDefeatParry = archetype.baseDefeatParry;
			baseDefeatBlock = archetype.baseDefeatBlock;
			strGibType = archetype.strGibType;
			// Tags get a fresh list, so adding tags to this creature does not change the
			// archetype's list.
			tags = new List<string>();
			if (archetype.tags != null)
			{
				foreach (string tag in archetype.tags)
				{
					tags.Add(tag);
				}
			}
			strPowersToLoad = archetype.strPowersToLoad;
			strChampionOnlyPowers = archetype.strChampionOnlyPowers;
			base.InitFromArchetype(_arc);
			// A lowercased copy of the name as set after base initialization, or an empty string
			// when the name is null.
			strOriginalNameForProtips = ((Name != null) ? Name.ToLowerInvariant() : "");
			// Regen counters start at zero for a new creature rather than copying the archetype's
			// values.
			iTurnsUntilNaturalHPRegen = 0;
			iTurnsUntilNaturalStamRegen = 0;
			iTurnsUntilNaturalManaRegen = 0;
			if (strMyAllegiance != null && strMyAllegiance != "")
			{
				SetNewAllegiance(strMyAllegiance);
			}
			if (ArchetypeName == "boss_wizard")
			{
				bGameWonIfKilled = true;
			}
			monsterKnowledgeType = archetype.monsterKnowledgeType;
			dmUtilities.AddAllItemsFrom(exclusiveTerrain, archetype.exclusiveTerrain);
			bInanimateObject = archetype.bInanimateObject;
			// The MAX enum value means unset here and is mapped to scrobolds.
			if (monsterKnowledgeType == MonsterKnowledgeEnum.MAX)
			{
				monsterKnowledgeType = MonsterKnowledgeEnum.scrobolds;
			}
			strFacts[0] = archetype.strFacts[0];
			strFacts[1] = archetype.strFacts[1];
			strFacts[2] = archetype.strFacts[2];
			strRangedAttackBurstCount = archetype.strRangedAttackBurstCount;
			strPerksToApplyFromArchetype = new List<string>();
			dmUtilities.AddAllItemsFrom(strPerksToApplyFromArchetype, archetype.strPerksToApplyFromArchetype);
			// Each of the archetype's script variables is added under its key to this creature's
			// scriptVars.
			foreach (KeyValuePair<string, dmScriptVar> scriptVar in archetype.scriptVars)
			{
				scriptVars.Add(scriptVar.Key, scriptVar.Value);
			}
		}

		public override void WriteToSaveGame(EvlatroWriter_XML writer)
		{
			// The creature's own data sits inside a dmCreature element and the base class writes
			// its own data after that element closes; ReadFromSaveGame expects the same order.
			writer.WriteStartElement("dmCreature");
			goalLocation.WriteToXMLFile(ref writer, "goalLocation");
			writer.WriteElementString("level", iLevel.ToString());
			writer.WriteElementString("health", health.ToString());
			writer.WriteElementString("maxhealth", maxHealth.ToString());
			writer.WriteIfNonZero("stamina", stamina);
			writer.WriteIfNonZero("mana", mana);
			// WriteIfNonZero omits zero values, so on load any omitted field keeps whatever value
			// the creature already had.
			writer.WriteIfNonZero("deadpulses", GetDeadpulses());
			writer.WriteElementString("currentap", iCurrentAP.ToString());
			if (iChampionTier > 0)
			{
				writer.WriteElementString("bChampion", iChampionTier.ToString());
			}
			writer.WriteIfNonZero("turnsToHealthRegen", iTurnsUntilNaturalHPRegen);
			writer.WriteIfNonZero("turnsToStamRegen", iTurnsUntilNaturalStamRegen);
			writer.WriteIfNonZero("turnsToManaRegen", iTurnsUntilNaturalManaRegen);
			writer.WriteIfNonZero("bonustonextattack", iBonusDamageToNextAttack);
			if (anchorActor != null)
			{
				// anchoredtohero is written before anchorID because the reader uses it to decide
				// whether to keep or discard the ID that follows.
				writer.WriteElementString("anchoredtohero", (anchorActor is dmHero) ? "true" : "false");
				writer.WriteElementString("anchorID", (anchorActor == null) ? "0" : anchorActor.m_id.ToString());
			}
			if (iAnchorLeashRange > 0)
			{
				writer.WriteElementString("anchorLeash", iAnchorLeashRange.ToString());
			}
			// The anchor location is written straight after anchorAggro with no count or wrapper;
			// the reader loads it in the anchorAggro case.
			writer.WriteElementString("anchorAggro", bOnlyAggroInAnchorRange ? "1 " : "0");
			anchorLocation.WriteToXMLFile(ref writer);
			writer.WriteElementString("characterClass.archname", strCharacterClassArch);
			writer.WriteElementString("characterClass.friendlyname", strFriendlyClassName);
			writer.WriteElementString("strMyAllegiance", strMyAllegiance);
			// The count comes first so the reader knows how many baseStat elements to consume in
			// order.
			writer.WriteElementString("numBaseStats", baseStats.Length.ToString());
			int[] array = baseStats;
			foreach (int stat in array)
			{
				writer.WriteElementString("baseStat", stat.ToString());
			}
			if (masteries.Count > 0)
			{
				writer.WriteElementString("numMasteries", masteries.Count.ToString());
				foreach (dmMastery mastery in masteries)
				{
					writer.WriteElementString("MasteryArchName", mastery.ArchetypeName);
					mastery.WriteToSaveGame(writer);
				}
			}
			if (perks.Count > 0)
			{
				writer.WriteElementString("numPerks", perks.Count.ToString());
				foreach (dmPerk perk in perks)
				{
					writer.WriteElementString("PerkArchName", perk.ArchetypeName);
					perk.WriteToSaveGame(writer);
				}
			}
			// Inventory IDs are renumbered 0..n-1 just before saving so that the equipment slot
			// entries below can refer to items by position.
			int nextInventoryID = 0;
			foreach (dmItem inventory in inventoryList)
			{
				inventory.iInventoryID = nextInventoryID;
				nextInventoryID++;
			}
			if (inventoryList != null && inventoryList.Count > 0)
			{
				writer.WriteElementString("numItems", inventoryList.Count.ToString());
				foreach (dmItem inventory2 in inventoryList)
				{
					writer.WriteElementString("itemArchetype", inventory2.ArchetypeName);
					inventory2.WriteToSaveGame(writer);
				}
				// All 13 slots from ES_Head on are written in order, -1 for empty; an equipped
				// item not in the inventory list is given ID n, one past the last inventory index.
				// Slots are only written when the inventory is non-empty.
				for (ESlot slot = ESlot.ES_Head; (int)slot < 13; slot++)
				{
					if (equippedItems[(int)slot] != null)
					{
						dmItem equippedItem = equippedItems[(int)slot];
						if (!inventoryList.Contains(equippedItem))
						{
							equippedItem.iInventoryID = nextInventoryID;
						}
					}
					writer.WriteElementString(slot.ToString(), (equippedItems[(int)slot] == null) ? "-1" : equippedItems[(int)slot].iInventoryID.ToString());
				}
			}
			if (statusEffects.Count > 0)
			{
				writer.WriteElementString("numStatusEffects", statusEffects.Count.ToString());
				foreach (dmStatusEffect statusEffect in statusEffects)
				{
					writer.WriteElementString("statuseffect", statusEffect.ArchetypeName);
					statusEffect.WriteToSaveGame(writer);
				}
			}
			writer.WriteElementString("gender", gender.ToString());
			// Both drop-on-death lists are created when null so their counts can be checked; empty
			// lists write nothing.
			if (itemIDsToForceDropOnDeath == null)
			{
				itemIDsToForceDropOnDeath = new List<int>();
			}
			if (itemIDsToForceDropOnDeath.Count > 0)
			{
				writer.WriteElementString("itemsondeathcount", itemIDsToForceDropOnDeath.Count.ToString());
				for (int j = 0; j < itemIDsToForceDropOnDeath.Count; j++)
				{
					writer.WriteElementString("dropitem_id_" + j, itemIDsToForceDropOnDeath[j].ToString());
				}
			}
			if (strItemUniqueTagsToDropOnDeath == null)
			{
				strItemUniqueTagsToDropOnDeath = new List<string>();
			}
			if (strItemUniqueTagsToDropOnDeath.Count > 0)
			{
				writer.WriteElementString("stolenitemscount", strItemUniqueTagsToDropOnDeath.Count.ToString());
				for (int k = 0; k < strItemUniqueTagsToDropOnDeath.Count; k++)
				{
					writer.WriteElementString("stolen_item_id_" + k, strItemUniqueTagsToDropOnDeath[k].ToString());
				}
			}
			writer.WriteIfNonZero("unleashedrank", myUnleashedRank);
			writer.WriteIfNonZero("verve", verve);
			// Each stored string is written as an element named by its key; the reader takes each
			// element's name as the key.
			if (scriptVars_Strings != null && scriptVars_Strings.Count > 0)
			{
				writer.WriteElementString("numstoredtags", scriptVars_Strings.Count.ToString());
				foreach (KeyValuePair<string, string> storedTag in scriptVars_Strings)
				{
					writer.WriteElementString(storedTag.Key, storedTag.Value);
				}
			}
			if (keptPetsByID.Count > 0)
			{
				writer.WriteElementString("kept_pets", keptPetsByID.Count.ToString());
				for (int l = 0; l < keptPetsByID.Count; l++)
				{
					writer.WriteElementString("pet_" + l, keptPetsByID[l].ToString());
				}
			}
			// The keeper and kept pets are stored as actor IDs.
			if (myKeeper != null)
			{
				writer.WriteElementString("keeperid", myKeeper.m_id.ToString());
			}
			writer.WriteEndElement();
			base.WriteToSaveGame(writer);
		}

		public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
		{
			// Only a dmCreature element is consumed here; otherwise reading passes straight to the
			// base class.
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmCreature")
			{
				reader.Read();
				// Known elements are read in their case and continue the loop; any other element
				// falls out of the switch and is read and discarded at the bottom, so unknown data
				// is skipped.
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					string elementName = reader.Name;
					// Matched with Contains rather than an exact name, and handed to the
					// location's own reader.
					if (elementName.Contains("goalLocation"))
					{
						goalLocation.ReadFromXMLFile(reader);
						continue;
					}
					switch (elementName)
					{
						case "level":
							iLevel = reader.ReadElementContentAsInt();
							continue;
						case "health":
							health = reader.ReadElementContentAsInt();
							// The loaded health is also kept in healthFromSaveGame.
							healthFromSaveGame = health;
							continue;
						case "maxhealth":
							maxHealth = reader.ReadElementContentAsInt();
							continue;
						case "stamina":
							stamina = reader.ReadElementContentAsInt();
							continue;
						case "mana":
							mana = reader.ReadElementContentAsInt();
							continue;
						case "deadpulses":
							SetDeadpulses(reader.ReadElementContentAsInt(), true);
							continue;
						case "verve":
							verve = reader.ReadElementContentAsInt();
							continue;
						case "currentap":
							iCurrentAP = reader.ReadElementContentAsInt();
							continue;
						case "bChampion":
							iChampionTier = reader.ReadElementContentAsInt();
							continue;
						case "turnsToHealthRegen":
							iTurnsUntilNaturalHPRegen = reader.ReadElementContentAsInt();
							continue;
						case "turnsToStamRegen":
							iTurnsUntilNaturalStamRegen = reader.ReadElementContentAsInt();
							continue;
						case "turnsToManaRegen":
							iTurnsUntilNaturalManaRegen = reader.ReadElementContentAsInt();
							continue;
						case "bonustonextattack":
							iBonusDamageToNextAttack = reader.ReadElementContentAsInt();
							continue;
						case "anchoredtohero":
							// true becomes -1, marking the anchor as the hero; the anchorID that
							// follows is then read and discarded, otherwise it becomes the load
							// ID.
							iAnchorActorLoadID = (reader.ReadElementContentAsBoolean() ? (-1) : 0);
							continue;
						case "anchorID":
							if (iAnchorActorLoadID != -1)
							{
								iAnchorActorLoadID = reader.ReadElementContentAsInt();
							}
							else
							{
								reader.ReadElementContentAsInt();
							}
							continue;
						case "anchorLeash":
							iAnchorLeashRange = reader.ReadElementContentAsInt();
							continue;
						case "anchorAggro":
							bOnlyAggroInAnchorRange = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
							// The anchor location follows anchorAggro directly, matching the write
							// order.
							anchorLocation.ReadFromXMLFile(reader);
							continue;
						case "characterClass.archname":
							strCharacterClassArch = reader.ReadElementContentAsString();
							continue;
						case "characterClass.friendlyname":
							strFriendlyClassName = reader.ReadElementContentAsString();
							continue;
						case "strMyAllegiance":
							strMyAllegiance = reader.ReadElementContentAsString();
							// The allegiance name is resolved to its object right away.
							myAllegiance = dmGazetteer.GetAlleigance(strMyAllegiance);
							continue;
						case "numBaseStats":
							{
								// Stats are read positionally into the existing baseStats array.
								int statCount = reader.ReadElementContentAsInt();
								int statIndex = 0;
								while (statIndex < statCount)
								{
									baseStats[statIndex] = reader.ReadElementContentAsInt();
									statIndex++;
								}
								continue;
							}
						case "numMasteries":
							{
								int masteryCount = reader.ReadElementContentAsInt();
								int masteryIndex = 0;
								while (masteryIndex < masteryCount)
								{
									string masteryArchName = reader.ReadElementContentAsString();
									// Each mastery is a fresh system archetype filled from the
									// save; its level is set from the points the player spent
									// before its info is recalculated.
									dmMastery mastery = (dmMastery)theGame.GetGameSystemDataArchetype(masteryArchName);
									if (mastery != null)
									{
										mastery.ReadFromSaveGame(reader, theGame);
										mastery.iMasteryLevel = mastery.iPointsSpentByPlayer;
										mastery.SetMasteryInfo(theGame);
										masteries.Add(mastery);
									}
									masteryIndex++;
								}
								continue;
							}
						case "numPerks":
							{
								int perkCount = reader.ReadElementContentAsInt();
								int perkIndex = 0;
								while (perkIndex < perkCount)
								{
									string perkArchName = reader.ReadElementContentAsString();
									dmPerk perk = (dmPerk)theGame.GetGameSystemDataArchetype(perkArchName);
									if (perk != null)
									{
										perk.ReadFromSaveGame(reader, theGame);
										AssignPerk(perk);
									}
									perkIndex++;
								}
								// Stats are recalculated once after all perks are assigned, not
								// per perk.
								RecalculateBecauseOfPerkChange();
								RecalculateStats();
								continue;
							}
						case "numItems":
							{
								int itemCount = reader.ReadElementContentAsInt();
								if (inventoryList == null)
								{
									inventoryList = new List<dmItem>();
								}
								int itemIndex = 0;
								while (itemIndex < itemCount)
								{
									string itemArchName = reader.ReadElementContentAsString();
									// An item saved under the bare "scroll_bolster_weapon" name is
									// loaded as "scroll_bolster_weapon_01".
									if (itemArchName == "scroll_bolster_weapon")
									{
										itemArchName = "scroll_bolster_weapon_01";
									}
									dmItem item = theGame.SpawnItemFromArchetype(itemArchName, -1);
									item.ReadFromSaveGame(reader, theGame);
									AddItemToInventoryList(item);
									itemIndex++;
								}
								// The 13 slot elements are read by position regardless of their
								// names and kept as IDs in idEquippedItems.
								for (ESlot slot = ESlot.ES_Head; (int)slot < 13; slot++)
								{
									idEquippedItems[(int)slot] = reader.ReadElementContentAsInt();
								}
								continue;
							}
						case "numStatusEffects":
							{
								int effectCount = reader.ReadElementContentAsInt();
								int effectIndex = 0;
								while (effectIndex < effectCount)
								{
									string effectArchName = reader.ReadElementString();
									dmStatusEffect statusEffect = theGame.SpawnStatusEffectFromArchetype(effectArchName);
									statusEffect.ReadFromSaveGame(reader, theGame);
									statusEffects.Add(statusEffect);
									// The list is re-sorted after each added effect, so it stays
									// in sorter order throughout loading.
									statusEffects.Sort(myStatusEffectSorter);
									effectIndex++;
								}
								continue;
							}
						case "gender":
							// A gender string that does not parse leaves gender at the enum's
							// default value.
							Enum.TryParse<CreatureGender>(reader.ReadElementContentAsString(), out gender);
							continue;
						case "itemsondeathcount":
							{
								// Each drop-on-death list is replaced, not appended to, and then
								// filled from the counted elements that follow.
								itemIDsToForceDropOnDeath = new List<int>();
								int dropCount = reader.ReadElementContentAsInt();
								int m = 0;
								while (m < dropCount)
								{
									itemIDsToForceDropOnDeath.Add(reader.ReadElementContentAsInt());
									m++;
								}
								continue;
							}
						case "stolenitemscount":
							{
								strItemUniqueTagsToDropOnDeath = new List<string>();
								int stolenCount = reader.ReadElementContentAsInt();
								int j = 0;
								while (j < stolenCount)
								{
									strItemUniqueTagsToDropOnDeath.Add(reader.ReadElementContentAsString());
									j++;
								}
								continue;
							}
						case "unleashedrank":
							myUnleashedRank = reader.ReadElementContentAsInt();
							continue;
						case "numstoredtags":
							{
								int tagCount = reader.ReadElementContentAsInt();
								int tagIndex = 0;
								while (tagIndex < tagCount)
								{
									// The element name is captured before reading its content
									// because the read moves the reader past the element.
									string tagName = reader.Name;
									string content = reader.ReadElementContentAsString();
									SetScriptVar_Old(tagName, content, dmScriptVar.EVarFlags_Action.action_none);
									tagIndex++;
								}
								continue;
							}
						case "numstored_temp_strings":
							{
								int tempStringCount = reader.ReadElementContentAsInt();
								int tempStringIndex = 0;
								while (tempStringIndex < tempStringCount)
								{
									string tempStringName = reader.Name;
									string content2 = reader.ReadElementContentAsString();
									// Temporary strings are restored with the clear-at-end-of-turn
									// flag, and decrementing ints with the decrement flag; the int
									// values go through int.Parse, which throws on non-numeric
									// text.
									SetScriptVar_String(tempStringName, content2, dmScriptVar.EVarFlags_Action.action_clearatendofturn);
									tempStringIndex++;
								}
								continue;
							}
						case "numstored_decrement_ints":
							{
								int decrementCount = reader.ReadElementContentAsInt();
								int decrementIndex = 0;
								while (decrementIndex < decrementCount)
								{
									string decrementName = reader.Name;
									string s = reader.ReadElementContentAsString();
									SetScriptVar_Int(decrementName, int.Parse(s), dmScriptVar.EVarFlags_Action.action_decrement);
									decrementIndex++;
								}
								continue;
							}
						case "numscriptvars":
							{
								int scriptVarCount = reader.ReadElementContentAsInt();
								int scriptVarIndex = 0;
								while (scriptVarIndex < scriptVarCount)
								{
									string scriptVarName = reader.ReadElementContentAsString();
									dmScriptVar scriptVar = new dmScriptVar();
									scriptVar.ReadFromSaveGame(reader, theGame);
									// A script variable is a name element followed by its
									// serialized data; the indexer replaces any existing entry
									// with the same name.
									scriptVars[scriptVarName] = scriptVar;
									scriptVarIndex++;
								}
								continue;
							}
						case "kept_pets":
							{
								int petCount = reader.ReadElementContentAsInt();
								for (int i = 0; i < petCount; i++)
								{
									keptPetsByID.Add(reader.ReadElementContentAsInt());
								}
								continue;
							}
						case "keeperid":
							// The keeper ID is only stored here; turning it into an actor is left
							// to code that runs after loading.
							keeperIDDuringGameLoad = reader.ReadElementContentAsInt();
							continue;
					}
					reader.ReadElementContentAsString();
				}
				reader.ReadEndElement();
				// Stats are recalculated once the whole element is read and before the base class
				// reads its data.
				RecalculateStats();
			}
			base.ReadFromSaveGame(reader, theGame);
		}

		public virtual void PushbackCooldowns(int iPushbackRound)
		{
			// Zero or negative pushback does nothing and logs nothing.
			if (iPushbackRound <= 0)
			{
				return;
			}
			foreach (dmSpecialPower specialPower in specialPowers)
			{
				// Cooldowns are raised to at least the pushback but never lowered: with pushback
				// 3, cooldowns of 1 and 5 become 3 and 5.
				if (specialPower.iCooldownRounds < iPushbackRound)
				{
					specialPower.iCooldownRounds = iPushbackRound;
				}
			}
			dmUtilities.theGame.AddStringToLog("^3" + Name + "^7 is addled for ^3" + iPushbackRound + " rounds!^7", null, false);
			// Any cast in progress is cancelled and its round count reset, so a later cast starts
			// again from round zero.
			if (powerImCasting != null)
			{
				dmUtilities.theGame.AddStringToLog("^3" + Name + "^7's casting of ^3" + powerImCasting.strPowerName + "^7 is disrupted! ", null, false);
				powerImCasting.iRoundsSpentCasting = 0;
				powerImCasting = null;
			}
		}

		/// <summary>
		/// Has no effect at this level.
		/// </summary>
		public virtual void P2LScaleStats(bool bDuringCreate = false)
		{
		}

		/// <summary>
		/// Sets every power's cooldown to zero so each can be used again at once.
		/// </summary>
		public virtual void ReadyAllCooldowns()
		{
			foreach (dmSpecialPower specialPower in specialPowers)
			{
				specialPower.iCooldownRounds = 0;
			}
		}
	}
}
