/*
 * Runs four combat spells (Explode, PlasmaBurst, PoisonDart, PoisonBomb) as chains of phase
 * methods, and starts a fifth (UmbralEmbrace). The first method of each chain highlights the
 * spell's range and sets the combat cycler to wait for a target. For enemy or summoned casters it
 * instead calls SubForMouseButtonDown, so the AI's choice comes back through the same click path.
 * Later phases check the chosen point, spend MP, spawn a projectile prefab from Resources and wire
 * it back to this component through combatAbilities, thisSpell and lastProjectile. The final phase
 * fills combatCalculator's attackers and defenders lists, adds the magic-type modifier to
 * addDamageMod, calls AttemptMagic, and closes the turn with EndSpellCasting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using System;
using Random = UnityEngine.Random;


public partial class CombatAbilities: MonoBehaviour {

	/// <summary>
	/// Explode's first phase sets the spell's range, turns on tile selection and waits for a
	/// response.
	/// </summary>
	void Explode(){
		print ("PREPARING TO MISSILE!");
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();
		// The spell is found by name in the caster's SkillsHolder, so every phase repeats this
		// lookup rather than keeping an index between phases.
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "Explode");
		combatCycler.tempMinRange = tempSpellList [spellNum].minRange;
		combatCycler.tempMaxRange = tempSpellList [spellNum].maxRange;
		combatCycler.castingSpell = true;
		ShowAttackOptions ((Vector2)combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true, "");

		combatCycler.waitingForResponse = true;
		combatCycler.selectTilePosition = true;
		// AI and summoned casters have no mouse, so a simulated button-down on the current target
		// stands in for the player's click.
		if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
			combatCycler.currentTarget.GetComponent<CombatController> ().SubForMouseButtonDown ();
		}
	}

	/// <summary>
	/// Explode uses no chosen point, so its second phase goes straight on to spawning the
	/// projectile.
	/// </summary>
	void Explode_Phase2(){
		Explode_Phase3 ();
	}

	/// <summary>
	/// Spawns the fire projectile on the caster, aimed at the caster, and spends MP before launch.
	/// </summary>
	void Explode_Phase3(){
		Vector3 casterPos = combatCycler.currentEntity.transform.position;
		executingAbilityOrSpell = true;
		combatCycler.waitingForResponse = false;
		Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive (false);
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "Explode");
		combatCycler.castingSpell = true;
		prefab = Resources.Load("Prefabs/Spells/fire_ball_1-1") as GameObject;
		CalculateMPLoss (combatCycler.currentEntityStats, null, tempSpellList, "Explode");
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.fireHitSound[1], 1f * Tracker.ST.settingsController.masterSoundVolume);
		GameObject spellObj = Instantiate(prefab, casterPos, Quaternion.identity);
		ProjectileController missile = spellObj.GetComponent<ProjectileController> ();
		missile.startPosition = combatCycler.currentEntity.transform.position;
		missile.releaseTimer = 0.1f;
		// The sprite is scaled from a 32-unit base, so a spellSpriteSize of 64 gives a scale of 2
		// on x and y.
		spellObj.transform.localScale = new Vector3(missile.spellSpriteSize / 32, missile.spellSpriteSize / 32, 1);
		// The caster is both the start point and the target, so the blast is centred on the
		// caster. The destination fallback below is only used if currentEntity is null.
		missile.myTarget = combatCycler.currentEntity;
		// The projectile calls back by this method name, which ties the name to Explode_Phase4
		// below; renaming either breaks the chain.
		missile.abilityToInvoke = "Explode_Phase4";
		if(missile.myTarget == null){
			missile.destination = casterPos;
		}
		missile.combatAbilities = this;
		missile.thisSpell = tempSpellList [spellNum];
		// lastProjectile lets later phases read where and how this projectile landed.
		lastProjectile = missile;
	}

	/// <summary>
	/// Explode's impact: the caster is the first defender, and entities near the caster's tile are
	/// added around it before AttemptMagic resolves the fire damage.
	/// </summary>
	void Explode_Phase4(){
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "Explode");
		// Reflection reads the float field named "mod" + the spell's magic type + "Magic" on the
		// caster's stats. For a type of Fire it reads modFireMagic. The field must exist and hold
		// a float, or the cast or the call fails.
		addDamageMod += (float)combatCycler.currentEntityStats.GetType ().GetField ("mod" + tempSpellList [spellNum].m_MagicType + "Magic").GetValue (combatCycler.currentEntityStats);
		combatCalculator.attackers.Clear ();
		combatCalculator.attackers.Add (combatCycler.currentEntity);
		print ("ExplodeIN!!!");
		List<SpellBase> tempAttackTypes = new List<SpellBase> ();
		tempAttackTypes.Add (tempSpellList [spellNum]);
		GameObject thisTarget = combatCycler.currentEntity;

		CameraShake.Shake (0.25f, 0.45f);
		EntityStats stats = thisTarget.GetComponent<EntityStats> ();
		// The caster's HP before the blast is passed to GF.CalcualteHPLoss together with its
		// stats.
		int oldHitPointStat = (int)stats.totalHitPoints;
		GF.CalcualteHPLoss (stats, oldHitPointStat);
		Vector3 impactPosition = combatCycler.currentEntity.transform.position;
		combatCalculator.defenders.Clear ();
		combatCalculator.defenders.Add (combatCycler.currentEntity);
		// Defenders was just reset to the caster alone, so nearby entities are added to that list
		// rather than replacing it.
		GetNearbyEntities (combatCycler.currentEntityController, true, impactPosition, 8, false, true, true, true, combatCycler.surroundingTiles);
		print (impactPosition);
		for (int i = 0; i < combatCalculator.defenders.Count; i++) {
			print ("Explode Defenders: " + combatCalculator.defenders [i].name);
		}
		combatCalculator.AttemptMagic (tempAttackTypes, false, "Fire", true, 0.5f, false, false, 0f, 1f, true);

		// Casting ends after a 1.5 second delay, so the explosion effects can play first.
		StartCoroutine (EndSpellCasting (1.5f, true));
		print ("I've been Exploded!");
	}

	/// <summary>
	/// PlasmaBurst's first phase behaves like Explode's. It also stores the range on the cycler's
	/// minRange and maxRange, which PlasmaBurst_Phase2 checks, and draws a translucent green ring
	/// at the spell's reach.
	/// </summary>
	void PlasmaBurst(){
		print ("PREPARING TO Burst!");
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();
		combatCycler.castingSpell = true;

		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PlasmaBurst");
		combatCycler.tempMinRange = tempSpellList [spellNum].minRange;
		combatCycler.tempMaxRange = tempSpellList [spellNum].maxRange;
		combatCycler.minRange = tempSpellList [spellNum].minRange;
		combatCycler.maxRange = tempSpellList [spellNum].maxRange;
		ShowAttackOptions ((Vector2)combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true, "");

		combatCycler.waitingForResponse = true;
		combatCycler.selectTilePosition = true;
		// The ring radius is maxRange plus 0.89, so a maxRange of 5 draws a ring of radius 5.89.
		PlaceRangeRing(combatCycler.currentEntity.transform.position, tempSpellList [spellNum].maxRange + 0.89f, new Color(0, 1f, 0, 38f / 255f));
		Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive (false);

		// For AI casters the caster itself becomes currentTarget before the simulated click.
		if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
			combatCycler.currentTarget = combatCycler.currentEntity;
			combatCycler.currentTarget.GetComponent<CombatController> ().SubForMouseButtonDown ();
		}
	}

	/// <summary>
	/// Checks the released point and either retries the selection or starts the burst on the entity
	/// found there.
	/// </summary>
	void PlasmaBurst_Phase2(){
		Vector3 targetPoint = combatCycler.releasedPos;
		// Automated casters have no pointer release, so their current target's position is used
		// instead.
		if (IsAutomated (combatCycler.currentEntityController)) {
			targetPoint = combatCycler.currentTarget.transform.position;
		}
		print (targetPoint);
		float distance = Vector2.Distance ((Vector2)combatCycler.currentEntity.transform.position, (Vector2)targetPoint);
		CombatController hitCC = GetEntityAtLocation (targetPoint);
		if (combatCycler.enemiesList.Contains(combatCycler.currentEntity)) {
			// For an enemy caster, maxRange is raised by one every time this runs.
			combatCycler.maxRange++;
		}
		// The point fails if it is beyond maxRange plus the caster's modSpellRange, or if no
		// entity stands on it. With maxRange 5 and modSpellRange 1, a point 6.5 away is refused.
		if (distance > combatCycler.maxRange + combatCycler.currentEntityStats.modSpellRange || hitCC == null) {
			combatCalculator.defenders.Clear ();
			combatCycler.activeAbilityName = "PlasmaBurst";
			ShowAttackOptions( (Vector2)combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true, "");
			// Automated casters would otherwise wait for input forever, so they count a new
			// attempt and restart their turn logic.
			if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned || combatCycler.currentEntityController.onAuto || combatCycler.currentEntityController.fullAuto) {
				combatCycler.attemptNum++;
				combatCycler.AutoTurnPhase1 ();
			}
			return;
		}
		executingAbilityOrSpell = true;
		combatCycler.waitingForResponse = false;
		// The entity under the point becomes the burst's centre for Phase3.
		combatCycler.currentTarget = hitCC.gameObject;
		StartCoroutine(PlasmaBurst_Phase3 (targetPoint));
	}

	/// <summary>
	/// Picks random entities near the struck target, draws a plasma beam from the target to each,
	/// waits for the release delay, then moves on to damage.
	/// </summary>
	IEnumerator PlasmaBurst_Phase3(Vector3 mousePosXY){
		// If the target is not valid, the cast is rolled back to waiting, and AI casters get their
		// actions reset so they can choose again.
		if (!TestTargetValidity ("PlasmaBurst", true)) {
			executingAbilityOrSpell = false;
			combatCycler.waitingForResponse = true;
			if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
				RebootActions ();
			}
			yield break;
		}
		Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive (false);
		combatCalculator.defenders.Clear ();
		combatCalculator.attackers.Clear ();
		combatCalculator.attackers.Add (combatCycler.currentEntity);
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PlasmaBurst");
		// The number of hits starts at 3 and grows by one every 4 effective levels, where the
		// level is clamped to 1 through cappedLevel. Skill level 6 with 1 bonus level gives 7,
		// then (7-1)/4 = 1 in integer division, so 4 hits.
		int AOELimit = 3 + Mathf.FloorToInt ((Mathf.Clamp (tempSpellList [spellNum].skill_Lvl + tempSpellList [spellNum].bonusLevels, 1, tempSpellList [spellNum].cappedLevel) - 1) / 4);

		// The search centres on the struck target, not on the caster, and uses the two-layer ring
		// of surrounding tiles.
		List<GameObject> allTargets = GetNearbyEntities (combatCycler.currentTarget.GetComponent<CombatController> (), true, combatCycler.currentTarget.transform.position, 32, false, true, true, false, combatCycler.surroundingTilesTwoLayers);
		print ("Entities: " + allTargets.Count);
		print ("Limit: " + AOELimit);
		// Sorting by Random.value shuffles the list, so which neighbours are hit changes from cast
		// to cast.
		allTargets = allTargets.OrderBy (x => Random.value).ToList ();
		print ("Entities: " + allTargets.Count);
		print ("Limit: " + AOELimit);
		// With fewer neighbours than the limit, the limit drops to the neighbour count.
		if (allTargets.Count < AOELimit) {
			AOELimit = allTargets.Count;
		}
		combatCycler.currentEntityController.InitiateMagicAnimation();
		combatCycler.castingSpell = true;
		for (int i = 0; i < AOELimit; i++) {
			print ("i: " + i);
			if (i < allTargets.Count) {
				print ("added within target limit");
				combatCalculator.defenders.Add (allTargets [i]);
			}
		}

		print ("Entities: " + allTargets.Count);
		prefab = Resources.Load("Prefabs/Spells/plasma_burst_1-1") as GameObject;
		print ("Entities: " + allTargets.Count);
		print ("Limit: " + AOELimit);
		CalculateMPLoss (combatCycler.currentEntityStats, null, tempSpellList, "PlasmaBurst");
		List<ProjectileController> projectiles = new List<ProjectileController> ();
		for (int i = 0; i < Mathf.Clamp(AOELimit, 0, allTargets.Count - 1); i++) {
			float distance = Vector2.Distance (combatCycler.currentTarget.transform.position, allTargets[i].transform.position);
			print (allTargets[i].name + " Distance: " + distance);
			GameObject spellObj = Instantiate(prefab, combatCycler.currentTarget.transform.position, Quaternion.identity);
			ProjectileController plasma = spellObj.transform.GetChild (0).gameObject.GetComponent<ProjectileController> ();
			projectiles.Add (plasma);
			// Each beam is stretched on x by distance / 2.15, so a neighbour 4.3 units away gives
			// an x scale of 2.
			spellObj.transform.localScale = new Vector3(distance / 2.15f, 1, 1);
			plasma.combatAbilities = this;
			plasma.thisSpell = tempSpellList [spellNum];
			lastProjectile = plasma;
			// Atan2 of the offset in degrees turns the beam toward its neighbour. A neighbour
			// straight above gives 90.
			float angle = Mathf.Atan2(allTargets[i].transform.position.y - combatCycler.currentTarget.transform.position.y, allTargets[i].transform.position.x - combatCycler.currentTarget.transform.position.x) * Mathf.Rad2Deg;
			spellObj.transform.Rotate(0, 0, angle);
		}
		print ("Got here 1");
		// All beams share one release delay, so only the first one's timer is awaited, and only
		// when at least one beam exists.
		if (projectiles.Count > 0) {
			yield return new WaitForSeconds (projectiles [0].releaseTimer);
		}
		print ("Got here 2");
		// Beams may already be destroyed by now, so null entries are skipped before they are
		// marked as impacted.
		for (int i = 0; i < projectiles.Count; i++) {
			if (projectiles [i] != null) {
				projectiles [i].impacted = true;
			}
		}
		print ("Got here 3");
		PlasmaBurst_Phase4();
	}

	/// <summary>
	/// Resolves PlasmaBurst's damage on the defenders chosen in Phase3, draws a magenta ring of
	/// radius 3.89 at the struck target, and checks the caster's ability progress.
	/// </summary>
	void PlasmaBurst_Phase4(){
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[21], 1f * Tracker.ST.settingsController.masterSoundVolume);
		PlaceRangeRing(combatCycler.currentTarget.transform.position, 3.9f - 0.01f, new Color(255f/255f, 0, 204f/255f));
		Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive (false);
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PlasmaBurst");
		addDamageMod += (float)combatCycler.currentEntityStats.GetType ().GetField ("mod" + tempSpellList [spellNum].m_MagicType + "Magic").GetValue (combatCycler.currentEntityStats);
		print ("PlasmaBurst!!!");
		List<SpellBase> tempAttackTypes = new List<SpellBase> ();
		tempAttackTypes.Add (tempSpellList [spellNum]);
		CameraShake.Shake (0.25f, 0.45f);
		combatCalculator.AttemptMagic (tempAttackTypes, false, "", false, 1f, false, false, 0f, 1f, false);
		// AbilityCheck is called for the caster with the spell's name after the damage is
		// resolved.
		leveler.AbilityCheck (combatCycler.currentEntity, 0f, "PlasmaBurst", 0f, 1f, true);
		StartCoroutine (EndSpellCasting (1.5f, true));
		print ("I've been PlasmaBursted!");
	}

	/// <summary>
	/// PoisonDart's first phase targets an entity, not a tile, so selectTilePosition is not set.
	/// </summary>
	void PoisonDart(){
		print ("PREPARING TO DART!");
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PoisonDart");
		combatCycler.tempMinRange = tempSpellList [spellNum].minRange;
		combatCycler.tempMaxRange = tempSpellList [spellNum].maxRange;
		combatCycler.castingSpell = true;
		ShowAttackOptions ((Vector2)combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");

		combatCycler.waitingForResponse = true;
		if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
			combatCycler.currentTarget.GetComponent<CombatController> ().SubForMouseButtonDown ();
		}
	}

	void PoisonDart_Phase2(){
		StartCoroutine (PoisonDart_Phase3());
	}

	/// <summary>
	/// After the validity test, the dart flies from the caster toward the first defender, and the
	/// hit sound plays once the release delay has passed.
	/// </summary>
	IEnumerator PoisonDart_Phase3(){
		if (TestTargetValidity ("PoisonDart", true)) {
			if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
				RebootActions ();
			}
			yield break; 
		}
		Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive (false);
		executingAbilityOrSpell = true;
		combatCycler.waitingForResponse = false;
		combatCalculator.attackers.Clear ();
		combatCalculator.attackers.Add (combatCycler.currentEntity);
		// The caster is flipped to face defenders[0], so the defenders list must already hold the
		// chosen target.
		CheckFlip (combatCycler.currentEntity.transform.position.x, combatCalculator.defenders [0].transform.position.x);
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PoisonDart");
		addDamageMod += (float)combatCycler.currentEntityStats.GetType ().GetField ("mod" + tempSpellList [spellNum].m_MagicType + "Magic").GetValue (combatCycler.currentEntityStats);
		combatCycler.currentEntityController.InitiateMagicAnimation();
		combatCycler.castingSpell = true;
		prefab = Resources.Load("Prefabs/Spells/poison_dart_1-1") as GameObject;
		CalculateMPLoss (combatCycler.currentEntityStats, null, tempSpellList, "PoisonDart");

		GameObject spellObj = Instantiate(prefab, combatCycler.currentEntity.transform.position, Quaternion.identity);
		ProjectileController missile = spellObj.GetComponent<ProjectileController> ();
		missile.startPosition = combatCycler.currentEntity.transform.position;
		missile.myTarget = combatCalculator.defenders [0];
		missile.combatAbilities = this;
		missile.thisSpell = tempSpellList [spellNum];
		lastProjectile = missile;
		// The dart is turned along the line from caster to defender, measured in degrees from the
		// positive x axis.
		float angle = Mathf.Atan2(combatCalculator.defenders [0].transform.position.y - combatCycler.currentEntity.transform.position.y, combatCalculator.defenders [0].transform.position.x - combatCycler.currentEntity.transform.position.x) * Mathf.Rad2Deg;
		spellObj.transform.Rotate(0, 0, angle);

		yield return new WaitForSeconds (missile.releaseTimer);
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[17], 1f * Tracker.ST.settingsController.masterSoundVolume);
	}

	/// <summary>
	/// Resolves the dart's poison damage and returns control to the turn UI. It puts the turn
	/// highlighter back on the caster, shows the skip-turn button and resets buttons after half a
	/// second.
	/// </summary>
	void PoisonDart_Phase4(){
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PoisonDart");
		print ("POISON DARTING!!!");
		List<SpellBase> tempAttackTypes = new List<SpellBase> ();
		tempAttackTypes.Add (tempSpellList [spellNum]);
		// The count of defenders is passed as an argument to AttemptMagic.
		combatCalculator.AttemptMagic (tempAttackTypes, true, "Poison", true, 1f, false, false, 0f, combatCalculator.defenders.Count, true);
		StartCoroutine (EndSpellCasting (1.25f, false));
		print ("I've been Poison Darted!");
		combatCycler.PlaceTurnHighlighter (combatCycler.currentEntity);
		Tracker.ST.uiController.skipTurnButton.SetActive (true);
		StartCoroutine (ResetButtonOnDelay (0.5f));
	}

	/// <summary>
	/// PoisonBomb's first phase sets up tile selection like Explode's and prompts the player to
	/// pick a location.
	/// </summary>
	void PoisonBomb(){
		print ("PREPARING TO MISSILE!");
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PoisonBomb");
		combatCycler.tempMinRange = tempSpellList [spellNum].minRange;
		combatCycler.tempMaxRange = tempSpellList [spellNum].maxRange;
		combatCycler.castingSpell = true;
		ShowAttackOptions ((Vector2)combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true, "");

		combatCycler.waitingForResponse = true;
		combatCycler.selectTilePosition = true;
		if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
			combatCycler.currentTarget.GetComponent<CombatController> ().SubForMouseButtonDown ();
		}
		combatCycler.abilityActionText = "Select a Location";
	}

	/// <summary>
	/// Only distance is checked here: the bomb may land on an empty tile, unlike PlasmaBurst.
	/// Out-of-range points re-show the options without retrying for AI.
	/// </summary>
	void PoisonBomb_Phase2(){
		Vector3 targetPoint = combatCycler.releasedPos;
		if (IsAutomated (combatCycler.currentEntityController)) {
			targetPoint = combatCycler.currentTarget.transform.position;
		}
		print (targetPoint);
		if (Vector2.Distance ((Vector2)combatCycler.currentEntity.transform.position, (Vector2)targetPoint) > combatCycler.maxRange + combatCycler.currentEntityStats.modSpellRange) {
			combatCalculator.defenders.Clear ();
			combatCycler.activeAbilityName = "PoisonBomb";
			ShowAttackOptions ((Vector2)combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true, "");

			return;
		}
		executingAbilityOrSpell = true;
		combatCycler.waitingForResponse = false;
		StartCoroutine (PoisonBomb_Phase3 (targetPoint));
	}

	/// <summary>
	/// Throws the bomb in an arc to the chosen point, unless terrain on minorBlockMask lies on the
	/// straight line from the caster.
	/// </summary>
	IEnumerator PoisonBomb_Phase3(Vector3 mousePosXY){
		// The target's z is set to -1 before the linecast and the spawn.
		mousePosXY [2] = -1;
		RaycastHit2D blocked = Physics2D.Linecast (combatCycler.currentEntity.transform.position, mousePosXY, minorBlockMask);
		if (blocked.collider != null) {
			executingAbilityOrSpell = false;
			combatCycler.waitingForResponse = true;
			combatCalculator.defenders.Clear ();
			// On a block, AI casters clear the active ability and reset their actions, while
			// players keep PoisonBomb active so they can pick another point.
			if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
				combatCycler.activeAbilityName = "";
				RebootActions ();
			}else{
				combatCycler.activeAbilityName = "PoisonBomb";
			}
			yield break;
		}
		Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive (false);
		combatCalculator.attackers.Clear ();
		combatCalculator.attackers.Add (combatCycler.currentEntity);
		CheckFlip (combatCycler.currentEntity.transform.position.x, mousePosXY [0]);
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();

		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PoisonBomb");
		combatCycler.currentEntityController.InitiateMagicAnimation();
		combatCycler.castingSpell = true;
		prefab = Resources.Load("Prefabs/Spells/poison_bomb_1-1") as GameObject;
		CalculateMPLoss (combatCycler.currentEntityStats, null, tempSpellList, "PoisonBomb");
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.fireHitSound[1], 1f * Tracker.ST.settingsController.masterSoundVolume);
		// The prefab is created at the target point so that its ProjectileController can be read
		// and set up. It is then moved to the caster before the arc starts.
		GameObject spellObj = Instantiate(prefab, mousePosXY, Quaternion.identity);
		ProjectileController missile = spellObj.GetComponent<ProjectileController> ();
		missile.startPosition = combatCycler.currentEntity.transform.position;
		spellObj.transform.localScale = new Vector3(missile.spellSpriteSize / 32, missile.spellSpriteSize / 32, 1);
		// If an entity stands on the point it becomes the projectile's target; otherwise the raw
		// point is stored as the destination.
		CombatController hitCC = GetEntityAtLocation (mousePosXY);
		if (hitCC) {
			missile.myTarget = hitCC.gameObject;
		}
		if(missile.myTarget == null){
			missile.destination = mousePosXY;
		}
		missile.combatAbilities = this;
		missile.thisSpell = tempSpellList [spellNum];
		lastProjectile = missile;
		spellObj.transform.position = combatCycler.currentEntity.transform.position;
		// MoveObjectInArc carries the bomb from the caster to the target point.
		StartCoroutine (MoveObjectInArc (spellObj, combatCycler.currentEntity.transform.position, mousePosXY, 2f, 2f));
		yield break;
	}

	/// <summary>
	/// Resolves the bomb's poison damage at the landing point: the entity there, if any, is added
	/// first, then the entities on the surrounding tiles.
	/// </summary>
	void PoisonBomb_Phase4(){
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "PoisonBomb");
		addDamageMod += (float)combatCycler.currentEntityStats.GetType ().GetField ("mod" + tempSpellList [spellNum].m_MagicType + "Magic").GetValue (combatCycler.currentEntityStats);
		print ("POISONING!!!");
		List<SpellBase> tempAttackTypes = new List<SpellBase> ();
		tempAttackTypes.Add (tempSpellList [spellNum]);

		// The impact point is the projectile's destination minus its explosionOffset, taken from
		// lastProjectile as set in Phase3.
		CombatController hitCC = GetEntityAtLocation (lastProjectile.destination - lastProjectile.explosionOffset);
		if (hitCC != null) {
			combatCalculator.defenders.Add (hitCC.gameObject);
		}
		print (lastProjectile.destination);
		print (lastProjectile.explosionOffset);
		Vector3 impactPosition = lastProjectile.destination - lastProjectile.explosionOffset;
		// ignoreFXLayer is only true during this search and is switched off right after.
		ignoreFXLayer = true;
		GetNearbyEntities (combatCycler.currentEntityController, true, impactPosition, 8, false, true, true, true, combatCycler.surroundingTiles);
		ignoreFXLayer = false;
		for (int i = 0; i < combatCalculator.defenders.Count; i++) {
			print ("DefendeR: " + combatCalculator.defenders [i].name);
		}
		combatCalculator.AttemptMagic (tempAttackTypes, false, "Poison", true, 1f, false, false, 0f, 1f, true);
		StartCoroutine (EndSpellCasting (1.5f, true));
		print ("I've been Poison Bombed!");
	}

	/// <summary>
	/// UmbralEmbrace's first phase shows entity-style target options and prompts for a location or
	/// crevice. Unlike PoisonBomb, it sets no tile-selection flag and sends no simulated click for
	/// AI casters.
	/// </summary>
	void UmbralEmbrace(){
		print ("PREPARING TO MISSILE!");
		EmptyHighlightHolder ();
		EmptySecondaryHighlightHolder ();
		List<SpellBase> tempSpellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder> ().mySpells;
		int spellNum = Parser.GetSpellNum (tempSpellList, "UmbralEmbrace");
		combatCycler.tempMinRange = tempSpellList [spellNum].minRange;
		combatCycler.tempMaxRange = tempSpellList [spellNum].maxRange;
		combatCycler.castingSpell = true;
		ShowAttackOptions ((Vector2)combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");

		combatCycler.waitingForResponse = true;
		combatCycler.abilityActionText = "Select a Location or Crevice";
	}

	/// <summary>
	/// The released pointer position is passed on to the UmbralEmbrace_Phase3 coroutine without a
	/// range check.
	/// </summary>
	void UmbralEmbrace_Phase2(){
		Vector3 targetPoint = combatCycler.releasedPos;
		StartCoroutine (UmbralEmbrace_Phase3(targetPoint));
	}

}
