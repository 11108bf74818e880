/*
 * Keeps a scene's saved lookup lists in step with the live objects under its container transforms.
 * GetEntityInfo records entities, heroes and townsfolk the scene has not seen yet, links heroes to
 * their profiles in the database and puts already-known townsfolk back at their saved state and
 * position. GetLocationsOfEntities writes the current positions and a time stamp back into those
 * lists, along with the music clip names and the names of active triggers. Each name list and its
 * state list share indices, so a name's position in one list picks its entry in the other. Awake
 * must run before either method, because both read the database field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Data;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Runtime.CompilerServices;


public class ContainerDataHandler : MonoBehaviour
{
	/// <summary>
	/// Assigned from the Tracker singleton in Awake, so a value set in the inspector is replaced at
	/// startup.
	/// </summary>
	public Database database;

	/// <summary>
	/// The methods below walk only the direct children of each container, not deeper descendants.
	/// </summary>
	public Transform entityContainerTransform;
	public Transform townsfolkContainerTransform;
	public Transform heroContainerTransform;
	public Transform triggerContainerTransform;
	public Transform stonessContainerTransform;
	public Transform runeContainerTransform;
	public Transform otherObjectsTransform;
	public Transform tutorialContainer;

	private void Awake()
	{
		database = Tracker.ST.database;
	}


	/// <summary>
	/// A child counts as known when its object name is already in the scene's name list; only
	/// unknown children are added, so calling this again does not create duplicates.
	/// </summary>
	public void GetEntityInfo(SceneBase thisScene)
	{
		string _entityName = "";
		foreach (Transform child in entityContainerTransform)
		{
			if (!thisScene._lookup_entityNames.Contains(child.name))
			{
				EntityController _thisEntity = child.gameObject.GetComponent<EntityController>();

				// The state is added first and then named and placed through the last index, which
				// keeps the name list and the state list aligned.
				thisScene._lookup_entities.Add(_thisEntity.entityState);

				_entityName = child.name;
				thisScene._lookup_entities[thisScene._lookup_entities.Count - 1]._lookup_entityName = _entityName;

				thisScene._lookup_entityNames.Add(_entityName);

				child.gameObject.name.Split('/');

				thisScene._lookup_entities[thisScene._lookup_entities.Count - 1]._lookup_entityLocX = child.transform.position.x;
				thisScene._lookup_entities[thisScene._lookup_entities.Count - 1]._lookup_entityLocY = child.transform.position.y;
			}

			// This runs for every child, known or not, so the pet link is renewed on each call.
			if (Tracker.ST.gameVariables.myVariables.petName == child.name)
			{
				Tracker.ST.playerController.petController = child.GetComponent<EntityController>();
			}
			// This one fixed name is linked to its hero profile; if no profile exists yet, the
			// component's own profile is added with its original name and a fixed renamed name.
			if (child.name == "dog_2-1/1")
			{
				if (Parser.GetHeroBase(database._heroBaseCollection, child.name) != null)
				{
					child.GetComponent<EntityStats>().heroBase = Tracker.ST.database._heroBaseCollection[Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, child.name)];
				}
				else
				{
					EntityStats _newStat = child.GetComponent<EntityStats>();
					Tracker.ST.database._heroBaseCollection.Add(_newStat.heroBase);
					_newStat.heroBase.originalName = "dog_2-1/1";
					_newStat.heroBase.renamedName = "Tassie";
					Tracker.ST.database._heroBaseCollection[Tracker.ST.database._heroBaseCollection.Count - 1].iconSize = _newStat.iconSize;
				}
			}
		}

		foreach (Transform child in heroContainerTransform)
		{
			if (!thisScene._lookup_heroNames.Contains(child.name))
			{
				EntityController _thisEntity = child.gameObject.GetComponent<EntityController>();

				thisScene._lookup_heroes.Add(_thisEntity.entityState);

				_entityName = child.name;
				thisScene._lookup_heroes[thisScene._lookup_heroes.Count - 1]._lookup_entityName = _entityName;

				thisScene._lookup_heroNames.Add(_entityName);
				thisScene._lookup_heroes[thisScene._lookup_heroes.Count - 1]._lookup_entityLocX = child.transform.position.x;
				thisScene._lookup_heroes[thisScene._lookup_heroes.Count - 1]._lookup_entityLocY = child.transform.position.y;

				thisScene._lookup_heroLocX.Add(Mathf.Round(child.transform.position.x));
				thisScene._lookup_heroLocY.Add(Mathf.Round(child.transform.position.y));
			}

			// An existing profile replaces the component's; the profile takes the entity state
			// only when it has none, so a state set earlier is kept.
			if (Parser.GetHeroBase(database._heroBaseCollection, child.name) != null)
			{
				EntityStats _newStat = child.GetComponent<EntityStats>();
				_newStat.heroBase = Tracker.ST.database._heroBaseCollection[Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, child.name)];

				if (Tracker.ST.database._heroBaseCollection[Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, child.name)].entityState == null)
				{
					Tracker.ST.database._heroBaseCollection[Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, child.name)].entityState = _newStat.entityController.entityState;
				}

			}
			else
			{
				// A hero without a profile adds its component's profile to the database, with the
				// icon size copied from the component.
				EntityStats _newStat = child.GetComponent<EntityStats>();
				Tracker.ST.database._heroBaseCollection.Add(_newStat.heroBase);
				Tracker.ST.database._heroBaseCollection[Tracker.ST.database._heroBaseCollection.Count - 1].iconSize = _newStat.iconSize;
			}
		}


		foreach (Transform child in townsfolkContainerTransform)
		{

			// The child with this name is skipped and never recorded.
			if (child.name == "PathHolder")
			{

			}
			else if (!thisScene._lookup_townsfolkNames.Contains(child.name))
			{
				EntityController _thisEntity = child.gameObject.GetComponent<EntityController>();

				// Wanderers are not added to the townsfolk lists; their positions are stored
				// through their wanderer controllers in GetLocationsOfEntities.
				if (!_thisEntity.isWanderer)
				{
					thisScene._lookup_townsfolk.Add(_thisEntity.entityState);

					_entityName = child.name;
					thisScene._lookup_townsfolk[thisScene._lookup_townsfolk.Count - 1]._lookup_entityName = _entityName;

					thisScene._lookup_townsfolkNames.Add(_entityName);

					child.gameObject.name.Split('/');

					thisScene._lookup_townsfolk[thisScene._lookup_townsfolk.Count - 1]._lookup_entityLocX = child.transform.position.x;
					thisScene._lookup_townsfolk[thisScene._lookup_townsfolk.Count - 1]._lookup_entityLocY = child.transform.position.y;
				}
			}
			else
			{
				// A known townsperson takes back its saved state and is placed at the saved X and
				// Y with z fixed at -1; pos is set to match so it does not begin from the old
				// spot.
				EntityController _thisEntity = child.gameObject.GetComponent<EntityController>();
				int _index = thisScene._lookup_townsfolkNames.IndexOf(child.name);
				_thisEntity.entityState = thisScene._lookup_townsfolk[_index];
				_thisEntity.transform.position = new Vector3(_thisEntity.entityState._lookup_entityLocX, _thisEntity.entityState._lookup_entityLocY, -1);
				_thisEntity.pos = _thisEntity.transform.position;

				if (Tracker.ST.gameVariables.myVariables.petName == child.name)
				{
					Tracker.ST.playerController.petController = _thisEntity;
				}
			}
		}
	}

	/// <summary>
	/// Meant to be called with a scene whose lists GetEntityInfo has already filled; children whose
	/// names are not listed are ignored.
	/// </summary>
	public void GetLocationsOfEntities(SceneBase thisScene)
	{
		foreach (Transform child in entityContainerTransform)
		{
			if (thisScene._lookup_entityNames.Contains(child.name))
			{
				int _index = thisScene._lookup_entityNames.IndexOf(child.name);

				child.gameObject.name.Split('/');

				float _offset = 0;

				// A positive forcedBrute lowers the stored Y by half its value; for example, 4
				// lowers it by 2.
				if (thisScene._lookup_entities[_index].forcedBrute > 0)
				{
					_offset = thisScene._lookup_entities[_index].forcedBrute / 2;
				}




				thisScene._lookup_entities[_index]._lookup_entityLocX = child.transform.position.x;
				thisScene._lookup_entities[_index]._lookup_entityLocY = child.transform.position.y - _offset;

				// Time is stored net of accelerated time; for example, a global time of 500 with
				// 20 accelerated records 480.
				thisScene._lookup_entities[_index].globalTimeRecorded = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;


				// Unless the entity was removed after combat, its slot is swapped for the live
				// state with the same name from the scene controller; if several match, the last
				// one wins.
				if (!thisScene._lookup_entities[_index].removedAfterCombat)
				{
					for (int i = 0; i < SceneController.sceneController.allEntities.Count; ++i)
					{
						if (SceneController.sceneController.allEntities[i].entityState._lookup_entityName == thisScene._lookup_entities[_index]._lookup_entityName)
						{
							thisScene._lookup_entities[_index] = SceneController.sceneController.allEntities[i].entityState;
						}
					}
				}
			}
		}



		foreach (Transform child in heroContainerTransform)
		{
			// Hero objects may carry a "/" suffix; the full name is matched against stored names
			// first, then the part before the suffix, which also names the hero's profile.
			string[] _split = child.gameObject.name.Split('/');
			string _key = thisScene._lookup_heroNames.Contains(child.gameObject.name) ? child.gameObject.name : _split[0];

			if (thisScene._lookup_heroNames.Contains(_key))
			{
				int _index = thisScene._lookup_heroNames.IndexOf(_key);
				if (thisScene._lookup_heroes != null)
				{
					// Extra names are trimmed from the end until the name list is no longer than
					// the state list; the index was found before trimming, so the check below
					// keeps it in range.
					if (thisScene._lookup_heroNames.Count > thisScene._lookup_heroes.Count)
					{
						while (thisScene._lookup_heroNames.Count > thisScene._lookup_heroes.Count)
						{
							thisScene._lookup_heroNames.RemoveAt(thisScene._lookup_heroNames.Count - 1);
						}
					}

					if (_index < thisScene._lookup_heroes.Count)
					{
						// Hero positions are rounded to whole units, unlike the other entities.
						thisScene._lookup_heroes[_index]._lookup_entityLocX = Mathf.Round(child.transform.position.x);
						thisScene._lookup_heroes[_index]._lookup_entityLocY = Mathf.Round(child.transform.position.y);
						thisScene._lookup_heroes[_index].globalTimeRecorded = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;

						// Facing is saved on the profile found by the name before the suffix.
						Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, _split[0]).flipX = child.GetComponent<SpriteRenderer>().flipX;
					}
				}
				else
				{
					thisScene._lookup_heroes = new List<EntityState>();
				}

				// The database slot is then replaced by the object's current profile.
				database._heroBaseCollection[Parser.GetHeroNum(database._heroBaseCollection, _split[0])] = child.GetComponent<EntityStats>().heroBase;
			}
		}

		for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; ++i)
		{
			if (SceneController.sceneController.allTownsfolk[i] != null)
			{
				// Null entries in the townsfolk list are skipped, and a wanderer's position goes
				// to each wanderer controller in the scene that is the same object as its own.
				if (SceneController.sceneController.allTownsfolk[i].isWanderer)
				{

					for (int j = 0; j < SceneController.sceneController.thisScene._wandererControllers.Count; ++j)
					{
						if (SceneController.sceneController.thisScene._wandererControllers[j] == SceneController.sceneController.allTownsfolk[i].wandererController)
						{
							SceneController.sceneController.thisScene._wandererControllers[j].locX = SceneController.sceneController.allTownsfolk[i].transform.position.x;

							SceneController.sceneController.thisScene._wandererControllers[j].locY = SceneController.sceneController.allTownsfolk[i].transform.position.y;
						}
					}
				}
				else if (thisScene._lookup_townsfolkNames.Contains(SceneController.sceneController.allTownsfolk[i].name))
				{

					{
						int _index = thisScene._lookup_townsfolkNames.IndexOf(SceneController.sceneController.allTownsfolk[i].name);

						// The position is written first, then the slot is replaced by the live
						// state, and the time stamp goes on that live state.
						thisScene._lookup_townsfolk[_index]._lookup_entityLocX = SceneController.sceneController.allTownsfolk[i].transform.position.x;
						thisScene._lookup_townsfolk[_index]._lookup_entityLocY = SceneController.sceneController.allTownsfolk[i].transform.position.y;

						thisScene._lookup_townsfolk[_index] = SceneController.sceneController.allTownsfolk[i].entityState;

						thisScene._lookup_townsfolk[_index].globalTimeRecorded = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
					}
				}
			}
		}

		// A name is recorded only when the source has a clip and the controller's clip field is
		// set; otherwise the name saved earlier stays.
		if (SceneController.sceneController.musicController.dayMusicSource.clip != null)
		{
			if (SceneController.sceneController.musicController.dayMusicClip != null)
			{
				SceneController.sceneController.thisScene.dayClipName = SceneController.sceneController.musicController.dayMusicClip.name;
			}
		}
		if (SceneController.sceneController.musicController.nightMusicSource.clip != null)
		{
			if (SceneController.sceneController.musicController.nightMusicClip != null)
			{
				SceneController.sceneController.thisScene.nightClipName = SceneController.sceneController.musicController.nightMusicClip.name;
			}
		}

		// Cleared and rebuilt so that only triggers active at this moment are listed; inactive
		// ones drop out.
		thisScene._lookup_triggerNames.Clear();

		foreach (Transform child in triggerContainerTransform)
		{
			if (child.gameObject.activeSelf)
			{
				thisScene._lookup_triggerNames.Add(child.gameObject.name);
			}
		}
	}
}
