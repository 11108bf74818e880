/*
 * Runs a looping day/night clock that Update advances every frame as a fraction of a day from 0 to
 * 1, wrapping at 1. From that value it turns the proxy sun, places the sundial and moon dial
 * images, and flips the Day/Night log, which wakes or sleeps entities and resets day-dependent
 * stat changes. Each time the rounded time moves into a new slice (cyclerPerDay slices per day),
 * it heals the party, grows plants, queues shops for restocking, rolls for rain and adds
 * tiredness. CheckRain runs every frame, ramping rain particles and sound toward a target, and its
 * emission rate feeds rainModulator, which GradientGenerator uses to dim the sun. Shared objects
 * are read from Tracker.ST in Awake and Start, so those must be ready first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fields are declared after the methods; the public ones can be set in the Inspector.
/// </summary>
public class DayNightController : MonoBehaviour {

	public GameObject indoorEnhancerLight;
	public GameObject shadowingLightObj;
	public Light shadowingLight;
	public UIController uiController;
	public PartyController partyController;
	public ToggleLight toggleLight;
	/// <summary>
	/// In SetLight this is added to the shadowing light scaled by sunRotation, and it is used alone
	/// as the intensity underground when the torch is off.
	/// </summary>
	public float mainLightVariance;
	public PlayerController playerController;
	/// <summary>
	/// Divides sunDialDistance for the dial radius only when simplerUI is on; the default of 1
	/// leaves the distance unchanged.
	/// </summary>
	public float test1 = 1;


	void Awake () {
		// Stores the light spell's alpha as it is at wake-up; nothing in this class changes it
		// afterwards.
		lightSpellAlphaAtStart = Tracker.ST.playerController.lightSpell.color.a;
		shadowingLightObj = Tracker.ST.shadowingLightObj;
		shadowingLight = Tracker.ST.shadowingLight;
		playerController = Tracker.ST.playerController;
		DontDestroyOnLoad (transform.gameObject);
		// The static flag lets the first instance persist across scene loads, and any later
		// instance destroys its own GameObject, so one clock keeps running.
		if (!dayNightExists) {
			dayNightExists = true;
			DontDestroyOnLoad (transform.gameObject);
		} else {
			Destroy (gameObject);
		}
		// Both counters start from the same slice so the first Update sees no change and runs no
		// tick; with time 0.5 and 48 slices both hold 24.
		currentTimeTracker = Mathf.RoundToInt (currentTimeOfDay * cyclerPerDay);
		previousTimeTracker = currentTimeTracker;
	}

	//We adjust the sun's rotation as we move forward in time. We have it set so that it alters the main directional light, that it stays still, and that midnight
	//and midday are opposites, with sunrise beginning at 6am.
	void Start () {
		partyController = Tracker.ST.partyController;
		toggleLight = Tracker.ST.toggleLight;
		sunInitialIntensity = sun.intensity;
		dayTime = true;
		//sun's initial angle in degres above the horizon
		upDownAngle = -10;

		// Both day-mode copies start equal so Update's change check doesn't fire on the first
		// frame; the fog sample set is picked here instead.
		dayMode = dayTime;
		oldDayMode = dayTime;
		oldDayMode = dayMode;
		if (dayTime) {
			Tracker.ST.gameVariables.fogTestLocations = Tracker.ST.gameVariables.fogRingTestLocationsDay;
		} else {
			Tracker.ST.gameVariables.fogTestLocations = Tracker.ST.gameVariables.fogRingTestLocationsNight;
		}
	}

	void Update () {
		// Counts down in unscaled time, so it keeps falling even when the time scale is zero.
		preventDoubleEvent -= Time.unscaledDeltaTime;

		systemTime = System.DateTime.Now;
		playTime += Time.unscaledDeltaTime;
		// The absolute y component of the world rotation quaternion, so it lies between 0 and 1;
		// SetLight uses it to blend light and sundial colours.
		sunRotation = Mathf.Abs (proxySun.transform.rotation.y);

		CheckRain ();


		// A dial tied to the day cycle gets its angle from the time of day shifted by half a day,
		// while one tied to global time keeps growing without wrapping; both are scaled by
		// rotateSpeed and then treated as radians.
		for (int i = 0; i < rotationControllers.Count; i++) {
			if (rotationControllers [i].tiedToDayCycle) {
				rotationControllers [i].rotaterRotateAngle =  (currentTimeOfDay + 0.5f) * rotationControllers[i].rotateSpeed;
			} else if (rotationControllers [i].tiedToGlobalTime) {
				rotationControllers [i].rotaterRotateAngle =  (float)globalTime * rotationControllers[i].rotateSpeed;
			}

			// The dial radius defaults to 20 UI units and switches to sunDialDistance / test1 when
			// simplerUI is on.
			float distanceFactor = 20f;
			if (Tracker.ST.settingsController.simplerUI == true) {
				distanceFactor = sunDialDistance / test1;
			}
			// Sin drives x and Cos drives y, so angle 0 sits straight above the axis and growing
			// angles move clockwise; for example an angle of 2π gives offset (0, 1) times the
			// radius.
			Vector3 dialOffset = new Vector3 (Mathf.Sin(rotationControllers [i].rotaterRotateAngle), Mathf.Cos(rotationControllers[i].rotaterRotateAngle),0f) * distanceFactor;

			rotationControllers [i].rotaterImagePos.anchoredPosition = rotationControllers [i].rotaterRotationAxis + dialOffset;

			// The bonuses are picked by exact GameObject name; each is 1.25 while the dial reports
			// the matching flag and 1 otherwise.
			if (rotationControllers [i].gameObject.name == "MoonDialGammon") {
				if (rotationControllers [i].north) {
					gammonFireMult = 1.25f;
				} else {
					gammonFireMult = 1;
				}

				if (rotationControllers [i].south) {
					gammonIceMult = 1.25f;
				} else {
					gammonIceMult = 1;
				}

				// Either east or west gives the horizon bonus.
				if (rotationControllers [i].east || rotationControllers [i].west) {
					gammonHorizonMult = 1.25f;
				} else {
					gammonHorizonMult = 1;
				}
			}

			if (rotationControllers [i].gameObject.name == "MoonDialMiala") {
				if (rotationControllers [i].risen) {
					mialaMagicMult = 1.25f;
				} else {
					mialaMagicMult = 1;
				}
			}
		}

		// Night covers times up to 0.2 and from 0.8, day the span between; the log string check
		// makes each block run once per crossing, and daysPassed grows only at the night-to-day
		// change.
		if (currentTimeOfDay <= 0.2f || currentTimeOfDay >= 0.8f) {
			if (dayNightLog == "Day") {
				dayNightLog = "Night";
				nightTime = true;
				dayTime = false;
				// WakeSleepEntities reads dayNightLog, so the log must be updated before this
				// call.
				WakeSleepEntities ();
				if (Tracker.ST.cameraController.nightParticles != null) {
					Tracker.ST.cameraController.nightParticles.gameObject.SetActive (true);
				}
				ResetDayDependantTraits ();
			}
		} else {
			if (dayNightLog == "Night") {
				dayNightLog = "Day";
				daysPassed++;
				dayTime = true;
				nightTime = false;
				WakeSleepEntities ();
				if (Tracker.ST.cameraController.nightParticles != null && Tracker.ST.cameraController.nightParticles.gameObject) {
					Tracker.ST.cameraController.nightParticles.gameObject.SetActive (false);
				}
				ResetDayDependantTraits ();
			}
		}
		dayMode = dayTime;

		// The fog sample set is swapped only when day mode flips; being underground picks the
		// night set even by day, but a change of underGround alone waits for the next flip.
		if (dayMode != oldDayMode) {
			oldDayMode = dayMode;
			if (dayTime && !underGround) {
				Tracker.ST.gameVariables.fogTestLocations = Tracker.ST.gameVariables.fogRingTestLocationsDay;
			} else {
				Tracker.ST.gameVariables.fogTestLocations = Tracker.ST.gameVariables.fogRingTestLocationsNight;
			}
		}

		// UpdateSun uses the time from before this frame's advance.
		UpdateSun ();

		//we then determine how fast the day passes and calculate for framerate
		if (!toggleLight.camping && !SceneController.sceneController.dialogueOpen && !SceneController.sceneController.inCombat && !SceneController.sceneController.haltTime) {
			// With secondsInDay 450 and multiplier 1 a full day takes 450 scaled seconds;
			// globalTime takes the same step but never wraps.
			currentTimeOfDay += (Time.deltaTime / secondsInDay) * timeMultiplier;
			globalTime += (Time.deltaTime / secondsInDay) * timeMultiplier;
		}

		if (currentTimeOfDay >= 1f) {
			// Wraps to exactly 0 rather than subtracting 1, so any overshoot past 1 is dropped.
			currentTimeOfDay = 0f;
		}
		shadowingLight.color = toggleLight.lightColor;

		// The slice index is the rounded product, from 0 to cyclerPerDay; for example 0.26 × 48 =
		// 12.48 gives 12, so indices change at half-slice points.
		currentTimeTracker = Mathf.RoundToInt (currentTimeOfDay * cyclerPerDay);

		if (currentTimeTracker != previousTimeTracker) {
			print ("Time Tacker: " + (currentTimeTracker - previousTimeTracker));
			// Counts down from the slice difference, so the body runs once for each slice moved
			// forward and not at all when the index did not rise.
			for (int i = (currentTimeTracker - previousTimeTracker); i > 0; i--) {
				

				partyController.HealStats ();
				partyController.AssessDrainStats ();
				// Grows plants by one slice's share of a day, 1/48 with the default slice count.
				SceneController.sceneController.GrowPlants (1f / cyclerPerDay, true);

				for (int s = 0; s < SceneController.sceneController.activeShops.Count; s++) {
					if (SceneController.sceneController.activeShops [s] != null && SceneController.sceneController.activeShops [s].offersGoods) {
						// The Contains check keeps each shop queued once even when several slices
						// pass in a single frame.
						if (!waitingShops.Contains (SceneController.sceneController.activeShops [s])) {
							waitingShops.Add (SceneController.sceneController.activeShops [s]);
						}
					}
				}
			}
			// Rain roll and tiredness run once per change, however many slices were passed; at
			// 0.01 a change, tiredness needs 100 changes to go from 0 to 1.
			previousTimeTracker = currentTimeTracker;
			SetRain ();
			if(!Tracker.ST.toggleLight.camping) {
				Tracker.ST.gameVariables.myVariables.tiredness += 0.01f;
			}
			Tracker.ST.gameVariables.myVariables.tiredness = Mathf.Clamp (Tracker.ST.gameVariables.myVariables.tiredness, 0,1);
		}

		// Shops are handled only while no batch is generating, and the shared generation lists are
		// cleared before new work is queued.
		if (waitingShops.Count > 0 && !SceneController.sceneController.generatingItems) {
			SceneController.sceneController.shopCToGenerateFrom.Clear ();
			SceneController.sceneController.itemsToGenerate.Clear ();
			SceneController.sceneController.statsToGenerateFrom.Clear ();
			SceneController.sceneController.shopsToGenerateFrom.Clear ();

			// Walks backwards so RemoveAt does not shift entries not yet visited; a destroyed shop
			// is removed without generating.
			for (int i = waitingShops.Count-1; i > -1; i--) {
				if (waitingShops [i]) {waitingShops [i].CheckToRemoveOldItems ();
					waitingShops [i].GenerateMissing (true);
				}
				waitingShops.RemoveAt (i);
			}

			// One batch is started after every waiting shop has queued its items.
			SceneController.sceneController.StartBatchShopGeneration();

		}

		GetTimeBetweenTimeIncrements ();

		SetTirednessMeter ();
	}

	public void UpdateSun() {

		// Pitch stays at upDownAngle while yaw runs from -180 at time 0 through 0 at 0.5 to 180 at
		// 1.
		proxySun.transform.localRotation = Quaternion.Euler (upDownAngle, (currentTimeOfDay * 360f) - 180f, 0);

		// Zero before 0.23 and from 0.75, ramps at 50 per unit in between; for example 0.24 gives
		// (0.01)×50 = 0.5 and 0.74 gives 1 − 0.5 = 0.5.
		intensityMultiplier = 1;
		if (currentTimeOfDay <= 0.23f || currentTimeOfDay >= 0.75f) {
			intensityMultiplier = 0f;
		} else if (currentTimeOfDay <= .25f) {
			intensityMultiplier = Mathf.Clamp01 ((currentTimeOfDay - .23f) * 50);
		} else if (currentTimeOfDay >= .73f) {
			intensityMultiplier = Mathf.Clamp01 (1f-((currentTimeOfDay - .73f)*50));
		}

		// Curse mode forces full intensity; otherwise the red channel of the intensity gradient is
		// used, already scaled by rainModulator.
		if (Tracker.ST.gameVariables.curseMode) {
			sun.intensity = 1;
		} else {
			sun.intensity = sunGradient.GetSunIntensity(currentTimeOfDay).r;
		}

	}

	/// <summary>
	/// Refreshes sunRotation and moves time on by one frame's step, using the same formula as
	/// Update.
	/// </summary>
	public void ReInitialize() {
		sunRotation = Mathf.Abs (proxySun.transform.rotation.y);
		currentTimeOfDay += (Time.deltaTime / secondsInDay) * timeMultiplier;
	}

	/// <summary>
	/// Above ground the shadowing light is ((4.5 − sun intensity × sunReducer) − (1 − sunRotation))
	/// × lightEnhancement + variance × sunRotation; with intensity 0.5, reducer 6, rotation 1,
	/// enhancement 1 and variance 0 that is 1.5, so a brighter sun dims it.
	/// </summary>
	public void SetLight() {
		if (!underGround) {
			shadowingLight.intensity = (((4.5f - (sun.intensity * sunReducer)) - (1 - sunRotation)) *
				toggleLight.lightEnhancement) +
				(mainLightVariance * sunRotation);
			sun.color = sunGradient.GetSunColor (currentTimeOfDay);

			// Below 0.70 the dial blends day to dusk with factor sunRotation × 1.42, near 1 at
			// 0.70; from there it blends dusk to night with (r − 0.7) × 3.33, so 0.85 gives 0.5.
			if (sunRotation < .70f) {
				
				sundialSun.color = Color.Lerp (sundialDayColor, sundialDuskDawnColor, (sunRotation * 1.42f));
			} else if (sunRotation >= .70f) {
				sundialSun.color = Color.Lerp (sundialDuskDawnColor, sundialNightColor, ((sunRotation-.7f)*3.33f));
			}
		}
		else {
			// Underground the light is set to the variance only with the torch off; with it on,
			// the intensity is left as it was.
			sundialSun.color = sundialNightColor;
			if (!toggleLight.torchStatus) {
				shadowingLight.intensity = (mainLightVariance);
			}
		}
	}

	/// <summary>
	/// The meter colour runs from the dusk colour at 0 to the night colour at 1.
	/// </summary>
	public void SetTirednessMeter () {
		tirednessMeter.value = Mathf.Clamp (Tracker.ST.gameVariables.myVariables.tiredness, 0, 1);
		tirednessMeterImg.color = Color.Lerp (sundialDuskDawnColor, sundialNightColor, tirednessMeter.value);
	}

	//Transition sun's color from one color to another
	public IEnumerator TransitionSunColor (Color toColor, float progressTime) {
		// Lerp clamps its factor at 1, so once currentTime reaches progressTime the colour lands
		// on the target and the loop's exact comparison ends.
		Color currentColor = sun.color;
		float currentTime = 0;
		while (sun.color != toColor) {
			sun.color = (Color.Lerp (currentColor, toColor, currentTime / progressTime));
			currentTime += Time.deltaTime;
			yield return new WaitForSeconds (.01f);
		}
		yield return null;
	}

	//Shift the time of day towards a target time
	public IEnumerator RapidTimeShift (float progressTime, float speed) {
		// progressTime is the target time of day; the step is elapsed time divided by speed, so
		// movement speeds up, and MoveTowards never overshoots, letting the equality test end the
		// loop.
		float currentTime = 0;
		while (currentTimeOfDay != progressTime) {
			yield return new WaitForSeconds (.05f);
			currentTimeOfDay = Mathf.MoveTowards (currentTimeOfDay, progressTime, currentTime / speed);
			currentTime += Time.deltaTime;
		}
		yield return null;
	}



	//Here we look at the NPCs we have stored and put them to sleep (the ones that need to). This does not include dialogical NPCs.
	public void WakeSleepEntities() {

		for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++) {

			//If the entity doesn't exist, we skip it.
			if (!SceneController.sceneController.allEntities [i]) {

				// A missing entity is skipped, so entities after a destroyed one are still
				// updated.
				continue;
			}

			//We search through all the entities
            if (SceneController.sceneController.allEntities[i].entityState.dayNightSleepWake == 2)
            {
                // Code 2 sleeps by day and wakes at night unless the entity wakes by proximity;
                // code 3 also treats underground as night, code 4 only sleeps by day, and other
                // codes are left alone.
                if (dayNightLog == "Day")
                {
                    SceneController.sceneController.allEntities[i].PutToSleep();
                }
                else if (dayNightLog == "Night")
                {
                    if (!SceneController.sceneController.allEntities[i].entityState.proximityWake)
                    {
                        SceneController.sceneController.allEntities[i].WakeUp();
                    }

                }
            } else if (SceneController.sceneController.allEntities[i].entityState.dayNightSleepWake == 3) {
				if (dayNightLog == "Day" && !underGround) {
					SceneController.sceneController.allEntities [i].PutToSleep ();
				} else if ((dayNightLog == "Night" || underGround)) {
					if (!SceneController.sceneController.allEntities[i].entityState.proximityWake)
                    {
                        SceneController.sceneController.allEntities[i].WakeUp();
                    }

                }
			} else if (SceneController.sceneController.allEntities [i].entityState.dayNightSleepWake == 4) {
				if (dayNightLog == "Day") {
					SceneController.sceneController.allEntities [i].PutToSleep ();
				}
			}
		}
	}
	/// <summary>
	/// Returns where the time sits within a 1/40-day step, shifted by half; for example 0.26 gives
	/// 10.4 + 0.5 − 10 = 0.9.
	/// </summary>
	public float GetTimeBetweenTimeIncrements(){
		float roll = currentTimeOfDay * 40f +.5f;
		float roller = Mathf.RoundToInt(currentTimeOfDay * 40f);

		return roll - roller;

	}


	#region RAIN
	/// <summary>
	/// rainTime counts down in seconds outside combat; once it drops below -1000 the rain sound and
	/// emission are forced to zero.
	/// </summary>
	public void CheckRain(){
		//if a combat is happening, don't lessen the rain time.
		if (!SceneController.sceneController.inCombat) {
			Tracker.ST.gameVariables.myVariables.rainTime -= (1 * Time.deltaTime);
		}
		//ensures there is no infinite rain
		if (Tracker.ST.gameVariables.myVariables.rainTime < -1000) {
			Tracker.ST.cameraController.rainSound.volume = 0;
			Tracker.ST.cameraController.rainParticles.emissionRate = 0;
		}

		// With emission at the default maximum of 1000 this gives 0.5, halving the sun intensity
		// the gradient reports.
		rainModulator = 1 - (Tracker.ST.cameraController.rainParticles.emissionRate / 2000);

		// Particles stay active when the scene can rain or only plays rain sound, so emission
		// keeps ramping for the sound-only volume.
		Tracker.ST.cameraController.rainParticles.gameObject.SetActive(SceneController.sceneController.canRain ||  (SceneController.sceneController.rainSoundOnly));


		//if rain is meant to stop now, reduce the rain slowly (decay). If rain is meant to start now, start raining (increase the raining).
		if (Tracker.ST.gameVariables.myVariables.rainTime <= 0) {
			// Emission moves 20 per second either way, so rising from 0 to 1000 takes 50 seconds.
			if (Tracker.ST.cameraController.rainParticles.emissionRate > 0) {
				Tracker.ST.cameraController.rainParticles.emissionRate -= (20 * Time.deltaTime);
			}
		}
		if (Tracker.ST.gameVariables.myVariables.rainTime > 0 ) {
			if (Tracker.ST.cameraController.rainParticles.emissionRate < rainIntensity) {
				Tracker.ST.cameraController.rainParticles.emissionRate += (20 * Time.deltaTime);
			}
		}
		//rain sounds

		if (SceneController.sceneController.canRain) {
			if (Tracker.ST.cameraController.rainSound.clip != Tracker.ST.cameraController.rainSounds [0]) {
				Tracker.ST.cameraController.rainSound.clip = Tracker.ST.cameraController.rainSounds [0];
				Tracker.ST.cameraController.rainSound.Play ();
			}
			if (Tracker.ST.cameraController.rainParticles.isStopped) {
				Tracker.ST.cameraController.rainParticles.Play ();
			}
			// Volume is emission / 8000 times master volume, 0.125 at 1000; the sound-only branch
			// uses / 6000 and stops the visible particles.
			Tracker.ST.cameraController.rainSound.volume = ((Tracker.ST.cameraController.rainParticles.emissionRate/1000) / 8) *Tracker.ST.settingsController.masterSoundVolume;
		} else if (SceneController.sceneController.rainSoundOnly) {
			if (Tracker.ST.cameraController.rainSound.clip != Tracker.ST.cameraController.rainSounds [1]) {
				Tracker.ST.cameraController.rainSound.clip = Tracker.ST.cameraController.rainSounds [1];
				Tracker.ST.cameraController.rainSound.Play ();
			} 
			Tracker.ST.cameraController.rainSound.volume = ((Tracker.ST.cameraController.rainParticles.emissionRate/1000) / 6) *Tracker.ST.settingsController.masterSoundVolume;
			if (Tracker.ST.cameraController.rainParticles.isPlaying) {
				Tracker.ST.cameraController.rainParticles.Stop ();
			}
		} else if (!SceneController.sceneController.canRain && !SceneController.sceneController.rainSoundOnly) {
			Tracker.ST.cameraController.rainSound.volume = 0;
			if (Tracker.ST.cameraController.rainParticles.isPlaying) {
				Tracker.ST.cameraController.rainParticles.Stop ();
			}
		}

		// Follows emission, so this stays true while rain is fading out.
		isRaining = (Tracker.ST.cameraController.rainParticles.emissionRate > 0);
	}

	public void SetRain () {
		// Clamping first wipes any negative build-up; the roll is 0 to 299, so a rainChance of 30
		// matches 31 rolls, about 10% per slice change.
		Tracker.ST.gameVariables.myVariables.rainTime = Mathf.Clamp (Tracker.ST.gameVariables.myVariables.rainTime, 0, 400);
		rainRoll = UnityEngine.Random.Range (0, 300);
		print ("Rain Roll: " + rainRoll);
		//here we check the rain chance.
		if (rainRoll <= SceneController.sceneController.rainChance) {
			// Adds 200 to 399 seconds of rain, then caps the total at 400.
			Tracker.ST.gameVariables.myVariables.rainTime += UnityEngine.Random.Range (200, 400);
			Tracker.ST.gameVariables.myVariables.rainTime = Mathf.Clamp (Tracker.ST.gameVariables.myVariables.rainTime, -1f, 400);
		}
	}
	#endregion

	#region XCOLORS
	#region EXTRACOLORS
	//Lets you set the sun's color to whatever you want
	public void SetSunColor() {
		// Acts only underground: black outside combat, and in combat a colour from lightMult, so
		// lightMult 1 gives (0.125, 0.125, 0.167).
		if (underGround) {
			if (!SceneController.sceneController.inCombat) {
				sun.color = new Color (0, 0, 0, 1);
			} else {
				sun.color = new Color (((2 - SceneController.sceneController.lightMult) / 8), ((2 - SceneController.sceneController.lightMult) / 8), ((2 - SceneController.sceneController.lightMult) / 6), 1);
			}
		}
	}
	#endregion
	#endregion
	#region VARIABLES
	//Here we adjust how long the day/night cycle takes and various variables
	public float secondsInDay = 450;

	/// <summary>
	/// Both 0 and 1 are midnight and 0.5 is midday, following the yaw in UpdateSun.
	/// </summary>
	[Range(0,1)]public float currentTimeOfDay = 0.5f;
	[HideInInspector]public float timeMultiplier = 1f;


	//This is for the rain's maximum intensity
	public float rainIntensity = 1000;

	//this logs whether it is day or night. We use it as a base for our sun's varying yellows/oranges.
	public bool dayTime = true;

	/// <summary>
	/// Compared as exact strings "Day" and "Night" in Update and WakeSleepEntities.
	/// </summary>
	public string dayNightLog = "Day";

	public bool loggedNightChange = true;

	public bool isRaining;
	public int rainRoll;
	public float rainModulator;

	public bool nightTime = false;
	public bool insideStructure = false;
	public bool outside = false;
	public bool overWorld = false;
	public bool underGround = false;

	public float upDownAngle = -10;
	public float sunRotation;


	/// <summary>
	/// 48 slices make each 1/48 of a day, about 9.4 seconds at the default 450-second day.
	/// </summary>
	public int cyclerPerDay = 48;

	public float sunReducer = 6f;

	public float gammonFireMult = 1f;
	public float gammonIceMult = 1f;
	public float gammonHorizonMult = 1f;
	public float mialaMagicMult = 1f;

	//When the dayorNight log changes, we access the entities in our list and change them accordingly (sleep or wake).
	//This includes events, characters, and schedules. It excludes the more complex NPCs, who get their own night/day schedule.

	//Monster activity: 0, not spawning during day or night; 1, spawning day, and night; 2 , spawning during night, hiding during day; 3, spawning during day, hiding during the night.

	public List<ShopController> waitingShops = new List<ShopController>();

	public Color orangeShift;
	public Color defaultSunColor;

	public Color curseColor;

	public Color undergroundSunColor;

	public GradientGenerator sunGradient;
	#endregion


	/// <summary>
	/// Set by the first Awake and read by every later instance.
	/// </summary>
	private static bool dayNightExists;


	#region COMPONENTS
	public Light sun;
	public GameObject proxySun;
	public Light indoorEnhancer;
	public Image sunDialImage;



	public DateTime systemTime;
	#endregion

	/// <summary>
	/// Starts at 1 and grows at each night-to-day change.
	/// </summary>
	public float daysPassed = 1;
	/// <summary>
	/// Accumulates day fractions without wrapping, so it can feed dials tied to global time.
	/// </summary>
	public double globalTime = 0;
	public double playTime = 0;

	public float intensityMultiplier;

	//sun initial intensity
	private float sunInitialIntensity;

	//For the sundial, game timer.
	#region USERINTERFACE
	#region SUNDIALCOMPONENTS

	public int timeMarker;
	public int currentTimeTracker;
	public int previousTimeTracker;

	[Header ("SUN/MOON")]
	public List<RotationController> rotationControllers;

	//We have to separately refrence the moons as certain mechanics are assigned to them.
	public List<RectTransform> moonGems;

	public Image sundialSun;
	public float sunDialDistance;
	public GameObject sundialSunObject;
	public Vector3 sundialSunObjectRotationAxis;
	public float sunRotateAngle;
	public Vector3[] v = new Vector3[4];
	public RectTransform sundialSunImagePos;
	public Color sundialDayColor;
	public Color sundialDuskDawnColor;

	public Color sundialNightColor;

	public bool dayMode;
	public bool oldDayMode;

	public float distanceToMoons;
	#endregion
	#region LIGHTSPELL
	[Header ("LIGHT SPELL")]
	public float lightSpellAlphaAtStart;
	#endregion
	#region MENUS

	[Header ("ESCAPE KEY")]
	public float preventDoubleEvent;



	[Header("Tiredness")]
	public Slider tirednessMeter;
	public Slider secondaryTirednessMeter;
	public Image tirednessMeterImg;

	/// <summary>
	/// Member names must match the strings passed to SetSceneType exactly.
	/// </summary>
	public enum LocationState
	{
		Outdoor, Indoor, Underground , OverWorld
	}

	public LocationState m_locationState;

	#endregion
	#endregion
	public void SetSceneType(string sceneState){

		// Enum.Parse is case-sensitive and throws on an unknown name before any flag changes;
		// otherwise exactly one flag ends up true.
		m_locationState = (LocationState)Enum.Parse(typeof(LocationState), sceneState);
		insideStructure = m_locationState.ToString () == "Indoor";
		underGround = m_locationState.ToString () == "Underground";
		outside = m_locationState.ToString () == "Outdoor";
		overWorld = m_locationState.ToString () == "OverWorld";
	}

	public void ResetDayDependantTraits(){
		// Reverts global stat changes marked to clear at the day/night change, skipping null
		// entries and entries with no SB.
		for(int g = 0; g < Tracker.ST.gameVariables.globalStatChangesList.Count; g++){
			if (Tracker.ST.gameVariables.globalStatChangesList [g] != null) {
				if (Tracker.ST.gameVariables.globalStatChangesList [g].SB != null) {
					if (Tracker.ST.gameVariables.globalStatChangesList [g].SB.clearAtDayNightChange == true) {
						Tracker.ST.gameVariables.globalStatChangesList [g].ReturnStatsToNormal ();
					}
				}
			}
		}
			//this is meant to reset certain globa stat changes
		for (int i = 0; i < partyController.partyMembers.Count; i++) {
			// Indexes allCharacterCC by partyMembers' count, so that list must hold at least as
			// many entries.
			partyController.allCharacterCC [i].featController.RunTraits ("dayNightChange", "Invoke");
		}
	}
}

/// <summary>
/// Evaluates gradients at a time of day for sun colour and intensity, storing each result in
/// sunColor before returning it.
/// </summary>
public class GradientGenerator : MonoBehaviour {

	public Gradient sunColorGradient;
	public Gradient sunColorGradientTest;
	public Gradient sunIndoorColorGradient;

	public Gradient sunIntensityGradient;
	public Gradient sunIntensityGradientTest;
	public Gradient newSunIntensityGradient;

	[Header("ICONS")]
	public Gradient iconFlashGradient;
	public float strobeDuration = 2;

	public Color sunColor;

	public Color GetSunColor(float timeOfDay) {
		// Only the Outdoor state uses the outdoor gradient; every other state uses the indoor one.
		if (Tracker.ST.dayNightController.m_locationState.ToString () == "Outdoor") {
			sunColor = sunColorGradientTest.Evaluate (timeOfDay);
		} else {
			sunColor = sunIndoorColorGradient.Evaluate (timeOfDay);
		}
		return sunColor;
	}
	public Color GetSunIntensity(float timeOfDay) {
		// Every channel, alpha included, is scaled by rainModulator; DayNightController reads only
		// the red channel.
		sunColor = sunIntensityGradientTest.Evaluate (timeOfDay) * Tracker.ST.dayNightController.rainModulator;
		return sunColor;
	}

	public Color GetNewSunIntensity(float timeOfDay) {
		// Unlike GetSunIntensity, this result is not scaled by rain.
		sunColor = newSunIntensityGradient.Evaluate (timeOfDay);
		return sunColor;
	}
}
