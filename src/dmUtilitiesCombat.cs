/*
 * Static combat helpers on dmUtilities, covering attack resolution, damage and healing, forced
 * movement, area and sight queries, visual effects and damage text. MeleeAttack, RangedAttack,
 * MagicAttack, AttackFunction and the reflect attack each build a dmAttackRecord. They pass it to
 * CreatureVsCreatureAttack or AttackVsNonCreature, which fill in the result, damage list, log
 * lines and sound. The record is then delivered at once or attached to a particle that carries it
 * to the target. Movement runs from CreatureKnockback through CalculateLineMovement into
 * CreatureSpecialMovement, which hands the actor to a carrier particle. Everything reads the
 * shared theGame for the current level, log, renderer and camera shake, and combat hooks are
 * dmSpecialPower methods called by name through reflection.
 */
#region --- USINGS ---

using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#endregion

namespace DungeonMans
{
	// Shots are spent through the ref count passed to RangedAttack.
	public enum ERangedAttackActionResult
	{
		/// <summary>
		/// Returned when the loop ran until iNumAttacks reached zero and no shot reported a hit.
		/// </summary>
		all_attacks_used_all_missed,
		/// <summary>
		/// Returned when every shot was spent and at least one CreatureVsCreatureAttack or
		/// AttackVsNonCreature call returned true.
		/// </summary>
		all_attacks_used_some_hit,
		/// <summary>
		/// Returned only when the loop broke early, leaving shots in iNumAttacks, because the
		/// target was removed, flagged as killed, or already covered by the predicted damage of
		/// earlier shots.
		/// </summary>
		target_died_attacks_remain,
	}

	public static partial class dmUtilities
	{
		// Armory metals, one per item tier from 1 to 5.
		public enum ElementTier
		{
			Tinsteel,
			Burlylium,
			Crushonium,
			Foominite,
			Starmetal,
			/// <summary>
			/// MAX has the value 5, one past the last metal, since the values run from 0 to 4 in
			/// declaration order.
			/// </summary>
			MAX
		}

		#region --- ATTACKS ---

		/// <summary>
		/// Resolves one attack in a fixed order: hit value, avoidance rolls, crit roll, damage
		/// list, power and crit scaling, damage scripts, armor, reaction scripts, clearing, log
		/// text and sound. Returns true only for a hit or armor result. When bPayloadDeliveredLater
		/// is true, the record is left for the caller to attach to a particle, as RangedAttack and
		/// MagicAttack do with AddPayloadToDeliver.
		/// </summary>
		public static bool CreatureVsCreatureAttack(dmCreature attacker, dmCreature defender, dmAttackRecord record, bool bPayloadDeliveredLater, dmWeapon weapon, dmSpecialPower power, DamageTypes attackType = DamageTypes.DMG_MELEE, dmDamageModifier addedDamage = null)
		{
			// Returns false before writing anything into the record.
			if (attacker == null || defender == null || record == null)
				return false;

			// The spell bit wins, so a type carrying both spell and ranged bits is treated only as
			// a spell and gets no ranged hit bonus.
			bool bSpell = (attackType & DamageTypes.DMG_SPELL) != 0;
			bool bRanged = !bSpell && (attackType & DamageTypes.DMG_RANGED) != 0;

			// Creatures holding no weapon fight with their natural attacks.
			if (weapon == null && !bSpell)
				weapon = attacker.GetItemForSlot(bRanged ? ESlot.ES_Ranged : ESlot.ES_RightHand) as dmWeapon;

			// These fields are overwritten even when the caller already set them.
			record.attackerActor = attacker;
			record.defenderActor = defender;
			record.attackerWeapon = weapon;
			record.attackType = attackType;
			// Set on every attack, including ones that will miss.
			attacker.fTimerTillOOC = 10f;

			// hit roll
			int iHit = 0, iDefeatBlock = 0, iDefeatParry = 0, iDefeatArmor = 0;
			// The four roll values start at zero and are filled by the attacker for this weapon
			// and attack type.
			attacker.GetAttackRollModifiers(weapon, attackType, ref iHit, ref iDefeatBlock, ref iDefeatParry, ref iDefeatArmor);
			CachedBattleData attackerData = attacker.GetBattleData();
			// With no weapon, the hit value is replaced by the cached battle value for the attack
			// kind, not added to it.
			if (weapon == null)
				iHit = bSpell ? attackerData.iSpellHit : (bRanged ? attackerData.iRangedHit : attackerData.iMeleeHit);
			// The ranged bonus is added after the weapon or cached hit value is chosen.
			if (bRanged)
				iHit += attacker.GetRangedHitBonus(weapon);
			// The power scales the hit value proportionally and the cast truncates. For example,
			// hit 40 with fHitMod 0.25 becomes 40 + 10 = 50, and a negative mod lowers it.
			if (power != null)
				iHit += (int)(iHit * power.fHitMod);

			// The defender's three avoidance values start at zero and are filled by ref.
			int iBlock = 0, iParry = 0, iDodge = 0;
			defender.GetBlockParryDodgeValues(ref iBlock, ref iParry, ref iDodge);
			CachedBattleData defenderData = defender.GetBattleData();

			// Stays a hit without any roll when the attacker targets itself or the power has
			// bCantMiss set.
			PayloadHitResult result = PayloadHitResult.hit;
			// Stays 0 unless the defender can block magic, so only a spell block can shrink damage
			// through it.
			float fMagicBlock = 0f;
			// Kept only for the verbose log line, where it stays 0 for spells and for attacks that
			// never rolled.
			int iDodgeChance = 0;
			// An attacker striking itself never misses.
			if (attacker != defender && (power == null || !power.bCantMiss))
			{
				if (bSpell)
				{
					// Spells are neither dodged nor parried; only a shield that blocks magic turns part
					// of one aside.
					if (defender.CanBlockMagicAndGetBlockReductionValue(ref fMagicBlock) && RollDice("1d100") <= Math.Min(iBlock, 50) - iDefeatBlock)
						result = PayloadHitResult.block;
				}
				else
				{
					// Dodge chance is the defender's dodge minus the attacker's hit, up to the dodge cap.
					iDodgeChance = Math.Max(0, Math.Min(iDodge - iHit, defender.GetDodgeCap()));
					// Each later check rolls only if the earlier ones failed. For example, dodge
					// 60 against hit 45 with a cap of 30 gives min(15, 30) = 15, so a 1d100 roll
					// of 15 or less dodges. Parry is only tried in melee. Block chance is capped
					// at 50 before iDefeatBlock is taken off, so block 70 with defeat 10 gives 40,
					// and a result below 1 can never block.
					if (RollDice("1d100") <= iDodgeChance)
						result = PayloadHitResult.dodge;
					else if (!bRanged && defender.CanParry() && RollDice("1d100") <= iParry - iDefeatParry)
						result = PayloadHitResult.parry;
					else if (defender.CanBlock() && RollDice("1d100") <= Math.Min(iBlock, 50) - iDefeatBlock)
						result = PayloadHitResult.block;
				}
			}

			// Only physical hits can be critical; armor worn by the defender lowers the chance.
			bool bCrit = false;
			// Spells never crit, and avoided attacks skip the roll.
			if (result == PayloadHitResult.hit && !bSpell)
			{
				// Every armor piece the defender wears subtracts its reduction. For example, crit
				// 20 minus 5 and 8 leaves 7, so a roll of 7 or less crits, and a value at or below
				// 0 never does.
				int iCrit = attacker.GetCritValue();
				foreach (dmEquippable e in defender.equippedItems)
				{
					dmArmor armor = e as dmArmor;
					if (armor != null)
						iCrit -= armor.iReduceCriticalHitChance;
				}
				bCrit = RollDice("1d100") <= iCrit;
			}

			// damage: the caller's entries stay, the weapon or natural attacks go first.
			List<DamageData> damages = record.damageToDefender;
			if (!bSpell)
			{
				// The crit flag is passed into the weapon or natural attack roll itself, as well
				// as into the multiplier applied further down.
				List<DamageData> baseDamages = weapon != null ? weapon.GetDamage(bCrit, false, attacker) :
					(bRanged ? attacker.GetNaturalRangedAttacks(bCrit) : attacker.GetNaturalMeleeAttacks(bCrit));
				// InsertRange at index 0 puts the base damage ahead of any entries the caller
				// supplied.
				if (baseDamages != null)
					damages.InsertRange(0, baseDamages);
			}
			// A crit takes the modifier's maximum instead of a roll. Spells never crit, so their
			// added damage is always rolled.
			if (addedDamage != null)
				damages.Add(bCrit ? addedDamage.GetMaxDamage(0) : addedDamage.GetModifiedDamage(0, DamageTypes.DMG_NULL));
			// Gear and status-effect damage is added only to physical attacks that already have
			// some damage.
			if (!bSpell && damages.Count > 0)
				attacker.GetDamagesFromStatusEffectsAndGear(weapon, ref damages, WeightDamageRoll.none, defender as dmMonster);
			// Written back because the list is passed by ref and may have been replaced.
			record.damageToDefender = damages;

			// Both bonuses are computed from the unscaled amount, truncated separately and added
			// together. For example, 20 damage with power mod 0.5 and crit multiplier 1.0 gives 20
			// + 10 + 20 = 50. This also runs for attacks that were avoided, whose damage is
			// cleared further down.
			float fPowerMod = power != null ? power.GetDamageMod(attacker) : 0f;
			float fCritMod = bCrit ? attacker.GetCritDamageMultiplier() : 0f;
			foreach (DamageData dd in damages)
			{
				dd.iAmountOfDamage += (int)(dd.iAmountOfDamage * fPowerMod) + (int)(dd.iAmountOfDamage * fCritMod);
			}

			int iAbsorbed = 0, iReduced = 0;
			// Damage scripts and armor run for hits and for spell blocks; a spell block still
			// deals reduced damage.
			if (result == PayloadHitResult.hit || (bSpell && result == PayloadHitResult.block))
			{
				// &= always evaluates its right side, so all three script lists run even after one
				// has answered false.
				bool bLands = CombatRunScripts(attackerData.strOnCalculateDamageDealt, attacker, defender, damages, record);
				bLands &= CombatRunScripts(defenderData.strOnCalculateDamageTaken, attacker, defender, damages, record);
				bLands &= CombatRunScripts(defenderData.strEvaluateHitScripts, attacker, defender, damages, record);

				// The damage is dropped later, when the dodge result clears the list.
				if (!bLands)
				{
					// the hit struck nothing (an illusion or the like)
					result = PayloadHitResult.dodge;
				}
				else
				{
					// iRawTotal sums amounts before armor and iFinalTotal sums them after.
					// CalculateCombatDamage also accumulates the absorbed and reduced totals
					// through ref.
					int iRawTotal = 0, iFinalTotal = 0;
					foreach (DamageData dd in damages)
					{
						iRawTotal += dd.iAmountOfDamage;
						dd.iAmountOfDamage = defender.CalculateCombatDamage(dd, attacker, iDefeatArmor, ref iAbsorbed, ref iReduced);
						// A spell block removes a further fraction of what armor left. For
						// example, 40 damage with fMagicBlock 0.25 leaves 30.
						if (result == PayloadHitResult.block)
							dd.iAmountOfDamage -= (int)(dd.iAmountOfDamage * fMagicBlock);
						iFinalTotal += dd.iAmountOfDamage;
					}

					// A hit that armor soaked completely counts as an armor result.
					if (result == PayloadHitResult.hit && iRawTotal > 0 && iFinalTotal <= 0 && iAbsorbed <= 0)
						result = PayloadHitResult.armor;
				}
			}

			// reactions of the defender; a reaction answering false turns the hit aside.
			List<string> reactions = null;
			// Exactly one reaction list is picked per result, and a null list counts as a pass.
			switch (result)
			{
				case PayloadHitResult.hit: reactions = defenderData.strOnTakeHitScripts; break;
				case PayloadHitResult.armor: reactions = defenderData.strOnSoakScripts; break;
				case PayloadHitResult.dodge: reactions = defenderData.strOnDodgeScripts; break;
				case PayloadHitResult.parry: reactions = defenderData.strOnParryScripts; break;
				case PayloadHitResult.block: reactions = defenderData.strOnBlockScripts; break;
			}
			// A false answer only turns hits and armor soaks into a parry; answers for dodge,
			// parry and block results are run but ignored.
			if (!CombatRunScripts(reactions, attacker, defender, damages, record) && (result == PayloadHitResult.hit || result == PayloadHitResult.armor))
				result = PayloadHitResult.parry;

			// A spell block is left out, so its reduced damage still lands, while a physical block
			// lands nothing.
			if (result == PayloadHitResult.dodge || result == PayloadHitResult.parry || (result == PayloadHitResult.block && !bSpell))
			{
				damages.Clear();
				bCrit = false;
			}

			// A spell's partial block also counts as a miss here, even though damage still lands.
			record.hitResult = result;
			record.bWasCriticalHit = bCrit;
			attacker.bLastAttackMissed = result != PayloadHitResult.hit && result != PayloadHitResult.armor;

			// log and sound
			string strAttacker = "^3" + attacker.Name + "^7";
			string strDefender = "^3" + defender.Name + "^7";
			// The default branch handles hit, armor and block results.
			switch (result)
			{
				case PayloadHitResult.dodge:
					record.AddDisplayString(strDefender + " dodges " + strAttacker + "'s attack.");
					break;
				case PayloadHitResult.parry:
					record.AddDisplayString(strDefender + " parries " + strAttacker + "'s attack.");
					break;
				default:
					// Lists only entries above zero, so it is empty when armor or blocking reduced
					// every entry to zero.
					string strDamage = CombatDescribeDamage(damages);
					// A physical block gets its own line; a spell block falls through to the
					// damage line and is marked as partly blocked.
					if (result == PayloadHitResult.block && !bSpell)
						record.AddDisplayString(strDefender + " blocks " + strAttacker + "'s attack.");
					else if (strDamage == "" && iAbsorbed > 0)
						record.AddDisplayString(strDefender + " absorbs " + strAttacker + "'s attack ^3(Absorbed: " + iAbsorbed + ")^7.");
					else if (strDamage == "")
						record.AddDisplayString(strAttacker + "'s attack glances off " + strDefender + ".");
					else
						record.AddDisplayString(strAttacker + (bCrit ? " ^1critically^7 hits " : " hits ") + strDefender + " for " + strDamage + " damage" +
							(result == PayloadHitResult.block ? ", partly blocked" : "") + (iAbsorbed > 0 ? " ^3(Absorbed: " + iAbsorbed + ")^7" : "") + ".");
					break;
			}
			// Written for every attack; spells always show a 0% dodge chance because they never
			// roll dodge.
			record.AddVerboseDisplayString("(Hit " + iHit + " vs Dodge " + iDodge + ": " + iDodgeChance + "% to dodge, " + result + ")");

			// Spells pick no sound here; physical misses from a dodge get the miss sound, and all
			// other results get the impact sound.
			if (!bSpell)
			{
				if (result == PayloadHitResult.dodge)
					record.strFxToPlay = "weapon_miss";
				else
					record.strFxToPlay = weapon != null ? weapon.GetAttackImpactSound() : attacker.GetDefaultAttackSound();
			}

			// Without this, nothing is applied until the particle carrying the record arrives.
			if (!bPayloadDeliveredLater)
				record.DeliverPayload(theGame);

			// An armor soak counts as a landed attack for callers and for the multi-shot result.
			return result == PayloadHitResult.hit || result == PayloadHitResult.armor;
		}

		/// <summary>
		/// Faces the target and spawns the swing visual before the outcome is known. Non-creature
		/// targets go to AttackVsNonCreature with no forced damage. Creature targets get one main
		/// attack plus any stored secondary attacks, and the method returns true if any of them
		/// landed.
		/// </summary>
		public static bool MeleeAttack(dmCreature attacker, dmActor defender, dmGame game, dmSpecialPower power, dmWeapon weapon = null)
		{
			if (attacker == null || defender == null)
				return false;

			// Facing is left unchanged when both stand in the same column.
			CombatFaceTowards(attacker, defender);
			if (weapon == null)
				weapon = attacker.GetItemForSlot(ESlot.ES_RightHand) as dmWeapon;

			CombatSpawnMeleeVisual(attacker, defender, weapon);

			dmAttackRecord record = new dmAttackRecord();
			record.attackerActor = attacker;
			record.defenderActor = defender;

			dmCreature victim = defender as dmCreature;
			// The non-creature path always reports a hit.
			if (victim == null)
				return AttackVsNonCreature(attacker, defender, record, false, 0, weapon);

			bool bHit = CreatureVsCreatureAttack(attacker, victim, record, false, weapon, power, DamageTypes.DMG_MELEE);

			// Secondary attacks only follow attacks without a power, and each pass spends one of
			// them. Secondary attacks use no power and stop once the victim's health reaches zero
			// or its death is pending.
			while (power == null && attacker.iSecondaryMeleeAttacks > 0 && victim.health > 0 && !victim.bKilledAndNeedToHandleDeadEvent)
			{
				attacker.iSecondaryMeleeAttacks--;
				dmAttackRecord extra = new dmAttackRecord();
				extra.attackerActor = attacker;
				extra.defenderActor = victim;
				bHit |= CreatureVsCreatureAttack(attacker, victim, extra, false, weapon, null, DamageTypes.DMG_MELEE);
			}

			return bHit;
		}

		/// <summary>
		/// iNumAttacks is both input and output: shots left unspent stay in it when the target dies
		/// early. Stored secondary ranged attacks are folded into the count and cleared, so they
		/// are used only once.
		/// </summary>
		public static ERangedAttackActionResult RangedAttack(dmCreature attacker, dmActor defender, dmGame game, dmSpecialPower power, dmWeapon weapon, ref int iNumAttacks)
		{
			if (attacker == null || defender == null)
			{
				iNumAttacks = 0;
				return ERangedAttackActionResult.all_attacks_used_all_missed;
			}

			if (weapon == null)
				weapon = attacker.GetItemForSlot(ESlot.ES_Ranged) as dmWeapon;
			CombatFaceTowards(attacker, defender);

			iNumAttacks += attacker.iSecondaryRangedAttacks;
			attacker.iSecondaryRangedAttacks = 0;

			dmCreature victim = defender as dmCreature;
			bool bAnyHit = false;
			int iPredictedDamage = 0;
			int iShot = 0;
			// Later shots stop when the target is removed, flagged as killed, or its health minus
			// the damage already carried by in-flight particles is at or below zero. For example,
			// with health 10 and a first arrow carrying 12 damage, the second shot is not fired.
			while (iNumAttacks > 0)
			{
				// Every call spends at least one shot, so a caller looping on the count always ends.
				if (iShot > 0 && (defender.bRemove || defender.health - iPredictedDamage <= 0 || (victim != null && victim.bKilledAndNeedToHandleDeadEvent)))
					break;

				iNumAttacks--;
				dmAttackRecord record = new dmAttackRecord();
				record.attackerActor = attacker;
				record.defenderActor = defender;

				// Each shot's particle is delayed by its index, so the shots fire in sequence
				// rather than all at once.
				dmParticleEffect shot = CombatSpawnRangedParticle(attacker, defender, weapon, iShot);
				bool bHit;
				// With no particle the payload is delivered inside the attack call, so its damage
				// is already in the target's health and is not added to the prediction.
				if (victim != null)
					bHit = CreatureVsCreatureAttack(attacker, victim, record, shot != null, weapon, power, DamageTypes.DMG_RANGED);
				else
					bHit = AttackVsNonCreature(attacker, defender, record, shot != null, 0, weapon);

				if (shot != null)
				{
					shot.AddPayloadToDeliver(record);
					// The amounts are post-armor; a missed shot has an emptied list and adds
					// nothing.
					foreach (DamageData dd in record.damageToDefender)
						iPredictedDamage += dd.iAmountOfDamage;
				}

				bAnyHit |= bHit;
				iShot++;
			}

			// A nonzero count here can only come from the early break.
			if (iNumAttacks > 0)
				return ERangedAttackActionResult.target_died_attacks_remain;

			return bAnyHit ? ERangedAttackActionResult.all_attacks_used_some_hit : ERangedAttackActionResult.all_attacks_used_all_missed;
		}

		/// <summary>
		/// When the attacker is not a creature, an overseer monster matching its name and the
		/// threat level at its location acts as caster. The caster sets the element and the magic
		/// score for the attack. The attack resolves as a spell, so dodge, parry and crits do not
		/// apply, and the record rides on attackParticle when one is given.
		/// </summary>
		public static bool MagicAttack(dmActor attacker, dmCreature victim, dmSpecialPower power, dmGame game, dmParticleEffect attackParticle, dmEmitter launchEmitter)
		{
			if (attacker == null || victim == null)
				return false;

			dmCreature caster = attacker as dmCreature;
			if (caster == null)
				caster = GetOverseerMonster(attacker.Name, theGame.theCurrentLevel.DetermineThreatFromLocation(attacker.Location));

			DamageTypes element;
			caster.GetElementDataForBoltOfCyriroStyleAttacks(out element);

			float fShare = power != null ? power.GetPercentOfMagicScoreToUse(caster) : 0f;
			dmDamageModifier magic = new dmDamageModifier(element);
			// The damage is a fixed number string. For example, a share of 0.5 with magic score 37
			// gives "18", and with no power the share is 0, which still gives "1".
			magic.strAddedDamage = Math.Max(1, (int)(fShare * caster.DetermineMagicScore())).ToString();

			dmAttackRecord record = new dmAttackRecord();
			record.attackerActor = caster;
			record.defenderActor = victim;

			// The payload is held back only when a particle is there to carry it.
			bool bHit = CreatureVsCreatureAttack(caster, victim, record, attackParticle != null, null, power, DamageTypes.DMG_SPELL, magic);
			if (attackParticle != null)
				attackParticle.AddPayloadToDeliver(record);

			return bHit;
		}

		// A weapon attack outside the normal turn (counters, deflections, procs).
		public static bool AttackFunction(int iAttackIndex, dmCreature attacker, dmActor defender, dmGame game, dmSpecialPower power, dmWeapon weapon, Vector2 vAttackOrigin)
		{
			if (attacker == null || defender == null)
				return false;

			bool bRanged = weapon is dmRangedWeapon;
			dmAttackRecord record = new dmAttackRecord();
			record.attackerActor = attacker;
			record.defenderActor = defender;

			dmParticleEffect shot = null;
			if (bRanged)
			{
				shot = CombatSpawnRangedParticle(attacker, defender, weapon, iAttackIndex);
				// A zero origin keeps the particle's start at the attacker's location; any other
				// value overrides it.
				if (shot != null && vAttackOrigin != Vector2.Zero)
					shot.Location = (LocValue)vAttackOrigin;
			}
			else
			{
				CombatSpawnMeleeVisual(attacker, defender, weapon);
			}

			bool bHit;
			dmCreature victim = defender as dmCreature;
			if (victim != null)
				bHit = CreatureVsCreatureAttack(attacker, victim, record, shot != null, weapon, power, bRanged ? DamageTypes.DMG_RANGED : DamageTypes.DMG_MELEE);
			else
				bHit = AttackVsNonCreature(attacker, defender, record, shot != null, 0, weapon);

			if (shot != null)
				shot.AddPayloadToDeliver(record);

			return bHit;
		}

		/// <summary>
		/// Rolls no hit, dodge or crit and always returns true with a hit result. A positive
		/// iForcedDamage replaces all weapon and gear damage with one typeless entry. Otherwise the
		/// weapon roll or natural melee attacks are used, even for ranged weapons, with at least 1
		/// melee damage.
		/// </summary>
		public static bool AttackVsNonCreature(dmCreature attacker, dmActor target, dmAttackRecord record, bool bPayloadDeliveredLater, int iForcedDamage, dmWeapon weapon)
		{
			if (attacker == null || target == null || record == null)
				return false;

			record.attackerActor = attacker;
			record.defenderActor = target;
			record.attackerWeapon = weapon;
			// The attack type comes only from the weapon's class, not from how the attack was
			// made.
			record.attackType = weapon is dmRangedWeapon ? DamageTypes.DMG_RANGED : DamageTypes.DMG_MELEE;
			record.hitResult = PayloadHitResult.hit;

			List<DamageData> damages = record.damageToDefender;
			if (iForcedDamage > 0)
			{
				damages.Add(new DamageData(iForcedDamage, DamageTypes.DMG_TYPELESS));
			}
			else
			{
				// Crits are never passed in, so weapon damage against objects is always a normal
				// roll.
				List<DamageData> baseDamages = weapon != null ? weapon.GetDamage(false, false, attacker) : attacker.GetNaturalMeleeAttacks(false);
				if (baseDamages != null)
					damages.AddRange(baseDamages);
				if (damages.Count == 0)
					damages.Add(new DamageData(1, DamageTypes.DMG_MELEE));
				attacker.GetCritValue();	//makes sure the battle data exists
				// The null target means no monster-specific gear bonus is applied against objects.
				attacker.GetDamagesFromStatusEffectsAndGear(weapon, ref damages, WeightDamageRoll.none, null);
			}
			record.damageToDefender = damages;

			// The line is written even when every entry is zero and the damage text is empty.
			record.AddDisplayString("^3" + attacker.Name + "^7 hits the ^3" + target.Name + "^7 for " + CombatDescribeDamage(damages) + " damage.");
			record.strFxToPlay = weapon != null ? weapon.GetAttackImpactSound() : attacker.GetDefaultAttackSound();

			if (!bPayloadDeliveredLater)
				record.DeliverPayload(theGame);

			return true;
		}

		#endregion

		#region --- DAMAGE AND HEALING ---

		// GiveHealth adds the target's healing bonus.
		public static int HealCreature(dmCreature target, int iAmount, dmCreature healer, bool bShowText = true)
		{
			if (target == null || iAmount <= 0)
				return 0;

			int iHealed = target.GiveHealth(iAmount);
			if (bShowText && iHealed > 0)
			{
				theGame.CreateFloatingText("+" + iHealed, false, Color.LightGreen, (Vector2)target.Location, 1.2, 64);
				theGame.AddStringToLog("^3" + target.Name + "^7 recovers ^2" + iHealed + " health^7.", target);
			}
			return iHealed;
		}

		/// <summary>
		/// Deals one typeless entry and skips the hit, defence and script steps of
		/// CreatureVsCreatureAttack. The floating text shows the requested amount, while the return
		/// value is what TakeDamage reports.
		/// </summary>
		public static int HarmCreature(dmCreature target, int iAmount, dmActor source)
		{
			if (target == null || iAmount <= 0)
				return 0;

			int iTaken = target.TakeDamage(new DamageData(iAmount, DamageTypes.DMG_TYPELESS), source);
			theGame.CreateFloatingText(iAmount.ToString(), false, Color.Red, (Vector2)target.Location, 1.2, 64);
			return iTaken;
		}

		/// <summary>
		/// Adds the "dmproc_" prefix unless already present and looks the name up as a public
		/// method on dmSpecialPower. The method is invoked on a new instance with three arguments,
		/// or four when it declares at least four parameters. A missing method logs an error and
		/// returns false, and a non-bool result such as a void return counts as true.
		/// </summary>
		public static bool FireProc(Proc proc, dmCreature attacker, dmCreature defender, dmWeapon weapon, dmAttackRecord record)
		{
			if (string.IsNullOrEmpty(proc.strScriptToRun))
				return false;

			string strScript = proc.strScriptToRun.StartsWith("dmproc_") ? proc.strScriptToRun : "dmproc_" + proc.strScriptToRun;
			MethodInfo mi = typeof(dmSpecialPower).GetMethod(strScript);
			if (mi == null)
			{
				LogError("Proc script '" + strScript + "' was not found.");
				return false;
			}

			object[] args = mi.GetParameters().Length >= 4 ? new object[] { attacker, defender, weapon, record } : new object[] { attacker, defender, weapon };
			object result = mi.Invoke(new dmSpecialPower(), args);
			return !(result is bool) || (bool)result;
		}

		// Percent of physical damage the hero's armor stops.
		public static int CalculateHeroDamageReductionBasedOnArmor(int iArmor, int iAttackerLevel)
		{
			if (iArmor <= 0)
				return 0;

			int iReduction = (100 * iArmor) / (iArmor + 20 + 10 * Math.Max(iAttackerLevel, 1));
			return Math.Min(iReduction, 80);
		}

		/// <summary>
		/// Builds an element damage string of iRollDamage d4 plus the defender's level; a roll of 3
		/// at level 7 gives "3d4+7". Each enemy in sight within one tile takes it as a spell attack
		/// with no weapon, and each one hit is knocked back min(iRollDamage, 3) tiles.
		/// </summary>
		public static void FireArmorFluxShieldReflectAttack(dmCreature defender, int iRollDamage)
		{
			if (defender == null || iRollDamage <= 0)
				return;

			dmDamageModifier reflect = new dmDamageModifier(DamageTypes.DMG_RANDOMELEMENT);
			reflect.strAddedDamage = iRollDamage + "d4+" + defender.iLevel;

			foreach (dmCreature enemy in GetAllCreaturesInLOSAndRange(defender.Location, 1))
			{
				if (enemy == defender || !enemy.IsEnemyOf(defender.strMyAllegiance))
					continue;

				dmAttackRecord record = new dmAttackRecord();
				record.attackerActor = defender;
				record.defenderActor = enemy;
				if (CreatureVsCreatureAttack(defender, enemy, record, false, null, null, DamageTypes.DMG_SPELL, reflect))
					CreatureKnockback(defender, enemy, Math.Min(iRollDamage, 3), 16f);
			}
		}

		/// <summary>
		/// The average grows with rank, and the two-hand or polearm factor and the bow or staff
		/// factor can both apply. The flat part is set so the dice mean plus flat matches the
		/// average. For example, rank 3 two-handed gives 243 * 1.35 = 328.05, then 3 dice of
		/// (int)(0.6 * 328.05 / 3) - 1 = 64 sides and 328 - (3 * 65) / 2 = 231 flat, so "3d64+231".
		/// </summary>
		public static string GenerateUnleashedDamageString(int iRank, ItemInformation itemInfo)
		{
			float fAverage = 150f + 25f * iRank + 2f * iRank * iRank;
			if ((itemInfo & ItemInformation.INFO_2H) != 0)
				fAverage *= 1.35f;
			else if ((itemInfo & ItemInformation.INFO_POLEARM) != 0)
				fAverage *= 1.2f;
			if ((itemInfo & ItemInformation.INFO_BOW) != 0)
				fAverage *= 0.9f;
			else if ((itemInfo & ItemInformation.INFO_MAGIC_STAFF) != 0)
				fAverage *= 0.8f;

			// About 30% of the average is rolled, the rest is flat.
			int iDice = 2 + iRank / 3;
			int iSides = Math.Max(2, (int)(0.6f * fAverage / iDice) - 1);
			int iFlat = Math.Max(0, (int)fAverage - (iDice * (iSides + 1)) / 2);
			return iDice + "d" + iSides + "+" + iFlat;
		}

		// The first attack of a monster past threat 15, built like the default monster attacks.
		public static string UnleashMonsterDamage(int iUnleashedRank, bool bRanged)
		{
			int iHighest = 1050 + 120 * iUnleashedRank;
			int iJunk = (int)(0.28f * iHighest);
			int iLowest = ((int)(0.1f * iJunk)) + 1;
			int iSides = (int)(0.9f * iJunk);

			if (bRanged)
				return "1d" + Math.Max(iLowest / 2, 2) + "+" + (iSides / 2);
			return "1d" + Math.Max(iLowest, 2) + "+" + iSides;
		}

		/// <summary>
		/// Clamps the level to at least 1 and fills base stats from the level table. Block and
		/// parry start from the monster's current values because the table takes them by ref; the
		/// rest start at zero. Health is reset to the new maximum, and the battle cache is marked
		/// dirty after all stats are written.
		/// </summary>
		public static void AdjustMonsterStatsForLevel(dmMonster monster, int iLevel)
		{
			if (monster == null)
				return;

			iLevel = Math.Max(iLevel, 1);
			monster.iLevel = iLevel;

			int iMaxHealth = 0, iHit = 0, iArmor = 0, iDodge = 0, iDefeatArmor = 0, iDefeatBlock = 0, iDefeatParry = 0;
			int iBlock = monster.iBlockValue;
			int iParry = monster.iParryValue;
			dmDefaultMonsterStats.GetStatsForMonsterLevel(iLevel, ref iMaxHealth, ref iHit, ref iArmor, ref iBlock, ref iDodge, ref iParry, ref iDefeatArmor, ref iDefeatBlock, ref iDefeatParry);

			// Both health scalings start from the table value. For example, 200 with
			// fScale_AdjustHealth 0.5 gives 300, and a hero at 120 max health with
			// fScale_ToPlayerHealth 0.25 adds 30 for 330.
			iMaxHealth += (int)(iMaxHealth * monster.fScale_AdjustHealth);
			if (monster.fScale_ToPlayerHealth > 0 && theGame.dungeonMans != null)
				iMaxHealth += (int)(theGame.dungeonMans.maxHealth * monster.fScale_ToPlayerHealth);
			monster.maxHealth = Math.Max(iMaxHealth, 1);
			monster.health = monster.maxHealth;

			monster.iHitBonus = iHit;
			monster.iArmorValue = iArmor;
			monster.iBlockValue = iBlock;
			monster.iDodgeValue = iDodge;
			monster.iParryValue = iParry;
			monster.baseDefeatArmor = iDefeatArmor;
			monster.baseDefeatBlock = iDefeatBlock;
			monster.baseDefeatParry = iDefeatParry;

			dmDefaultMonsterStats.SetMonsterAttacksByLevel(monster, iLevel);
			monster.DirtyBattleCache();
		}

		/// <summary>
		/// Both lists are snapshot before anything moves, so effects moved one way are not carried
		/// back by the second loop. The caster is the inflictor for every moved effect in both
		/// directions.
		/// </summary>
		public static void SwapBuffsAndDebuffs(dmCreature caster, dmCreature target)
		{
			if (caster == null || target == null || caster == target)
				return;

			List<dmStatusEffect> debuffs = caster.statusEffects.Where(se => se.IsDetrimental()).ToList();
			List<dmStatusEffect> buffs = target.statusEffects.Where(se => se.IsBeneficial()).ToList();

			foreach (dmStatusEffect se in debuffs)
				CombatMoveStatusEffect(se, caster, target, caster);
			foreach (dmStatusEffect se in buffs)
				CombatMoveStatusEffect(se, target, caster, caster);
		}

		/// <summary>
		/// A new effect of the same archetype is added and keeps the remaining duration. The
		/// original is removed whether or not the add returned an effect.
		/// </summary>
		private static void CombatMoveStatusEffect(dmStatusEffect effect, dmCreature from, dmCreature to, dmCreature inflictor)
		{
			dmStatusEffect moved = to.AddNewStatusEffect(effect.ArchetypeName, inflictor);
			if (moved != null)
				moved.iDurationRemaining = effect.iDurationRemaining;
			from.RemoveStatusEffect(effect);
		}

		/// <summary>
		/// Iterates a copy of the actor list, so kills that change the list do not break the loop.
		/// Only exact allegiance matches that are not already removed, dead or pending death are
		/// killed.
		/// </summary>
		public static void RemoveAllMonstersOfThisAllegiance(string strAllegiance)
		{
			foreach (dmMonster monster in theGame.allUpdateActors.OfType<dmMonster>().ToList())
			{
				if (monster.strMyAllegiance == strAllegiance && !monster.bRemove && !monster.bDead && !monster.bKilledAndNeedToHandleDeadEvent)
					monster.ForceKillNoRegrets();
			}
		}

		/// <summary>
		/// Every creature within one tile, with no sight check, loses a percentage of its max
		/// health with no source. For example, 30 percent of 80 is 24, and the loss is never below
		/// 1 even when the modifier is 0.
		/// </summary>
		public static void ItemExplodeOnRemoval(LocValue location)
		{
			dmEmitter boom = theGame.SpawnEmitterFromArchetype("explosion_emitter");
			if (boom != null)
				boom.Location = location;
			dmAudio.PlayFX("explosion_02");
			theGame.camShakeTime += 300.0;

			int iPercent = dmPay2Lose.GetModifier(EPay2LoseModifiers.treasure_explode_on_vanish);
			foreach (dmCreature victim in GetAllCreaturesInRange(location, 1))
			{
				int iDamage = Math.Max(1, (int)(victim.maxHealth * iPercent * 0.01f));
				victim.TakeDamage(new DamageData(iDamage, DamageTypes.DMG_TYPELESS), null);
				theGame.AddStringToLog("^3" + victim.Name + "^7 is caught in the treasure's explosion for ^1" + iDamage + "^7 damage!", victim);
			}
		}

		/// <summary>
		/// The dropped list keeps a weapon held in more than one slot from being removed and tossed
		/// twice. Fists are never dropped, and each weapon lands on a nearby suitable tile or on
		/// the warlord's own tile when none is found.
		/// </summary>
		public static void DropWarlordWeapons(dmMonster warlord)
		{
			if (warlord == null)
				return;

			List<dmItem> dropped = new List<dmItem>();
			foreach (ESlot slot in new ESlot[] { ESlot.ES_RightHand, ESlot.ES_LeftHand, ESlot.ES_Ranged })
			{
				dmWeapon weapon = warlord.GetItemForSlot(slot) as dmWeapon;
				if (weapon == null || weapon is dmFist || dropped.Contains(weapon))
					continue;

				dropped.Add(weapon);
				warlord.RemoveItemFromSlot(slot, theGame, true, true, true);
				WorldTile tossTile = GetSuitableNearbyTileForLootToss(warlord.Location);
				TossLoot(warlord.Location, tossTile != null ? tossTile.Location : warlord.Location, weapon);
			}
		}

		#endregion

		#region --- MOVEMENT ---

		/// <summary>
		/// Pushes the victim away from the attacker. When both share a tile, or there is no
		/// attacker, one of the eight directions is picked at random. Returns the tile the victim
		/// ends on, or its start tile when it does not move.
		/// </summary>
		public static WorldTile CreatureKnockback(dmActor attacker, dmCreature victim, int iDistance, float fSpeed)
		{
			if (victim == null)
				return null;

			if (attacker != null && attacker.Location == victim.Location)
				return RandomCreatureKnockback(attacker, ref victim, iDistance, fSpeed);

			CompassDirection dir = attacker != null ? GetDirectionFrom(attacker.Location, victim.Location) : (CompassDirection)(RandomInt() % 8);
			return CombatKnockbackInDirection(attacker, victim, dir, iDistance, fSpeed);
		}

		/// <summary>
		/// Always uses a random direction of the eight, whatever the attacker's position.
		/// </summary>
		public static WorldTile RandomCreatureKnockback(dmActor attacker, ref dmCreature victim, int iDistance, float fSpeed)
		{
			if (victim == null)
				return null;

			return CombatKnockbackInDirection(attacker, victim, (CompassDirection)(RandomInt() % 8), iDistance, fSpeed);
		}

		/// <summary>
		/// Dead, inanimate, pending-death and zero-distance cases, as well as a successful resist,
		/// return the start tile with no movement.
		/// </summary>
		private static WorldTile CombatKnockbackInDirection(dmActor attacker, dmCreature victim, CompassDirection dir, int iDistance, float fSpeed)
		{
			wgWorldData level = theGame.theCurrentLevel;
			WorldTile startTile = level.GetTile(victim.Location);
			if (iDistance <= 0 || victim.bInanimateObject || victim.health <= 0 || victim.bKilledAndNeedToHandleDeadEvent)
				return startTile;

			// Knockback resist is a percent, like the stun resist.
			float fResist = victim.GetBattleData().fResistKnockbackPercent;
			// For example, fResistKnockbackPercent 40 stands firm when RandomDouble() * 100 falls
			// below 40.
			if (fResist > 0 && RandomDouble() * 100.0 < fResist)
			{
				theGame.AddStringToLog("^3" + victim.Name + "^7 stands firm!", victim);
				return startTile;
			}

			LocValue dest, collision;
			// The trace stops at terrain and at creatures, and the path is not checked again in
			// the move because it was already traced here.
			CalculateLineMovement(victim, GetVectorFromCompassDirection(dir), iDistance, out dest, out collision, true, true);
			if (dest == victim.Location)
				return startTile;

			WorldTile destTile = level.GetTile(dest);
			CreatureSpecialMovement(victim, destTile, fSpeed, theGame, SpecialMovementType.Knockback, false, false, attacker, false);
			return destTile;
		}

		/// <summary>
		/// Forwards with bDestinationMayBeOccupied set to false.
		/// </summary>
		public static dmParticleEffect CreatureSpecialMovement(dmActor mover, WorldTile destTile, float fSpeed, dmGame game, SpecialMovementType moveType, bool bCheckPath, dmActor causeOfMovement, bool bThroughCreatures = false)
		{
			return CreatureSpecialMovement(mover, destTile, fSpeed, game, moveType, bCheckPath, false, causeOfMovement, bThroughCreatures);
		}

		// fSpeed is in tiles per second; the game waits for the carrying particle.
		public static dmParticleEffect CreatureSpecialMovement(dmActor mover, WorldTile destTile, float fSpeed, dmGame game, SpecialMovementType moveType, bool bCheckPath, bool bDestinationMayBeOccupied, dmActor causeOfMovement, bool bThroughCreatures = false)
		{
			// A null return means nothing moved or the move was instant. Teleports relocate the
			// actor directly, and other types hand it to a carrier particle that plays out the
			// move.
			if (game == null)
				game = theGame;
			if (mover == null || destTile == null || mover.bRemove || moveType == SpecialMovementType.None || game.theCurrentLevel == null)
				return null;

			wgWorldData level = game.theCurrentLevel;
			LocValue dest = destTile.Location;
			// With bCheckPath, the destination may shrink to where the path ends or shift to an
			// adjacent clear tile.
			if (bCheckPath)
				dest = CombatFindMovementEnd(level, mover, dest, moveType, bDestinationMayBeOccupied, bThroughCreatures);

			if (!dest.IsValid() || dest == mover.Location)
				return null;

			if (moveType == SpecialMovementType.Teleport)
			{
				game.MoveActorToTile(mover, dest.X, dest.Y, false);
				return null;
			}

			// Speed defaults to 8 when not positive, and travel time is distance over speed with a
			// floor of 0.1. For example, 3 units at speed 8 take 0.375, and the particle lives
			// half a second longer.
			if (fSpeed <= 0)
				fSpeed = 8f;
			Vector2 vStart = (Vector2)mover.Location;
			Vector2 vEnd = (Vector2)dest;
			float fTime = Math.Max((vEnd - vStart).Length() / fSpeed, 0.1f);

			// Only dashes turn the mover, and only when moving sideways.
			if (moveType == SpecialMovementType.Dash && vEnd.X != vStart.X)
				mover.bFacingRight = vEnd.X > vStart.X;

			// Called before the carrier exists, so the actor is prepared before the particle
			// consumes it.
			mover.PrepareForSpecialMovement(dest, causeOfMovement);

			dmParticleEffect carrier = game.SpawnParticle(mover.sprite, vStart, fTime + 0.5f, -1f, true, 1f, ParticleEndCondition.PEC_ReachDestination);
			carrier.ArchetypeName = "ActorConsumingParticle For " + mover.Name;
			carrier.destination = vEnd;
			carrier.speed = fSpeed;
			carrier.moveStyle = ParticleMoveStyle.PMS_TowardsDest;
			carrier.bLockRotation = true;
			// The mover is handed to the particle along with its final tile.
			carrier.ConsumeActor(mover, dest, game);

			// Any type other than jump or knockback uses the dash style.
			switch (moveType)
			{
				case SpecialMovementType.Jump:
					carrier.PrepareJumpingParticle(fTime);
					break;
				case SpecialMovementType.Knockback:
					carrier.PrepareKnockbackParticle();
					break;
				default:
					carrier.PrepareDashingParticle();
					break;
			}

			return carrier;
		}

		/// <summary>
		/// Jumps and teleports need only a standable landing spot, or else an adjacent clear one.
		/// When FindClearSpaceAdjacentTo returns the destination itself, the mover's own location
		/// is returned, which makes CreatureSpecialMovement do nothing. Other types follow the line
		/// trace. When occupancy is allowed, the blocked destination is still accepted if it was
		/// the blocker itself or if the mover is adjacent and could not step at all.
		/// </summary>
		private static LocValue CombatFindMovementEnd(wgWorldData level, dmActor mover, LocValue dest, SpecialMovementType moveType, bool bDestinationMayBeOccupied, bool bThroughCreatures)
		{
			if (moveType == SpecialMovementType.Jump || moveType == SpecialMovementType.Teleport)
			{
				if (CombatTileIsStandable(level.GetTile(dest), mover, bDestinationMayBeOccupied))
					return dest;

				LocValue clear = level.FindClearSpaceAdjacentTo(dest, false, false);
				return clear == dest ? mover.Location : clear;
			}

			LocValue blocker;
			LocValue end = level.GetLineMovementBetween(mover.Location, dest, out blocker, false, false, bThroughCreatures);
			if (end != dest && bDestinationMayBeOccupied && (blocker == dest || end == mover.Location && mover.Location.FlatTileDistanceFrom(dest) == 1))
				return dest;
			return end;
		}

		/// <summary>
		/// Off-map, clipped, wall and sky tiles never count. Otherwise, unless occupancy is
		/// allowed, any blocking actor other than the mover rules the tile out. With a null mover,
		/// every blocking actor counts.
		/// </summary>
		private static bool CombatTileIsStandable(WorldTile tile, dmActor mover, bool bMayBeOccupied)
		{
			if (tile == null || tile.bClipped || tile.IsWall() || tile.IsSky())
				return false;
			if (bMayBeOccupied)
				return true;

			foreach (dmObject o in tile.ContainedObjects())
			{
				dmActor a = o as dmActor;
				if (a != null && a != mover && a.bBlockTileEntry)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Snaps the direction to one of eight steps using a 0.3 threshold, so (0.5, -0.2) becomes
		/// (1, 0). The walk advances through tiles, but destination only moves onto tiles free of
		/// blockers. When creatures do not stop the walk, it can pass a creature's tile and land
		/// beyond it. collision stays invalid unless something stopped the walk.
		/// </summary>
		public static void CalculateLineMovement(dmActor mover, Vector2 vDirection, int iDistance, out LocValue destination, out LocValue collision, bool bStopAtTerrain, bool bStopAtCreatures = false)
		{
			destination = mover.Location;
			collision = new LocValue();
			collision.Invalidate();

			wgWorldData level = theGame.theCurrentLevel;
			int iDX = vDirection.X > 0.3f ? 1 : (vDirection.X < -0.3f ? -1 : 0);
			int iDY = vDirection.Y > 0.3f ? 1 : (vDirection.Y < -0.3f ? -1 : 0);
			if (level == null || (iDX == 0 && iDY == 0))
				return;

			LocValue current = mover.Location;
			for (int i = 0; i < iDistance; i++)
			{
				LocValue next = new LocValue(current.X + iDX, current.Y + iDY);
				WorldTile tile = level.GetTile(next);
				// Leaving the map always counts as a collision, even when terrain does not stop
				// the walk.
				if (tile == null || (bStopAtTerrain && (tile.bClipped || tile.IsWall() || tile.IsSky())))
				{
					collision = next;
					break;
				}

				bool bCreature = false, bObject = false;
				foreach (dmObject o in tile.ContainedObjects())
				{
					dmActor a = o as dmActor;
					if (a == null || a == mover || !a.bBlockTileEntry)
						continue;
					if (a is dmCreature)
						bCreature = true;
					else
						bObject = true;
				}
				// Blocking objects only stop the walk when terrain does, and creatures only when
				// bStopAtCreatures is set.
				if ((bObject && bStopAtTerrain) || (bCreature && bStopAtCreatures))
				{
					collision = next;
					break;
				}

				current = next;
				if (!bCreature && !bObject)
					destination = current;
			}
		}

		// vStart is in tile units. traceLocation ends as the last tile one can stand on, blockLocation
		// as the tile that stopped the trace.
		public static void GetTilesInLineForLOSAndMovement(Vector2 vStart, Vector2 vStep, int iMaxTiles, ref Vector2 blockLocation, ref Vector2 traceLocation,
			bool bStopAtJumpables, bool bStopAtSightBlockers, bool bStopAtMovementBlockers, bool bCanJumpOver, bool bCrushBreakables, bool bThroughCreatures, LocValue destination)
		{
			wgWorldData level = theGame.theCurrentLevel;
			LocValue current = (LocValue)vStart;
			traceLocation = (Vector2)current;
			// Returns at once, with only traceLocation set, when the start is off map, already at
			// the destination, or the step is NaN or zero.
			if (level == null || level.GetTile(current) == null || current == destination || float.IsNaN(vStep.X) || vStep == Vector2.Zero)
				return;

			Vector2 vPosition = vStart;
			int iTiles = 0;
			while (iMaxTiles < 0 || iTiles < iMaxTiles)
			{
				// step on until the trace enters the next tile
				LocValue previous = current;
				// Sub-steps of a fifth of vStep advance until the position rounds into a new tile,
				// with at most 100 sub-steps per tile.
				for (int guard = 0; guard < 100 && (LocValue)vPosition == previous; guard++)
					vPosition += vStep * 0.2f;
				current = (LocValue)vPosition;

				WorldTile tile = level.GetTile(current);
				if (tile == null)
				{
					blockLocation = (Vector2)current;
					return;
				}

				bool bBlocked = false, bCanStand = true;
				// The destination tile itself never blocks sight.
				if (bStopAtSightBlockers && current != destination && tile.BlocksLOS())
					bBlocked = true;

				if (bStopAtMovementBlockers && !bBlocked)
				{
					if (tile.bClipped || tile.IsWall() || tile.IsSky())
					{
						// A jumpable wall is crossed only when jumping is allowed and jumpables do
						// not stop the trace, and it is never recorded as a place to stand.
						if (tile.IsWall() && tile.CanBeJumped() && bCanJumpOver && !bStopAtJumpables)
							bCanStand = false;
						else
							bBlocked = true;
					}

					if (!bBlocked)
					{
						dmActor blocker = tile.GetBlockingActorFromContainedObjects(bCrushBreakables);
						if (blocker != null)
						{
							// A creature is passed only when no blocking non-creature actor shares
							// its tile.
							if (bThroughCreatures && blocker is dmCreature && !tile.ContainedObjects().Any(o => o is dmActor && !(o is dmCreature) && ((dmActor)o).bBlockTileEntry))
								bCanStand = false;
							else
								bBlocked = true;
						}
					}
				}

				if (bBlocked)
				{
					blockLocation = (Vector2)current;
					return;
				}

				if (bCanStand)
					traceLocation = (Vector2)current;

				iTiles++;
				// Reaching the destination ends the trace. A negative iMaxTiles removes the tile
				// limit, so the trace then ends only at a blocker, the destination or the map
				// edge.
				if (current == destination)
					return;
			}
		}

		// "AxB" offset dice roll A for x and B for y.
		public static WorldTile FindJumpOrTossDestination(wgWorldData level, WorldTile fromTile, LocValue centerLocation, int iMinDistance, string strOffsetDice = "1d5-3")
		{
			// Makes up to 40 random tries around the center, rejecting tiles closer than
			// iMinDistance or not standable; with no mover, any blocking actor rules a tile out.
			// If all tries fail, an adjacent clear tile is used. fromTile is returned only when no
			// clear tile exists and a minimum distance was required.
			if (level == null)
				return fromTile;

			string[] dice = strOffsetDice.Split('x');
			string strX = dice[0];
			string strY = dice.Length > 1 ? dice[1] : dice[0];

			for (int iTry = 0; iTry < 40; iTry++)
			{
				LocValue candidate = new LocValue(centerLocation.X + RollDice(strX), centerLocation.Y + RollDice(strY));
				WorldTile tile = level.GetTile(candidate);
				if (candidate.FlatTileDistanceFrom(centerLocation) < iMinDistance || !CombatTileIsStandable(tile, null, false))
					continue;
				return tile;
			}

			LocValue clear = level.FindClearSpaceAdjacentTo(centerLocation, false, false);
			if (clear != centerLocation || iMinDistance <= 0)
				return level.GetTile(clear);
			return fromTile;
		}

		// bestTile gets the farthest tile, in sight or not, so callers have a fallback.
		public static List<WorldTile> GetTilesForEscapingFromTarget(dmCreature escaper, int iRange, dmCreature target, ref WorldTile bestTile, List<WorldTile> excludedTiles = null, bool bMustBeOutOfTargetLOS = false)
		{
			// Scans the square of side 2 * iRange + 1 around the escaper and keeps standable tiles
			// strictly farther from the target than the escaper is now. With no target, distance
			// is measured from the escaper, so every other standable tile qualifies. Ties keep the
			// first tile in scan order, and bestTile is left untouched when nothing qualifies.
			List<WorldTile> escapeTiles = new List<WorldTile>();
			wgWorldData level = theGame.theCurrentLevel;
			if (escaper == null || level == null)
				return escapeTiles;

			LocValue from = target != null ? target.Location : escaper.Location;
			int iCurrentDistance = escaper.Location.FlatTileDistanceFrom(from);
			int iBestDistance = -1;
			for (int x = escaper.Location.X - iRange; x <= escaper.Location.X + iRange; x++)
			{
				for (int y = escaper.Location.Y - iRange; y <= escaper.Location.Y + iRange; y++)
				{
					WorldTile tile = level.GetTile(x, y);
					if (!CombatTileIsStandable(tile, escaper, false) || tile.Location == escaper.Location)
						continue;
					if (excludedTiles != null && excludedTiles.Contains(tile))
						continue;

					int iDistance = tile.Location.FlatTileDistanceFrom(from);
					if (iDistance <= iCurrentDistance)
						continue;

					if (iDistance > iBestDistance)
					{
						iBestDistance = iDistance;
						bestTile = tile;
					}

					// The line-of-sight filter runs after bestTile is updated, so bestTile can be
					// a tile the target still sees.
					if (bMustBeOutOfTargetLOS && target != null && level.LineOfSightBetween(tile.Location, target.Location))
						continue;
					escapeTiles.Add(tile);
				}
			}
			return escapeTiles;
		}

		/// <summary>
		/// Returns the first wall tile in the direction. If the map edge comes first, it returns
		/// the last tile on the map, and after 256 steps it returns the current tile.
		/// </summary>
		public static LocValue FindWallInDirection(LocValue start, CompassDirection direction, dmGame game)
		{
			wgWorldData level = (game ?? theGame).theCurrentLevel;
			Vector2 vStep = GetVectorFromCompassDirection(direction);
			LocValue current = start;
			for (int i = 0; i < 256; i++)
			{
				LocValue next = current + vStep;
				WorldTile tile = level.GetTile(next);
				if (tile == null)
					return current;
				if (tile.IsWall())
					return next;
				current = next;
			}
			return current;
		}

		/// <summary>
		/// Works on a copy of the hero's tile contents because moving creatures changes them. Each
		/// blocking creature sharing the tile jumps to an adjacent clear tile. Nothing is done
		/// while the hero is itself consumed by a movement particle, and the return value reports
		/// whether any creature was sent off.
		/// </summary>
		public static bool CleanCreatureStackingOnPlayer(dmHero hero, wgWorldData level)
		{
			if (hero == null || level == null || hero.objectConsumingMe != null)
				return false;

			WorldTile heroTile = level.GetTile(hero.Location);
			if (heroTile == null)
				return false;

			bool bMoved = false;
			foreach (dmObject o in heroTile.CopyContainedObjects())
			{
				dmCreature stacked = o as dmCreature;
				if (stacked == null || stacked == hero || !stacked.bBlockTileEntry || stacked.bRemove || stacked.objectConsumingMe != null)
					continue;

				LocValue clear = level.FindClearSpaceAdjacentTo(hero.Location, false, false);
				if (clear == hero.Location)
					continue;

				CreatureSpecialMovement(stacked, level.GetTile(clear), 8f, theGame, SpecialMovementType.Jump, false, false, hero, false);
				bMoved = true;
			}
			return bMoved;
		}

		#endregion

		#region --- RANGE AND SIGHT ---

		/// <summary>
		/// Both wrappers scan a square area around the center; the first requires sight from the
		/// center and the second does not.
		/// </summary>
		public static List<dmCreature> GetAllCreaturesInLOSAndRange(LocValue center, int iRange)
		{
			return GetAllActorsOfTypeInRange<dmCreature>(center, iRange, true);
		}

		public static List<dmCreature> GetAllCreaturesInRange(LocValue center, int iRange)
		{
			return GetAllActorsOfTypeInRange<dmCreature>(center, iRange, false);
		}

		/// <summary>
		/// The area is a square of side 2 * iRange + 1. Contains keeps an actor found on more than
		/// one tile from being added twice. Sight is checked once per tile, at its first matching
		/// actor, and a failed check skips the rest of that tile. The center tile always counts as
		/// visible.
		/// </summary>
		public static List<T> GetAllActorsOfTypeInRange<T>(LocValue center, int iRange, bool bRequireLOS = false, wgWorldData level = null) where T : dmActor
		{
			List<T> found = new List<T>();
			if (level == null)
				level = theGame.theCurrentLevel;
			if (level == null)
				return found;

			for (int x = center.X - iRange; x <= center.X + iRange; x++)
			{
				for (int y = center.Y - iRange; y <= center.Y + iRange; y++)
				{
					WorldTile tile = level.GetTile(x, y);
					if (tile == null || tile.IsEmpty())
						continue;

					bool bSightChecked = false;
					foreach (dmObject o in tile.ContainedObjects())
					{
						T actor = o as T;
						if (actor == null || actor.bRemove || found.Contains(actor))
							continue;

						if (bRequireLOS && !bSightChecked)
						{
							if (tile.Location != center && !level.LineOfSightBetween(center, tile.Location))
								break;
							bSightChecked = true;
						}
						found.Add(actor);
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Picks the enemy with the smallest square distance. Ties keep the first found in the
		/// column-by-column scan order, and the method returns null when no living, non-inanimate
		/// enemy is in sight.
		/// </summary>
		public static dmCreature GetClosestEnemyInLOSAndRange(dmCreature seeker, int iRange, bool bIgnoreInvisible)
		{
			if (seeker == null)
				return null;

			dmCreature closest = null;
			int iClosest = int.MaxValue;
			foreach (dmCreature c in GetAllCreaturesInLOSAndRange(seeker.Location, iRange))
			{
				if (c == seeker || c.health <= 0 || c.bInanimateObject || !c.IsEnemyOf(seeker.strMyAllegiance))
					continue;
				if (bIgnoreInvisible && c.bInvisible)
					continue;

				int iDistance = seeker.Location.SquareDistanceFrom(c.Location);
				if (iDistance < iClosest)
				{
					iClosest = iDistance;
					closest = c;
				}
			}
			return closest;
		}

		/// <summary>
		/// Enemies come back sorted nearest first. The score sums their levels with each counted as
		/// at least 1. The centroid is the integer mean of positions, so enemies at (2,3), (5,3)
		/// and (6,8) give (13/3, 14/3) = (4,4). With no enemies, the score is 0 and the centroid is
		/// the center.
		/// </summary>
		public static List<dmCreature> GetEnemiesInLosAndRangeWithScoreAndCentroid(dmCreature attacker, LocValue center, int iRange, out int iScore, out LocValue centroid)
		{
			iScore = 0;
			centroid = center;
			List<dmCreature> enemies = new List<dmCreature>();
			if (attacker == null)
				return enemies;

			foreach (dmCreature c in GetAllCreaturesInLOSAndRange(center, iRange))
			{
				if (c != attacker && c.health > 0 && !c.bInanimateObject && c.IsEnemyOf(attacker.strMyAllegiance))
					enemies.Add(c);
			}
			if (enemies.Count == 0)
				return enemies;

			enemies.Sort((a, b) => center.SquareDistanceFrom(a.Location).CompareTo(center.SquareDistanceFrom(b.Location)));
			int iSumX = 0, iSumY = 0;
			foreach (dmCreature c in enemies)
			{
				iScore += Math.Max(c.iLevel, 1);
				iSumX += c.Location.X;
				iSumY += c.Location.Y;
			}
			centroid = new LocValue(iSumX / enemies.Count, iSumY / enemies.Count);
			return enemies;
		}

		/// <summary>
		/// The healer can pick itself. Only creatures that are alive, below max health and friendly
		/// count, and the nearest by square distance wins.
		/// </summary>
		public static dmCreature FindNearestAllyWhoNeedsHealing(dmCreature healer, int iRange)
		{
			if (healer == null)
				return null;

			dmCreature nearest = null;
			int iNearest = int.MaxValue;
			foreach (dmCreature c in GetAllCreaturesInLOSAndRange(healer.Location, iRange))
			{
				if (c.health <= 0 || c.health >= c.maxHealth || c.bInanimateObject || (c != healer && !c.IsFriendOf(healer.strMyAllegiance)))
					continue;

				int iDistance = healer.Location.SquareDistanceFrom(c.Location);
				if (iDistance < iNearest)
				{
					iNearest = iDistance;
					nearest = c;
				}
			}
			return nearest;
		}

		/// <summary>
		/// Returns the named ray only when its computed tiles include the target's tile. In that
		/// case the tiles are appended to hitTiles, which is created if null; on failure hitTiles
		/// is not touched.
		/// </summary>
		public static dmRay GetRayThatHitsSpecificTarget(dmCreature caster, dmActor target, int iLength, int iBounces, bool bOnlyStopForWalls, ref List<int> hitTiles)
		{
			if (caster == null || target == null)
				return null;

			WorldTile targetTile = theGame.theCurrentLevel.GetTile(target.Location);
			dmRay ray = theGame.GetRay("specific_target_ray");
			List<int> tiles = ray.CalculateTilesInRay(caster.Location, target.Location, iLength, iBounces, bOnlyStopForWalls, false, null);
			if (targetTile == null || tiles == null || !tiles.Contains(targetTile.iTileID))
				return null;

			if (hitTiles == null)
				hitTiles = new List<int>();
			hitTiles.AddRange(tiles);
			return ray;
		}

		#endregion

		#region --- EFFECTS ---

		public static void TKFunction_ThrowObjectAtTarget(dmSprite sprite, dmActor victim, dmCreature thrower, Vector2 vStart, dmItem item)
		{
			if (victim == null || thrower == null)
				return;

			dmParticleEffect thrown = theGame.SpawnParticle(sprite, vStart, 1.5f, -1f, true, 1f, ParticleEndCondition.PEC_ReachDestination);
			thrown.destination = (Vector2)victim.Location;
			thrown.speed = 16f;
			thrown.moveStyle = ParticleMoveStyle.PMS_TowardsDest;
			thrown.rotateSpeed = 720;
			thrown.strFxOnHitTarget = "weapon_1h_blunt_hit";
			if (item != null)
			{
				thrown.spawnItemOnEnd = item;
				thrown.itemSpawnDestination = victim.Location;
			}

			dmDamageModifier tkDamage = new dmDamageModifier(DamageTypes.DMG_TYPELESS);
			// For example, a level 6 thrower with magic score 30 gives "1d6+12".
			tkDamage.strAddedDamage = "1d6+" + (thrower.iLevel + (int)(thrower.DetermineMagicScore() * 0.2f));

			dmAttackRecord record = new dmAttackRecord();
			record.attackerActor = thrower;
			record.defenderActor = victim;
			record.fDefenderShake = 0.5f;
			// Creatures get a full spell resolution held for the particle. Other actors get one
			// rolled typeless hit with no defence step, and in both cases the particle carries the
			// record.
			dmCreature victimCreature = victim as dmCreature;
			if (victimCreature != null)
			{
				CreatureVsCreatureAttack(thrower, victimCreature, record, true, null, null, DamageTypes.DMG_SPELL, tkDamage);
			}
			else
			{
				record.damageToDefender.Add(tkDamage.GetModifiedDamage(0, DamageTypes.DMG_NULL));
				record.hitResult = PayloadHitResult.hit;
			}
			thrown.AddPayloadToDeliver(record);
		}

		// Tile units; fLifetime in seconds.
		public static void CreateLightningBolt(Vector2 vFrom, Vector2 vTo, float fLifetime, Color color)
		{
			// The bolt is drawn as eight beam segments. Inner joints are pushed sideways along the
			// perpendicular by (RandomDouble() - 0.5) * 1.5, while both endpoints stay exact so
			// the bolt meets its targets.
			Vector2 vPath = vTo - vFrom;
			if (vPath == Vector2.Zero)
				return;

			Vector2 vSide = Vector2.Normalize(new Vector2(-vPath.Y, vPath.X));
			const int iSegments = 8;
			Vector2 vPrevious = vFrom;
			for (int i = 1; i <= iSegments; i++)
			{
				Vector2 vNext = vFrom + vPath * (i / (float)iSegments);
				if (i < iSegments)
					vNext += vSide * (float)(RandomDouble() - 0.5) * 1.5f;
				theGame.theRenderer.CreateVFXBeam(vPrevious, vNext, fLifetime, 6, color, false);
				vPrevious = vNext;
			}
			theGame.camShakeTime += 200.0;
		}

		// The cry itself is MakeBattleCry.
		public static void PlayShoutEffect(Vector2 vLocation)
		{
			// Adds camera shake even when the emitter archetype did not spawn.
			dmEmitter shout = theGame.SpawnEmitterFromArchetype("power_up_emitter");
			if (shout != null)
				shout.SetExactLocation(vLocation);
			theGame.camShakeTime += 250.0;
		}

		public static void GetParticleAndSoundForBoltOfCyriro(DamageTypes element, out string strParticle, out string strSound)
		{
			// Any element without its own case, including fire, gets the default sound.
			strParticle = dmWizardStaff.GetBoltOfCyriroParticleArchetypeFromDamageType(element);
			switch (element)
			{
				case DamageTypes.DMG_ICE: strSound = "magic_ice_charge"; break;
				case DamageTypes.DMG_POISON: strSound = "magic_poison_charge"; break;
				case DamageTypes.DMG_STARLIGHT: strSound = "magic_starlight_charge"; break;
				case DamageTypes.DMG_PURPLE: strSound = "purple_slash"; break;
				default: strSound = "meteor_drop"; break;
			}
		}

		public static bool RollSkillCheck(dmHero hero, int iSkill, dmGame game)
		{
			// Passes when a 1d100 roll is at or below the skill; a null hero always fails.
			return hero != null && RollDice("1d100") <= iSkill;
		}

		/// <summary>
		/// Matches when the archetype name starts with any comma-separated prefix, trimmed and
		/// compared case-insensitively. For example, "gob, orc" matches "Goblin_chief".
		/// </summary>
		public static bool ShouldGenocide(dmActor actor, string strGenocide)
		{
			if (actor == null || string.IsNullOrEmpty(strGenocide) || string.IsNullOrEmpty(actor.ArchetypeName))
				return false;

			foreach (string strPrefix in strGenocide.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (actor.ArchetypeName.StartsWith(strPrefix.Trim(), StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		// Actors with these prefixes spawn dead from now on.
		public static void SetGenocideString(string strPrefix)
		{
			dmHero hero = theGame.dungeonMans;
			if (hero == null || string.IsNullOrEmpty(strPrefix))
				return;

			// A new prefix is appended unless that exact string is already in the list. This check
			// is case-sensitive and untrimmed, unlike the matching in ShouldGenocide.
			if (string.IsNullOrEmpty(hero.strGenocide))
				hero.strGenocide = strPrefix;
			else if (!hero.strGenocide.Split(',').Contains(strPrefix))
				hero.strGenocide += "," + strPrefix;
		}

		#endregion

		#region --- DAMAGE STRINGS ---

		public static DamageTypes ParseStringForDamageType(string strType)
		{
			if (string.IsNullOrEmpty(strType))
				return DamageTypes.DMG_NULL;

			// Input is trimmed and lowercased, several aliases map to each type, and anything
			// unknown gives DMG_NULL.
			switch (strType.Trim().ToLowerInvariant())
			{
				case "any":
				case "typeless":
				case "all": return DamageTypes.DMG_TYPELESS;
				case "melee":
				case "physical": return DamageTypes.DMG_MELEE;
				case "ranged": return DamageTypes.DMG_RANGED;
				case "spell":
				case "magic": return DamageTypes.DMG_SPELL;
				case "fire": return DamageTypes.DMG_FIRE;
				case "ice":
				case "frost":
				case "cold": return DamageTypes.DMG_ICE;
				case "poison": return DamageTypes.DMG_POISON;
				case "starlight":
				case "star": return DamageTypes.DMG_STARLIGHT;
				case "dark":
				case "purple":
				case "dread":
				case "arcane": return DamageTypes.DMG_PURPLE;
				case "bleed": return DamageTypes.DMG_BLEED;
				case "random":
				case "randomelement": return DamageTypes.DMG_RANDOMELEMENT;
				default: return DamageTypes.DMG_NULL;
			}
		}

		public static string GetFriendlyNameForDamageType(DamageTypes damageType)
		{
			return CombatColorForDamageType(damageType) + CombatNameForDamageType(damageType) + "^7";
		}

		public static string CreateDamageString(DamageData damage)
		{
			if (damage == null)
				return "0";
			// Non-elemental damage shows only the number, with no color or type name.
			if (damage.nonElemental)
				return damage.iAmountOfDamage.ToString();
			return CombatColorForDamageType(damage.typeOfDamage) + damage.iAmountOfDamage + " " + CombatNameForDamageType(damage.typeOfDamage) + "^7";
		}

		// For creatures whose numbers are not known yet.
		public static string GetColoredStringBasedOnCreatureHealth(float fHealthRatio)
		{
			// Bands have exclusive lower bounds. For example, 0.75 reads Wounded, 0.5 Badly
			// Wounded and 0.25 Near Death.
			if (fHealthRatio >= 1f)
				return "Health: ^2Unhurt^7";
			if (fHealthRatio > 0.75f)
				return "Health: ^2Lightly Wounded^7";
			if (fHealthRatio > 0.5f)
				return "Health: ^3Wounded^7";
			if (fHealthRatio > 0.25f)
				return "Health: ^oBadly Wounded^7";
			return "Health: ^1Near Death^7";
		}

		// iThreatDelta: levels above (red) or below (grey) the hero's.
		public static string ConvertStringToColoredThreatString(string strText, int iThreatDelta)
		{
			string strColor;
			// The bands are: -3 or lower, -2 to -1, exactly 0, 1 to 2, 3 to 4, and 5 or more.
			if (iThreatDelta <= -3)
				strColor = "^8";
			else if (iThreatDelta < 0)
				strColor = "^2";
			else if (iThreatDelta == 0)
				strColor = "^7";
			else if (iThreatDelta <= 2)
				strColor = "^3";
			else if (iThreatDelta <= 4)
				strColor = "^o";
			else
				strColor = "^1";
			return strColor + strText + "^7";
		}

		private static string CombatColorForDamageType(DamageTypes damageType)
		{
			// The first matching bit wins, so a mixed fire and ice type takes the fire marker;
			// types without a listed element get the default.
			if ((damageType & DamageTypes.DMG_FIRE) != 0) return "^1";
			if ((damageType & DamageTypes.DMG_ICE) != 0) return "^5";
			if ((damageType & DamageTypes.DMG_POISON) != 0) return "^2";
			if ((damageType & DamageTypes.DMG_STARLIGHT) != 0) return "^S";
			if ((damageType & DamageTypes.DMG_PURPLE) != 0) return "^9";
			if ((damageType & DamageTypes.DMG_BLEED) != 0) return "^R";
			return "^7";
		}

		private static string CombatNameForDamageType(DamageTypes damageType)
		{
			// Elements are checked before the delivery kinds, so fire melee damage is named fire.
			if ((damageType & DamageTypes.DMG_FIRE) != 0) return "fire";
			if ((damageType & DamageTypes.DMG_ICE) != 0) return "ice";
			if ((damageType & DamageTypes.DMG_POISON) != 0) return "poison";
			if ((damageType & DamageTypes.DMG_STARLIGHT) != 0) return "starlight";
			if ((damageType & DamageTypes.DMG_PURPLE) != 0) return "dread";
			if ((damageType & DamageTypes.DMG_BLEED) != 0) return "bleed";
			if ((damageType & DamageTypes.DMG_RANDOMELEMENT) != 0) return "random elemental";
			if ((damageType & DamageTypes.DMG_MELEE) != 0) return "melee";
			if ((damageType & DamageTypes.DMG_RANGED) != 0) return "ranged";
			if ((damageType & DamageTypes.DMG_SPELL) != 0) return "magic";
			return "typeless";
		}

		private static string CombatDescribeDamage(List<DamageData> damages)
		{
			// Zero and negative entries are left out, so a fully soaked attack gives an empty
			// string.
			List<string> parts = new List<string>();
			foreach (DamageData dd in damages)
			{
				if (dd.iAmountOfDamage > 0)
					parts.Add(CreateDamageString(dd));
			}
			return string.Join(" + ", parts.ToArray());
		}

		#endregion

		#region --- COMBAT HELPERS ---

		// A script answering false means the damage does not land.
		private static bool CombatRunScripts(List<string> scripts, dmCreature attacker, dmCreature defender, List<DamageData> damages, dmAttackRecord record)
		{
			// Runs every script in a copy of the list, so a script may change the list while it
			// runs. Each name gets "dmscript_" unless already prefixed, and missing methods are
			// logged and skipped. Arguments are bound by parameter type: the record and the damage
			// list by type, the first remaining position to the attacker and any others to the
			// defender. Any false answer makes the result false, and non-bool returns count as
			// true.
			bool bDamageApplies = true;
			if (scripts == null)
				return true;

			foreach (string strScript in scripts.ToList())
			{
				string strName = strScript.StartsWith("dmscript_") ? strScript : "dmscript_" + strScript;
				MethodInfo mi = typeof(dmSpecialPower).GetMethod(strName);
				if (mi == null)
				{
					LogError("Combat script '" + strName + "' was not found.");
					continue;
				}

				ParameterInfo[] parameters = mi.GetParameters();
				object[] args = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					if (parameters[i].ParameterType == typeof(dmAttackRecord))
						args[i] = record;
					else if (parameters[i].ParameterType == typeof(List<DamageData>))
						args[i] = damages;
					else
						args[i] = i == 0 ? attacker : defender;
				}

				object result = mi.Invoke(new dmSpecialPower(), args);
				if (result is bool && !(bool)result)
					bDamageApplies = false;
			}
			return bDamageApplies;
		}

		private static void CombatFaceTowards(dmActor attacker, dmActor defender)
		{
			// Facing is left unchanged when both stand in the same column.
			if (defender.Location.X > attacker.Location.X)
				attacker.bFacingRight = true;
			else if (defender.Location.X < attacker.Location.X)
				attacker.bFacingRight = false;
		}

		private static void CombatSpawnMeleeVisual(dmCreature attacker, dmActor defender, dmWeapon weapon)
		{
			// The attacker's own basic effect wins. Otherwise fists use the punch particle and
			// other weapons pick an effect by tile distance. The name is tried as a particle
			// archetype first and then as an emitter, and nothing is shown when neither spawns.
			string strEffect = attacker.strBasicAttackParticle;
			if (string.IsNullOrEmpty(strEffect) && weapon != null)
				strEffect = weapon is dmFist ? attacker.GetPunchParticle() : weapon.GetAttackEffectString(attacker.Location.FlatTileDistanceFrom(defender.Location));
			if (string.IsNullOrEmpty(strEffect))
				return;

			dmParticleEffect particle = theGame.SpawnParticleEffectFromArchetype(strEffect);
			if (particle != null)
			{
				particle.Location = defender.Location;
				particle.destination = (Vector2)defender.Location;
				return;
			}

			dmEmitter emitter = theGame.SpawnEmitterFromArchetype(strEffect);
			if (emitter != null)
			{
				emitter.Location = defender.Location;
				emitter.endLocation = (Vector2)defender.Location;
			}
		}

		private static dmParticleEffect CombatSpawnRangedParticle(dmCreature attacker, dmActor defender, dmWeapon weapon, int iShot)
		{
			// Self-targeted shots get no particle, so their payload is delivered at once.
			if (attacker == defender)
				return null;

			// The particle falls back from the weapon to the attacker and then to the arrow
			// archetype, while the sprite override is applied only when one is named.
			string strParticle = weapon != null ? weapon.rangedAttackParticleName : null;
			if (string.IsNullOrEmpty(strParticle))
				strParticle = attacker.GetRangedAttackParticleName();
			if (string.IsNullOrEmpty(strParticle))
				strParticle = "particle_arrow";

			dmParticleEffect shot = theGame.SpawnParticleEffectFromArchetype(strParticle);
			if (shot == null)
				return null;

			string strSprite = weapon != null ? weapon.rangedAttackSpriteName : null;
			if (string.IsNullOrEmpty(strSprite))
				strSprite = attacker.GetRangedAttackSpriteName();
			if (!string.IsNullOrEmpty(strSprite))
			{
				shot.AssignSprite(theGame.theRenderer.GetSpriteByName(strSprite));
			}

			shot.Location = attacker.Location;
			shot.destination = (Vector2)defender.Location;
			if (weapon != null)
				shot.strFxOnLaunch = weapon.GetAttackLaunchSound();
			// For example, the third shot (iShot 2) starts 0.3 seconds late.
			if (iShot > 0)
				shot.SetStartDelay(0.15f * iShot, false);
			return shot;
		}

		#endregion
	}
}
