/*
 * Runs the turn logic for several combat abilities. It spawns the Toxic Fumes poison ward and
 * fades it in, resolves area abilities (Sweep, SeismicSlam, PsychicSlap, Shriek), and moves the
 * current entity with Dive/Resurface, Rush and Creep. Every handler works through the shared
 * combatCycler and combatCalculator: it flags executingAbilityOrSpell, refills the calculator's
 * attackers and defenders lists before resolving, and charges mana through CalculateMPLoss. Most
 * then finish through EndSpellCasting. Multi-step abilities are split into phase methods and
 * coroutines: Dive stores "Resurface" as the entity's followUpAbility and restarts CycleTurn,
 * while Creep waits for an entity click before Creep_Phase2 runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CombatAbilities : MonoBehaviour
{
	/// <summary>
	/// Ability-list variant of ToxicFumes_Phase2. It builds the same poison ward, but it passes the
	/// ability entry to CreateWard and CalculateMPLoss instead of a spell entry, and it makes no
	/// leveler.AbilityCheck call afterwards.
	/// </summary>
	private void ToxicFumesX_Phase2()
	{
		// Hides the cancel button and sets waitingForResponse to false, because the cast is now
		// committed and no further target click is awaited.
		Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
		this.executingAbilityOrSpell = true;
		this.combatCycler.waitingForResponse = false;
		List<AbilityBase> abilityBase = this.combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
		int abilityNum = Parser.GetAbilityNum(abilityBase, "ToxicFumesX");
		this.combatCycler.currentEntityController.InitiateMagicAnimation();
		// The ward is centred on the caster when the caster is in enemiesList; any other caster
		// uses combatCycler.releasedPos instead.
		Vector3 vector = this.combatCycler.currentEntity.transform.position;
		if (!this.combatCycler.enemiesList.Contains(this.combatCycler.currentEntity))
		{
			vector = this.combatCycler.releasedPos;
		}
		// The prefab is loaded from Resources on every cast and kept in the shared prefab field,
		// then instantiated at the chosen centre.
		this.prefab = (Resources.Load("Prefabs/Spells/ward_poison_1-1") as GameObject);
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.prefab, vector, Quaternion.identity);
		// The spell slot is null and the ability goes in the last slot; ToxicFumes_Phase2 makes
		// the same call with the two slots swapped.
		WardController wardController = Tracker.ST.wardMasterController.CreateWard(Tracker.ST.wardMasterController.wardHolder.gameObject, "Poison", 1, 3f, vector, true, null, abilityBase[abilityNum]);
		// Links the spawned visual object and the caster to the ward, and sets timeLimit to 1
		// after the ward is created.
		wardController.wardObject = gameObject;
		wardController.caster = this.combatCycler.currentEntity;
		wardController.timeLimit = 1;
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[45], 1f * Tracker.ST.settingsController.masterSoundVolume);
		// The first child is activated before its CombatPropController renderers are passed on;
		// ToxicFumes_Phase3 makes them transparent immediately, so they fade in rather than pop
		// in.
		gameObject.transform.GetChild(0).gameObject.SetActive(true);
		base.StartCoroutine(this.ToxicFumes_Phase3(gameObject.transform.GetChild(0).GetComponent<CombatPropController>().mySpriteRenderers));
		// The abilities list goes in the second argument and the spells slot is null; the spell
		// version fills the third argument instead.
		this.CalculateMPLoss(this.combatCycler.currentEntityStats, abilityBase, null, "ToxicFumesX");
		print("Tried phase 2");
	}

	/// <summary>
	/// Spell-list version of the poison ward cast, reached when ToxicFumes is a spell of the
	/// current entity rather than an ability.
	/// </summary>
	private void ToxicFumes_Phase2()
	{
		Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
		this.executingAbilityOrSpell = true;
		this.combatCycler.waitingForResponse = false;
		List<SpellBase> spellBase = this.combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
		int spellNum = Parser.GetSpellNum(spellBase, "ToxicFumes");
		this.combatCycler.currentEntityController.InitiateMagicAnimation();
		Vector3 vector = this.combatCycler.currentEntity.transform.position;
		if (!this.combatCycler.enemiesList.Contains(this.combatCycler.currentEntity))
		{
			vector = this.combatCycler.releasedPos;
		}
		this.prefab = (Resources.Load("Prefabs/Spells/ward_poison_1-1") as GameObject);
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.prefab, vector, Quaternion.identity);
		// The SpellBase entry is passed and the ability slot is null, the reverse of
		// ToxicFumesX_Phase2.
		WardController wardController = Tracker.ST.wardMasterController.CreateWard(Tracker.ST.wardMasterController.wardHolder.gameObject, "Poison", 1, 3f, vector, true, spellBase[spellNum], null);
		wardController.wardObject = gameObject;
		wardController.caster = this.combatCycler.currentEntity;
		wardController.timeLimit = 1;
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[45], 1f * Tracker.ST.settingsController.masterSoundVolume);
		gameObject.transform.GetChild(0).gameObject.SetActive(true);
		base.StartCoroutine(this.ToxicFumes_Phase3(gameObject.transform.GetChild(0).GetComponent<CombatPropController>().mySpriteRenderers));
		this.CalculateMPLoss(this.combatCycler.currentEntityStats, null, spellBase, "ToxicFumes");
		// Unlike the ability variant, this version calls leveler.AbilityCheck once after the cast,
		// with zero resistance and the final flag true, the same call shape PsychicSlap and Creep
		// use after they resolve.
		this.leveler.AbilityCheck(this.combatCycler.currentEntity, 0f, "ToxicFumes", 0f, 1f, true);
		print("Tried phase 2");
	}

	/// <summary>
	/// Fades the ward sprites from transparent to opaque over about one second, then hands off to
	/// EndSpellCasting. The list comes from the ward prefab's first child.
	/// </summary>
	private IEnumerator ToxicFumes_Phase3(List<SpriteRenderer> spellInstances)
	{
		// Each renderer starts at alpha 0 and has its sortingOrder raised by 5, so the fading ward
		// draws above sprites it previously tied with.
		for (int i = 0; i < spellInstances.Count; i++)
		{
			spellInstances[i].color = new Color(1f, 1f, 1f, 0f);
			SpriteRenderer spriteRenderer = spellInstances[i];
			int sortingOrder = spriteRenderer.sortingOrder;
			spriteRenderer.sortingOrder = (sortingOrder + 5);
		}
		// The fade loop runs only while this value is below 1, and it steps up from 0 towards 1.
		float fadeInValue = 0f;
		// Alpha grows by the frame's deltaTime on each pass. At 60 fps that is about 0.0167 per
		// pass, so roughly 60 passes reach 1. The last value can slightly overshoot 1.
		while (fadeInValue < 1f)
		{
			if (fadeInValue < 1f)
			{
				fadeInValue += 1f * Time.deltaTime;
			}
			for (int index = 0; index < spellInstances.Count; index++)
			{
				spellInstances[index].color = new Color(1f, 1f, 1f, fadeInValue);
			}
			yield return new WaitForSeconds(0.01f);
		}
		// Casting ends only after the fade completes, so the turn does not advance while the ward
		// is still appearing.
		base.StartCoroutine(this.EndSpellCasting(1f, true));
		yield break;
	}

	/// <summary>
	/// Hits up to a level-based number of adjacent entities with a single AttemptToHit using the
	/// Sweep ability's damage multiplier.
	/// </summary>
	private void Sweep()
	{
		this.EmptyHighlightHolder();
		this.EmptySecondaryHighlightHolder();
		this.executingAbilityOrSpell = true;
		// Set before the calculator runs, as in the other area abilities in this class.
		this.combatCycler.performAbCheckInCalc = true;
		List<AbilityBase> abilityBase = this.combatCycler.currentEntityStats.skillsHolder.myAbilities;
		AbilityBase ability = abilityBase[Parser.GetAbilityNum(abilityBase, "Sweep")];
		// Guarded by Count > 0 so that entities without special sounds do not index an empty list.
		// The first clip becomes currentEC's audioClip, and a random clip is also queued below.
		if (this.combatCycler.currentEntityController.specialSound.Count > 0)
		{
			this.combatCycler.currentEC.audioClip = this.combatCycler.currentEntityController.specialSound[0];
		}
		// Target count is LVL / 2 rounded by Mathf.RoundToInt, which rounds halves to even. LVL 5
		// gives 2.5 → 2, LVL 7 gives 3.5 → 4, and LVL 1 gives 0.5 → 0. The level is read from
		// thisEntityStats, not from currentEntityStats.
		int targetCount = Mathf.RoundToInt(this.thisEntityStats.LVL / 2f);
		print("Number of targets to Sweep: " + targetCount.ToString());
		List<GameObject> nearbyEntities = this.GetNearbyEntities(this.combatCycler.currentEntityController, false, this.combatCycler.currentEntity.transform.position, targetCount, false, true, false, true, this.combatCycler.surroundingTiles);
		if (this.combatCycler.currentEntityController.specialSound.Count > 0)
		{
			GF.PlayDelayedSound(this.combatCycler.currentEntityController.specialSound[UnityEngine.Random.Range(0, this.combatCycler.currentEntityController.specialSound.Count)], 1f, 0.5f);
		}
		this.combatCycler.currentEntityController.PlaySpecialSound();
		// Defenders are replaced, not appended, so targets from an earlier action cannot carry
		// over into this hit.
		this.combatCalculator.defenders.Clear();
		for (int i = 0; i < nearbyEntities.Count; i++)
		{
			this.combatCalculator.defenders.Add(nearbyEntities[i]);
		}
		// multDamageMod must hold the ability's dmgMult before AttemptToHit runs, since it is set
		// here and not passed in the call.
		this.multDamageMod = ability.dmgMult;
		this.combatCalculator.attackers.Clear();
		this.combatCalculator.attackers.Add(this.combatCycler.currentEntity);
		this.combatCycler.currentEntityController.InitiateMagicAnimation();
		this.combatCalculator.AttemptToHit(ability, true, true, 0f);
		this.CalculateMPLoss(this.combatCycler.currentEntityStats, abilityBase, null, "Sweep");
		base.StartCoroutine(this.EndSpellCasting(1f, true));
	}

	/// <summary>
	/// Stuns up to 8 surrounding entities through AttemptAbility, then leaves a seismic rift at the
	/// caster's feet.
	/// </summary>
	private void SeismicSlam()
	{
		this.EmptyHighlightHolder();
		this.EmptySecondaryHighlightHolder();
		this.executingAbilityOrSpell = true;
		this.combatCycler.performAbCheckInCalc = true;
		List<AbilityBase> abilityBase = this.combatCycler.currentEntityStats.skillsHolder.myAbilities;
		AbilityBase ability = abilityBase[Parser.GetAbilityNum(abilityBase, "SeismicSlam")];
		int targetCount = 8;
		List<GameObject> nearbyEntities = this.GetNearbyEntities(this.combatCycler.currentEntityController, false, this.combatCycler.currentEntity.transform.position, targetCount, false, true, false, true, this.combatCycler.surroundingTiles);
		this.combatCalculator.defenders.Clear();
		for (int i = 0; i < nearbyEntities.Count; i++)
		{
			CombatController component = nearbyEntities[i].GetComponent<CombatController>();
			// The && short-circuits, so entities flagged cannotBeStunned are skipped without a
			// roll. The others become defenders only if the check against their resistPhysical
			// succeeds, so AttemptAbility sees only targets that already passed.
			if (!component.entityStats.cannotBeStunned && this.leveler.AbilityCheck(this.combatCycler.currentEntity, component.entityStats.resistPhysical, "SeismicSlam", 0f, 1f, false))
			{
				this.combatCalculator.defenders.Add(nearbyEntities[i]);
			}
		}
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[4], 1f * Tracker.ST.settingsController.masterSoundVolume);
		this.combatCalculator.attackers.Clear();
		this.combatCalculator.attackers.Add(this.combatCycler.currentEntity);
		this.combatCycler.currentEntityController.InitiateAttackAnimation();
		// AttemptAbility takes a list, so the single SeismicSlam entry is wrapped in a new
		// one-element list.
		List<AbilityBase> abilityIndexAlpha = new List<AbilityBase>();
		abilityIndexAlpha.Add(ability);
		this.combatCalculator.AttemptAbility(abilityIndexAlpha, true, true, 0f);
		this.CalculateMPLoss(this.combatCycler.currentEntityStats, abilityBase, null, "SeismicSlam");
		// Calls CreateRift by name through Unity's SendMessage, which reaches every component on
		// this GameObject that has a method of that name.
		base.SendMessage("CreateRift", 0.4f);
		base.StartCoroutine(this.EndSpellCasting(1f, true));
	}

	/// <summary>
	/// Tries to stun every living enemy in allEnemiesCC regardless of distance. Each enemy gets its
	/// own roll, and successful rolls get a StatChange-based stun.
	/// </summary>
	private void PsychicSlap()
	{
		this.EmptyHighlightHolder();
		this.EmptySecondaryHighlightHolder();
		this.executingAbilityOrSpell = true;
		this.combatCycler.performAbCheckInCalc = true;
		List<AbilityBase> abilityBase = this.combatCycler.currentEntityStats.skillsHolder.myAbilities;
		AbilityBase ability = abilityBase[Parser.GetAbilityNum(abilityBase, "PsychicSlap")];
		// Defenders are cleared and left empty, because the stuns are applied directly here rather
		// than through the combat calculator.
		this.combatCalculator.defenders.Clear();
		List<CombatController> livingEnemies = new List<CombatController>();
		for (int i = 0; i < this.combatCycler.allEnemiesCC.Count; i++)
		{
			if (!this.combatCycler.allEnemiesCC[i].isDead)
			{
				livingEnemies.Add(this.combatCycler.allEnemiesCC[i]);
			}
		}
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[4], 1f * Tracker.ST.settingsController.masterSoundVolume);
		this.combatCalculator.attackers.Clear();
		this.combatCalculator.attackers.Add(this.combatCycler.currentEntity);
		this.combatCycler.currentEntityController.InitiateMagicAnimation();
		List<AbilityBase> abilityList = new List<AbilityBase>();
		abilityList.Add(ability);
		for (int j = 0; j < livingEnemies.Count; j++)
		{
			// Resistance is the target's willpower plus the number of other living enemies, so
			// crowds resist better: willpower 10 with 3 living enemies gives 12. The fourth
			// argument is the clamped skill level minus 1 (skill 4, cap 10 → 3). The AbilityCheck
			// runs before the cannotBeStunned test, so immune enemies are still rolled.
			if (this.leveler.AbilityCheck(this.combatCycler.currentEntity, (float)(livingEnemies[j].entityController.entityStats.willpower + (livingEnemies.Count - 1)), "PsychicSlap", (float)(Mathf.Clamp(ability.skill_Lvl, 1f, (float)ability.cappedLevel) - 1f), 1f, false) && !livingEnemies[j].entityController.entityStats.cannotBeStunned)
			{
				SpriteRenderer spriteRenderer = GF.GenerateBuffDebuff("debuff_stun", livingEnemies[j].GetComponent<CombatController>());
				// The code takes the last entry of entityStats.statChange as the component just
				// added, so that list must gain the new StatChange as soon as it is attached.
				livingEnemies[j].gameObject.AddComponent<StatChange>();
				StatChange statChange = livingEnemies[j].entityController.entityStats.statChange[livingEnemies[j].entityController.entityStats.statChange.Count - 1];
				statChange.attachedTo = livingEnemies[j].gameObject;
				// A stun of strength 1 lasting a statTimer of 2, configured fully before Initiate
				// is called.
				statChange.SB.stunned = 1f;
				statChange.SB.statTimer = 2f;
				statChange.buffController = this.combatCycler.buffController;
				statChange.icons.Add(spriteRenderer);
				statChange.SB.statChangeTitle = "Stunned";
				statChange.SB.effectName = "stunned";
				statChange.Initiate();
			}
		}
		// One AbilityCheck with the final flag true after all per-target rolls, matching the
		// post-cast calls in ToxicFumes_Phase2 and Creep.
		this.leveler.AbilityCheck(this.combatCycler.currentEntity, 0f, "PsychicSlap", 0f, 1f, true);
		this.CalculateMPLoss(this.combatCycler.currentEntityStats, abilityBase, null, "PsychicSlap");
		base.StartCoroutine(this.EndSpellCasting(1f, true));
	}

	/// <summary>
	/// Reached through SendMessage from SeismicSlam. It places the rift sprite at the current
	/// entity's position and records it in combatCycler.ventCracks.
	/// </summary>
	private void CreateRift()
	{
		print("Creating Rift");
		this.executingAbilityOrSpell = true;
		GameObject riftPrefab = Resources.Load("Prefabs/Spells/seismic_rift_1-1") as GameObject;
		Vector3 position = this.combatCycler.currentEntity.transform.position;
		// Index 2 is z; it is zeroed so the rift sits on the z = 0 plane whatever depth the entity
		// has.
		position[2] = 0f;
		GameObject rift = UnityEngine.Object.Instantiate<GameObject>(riftPrefab, position, Quaternion.identity);
		SpriteRenderer riftRenderer = rift.GetComponent<SpriteRenderer>();
		riftRenderer.sortingOrder = 9;
		riftRenderer.sortingLayerName = "Default";
		this.combatCycler.ventCracks.Add(rift);
	}

	/// <summary>
	/// Starts the Dive: the entity submerges, and its next action is preset to Resurface. The turn
	/// is marked as turn-ending and the rest runs in Dive_Phase2.
	/// </summary>
	private void Dive()
	{
		print("PREPARING TO DIVE!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
		this.EmptyHighlightHolder();
		this.EmptySecondaryHighlightHolder();
		this.executingAbilityOrSpell = true;
		List<AbilityBase> abilityBase = this.combatCycler.currentEntityStats.skillsHolder.myAbilities;
		_ = abilityBase[Parser.GetAbilityNum(abilityBase, "Dive")];
		this.combatCycler.tookTurnEndingAction = true;
		this.combatCycler.currentEntityController.TurnOffAllAnimations();
		this.combatCycler.currentEntityController.ToggleStanceOff();
		// Weapon and shield offsets switch to the taunt offsets, consistent with the taunt pose
		// Resurface later plays.
		this.combatCycler.currentEntityController.weaponOffsetHolder = this.combatCycler.currentEntityController.weaponOffsetTaunt;
		this.combatCycler.currentEntityController.shieldOffsetHolder = this.combatCycler.currentEntityController.shieldOffsetTaunt;
		// The animator speed is saved before it is raised by half, so Dive_Phase2 can restore it.
		// For example, 1.0 becomes 1.5 during the dive and returns to 1.0.
		float speed = this.combatCycler.currentEntityController.anim.speed;
		this.combatCycler.currentEntityController.anim.speed *= 1.5f;
		this.combatCycler.currentEntityController.anim.SetBool("Idling", true);
		this.CalculateMPLoss(this.combatCycler.currentEntityStats, abilityBase, null, "Dive");
		base.StartCoroutine(this.Dive_Phase2(speed));
		print("DOVE!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
	}

	/// <summary>
	/// Timed submerge sequence lasting about 1.6 s in total (0.35 + 0.4 + 0.35 + 0.5). It hides the
	/// entity step by step, queues Resurface and passes the turn on.
	/// </summary>
	private IEnumerator Dive_Phase2(float animSpeed)
	{
		// The hidden flag and icon toggle come first, before any wait, so the entity is treated as
		// hidden for the whole animation.
		this.combatCycler.currentEntityController.hidden = true;
		this.combatCycler.currentEntityController.ToggleMyIcons(false);
		yield return new WaitForSeconds(0.35f);
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
		this.combatCycler.currentEntityController.ToggleMyOutlines(false);
		this.combatCycler.currentEntityController.ToggleMyHealthBar(false);
		yield return new WaitForSeconds(0.4f);
		this.ToggleEntityVisibility(this.combatCycler.currentEntityController, false);
		this.combatCycler.currentEC.MakeRipples();
		yield return new WaitForSeconds(0.35f);
		this.combatCycler.currentEntityController.anim.speed = animSpeed;
		this.combatCycler.currentEntityController.anim.SetBool("Taunt", false);
		this.combatCycler.currentEntityController.anim.SetBool("Idling", false);
		this.combatCycler.currentEntityController.ToggleStanceOn();
		// Storing "Resurface" as the followUpAbility is what brings the entity back on its next
		// turn; the cycle number is advanced and the turn released first.
		this.combatCycler.currentEntityController.followUpAbility = "Resurface";
		this.combatCycler.IncreaseCycleNum();
		this.combatCycler.turnInProgress = false;
		yield return new WaitForSeconds(0.5f);
		this.combatCycler.currentEntityController.entityController.anim.enabled = true;
		this.ToggleIconsAndOutliners(this.combatCycler.currentEntityController, false);
		print("cyclTurn at 1");
		// The new CycleTurn enumerator is stored in combatCycler's combatCycler field before it is
		// started, so the running cycle can be referenced from that field.
		CombatCycler combatCycler = this.combatCycler;
		combatCycler.combatCycler = combatCycler.CycleTurn();
		base.StartCoroutine(this.combatCycler.combatCycler);
		yield break;
	}

	/// <summary>
	/// Brings the dived entity back up next to the furthest reachable target and then schedules its
	/// attack in Resurface_Phase2.
	/// </summary>
	private void Resurface()
	{
		print("RESURFACING!!!!!!!!!!!!!!");
		this.executingAbilityOrSpell = true;
		this.ToggleEntityVisibility(this.combatCycler.currentEntityController, true);
		this.combatCycler.currentEntityController.TurnOffAllAnimations();
		this.combatCycler.currentEntityController.ToggleStanceOff();
		this.combatCycler.currentEntityController.weaponOffsetHolder = this.combatCycler.currentEntityController.weaponOffsetTaunt;
		this.combatCycler.currentEntityController.shieldOffsetHolder = this.combatCycler.currentEntityController.shieldOffsetTaunt;
		this.combatCycler.currentEntityController.anim.SetBool("Taunt", true);
		// The space-separated string is split into {"None", "Furthest"} and stored on combatCycler
		// before SetUpFillingTargets and SelectTarget run; Rush puts "None Nearest" in the same
		// slot.
		this.combatCycler.strToCut2 = "None Furthest";
		this.combatCycler.strCut2 = this.combatCycler.strToCut2.Split(' ', StringSplitOptions.None);
		this.combatCycler.SetUpFillingTargets();
		this.combatCycler.potentialTiles.Clear();
		// Each pass picks a target and asks for teleport tiles within 99. A target with no free
		// tile is removed, and the next one is tried. The loop stops on the first target with
		// tiles or when no targets remain.
		while (this.combatCycler.potentialTiles.Count == 0 && this.combatCycler.potentialTargets.Count > 0)
		{
			print("ATTEMPTING TO FIND A TELEPORT TILE");
			this.combatCycler.SelectTarget();
			this.combatCycler.potentialTiles = this.GetTeleportTile(this.combatCycler.currentTarget.transform.position, this.combatCycler.currentEntityController.entityController, 99f, false, this.combatCycler.currentEntityController.entityController.moveMask, this.combatCycler.surroundingTiles);
			if (this.combatCycler.potentialTiles.Count == 0)
			{
				this.combatCycler.potentialTargets.Remove(this.combatCycler.currentTarget);
			}
		}
		if (this.combatCycler.potentialTiles.Count == 0)
		{
			// With no tile found, the entity resurfaces where it already stands.
			this.combatCycler.chosenTile = this.combatCycler.currentEntity.transform.position;
			print("FOUND NO TILES TO TELEPORT TO");
		}
		else
		{
			this.combatCycler.chosenTile = this.combatCycler.potentialTiles[UnityEngine.Random.Range(0, this.combatCycler.potentialTiles.Count)];
		}
		this.ToggleIconsAndOutliners(this.combatCycler.currentEntityController, true);
		// The transform and the controller's pos are both set to the same tile, so the tracked
		// position matches the visible one.
		this.combatCycler.currentEntity.transform.position = this.combatCycler.chosenTile;
		this.combatCycler.currentEntityController.pos = this.combatCycler.chosenTile;
		string str = "NOW HERE!!!!!!!!!!! ";
		Vector3 pos = this.combatCycler.currentEntityController.pos;
		print(str + pos.ToString() + " !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
		this.combatCycler.currentEntityController.SetMainLayers(9999);
		this.combatCycler.currentEC.MakeRipples();
		base.StartCoroutine(this.Resurface_Phase2());
		print("RESURFACED!!!!!!!!!!!!!!");
	}

	/// <summary>
	/// Ends the taunt pose after 1.25 s, restores weapon ranges and visibility, then either attacks
	/// or passes the turn.
	/// </summary>
	private IEnumerator Resurface_Phase2()
	{
		yield return new WaitForSeconds(1.25f);
		this.combatCycler.currentEntityController.anim.SetBool("Taunt", false);
		this.combatCycler.tempMaxRange = this.combatCycler.currentEntityController.weaponController.weaponMaxRange;
		this.combatCycler.tempMinRange = this.combatCycler.currentEntityController.weaponController.weaponMinRange;
		// The max range gets 0.89 added to the weapon's range, so a weapon max of 1.5 becomes
		// 2.39. The min range is copied unchanged.
		this.combatCycler.maxRange = this.combatCycler.tempMaxRange + 0.89f;
		this.combatCycler.minRange = this.combatCycler.tempMinRange;
		this.combatCycler.currentEntityController.hidden = false;
		this.combatCycler.currentEntityController.ToggleMyIcons(true);
		this.combatCycler.currentEntityController.ToggleMyOutlines(true);
		this.combatCycler.currentEntityController.ToggleMyHealthBar(true);
		// If the search loop emptied potentialTargets, this takes the else branch even when
		// currentTarget is still set.
		if (this.combatCycler.currentTarget != null && this.combatCycler.potentialTargets.Count > 0)
		{
			print("Making a RESURFACE attack");
			this.combatCycler.tempMinRange = this.combatCycler.currentEntityController.weaponController.weaponMinRange;
			this.combatCycler.tempMaxRange = this.combatCycler.currentEntityController.weaponController.weaponMaxRange;
			// MakeAnAttack is called on the target's CombatController, followed by
			// SubForMouseButtonUp on the current entity.
			this.combatCycler.currentTarget.GetComponent<CombatController>().MakeAnAttack();
			this.combatCycler.currentEntityController.SubForMouseButtonUp();
		}
		else
		{
			print("Nothing to do after RESURFACE");
			this.combatCycler.IncreaseCycleNum();
			this.combatCycler.turnInProgress = false;
			print("cyclTurn at 2");
			CombatCycler combatCycler = this.combatCycler;
			combatCycler.combatCycler = combatCycler.CycleTurn();
			base.StartCoroutine(this.combatCycler.combatCycler);
		}
		yield break;
	}

	/// <summary>
	/// Dashes next to the nearest reachable target; if no target has a free tile within 3.5, it
	/// falls back to AutoTurnPhase1.
	/// </summary>
	private void Rush()
	{
		print("RUSHING!!!!!!!!!!!!!!");
		this.ToggleEntityVisibility(this.combatCycler.currentEntityController, true);
		this.combatCycler.strToCut2 = "None Nearest";
		this.combatCycler.strCut2 = this.combatCycler.strToCut2.Split(' ', StringSplitOptions.None);
		this.combatCycler.SetUpFillingTargets();
		this.combatCycler.potentialTiles.Clear();
		// Same target-pruning search as Resurface, but with radius 3.5 and the boolean argument
		// set to true.
		while (this.combatCycler.potentialTiles.Count == 0 && this.combatCycler.potentialTargets.Count > 0)
		{
			print("ATTEMPTING TO FIND A NEARBY TILE");
			this.combatCycler.SelectTarget();
			this.combatCycler.potentialTiles = this.GetTeleportTile(this.combatCycler.currentTarget.transform.position, this.combatCycler.currentEntityController.entityController, 3.5f, true, this.combatCycler.currentEntityController.entityController.moveMask, this.combatCycler.surroundingTiles);
			if (this.combatCycler.potentialTiles.Count == 0)
			{
				this.combatCycler.potentialTargets.Remove(this.combatCycler.currentTarget);
			}
		}
		if (this.combatCycler.potentialTiles.Count == 0)
		{
			print("FOUND NO TILES TO TELEPORT TO");
			// This early return happens before executingAbilityOrSpell is set, so the flag is left
			// as it was.
			this.combatCycler.AutoTurnPhase1();
			return;
		}
		this.combatCycler.chosenTile = this.combatCycler.potentialTiles[UnityEngine.Random.Range(0, this.combatCycler.potentialTiles.Count)];
		string str = "NOW HERE!!!!!!!!!!! ";
		Vector3 pos = this.combatCycler.currentEntityController.pos;
		// The printed pos is the position before the dash, since Rush_Phase2 updates pos later.
		print(str + pos.ToString() + " !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
		this.combatCycler.currentEntityController.SetMainLayers(9999);
		this.executingAbilityOrSpell = true;
		base.StartCoroutine(this.Rush_Phase2());
		print("RUSHED!!!!!!!!!!!!!!");
	}

	/// <summary>
	/// Slides the entity to chosenTile at 20 units per second of deltaTime with a trail, then
	/// resumes automated turn handling.
	/// </summary>
	public IEnumerator Rush_Phase2()
	{
		this.combatCycler.currentEntityController.trailRenderer.enabled = true;
		// pos is set to the destination before the movement starts, so anything reading pos during
		// the slide already sees the final tile.
		this.combatCycler.currentEntityController.pos = this.combatCycler.chosenTile;
		// MoveTowards never overshoots and lands exactly on the target, so the inequality check
		// ends the loop on arrival.
		while (this.combatCycler.currentEntity.transform.position != this.combatCycler.chosenTile)
		{
			this.combatCycler.currentEntity.transform.position = Vector3.MoveTowards(this.combatCycler.currentEntity.transform.position, this.combatCycler.chosenTile, Time.deltaTime * 20f);
			yield return new WaitForSeconds(0.01f);
		}
		// The first potential action is added to actionList only if it is absent, so repeated
		// Rushes do not duplicate it.
		if (!this.combatCycler.actionList.Contains(this.combatCycler.currentEntityStats.potentialActions[0]))
		{
			this.combatCycler.actionList.Add(this.combatCycler.currentEntityStats.potentialActions[0]);
		}
		this.combatCycler.AutoTurnPhase1();
		yield break;
	}

	/// <summary>
	/// First step of Creep. It clears highlights and shows enemy positions, then sets
	/// waitingForResponse and bypassForEntityClick so that the player's entity click supplies the
	/// target.
	/// </summary>
	private void Creep()
	{
		this.EmptyHighlightHolder();
		this.EmptySecondaryHighlightHolder();
		this.ShowEnemyPositions(true, false, false);
		Parser.GetAbilityNum(this.combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "Creep");
		Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
		Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
		this.combatCycler.actionInProgress = true;
		this.combatCycler.waitingForResponse = true;
		this.combatCycler.bypassForEntityClick = true;
		print("PREPARING TO Creep up on AN ENTITY!");
	}

	/// <summary>
	/// Called after the target click. A hero in defenders[0] resets the selection state, including
	/// activeAbilityName "Creep" and abilityInProgress, so the next click comes back here;
	/// otherwise it starts Creep_Phase3.
	/// </summary>
	public void Creep_Phase2()
	{
		if (this.combatCalculator.defenders.Count > 0 && this.combatCycler.heroesList.Contains(this.combatCalculator.defenders[0]))
		{
			print("not an enemy");
			this.EmptyHighlightHolder();
			this.EmptySecondaryHighlightHolder();
			this.executingAbilityOrSpell = false;
			this.combatCycler.bypassForEntityClick = true;
			this.combatCalculator.defenders.Clear();
			this.combatCycler.activeAbilityName = "Creep";
			this.combatCycler.abilityInProgress = true;
			this.combatCycler.bypassForEntityClick = true;
			this.ShowEnemyPositions(true, false, false);
			return;
		}
		this.executingAbilityOrSpell = true;
		this.combatCycler.waitingForResponse = false;
		base.StartCoroutine(this.Creep_Phase3());
	}

	public IEnumerator Creep_Phase3()
	{
		// Looks for tiles behind the chosen defender within 20; defenders[0] is the clicked
		// target.
		this.combatCycler.potentialTiles = this.GetBehindTile(this.combatCalculator.defenders[0].transform.position, this.combatCycler.currentEntityController.entityController, 20f, false, this.combatCycler.currentEntityController.entityController.moveMask, this.combatCycler.surroundingTiles);
		// With no tile, the same reset as for a hero click is applied, and the ability stays armed
		// for another target.
		if (this.combatCycler.potentialTiles.Count == 0)
		{
			print("found no tiles");
			this.EmptyHighlightHolder();
			this.EmptySecondaryHighlightHolder();
			this.executingAbilityOrSpell = false;
			this.combatCycler.bypassForEntityClick = true;
			this.combatCalculator.defenders.Clear();
			this.combatCycler.activeAbilityName = "Creep";
			this.combatCycler.abilityInProgress = true;
			this.combatCycler.bypassForEntityClick = true;
			this.ShowEnemyPositions(true, false, false);
		}
		else
		{
			List<AbilityBase> abilityBase = this.combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
			int abilityNum = Parser.GetAbilityNum(abilityBase, "Creep");
			// Of the tiles behind the defender, the one closest to the caster is taken.
			this.combatCycler.chosenTile = this.combatCalculator.GetClosestTile(this.combatCycler.currentEntity.transform.position, this.combatCycler.potentialTiles);
			this.combatCycler.currentEntityController.trailRenderer.enabled = true;
			this.combatCycler.currentEntityController.pos = this.combatCycler.chosenTile;
			Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[3], 1f * Tracker.ST.settingsController.masterSoundVolume);
			while (this.combatCycler.currentEntity.transform.position != this.combatCycler.chosenTile)
			{
				// Moves at 50 units per second of deltaTime, faster than Rush's 20.
				this.combatCycler.currentEntity.transform.position = Vector3.MoveTowards(this.combatCycler.currentEntity.transform.position, this.combatCycler.chosenTile, Time.deltaTime * 50f);
				yield return new WaitForSeconds(0.01f);
			}
			// After arrival the entity is flipped to face the defender, then the movement and
			// ability flags are cleared so the turn can continue.
			this.combatCycler.currentEntityController.CheckFlipWWeapon(this.combatCycler.currentEntityController, this.combatCalculator.defenders[0]);
			this.combatCycler.waitingForResponse = false;
			this.combatCycler.actionInProgress = false;
			this.DisableAllEntityBuffers(false);
			this.quickSlotButton.buttonIsPressed = false;
			this.combatCycler.CheckButtonAvailability();
			this.combatCycler.currentEntityController.positionIteration = 0;
			this.combatCycler.abilityInProgress = false;
			// The UI refresh waits one frame, until after the flag and button changes above.
			yield return new WaitForEndOfFrame();
			Tracker.ST.uiController.UpdateStatSlider();
			this.ResetButton(true);
			this.combatCycler.PlaceTurnHighlighter(this.combatCycler.currentEntity);
			// The turn is not ended: the skip button is shown, delay is hidden, and quick slots
			// return unless the entity is summoned.
			Tracker.ST.uiController.skipTurnButton.SetActive(true);
			this.combatCycler.moved = true;
			// The move is marked as done and the Creep entry as used this turn.
			abilityBase[abilityNum].usedThisTurn = true;
			Tracker.ST.uiController.delayTurnButton.SetActive(false);
			if (!this.combatCycler.currentEntityController.summoned)
			{
				this.combatCycler.quickSlots.SetActive(true);
			}
			this.combatCycler.CheckFleePosition();
			// The crit bonus is the clamped skill level times 0.01: skill 5 gives 0.05, and skill
			// 0 is clamped up to 1 and gives 0.01.
			float num = Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1f, (float)abilityBase[abilityNum].cappedLevel) * 0.01f;
			StatChange statChange = this.CalculateStatChanges(1, "CreepCrit", "buff_null", "modCriticalRate", this.combatCycler.currentEntity, num, -100f, 100f, 0f, "buff_effect_1-1", false, true, true);
			this.CalculateMPLoss(this.combatCycler.currentEntityStats, abilityBase, null, "Creep");
			this.leveler.AbilityCheck(this.combatCycler.currentEntity, 0f, "Creep", 0f, 1f, true);
			// statTimer is set to 1 after CalculateStatChanges returns, overriding whatever
			// duration that call assigned.
			statChange.SB.statTimer = 1f;
		}
		yield break;
	}

	/// <summary>
	/// Rolls fear against a level-based number of nearby entities. Each success applies an "afraid"
	/// stat change whose strength and duration scale with skill level and the caster's totalSPI.
	/// </summary>
	private void Shriek()
	{
		print("Preparing to Shriek!");
		this.EmptyHighlightHolder();
		this.EmptySecondaryHighlightHolder();
		this.executingAbilityOrSpell = true;
		this.combatCycler.performAbCheckInCalc = true;
		List<AbilityBase> abilityBase = this.combatCycler.currentEntityStats.skillsHolder.myAbilities;
		int abilityNum = Parser.GetAbilityNum(abilityBase, "Shriek");
		_ = abilityBase[Parser.GetAbilityNum(abilityBase, "Shriek")];
		// Count is LVL / 3 rounded: LVL 9 gives 3, LVL 4 gives 1.33 → 1, and LVL 1 gives 0.33 → 0.
		int targetCount = Mathf.RoundToInt(this.thisEntityStats.LVL / 3f);
		print("Number of targets to Shriek: " + targetCount.ToString());
		List<GameObject> nearbyEntities = this.GetNearbyEntities(this.combatCycler.currentEntityController, false, this.combatCycler.currentEntity.transform.position, targetCount, false, true, false, true, this.combatCycler.surroundingTiles);
		print("1");
		this.combatCalculator.defenders.Clear();
		for (int i = 0; i < nearbyEntities.Count; i++)
		{
			this.combatCalculator.defenders.Add(nearbyEntities[i]);
		}
		print("2");
		this.combatCalculator.attackers.Clear();
		this.combatCalculator.attackers.Add(this.combatCycler.currentEntity);
		this.combatCycler.currentEntityController.InitiateMagicAnimation();
		print("3");
		// Mana is charged before any fear roll, so the cost is paid even if every target resists.
		this.CalculateMPLoss(this.combatCycler.currentEntityStats, abilityBase, null, "Shriek");
		for (int j = 0; j < this.combatCalculator.defenders.Count; j++)
		{
			EntityStats targetStats = this.combatCalculator.defenders[j].GetComponent<EntityStats>();
			// Strength is round(clampedSkill × totalSPI / 10 / 2): skill 4 with SPI 30 gives 4 × 3
			// / 2 = 6.
			float fearStrength = (float)Mathf.RoundToInt(Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1f, (float)abilityBase[abilityNum].cappedLevel) * (this.combatCycler.currentEntityStats.totalSPI / 10f) / 2f);
			// Each defender is rolled against its own resistFear.
			if (this.leveler.AbilityCheck(this.combatCycler.currentEntity, targetStats.resistFear, "Shriek", 0f, 1f, true))
			{
				// Duration is the clamped skill level, integer-divided by 3 and then clamped to
				// 1–6: skill 4 gives 1, skill 9 gives 3, and skill 20 gives 6. The strength is
				// passed with bounds 1 and 6.
				StatChange statChange = this.CalculateStatChanges(Mathf.Clamp((int)Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1f, (float)abilityBase[abilityNum].cappedLevel) / 3, 1, 6), "Shriek", "debuff_fear", "afraid", this.combatCalculator.defenders[j], fearStrength, 1f, 6f, 0f, "debuff_effect_1-1", true, true, false);
			}
		}
		print("4");
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(this.combatCycler.currentEntityController.specialSound[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
		print("Shrieked Enemies");
		base.StartCoroutine(this.EndSpellCasting(1f, true));
		print("5");
	}
}
