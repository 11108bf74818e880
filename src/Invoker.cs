using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode.Examples.DialogueGraph;
using UnityEngine.UI;
using UnityEngine.Playables;
public class Invoker : MonoBehaviour
    {
        //Object Information
        public string functionToInvoke;            //The target function to activate
        public bool activated = true;              //Whether or not the invoker has been activated, used to pause scrolling until the function is finished
        public string otherName;                   //A string that can often denote an entity's name
        public string substituteName;              //Same as othername, can be used when othername is already otherwise used
        public string entityName;                  //Can be used to target an entity as well
        public GameObject entity;                  //The target entity to use, can be set in the editor or found with the GetEntity function
        public List<GameObject> entities;          //Some invokers affect multiple entities - better to use entity list than entity
        //Lists of Objects: Using these indexes can be used to organize data for how a target entity might move around the game
        public List<string> listOfThings;          //General use list, can be used by any function
        public List<int> listOfInts;               //General use list, can be used by any function
        public List<float> listOfFloats;           //General use list, can be used by any function
        public List<bool> listOfBools;             //General use list, can be used by any function
        public List<Vector2> moveLocation;         //List of target locations to move targets
        //Generic Variables
        public float distanceToMoveH;              //Used by some StringMover objects to define horizontal movement, Deprecated
        public float distanceToMoveV;              //Used by some StringMover objects to define vertical movement, Deprecated
        public float originalSpeed;                //Saves the original speed for certain objects, can be used to restore a speed
        public float animationSpeed;               //Originally used to dictate walk speed on certain entities, can be used for any speed
        public string boolName;                    //Used by some functions to toggle animation bools
        public string boolName2;                   //Used by some functions to toggle move bools
        [TextAreaAttribute(5, 25)]                 //Increases size of message display boxes in the inspector to accomadate larger messages
        public string inputText;                   //Can be used for messages to players
        public float speed;                        //Can be used for changing the speed of objects or similar
        public float amount;                       //Can be used for increasing amounts of objects or similar
        public int indexNum;                       //Generic Variable, can be used to index lists
        public int indexNum2;                      //Generic Variable, can be used to index lists
        public bool genericBool;                   //Generic Variable, can be used to toggle various things
        public bool genericBool2;                  //Generic Variable, can be used to toggle various things
        public bool genericBool3;                  //Generic Variable, can be used to toggle various things
        public float invokeDelay;                  //Time to wait until activating target - causes coroutine to wait
        public List<DialogueGraph> dialogue;       //Designed for dialogue flow, can be controlled manually but typically activated manually at certain scroll array positions.
        public int activationCount;                //Used by many function so entity functions have the correct index
        public PlayableDirector director;          //Sets up a playable director to activate cutscenes (requires timelines)
        public Color invokeColor;                  //Generic Variable, can be used to activate effects in invokers that activate certain pop ups

        /// <summary>
        /// Runs every time the object is enabled, so re-enabling the invoker fires its function
        /// again. With a delay, activated stays false until the invoked method sets it back to
        /// true.
        /// </summary>
        public void OnEnable()                     //Activates when enabled - the default way these are activated, can be manually activated
        {
            // Name lookup happens before dispatch, so every invoked method can rely on entity when
            // entityName names an active scene object.
            if (entity == null && entityName != "")//Occasionally entities set weird so this finds the entity by name
            {
                entity = GameObject.Find(entityName);
            }

            if (functionToInvoke == null || functionToInvoke == "")                     //Invoker can be called without a target if you want it to send a signal for code
            {
                print("Sent a NULL invoke with " + invokeDelay.ToString() + " delay");	//showing where it came from
                return;
            }

            // Invoke and SendMessage both find the method by its string name, so functionToInvoke
            // must exactly match a method name here. Only methods without parameters can be
            // reached by Invoke.
            if (invokeDelay > 0)                                                        //Sets activated to false so scrolls dont proceed while an invoker is working off a waitfor for this delay.
            {
                activated = false;                                  
                print("Used INVOKER as an Invoke " + functionToInvoke);	
                Invoke(functionToInvoke, invokeDelay);
            }
            else                                                                        //Invoker proceeds as SendMessage (which is Invoke with 0 delay).
            {
                print("Used INVOKER as an SEND MESSAGE: " + functionToInvoke);
                // SendMessage reaches every MonoBehaviour on this GameObject that has a method of
                // this name, not just this component.
                SendMessage(functionToInvoke);
            }
        }

        public void AddObelisk()                                                         //Records a found obelisk
        {
            if (!Tracker.ST.gameVariables.myVariables.statTracker.obelisksFound.Contains(otherName))
            {
                Tracker.ST.gameVariables.myVariables.statTracker.obelisksFound.Add(otherName);
            }
        }

        //All Parser Functions can have an A and B variant, A takes invoker activation count as an index, B takes a specific index
        //Character Movement
        public void ToggleMoves()                                       //Used to toggle allowing an entity to move or not
        {
            print("Toggle Moves");
            GetEntity(activationCount).GetComponent<EntityController>().moves = genericBool;
            activated = true;
        }
        public void MoveEntityLocation()                                //Sends an entity to a location based on a vector2 in the moveLocation list
        {
            if (entityName == "Player")                                 //Specifically moves the player
            {
                PlayerController playerController = entity.GetComponent<PlayerController>();

                originalSpeed = playerController.moveSpeed;
                // Player moves read speed from listOfFloats and the target from moveLocation at
                // the same activationCount, so both lists need an entry for each step.
                playerController.moveSpeed = listOfFloats[activationCount];
                // Animation speed scales against a base of 3.5. Example: a moveSpeed of 7 plays
                // the animation at 2x.
                playerController.anim.speed = playerController.moveSpeed / 3.5f;
                playerController.TimelineMove(moveLocation[activationCount]);
                activationCount++;          //Increments to next location to be controlled by invoker
            }
            else
            {
                if(entity == null)
                {
                    // Falls back to the first name in listOfThings only when no entity is set.
                    // Later calls reuse that entity.
                    entity = GetEntity(0);     //Only uses the first listOfThings item to find an entity
                }
                EntityController entityController = entity.GetComponent<EntityController>();
                originalSpeed = entityController.animalMoveSpeed;
                entityController.animalMoveSpeed = animationSpeed;
                entityController.anim.speed = entityController.animalMoveSpeed / 3.5f;
                entityController.TimelineMove(moveLocation[activationCount]);
                activationCount++;
            }
            activated = true;
        }

        public void ResetValues()               //Used to reset the speed of player, camera, and other values. 
        {
            if (entityName == "Player")         //These can also be used for timeline movements
            {
                PlayerController playerController = entity.GetComponent<PlayerController>();

                playerController.moveSpeed = 3.5f;
                playerController.anim.speed = playerController.moveSpeed / 3.5f;
                Tracker.ST.cameraController.followTarget = entity;
                Tracker.ST.cameraController.cameraMoveSpeed = 10f;
            }
            else if(substituteName == "Player")                                             //Occasionally players do not get parsed in time
            {
                Tracker.ST.playerController.moveSpeed = 3.5f;
                Tracker.ST.playerController.anim.speed = Tracker.ST.playerController.moveSpeed / 3.5f;
                Tracker.ST.cameraController.followTarget = Tracker.ST.player;
                Tracker.ST.cameraController.cameraMoveSpeed = 10f;
            }
            activated = true;
        }
        //Dialogue and Alerts
        public void OpenDialogue()
        {
            // Returns during combat without setting activated, so anything waiting on this invoker
            // keeps waiting.
            if (SceneController.sceneController.inCombat)
            {
                return;
            }
            SceneController.sceneController.disableMonsterHits = true;
            print("I tried to open Dialogue");
            director = transform.parent.gameObject.GetComponent<PlayableDirector>();
            
            // This null check comes after the director lookup, so transform.parent must exist even
            // when there is no dialogue.
            if (dialogue == null)
            {
                //If there is no dialogue, it just does nothing
                return;
            }
            print("Activation Count: " + (activationCount + 1));
            print("Dialogue Count: " + dialogue.Count);
            // activationCount is used as the dialogue index. Example: with 2 graphs, counts 0 and
            // 1 open them, and count 2 returns here without setting activated.
            if (activationCount + 1 > dialogue.Count)
            {
                return;
            }
            Tracker.ST.uiController.scrollController.OpenScroll(dialogue[activationCount], director);
            // When genericBool is true the count is not advanced, so the same graph reopens each
            // time.
            if (!genericBool)
            {
                activationCount++;
            }
            activated = true;
        }

        public void OpenAlert()                         //Opens an Alert with an entity style invoker
        {
            print("Opening Alert from Invoker");
            Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(entityName + otherName, amount, genericBool ,substituteName, genericBool2, false, false, null, true);
            activated = true;
        }
        //Screen Fade
        public void FadeToOrFromColor()                                 //Used to control the main screenFade object
        {
            // Layout: listOfThings[0..3] are the colour channels, [4] is moveGoal, [5] is
            // fadeSpeed, [6] is the starting alpha, and [7] picks the fade object. So the list
            // needs at least 8 entries.
            print("Fading: " + listOfThings[7]);
            ScreenFade screenFade;

            // "null" here is a literal keyword typed into the list, not a missing value. Any name
            // other than "null" or "act" is looked up with GetEntity(7).
            if (listOfThings[7] == "null")                              //Uses the main screen fade object
            { 
                screenFade = Tracker.ST.screenFade;
            }
            else if (listOfThings[7] == "act")                          //Uses an act for the ScreenFade
            {
                screenFade = Tracker.ST.acts[indexNum].GetComponent<ScreenFade>();
            }
            else                                                        //Uses an object that has a ScreenFade attached to it in scene
            {
                print(listOfThings[7]);
                screenFade = GetEntity(7).GetComponent<ScreenFade>();
            }
            // The Color constructor takes floats from 0 to 1. Values come from int.Parse, so only
            // whole numbers are accepted. Example: "1","0","0","1" gives opaque red.
            screenFade.fadeColor = new Color(int.Parse(listOfThings[0]), int.Parse(listOfThings[1]),
                int.Parse(listOfThings[2]), int.Parse(listOfThings[3]));
            if (screenFade.myImageRenderer)
            {
                screenFade.myImageRenderer.color = screenFade.fadeColor;
            }
            if (screenFade.mySpriteRenderer)
            {
                screenFade.mySpriteRenderer.color = screenFade.fadeColor;
            }
            screenFade.moveGoal = GF.FixParse(listOfThings[4]);
            screenFade.fadeSpeed = GF.FixParse(listOfThings[5]);
            screenFade.currentAlpha = GF.FixParse(listOfThings[6]);
            // Does not set activated.
            screenFade.gameObject.SetActive(true);
        }
        //Fade Functions
        public void AddFade()                                   //Adds a fade component to the targeted entity as a list of entities.
        {
            // Each listed entity gets a new FadeToNothing that destroys its object when the fade
            // ends. Calling this twice adds a second component to each.
            foreach(GameObject thisEntity in entities)
            {
                FadeToNothing fade = thisEntity.AddComponent<FadeToNothing>();
                fade.fadeSpeed = 0.15f;
                fade.destroyOnFade = true;
            }
            // The single-entity fallback is used only when the list is empty.
            if(entities.Count == 0)
            { //Adds it to a single entity if the lists of entities is empty.
                FadeToNothing fade = GetEntity(activationCount).AddComponent<FadeToNothing>();
                fade.fadeSpeed = 0.15f;
                fade.destroyOnFade = true;
            }
            activated = true;
        }
        
        public void ActivateFade()                              //Activates a fade component
        {
            entity = GetEntity(0);
            entity.GetComponent<FadeToNothing>().enabled = true;
        }

        public void SetFadeDirection()                          //Sets the direction of a fade component
        {
            entity = GetEntity(0);
            entity.GetComponent<FadeToNothing>().reverseFade = genericBool;
        }

        public void SetFadeMinMax()                             //Sets fade min and max if applied to a fade object.
        {
            entity = GetEntity(0);
            FadeToNothing fade = entity.GetComponent<FadeToNothing>();
            fade.minimumFade = GF.FixParse(listOfThings[1]);
            fade.maximumFade = GF.FixParse(listOfThings[2]);
        }

        public void SetSpriteAlphaToZero()                      //Turns the targeted entity fully invis
        {
            entity = GetEntity(0);
            entity.GetComponent<SpriteRenderer>().color = new Color(1f,1f,1f,0f);
        }
        public void ProgressDialogue()                          //Used to progress dialogue using a scrolls auto scroll
        {
            Tracker.ST.uiController.dialogueScroll.GetComponent<ScrollController>().ClickCycle();
            activated = true;
        }
        public void RetargetCamera()                            //Retargets the camera to a target entity
        {
            if(entity == null)
            {
                entity = GetEntity(activationCount);
            }
            Tracker.ST.cameraController.followTarget = entity;
            // A speed of 0 means the camera speed is taken from amount.
            Tracker.ST.cameraController.cameraMoveSpeed = speed;
            if(speed == 0)
            {
                Tracker.ST.cameraController.cameraMoveSpeed = amount;
            }
            activated = true;
        }
        public void ReturnCameraToPlayer()                      //Retargets the camera back to the player
        {
            Tracker.ST.cameraController.followTarget = Tracker.ST.player;
            Tracker.ST.cameraController.cameraMoveSpeed = amount;
            activated = true;
        }
        public void CycleAnimBools()                            //Cycles through animation bools for entities that only control one at a time
        {
            Animator animator = entity.GetComponent<Animator>();
            animator.SetBool("Idling", false);
            animator.SetBool("Working", false);
            animator.SetBool("Sleeping", false);
            animator.SetBool("Sitting", false);
            animator.SetBool("Falling", false);
            animator.SetBool("Taunt", false);
            print(entity.name);
            print(listOfThings[activationCount]);
            print(activationCount);
            // "Blank" clears every listed bool without setting a new one. The count still
            // advances.
            if (listOfThings[activationCount] != "Blank")   //Used to clear a cycling animation
            {
                animator.SetBool(listOfThings[activationCount], true);
            }
            activationCount++;          //Increments to control next in line.
            activated = true;
        }
        public void ToggleAnimBool()    //Allows control for a single bool
        {
            if (substituteName != "")
            {
                entity = GetEntity(0);
            }
            // When substituteName is empty, this relies on entity being set already or on "Player"
            // being in slot 0.
            if (entity == null && listOfThings[0] == "Player")
            {
                entity = Tracker.ST.player;
            }
            // substituteName doubles as the bool name when boolName is empty. After the first
            // call, boolName keeps that value.
            if (boolName == "")
            {
                boolName = substituteName;
            }
            bool myBool = entity.GetComponent<Animator>().GetBool(boolName);

            entity.GetComponent<Animator>().SetBool(boolName, !myBool);
            activated = true;
        }

        public void ToggleAnimBool2()   //Allows control for all bools in the animator of the targeted entity
        {
            entity = GetEntity(0);
            Animator animator = entity.GetComponent<Animator>();
            // Entries from index 1 on are bool names. Entry 1 gets genericBool, entry 2
            // genericBool2, and entries 3 and after genericBool3. genericBool is overwritten, so
            // the field holds the last value used after the call.
            for(int i = 1; i < listOfThings.Count; i++)
            {
                if(i==2)
                {
                    genericBool = genericBool2;
                }
                if (i == 3)
                {
                    genericBool = genericBool3;
                }
                animator.SetBool(listOfThings[i], genericBool);
            }
            animator.speed = amount;
            activated = true;
        }
        public void TransitionAnimBool()    //This is deprecated, transitions animators with two bools - DEEP CODE
        {
            bool bool1 = entity.GetComponent<Animator>().GetBool(boolName);
            bool bool2 = entity.GetComponent<Animator>().GetBool(boolName2);
            entity.GetComponent<Animator>().SetBool(boolName, !bool1);
            entity.GetComponent<Animator>().SetBool(boolName2, !bool2);
            activated = true;
        }
        public void SetBool()               //Finds a bool value in myVariables and sets it.
        {
            // Reflection by field name: a misspelt otherName leaves GetField null and the call
            // throws. The field must be a bool.
            var gameVariable = Tracker.ST.gameVariables.myVariables.GetType().GetField(otherName);
            gameVariable.SetValue(Tracker.ST.gameVariables.myVariables, genericBool);
            activated = true;
        }

        public void SetFinalCodexKey()          //Done so if an invoker causes a crash prior to setting the key, you can know when someone opened the correct chest
        {
            Tracker.ST.gameVariables.myVariables.keyStones[8] = true;
        }
        public void TeleportEntity()            //Teleports an entity to a vector2 location defined by a list of strings
        {
            print("Teleporting");
            if(entityName == "Player")          //Separates players as they do not have an animal entity controller.
            {
                PlayerController playerController = entity.GetComponent<PlayerController>();

                // z is fixed at -1 for placed characters.
                playerController.pos = new Vector3(moveLocation[activationCount][0], moveLocation[activationCount][1], -1);            //The vec2 value is split into a vec3 for setting position.
                entity.transform.position = playerController.pos;
                activationCount++;
            }
            else
            {
                // Non-player teleports read "x/y" from listOfThings[1] as whole numbers, and the
                // entity to move from listOfThings[activationCount].
                string[] myArray = listOfThings[1].Split('/');
                
                EntityController entityController = GetEntity(activationCount).GetComponent<EntityController>();
                entityController.pos = new Vector3(int.Parse(myArray[0]), int.Parse(myArray[1]) , -1);
                entityController.transform.position = entityController.pos;
                entityController.mySpriteRenderer.enabled = true;
                
                // Prints the entity field, which GetEntity has just set.
                print("Teleporting: " + entity.name);
            }
            activated = true;
        }
        public void TeleportEntityAndSetLayer()               
        {
            print("Teleporting");

            string[] myArray = listOfThings[1].Split('/');
            EntityController entityController = GetEntity(activationCount).GetComponent<EntityController>();
            entityController.pos = new Vector3(int.Parse(myArray[0]), int.Parse(myArray[1]), -1);
            entityController.transform.position = entityController.pos;
            entityController.mySpriteRenderer.sortingOrder = (int)amount;
            entityController.mySpriteRenderer.enabled = true;

            print("Teleporting: " + entity.name);

            // Calling Awake and LateUpdate by hand rebuilds the rim light and shadow immediately
            // at the new position instead of waiting for the next frame.
            entityController.entityShadows.fakeRimLighting.Awake();
            entityController.entityShadows.fakeRimLighting.instant = true;
            entityController.entityShadows.fakeRimLighting.makeShadow = true;
            entityController.entityShadows.fakeRimLighting.LateUpdate();
            activated = true;
        }
        public void CompellMovement()                               //Players cannot immediately stop walking unless they reach a destination
        {
            if (entityName == "Player")
            {
                PlayerController playerController = entity.GetComponent<PlayerController>();
                playerController.anim.SetFloat("MoveX", 0);
                playerController.anim.SetFloat("MoveY", 0);

                originalSpeed = playerController.moveSpeed;
                playerController.moveSpeed = animationSpeed;
                playerController.anim.speed = playerController.moveSpeed / 3.5f;
                // Sets only the target position. The controller is expected to walk there, and the
                // player is not teleported.
                playerController.pos = new Vector3(moveLocation[activationCount][0], moveLocation[activationCount][1], -1);
                activationCount++;
            }
            activated = true;
        }
        public void FlipEntity()                                    //Flips an entity across the X Axis
        {
            entity.transform.localScale = new Vector3(entity.transform.localScale.x * -1, entity.transform.localScale.y, entity.transform.localScale.z);
            activated = true;
        }
        public void FlipPlayer()
        {
            Tracker.ST.player.transform.localScale = new Vector3(Tracker.ST.player.transform.localScale.x * -1, Tracker.ST.player.transform.localScale.y, Tracker.ST.player.transform.localScale.z);
            activated = true;
        }
        public void MakeUnderground()                               //Sets the scene type and darkens the sun
        {
            Tracker.ST.dayNightController.SetSceneType(listOfThings[activationCount]);
            StartCoroutine(Tracker.ST.dayNightController.TransitionSunColor(new Color(0f, 0f,0f ,1),speed));
        }
        public void FadeFog()                                       //Fades in or out fog
        {
            StartCoroutine(FadeFog(new Color(1f,1f,1f,amount),speed));
        }

        /// <summary>
        /// Lerps from the fog colour read at the start toward toColor over progressTime seconds of
        /// scaled time. With progressTime 0, 0/0 is NaN and the loop body never runs, so the colour
        /// is not changed.
        /// </summary>
        public IEnumerator FadeFog(Color toColor, float progressTime)      //Function telling the coroutine how to fade fog
        {
            UIController uiController = Tracker.ST.uiController;
            Color currentColor = Tracker.ST.uiController.fogMaskRenderer.color;

            float currentTime = 0;
            while (currentTime/progressTime < 1)
            {
                
                uiController.fogMaskRenderer.color = Color.Lerp(currentColor, toColor, currentTime / progressTime);
                currentTime += Time.deltaTime;
                // Each step waits at least 0.01s but adds only Time.deltaTime, so the fade tracks
                // frame time rather than the number of waits.
                yield return new WaitForSeconds(.01f);
            }
            activated = true;
            yield return null;
        }

        public void SetCharToWaiting()                  //Causes a character to wait that cannot wait otherwise
        {
            Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, listOfThings[0]).waiting = true;
        }
        public void ActivateObject()                    //Activates, or disables, a gameobject you do not know the name of
        {
            if(entity == null)
            {
                entity = GetEntity(0);
            }
            entity.gameObject.SetActive(!entity.gameObject.activeSelf);
            activated = true;
        }
        public void ShiftTimeOfDay()                    //Shifts the time of day without progressing time
        {
            StartCoroutine(Tracker.ST.dayNightController.RapidTimeShift(amount, speed));
        }

        public void ShiftCameraType()
        {
            var ui = Tracker.ST.cameraController;                           //These all function pretty straightforward
            ui.lerpMove = !ui.lerpMove;
            Tracker.ST.cameraController.cameraMoveSpeed = speed;
            activated = true;
        }
        public void ChangeCameraLerp()
        {
            Tracker.ST.cameraController.lerpMove = genericBool;
        }
        public void ChangeShadowcastAttachment()
        {
            // The found parent is appended to entities and then read at activationCount. This only
            // lines up when entities starts empty and this runs once per count.
            entities.Add(GameObject.Find(listOfThings[activationCount]));               //Entities and entity name stores the name of the object to attach, and tells the object which one to attach to
            entity = GameObject.Find(entityName);
            entity.transform.SetParent(entities[activationCount].transform);            //Used to move shadow sources
            print("Shifted shadowcaster to: " + entities[activationCount].name);
            activationCount++;                                                          //Moves to next 
            activated = true;
        }
        public void SetPlayerActive()
        {
            Tracker.ST.playerController.mySpriteRenderer.enabled = genericBool;                      //Used to enable or disable a player in a scene
            Tracker.ST.player.transform.GetChild(1).gameObject.SetActive(genericBool);
            Tracker.ST.player.transform.GetChild(2).gameObject.SetActive(genericBool);
            // Child indices 1, 2 and 9 are fixed positions in the player's hierarchy.
            Tracker.ST.player.transform.GetChild(9).gameObject.SetActive(genericBool);   //Hard index on shadow object when it is created
        }

        public void ToggleTorch()                //Lights the torch
        {
            // Clicking is briefly allowed so the torch toggle goes through, then disabled again.
            // The end state always has all clicking disabled.
            Tracker.ST.toggleLight.avoidConditions = true;      //Used by some lights requiring a true for conditions
            SceneController.sceneController.disableAllClicking = false;
            Tracker.ST.toggleLight.ToggleTorch(true);           
            SceneController.sceneController.disableAllClicking = true;
            Tracker.ST.toggleLight.avoidConditions = false;
            activated = true;
        }
        public void DisableAllClicking()                                    //Stops players from interacting with the time
        {
            // A hidden player is revealed before clicking is locked.
            if(Tracker.ST.playerController.myEntityController.entityState.hidden)
                Tracker.ST.playerController.StealthBypass(false);           //If stealth is set to true, this will un-stealth the characters (intended to work until scene progression)
            SceneController.sceneController.disableAllClicking = true;                       
            activated = true;
        }
        public void DisableCharClicking()                                   //Stops players from interacting with characters in the time
        {
            SceneController.sceneController.disableCharClicking = true;
            activated = true;
        }
        public void ButtonPopIntoPlace()                                    //Springs a disc button into place
        {
            Sprite newLoreSprite = Tracker.ST.uiController.subSpritesLore[0];           //Rotate through subsprites

            if (genericBool3)                                                           //Applies to newly formed upper left buttons
            {
                entity = Tracker.ST.uiController.upperLeftButtons[indexNum];
                newLoreSprite = Tracker.ST.uiController.subSpritesLore[indexNum2];
            }
            else if (genericBool2)                                                      //Applies to buttons on the right side of the screen
            {
                entity = Tracker.ST.uiController.buttonLineUp[indexNum];
                newLoreSprite = Tracker.ST.uiController.subSpritesAction[indexNum2];
            }
            Tracker.ST.uiController.ButtonPopIntoPlace(entity, substituteName, genericBool, newLoreSprite);
        }
        public void AddNewMemberToParty()                                           //Attempts to add a new member to the party
        {
            // A party is full at exactly 6. Only equality is tested.
            if(Tracker.ST.partyController.partyMembers.Count == 6)                  //Prevents overrecruitment
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Party is Full", Tracker.ST.player.transform, Vector3.zero, 1, 1f, Color.red, Color.black, true, false, 0, false, PopTextLocs.OABOVE));
                return;
            }
            //Fetches necessary details from database
            var ui = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, otherName);
            // A renamed hero forces genericBool2 off before the member is added.
            if (ui.originalName != ui.renamedName)
            {
                genericBool2 = false;
            }
            print("1");
            Tracker.ST.partyController.AddNewMemberToParty(otherName, genericBool,substituteName, genericBool2);    
            
            print("2");
            Tracker.ST.partyController.AssignTrueNames();                           //Assigns the true name of the hero referenced
            print("3");

            print("4");
        }
        
        public void DestroyFogInArea()                      //Used in cutscenes to remove fog for party characters to walk into - OBSOLETE
        {
            Vector3Int myVec3;
            GameObject myChildFog = GetEntity(activationCount);

            // Child positions are rounded to tile cells, and a tile is cleared only when one
            // exists.
            for (int i = 0; i < myChildFog.transform.childCount; i++)
            {
                myVec3 = new Vector3Int(Mathf.RoundToInt(myChildFog.transform.GetChild(i).transform.position.x),
                    Mathf.RoundToInt(myChildFog.transform.GetChild(i).transform.position.y), 0);

                if(SceneController.sceneController.fogBlockerTilemap.GetTile(myVec3) != null)
                {
                    SceneController.sceneController.fogBlockerTilemap.SetTile(myVec3, null);
                    SceneController.sceneController.fogBlockerRemovedList.Add(myVec3);
                    // The cell is bumped after it has been used, so these additions do not affect
                    // any tile.
                    myVec3[0] += 1;
                    myVec3[1] += 1;
                }
            }
        }

        public void RenameHero()                                                //Renames a hero when picked up or learned from truth gem
        {
            Tracker.ST.database._heroBase[indexNum].renamedName = otherName;
            activated = true;
        }
        public void SetHeroNameFromParty()                                      //Sets a hero name based on index in partyMembers
        {
            entity = Tracker.ST.partyController.partyMembers[indexNum];
            print("Settng Hero Name From Collection" + entity.name);
            Tracker.ST.uiController.inputController.OpenInput
                ("Please enter a name:", true, entity, "character", indexNum, genericBool2);
            activated = true;
        }
                
        public void SetHeroNameFromCollection()                                 //Sets a hero name based on index in partyCollection
        {
            entity = Tracker.ST.partyController.partyCollection[indexNum] as GameObject;
            print("Settng Hero Name From Collection" + entity.name);
            Tracker.ST.uiController.inputController.OpenInput
                ("Please enter a name:", true, entity, "character", indexNum, genericBool2);
            activated = true;
        }

        private void SetHeroName()                                              //Deprecated function
        {
            // Converts the collection name into a hero number, then uses that number as an index
            // into partyMembers.
            int heroNum = Parser.GetHeroNum(Tracker.ST.database._heroBase, Tracker.ST.partyController.partyCollection[indexNum].name);
            entity = Tracker.ST.partyController.partyMembers[heroNum];
            Tracker.ST.uiController.inputController.OpenInput
                ("Please enter a name:", true, entity, "character", heroNum, genericBool2);
            activated = true;
        }
        //Scene Control
        public void SetScene()                                  //Sets the current scene in the scene controller
        {
            SceneController.sceneController.sceneName = otherName;
            activated = true;
        }
        public void SetSceneOverride()                          //Sets the scene that an entity takes for monster battles
        {
            entity = GetEntity(activationCount);
            entity.GetComponent<EntityController>().entityState.overrideLevel = listOfThings[1];
            activated = true; 
        }
        public void DisableObject()                             //Disables an object
        {
            entity = GetEntity(activationCount);
            entity.SetActive(false);
            activated = true;
        }
        //Scroll Control
        public void RestoreScroll()                             //Restores a scroll that is closed due to an open alert or input
        {
            Tracker.ST.uiController.DisableButtons();
            Tracker.ST.uiController.scrollController.tempCloseScroll = false;
            Tracker.ST.uiController.scrollController.unfurling = true;
            Tracker.ST.uiController.scrollController.delaySkip = false;
            Tracker.ST.uiController.scrollController.StopDelayRoutine();
            activated = true;
        }
        public void DisableRimLight()                           //Disables a fake rim lighting element to avoid lens flair
        {
            entity = GetEntity(activationCount);
            entity.GetComponent<EntityController>().entityShadows.fakeRimLighting.transform.parent.gameObject.SetActive(false);
            activated = true;
        }
        //Sun Mooning
        public void SetTargetMatch()                            //Sets targeting information for sun mooning
        {
            // "Character0" is a keyword that targets the first party member instead of a name
            // lookup.
            if(listOfThings[activationCount] == "Character0")   //Allows a second sun mooning effect with a character targt
            {
                entity = Tracker.ST.partyController.partyMembers[0];
            }
            else
            {
                entity = GetEntity(activationCount);
            }
            Tracker.ST.playerController.targetMatch = entity;
            Tracker.ST.playerController.moveSpeed = amount;
            Tracker.ST.torchImage.gameObject.SetActive(genericBool);    //Can be used to activate or disable the torch sprite as well
            activated = true;
        }
        public void SpreadParty()                                       //Activates the animation to spread the party out at the right of the screen
        {
            Tracker.ST.partyController.partySpread = genericBool3;
            // With no ints listed, indexNum is used and the upper-left buttons are hidden.
            // Otherwise listOfInts[0] is used and the buttons are left alone.
            if (listOfInts.Count == 0)                                  //Handles different input types
            {
                Tracker.ST.partyController.SpreadParty(indexNum, otherName, indexNum2, genericBool);
                for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)                      //Disables functionality for buttons in upper left
                {
                    Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
                }
            }
            else
            {
                Tracker.ST.partyController.SpreadParty(listOfInts[0],otherName, indexNum2, genericBool);
            }
            activated = true;
        }
        
        //Used to specify dialogue flow with a boolean, so confirm/deny dialogue can be written in one place
        public void CheckBoolForOptionPath()
        {
            // otherName must name a bool field on myVariables. The cast throws for any other field
            // type.
            var targetBool = Tracker.ST.gameVariables.myVariables.GetType().GetField(otherName).GetValue(Tracker.ST.gameVariables.myVariables);
            bool truthValue = (bool)targetBool == genericBool;


            Tracker.ST.uiController.scrollController.clickWaitTime = .1f;
            Tracker.ST.uiController.scrollController.displayText.text = "";
            Tracker.ST.uiController.scrollController.selectingOptions = false;

            // Counts down so that index i - 1 stays valid while children are destroyed.
            for (int i = Tracker.ST.uiController.scrollController.tempButtonHolder.childCount; i > 0; --i)           //Destroys buttons in case player is skipping with buttons up                     
            {
                Destroy(Tracker.ST.uiController.scrollController.tempButtonHolder.GetChild(i - 1).gameObject);
            }

            int myNum = 0;
            // MoveNext takes the branch number. 0 is taken when the stored bool differs from
            // genericBool, and 1 when it matches.
            if (truthValue)
            {
                myNum = 1;
            }

            Tracker.ST.uiController.scrollController.currentDialogue.current.MoveNext(myNum);                   //Tells the scroll that it should move to the next option

            Tracker.ST.uiController.scrollController.currentDialogueNum = 0;                    //Speeds through to the next dialogue                   
            Tracker.ST.uiController.scrollController.DisplayText();
        }
        //Same as above but checks quests instead of a bool
        public void CheckHasQuestForOptionPath()
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[42], 0.25f
                * Tracker.ST.settingsController.masterSoundVolume);
            print("Checking Ques");
            int myNum = 0;
            for (int i = 0; i < Tracker.ST.gameVariables.myQuests.Count; i++)
            {
                print("other: " + otherName);
                print("myquest: " + Tracker.ST.gameVariables.myQuests[i].questName);
                // Only presence is checked. myNum becomes 1 if any quest has this name, and
                // duplicate names change nothing.
                if (Tracker.ST.gameVariables.myQuests[i].questName == otherName)
                {
                    myNum = 1;
                }
            }
            if (myNum == 1)
            {
                print("Has Quest");
            }
            

            Tracker.ST.uiController.scrollController.clickWaitTime = 1;
            Tracker.ST.uiController.scrollController.displayText.text = "";
            for (int i = Tracker.ST.uiController.scrollController.tempButtonHolder.childCount; i > 0; --i)
            {
                Destroy(Tracker.ST.uiController.scrollController.tempButtonHolder.GetChild(i - 1).gameObject);
            }
            print(Tracker.ST.uiController.scrollController.currentDialogue.current.name);

            Tracker.ST.uiController.scrollController.selectingOptions = true;

            Tracker.ST.uiController.scrollController.currentDialogue.current.MoveNext(myNum);

            print(Tracker.ST.uiController.scrollController.currentDialogue.current.name);

            Tracker.ST.uiController.scrollController.currentDialogueNum = 0;
            Tracker.ST.uiController.scrollController.clickWaitTime = 0f;
            Tracker.ST.uiController.scrollController.ClickDelay();
        }
        public void ReformPartyInstantly()                              //Resets the party after spreading out the party backa
        {
            print("Withdrawling Party");
            Tracker.ST.partyController.partySpread = false;
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                EntityController myController = Tracker.ST.partyController.allCharacterControllers[i];
                myController.entityShadows.fakeRimLighting.Start();

                myController.enabled = true;
                myController.pos = Tracker.ST.partyController.partyMembers[0].transform.position;
                // A very large waitCounter keeps these controllers from starting their own waits
                // right away.
                myController.waitCounter = 500000;
                myController.animDelay = 1;
                myController.anim.SetFloat("MoveX", 1f);
                myController.anim.SetBool("Sitting", false);
                myController.anim.SetBool("Sleeping", false);
                myController.CheckFlip(Tracker.ST.playerController.transform.position.x, Tracker.ST.partyController.partyMembers[i].transform.position.x);
            }
            Tracker.ST.playerController.myShadowSpriteRenderer.flipX = Tracker.ST.playerController.mySpriteRenderer.flipX;

            Tracker.ST.playerController.myShadowSpriteRenderer.enabled = false;
            Tracker.ST.playerController.myEntityController.entityShadows.fakeRimLight.transform.GetChild(0).gameObject.SetActive(true); //FakeRimLighting
            // Party member 0 is disabled after the others are placed at its position.
            Tracker.ST.partyController.partyMembers[0].GetComponent<EntityController>().enabled = false;
            Tracker.ST.partyController.partyMembers[0].SetActive(false);

            Tracker.ST.playerController.myShadowSpriteRenderer.enabled = true;
            Tracker.ST.playerController.mySpriteMask.enabled = true;
            Tracker.ST.playerController.myFakeRimLighterRenedrer.enabled = true;
            Tracker.ST.playerController.mySpriteRenderer.enabled = true;

            Tracker.ST.uiController.ToggleButtonLineup();
            // The second pass re-enables each sprite but disables the controller and hides every
            // member, so the party ends hidden.
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                EntityController myController = Tracker.ST.partyController.allCharacterControllers[i];
                myController.mySpriteRenderer.enabled = true;
                myController.enabled = false;
                Tracker.ST.partyController.partyMembers[i].SetActive(false);
            }
            SceneController.sceneController.clickingDeactivated = false;            //Restores clicking
        }
        //Upper Left Button Control
        public void RestoreUpperLeftButtons()                                       //Restores the upper left buttons if they are deactivated from the confirm / deny boxes
        {
            for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
            {
                // Index 1 is the codex button, shown only when lore is enabled. All other buttons
                // are always restored.
                if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)         //This is the index for the codex
                {
                    Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
                }
                else if (i != 1)
                {
                    Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);        //Activates other buttons
                }
            }
            Tracker.ST.gameVariables.SetDropDownsInteractable(true);        //Activates characer drop downs
            Tracker.ST.uiController.scrollController.finished = true;
            activated = true;
        }
        //Combat functions
        public void CutsceneWithCombat()                                    //Sets whether a cutscene starts combat or not
        {
            SceneController.sceneController.cutsceneWithCombat = true;
            Tracker.ST.playerController.combatSafety = 0;
            activated = true;
        }
        public void RestoreClicking()                                       //Restores clicking on the time after cutscene is completed
        {
            SceneController.sceneController.disableAllClicking = false;
            Tracker.ST.gameVariables.SetDropDownsInteractable(true);
            activated = true;
        }
        public void DisableAnObject()                                       //Deactivates a gameobject you do not know the name of.
        {
            entity = GetEntity(activationCount);
            entity.SetActive(false);
            activated = true;
        }
        public void RemoveCharacter()                                       //Completely removes a targeted character
        {
            // Destroy is deferred to the end of the frame, so removing children while enumerating
            // the transform does not disturb the loop.
            foreach (Transform child in SceneController.sceneController.containerDataHandler.heroContainerTransform.gameObject.transform)
            {
                if (child.name == otherName)
                {
                    Destroy(child.gameObject);
                }
            }

            // The name index is found once and removed from four parallel lists. Those lists must
            // stay the same length and order. If the name is absent, IndexOf gives -1 and RemoveAt
            // throws.
            int myIndex = SceneController.sceneController.thisScene._lookup_heroNames.IndexOf(otherName);
            SceneController.sceneController.thisScene._lookup_heroNames.RemoveAt(myIndex);
            SceneController.sceneController.thisScene._lookup_heroes.RemoveAt(myIndex);
            SceneController.sceneController.thisScene._lookup_heroLocX.RemoveAt(myIndex);
            SceneController.sceneController.thisScene._lookup_heroLocY.RemoveAt(myIndex);
            activated = true;
        }
        //Scene Control
        public void TriggerToggle()
        {
            for (int i = 0; i < SceneController.sceneController.nearbyToggleController.Count; i++)          //Simulates a click on a trigger ie for a rope secaler
            {
                if (SceneController.sceneController.nearbyToggleController[i].name == listOfThings[activationCount])
                {
                    SceneController.sceneController.nearbyToggleController[i].codeInput = true;
                    SceneController.sceneController.nearbyToggleController[i].OnMouseDown();
                }
            }
            activated = true;
        }
        public void ToggleGameObject()                                      //Used to enable or disable a target gameObject
        {
            if (entity == null)
            {
                entity = GetEntity(activationCount);
            }
            entity.SetActive(!entity.activeSelf);
            activated = true;
        }
        public void ToggleGameObjectDisableSR()                             //Toggles spriterenderer and game object components
        {
            if (entity == null)
            {
                entity = GetEntity(activationCount);
            }
            entity.SetActive(!entity.activeSelf);
            entity.GetComponent<SpriteRenderer>().enabled = genericBool;

            activated = true;
        }
        public void DestroyGameObject()                                     //Destroys a gameobject before the scenecontroller shows you the object next time
        {
            if (entity == null)
            {
                entity = GetEntity(activationCount);
            }
            string myString = entity.name;
            Destroy(entity);
            activated = true;
            // 9999 is a flag value. Only with it is the scene record marked removed, and then
            // dropped from both lookup lists when its name contains "Spawned".
            if(amount == 9999)
            {
                int myIndex = -1;
                myIndex = SceneController.sceneController.thisScene._lookup_entityNames.IndexOf(myString);
                print("Entity Index: " + myIndex);
                if (myIndex != -1)
                {
                    SceneController.sceneController.thisScene._lookup_entities[myIndex].removedAfterCombat = true;
                    if (SceneController.sceneController.thisScene._lookup_entities[myIndex]._lookup_entityName.Contains("Spawned"))
                    {
                        SceneController.sceneController.thisScene._lookup_entityNames.RemoveAt(myIndex);
                        SceneController.sceneController.thisScene._lookup_entities.RemoveAt(myIndex);
                    }
                }

                Tracker.ST.database._enemyToRemove = null;
                for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
                {
                    // Removing at i without stepping back skips the element that moves into slot
                    // i. Also, a freshly Destroyed object only compares equal to null after this
                    // frame.
                    if (SceneController.sceneController.allEntities[i] == null)
                    {
                        SceneController.sceneController.allEntities.RemoveAt(i);    //Remove redundancy
                    }
                }
            }
            
        }
        public void DestroyHeldObject()                                             //Destroys held characters for NPCs that possess them 
        {
            print("Destroying Item: " + transform.parent.transform.parent.GetComponent<EntityController>().givenItemHolder.GetChild(0).gameObject);
            Destroy(transform.parent.transform.parent.GetComponent<EntityController>().givenItemHolder.GetChild(0).gameObject);
            activated = true;
        }
        //Other Special Functions
        public void AddInterestMarker()                                             //Legacy - This adds Keywords (emphases the "i" button by townsfolk
        {
            for (int i = 0; i < Tracker.ST.database._heroBaseCollection.Count; i++)
            {
                if (Tracker.ST.database._heroBaseCollection[i].originalName == otherName)
                {
                    Tracker.ST.database._heroBaseCollection[i].unmetKeywords.Add(listOfThings[0]);
                }
            }
            for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; i++)
            {
                if (SceneController.sceneController.allTownsfolk[i] != null)
                {
                    if (SceneController.sceneController.allTownsfolk[i].name == otherName)
                    {
                        SceneController.sceneController.allTownsfolk[i].GenerateInterest();
                    }
                }
            }
            activated = true;
        }
        public void AddWordToDictionary(string keyword)                             //Adds a word to a players dictionary - DEPRECATED but still works
        {
            //Falls back to otherName so it can accept inputs from other invokers and scripts
            if (keyword == null)
            {
                keyword = otherName;
            }
            print("Adding " + keyword + " to Dictionary");
            bool firstTimeLearning = false;
            // The achievement test and the sound run only the first time a word is learned.
            if (!Tracker.ST.database._knownTopicWords.Contains(keyword))
            {
                Tracker.ST.database._knownTopicWords.Add(keyword);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[5], 1f * Tracker.ST.settingsController.masterSoundVolume);

                firstTimeLearning = true;
                Tracker.ST.achievementController.TestAchivement("ACH_LEARN_ALL_TOPIC_WORDS");
            }
            
            for (int j = 0; j < Tracker.ST.database._heroBase.Count; j++)
            {
                for (int k = 0; k < Tracker.ST.database._heroBase[j].unmetKeywords.Count; k++)
                {
                    if (Tracker.ST.database._heroBase[j].unmetKeywords[k] == keyword)
                    {
                        // Removing at k without stepping back skips the next keyword. Hero index j
                        // is also used as an index into partyMembers, so the two lists must line
                        // up.
                        Tracker.ST.database._heroBase[j].unmetKeywords.RemoveAt(k);
                        Destroy(Tracker.ST.partyController.partyMembers[j].GetComponent<EntityController>().actionAlert);
                    }
                }
            }
            // The word check flags on entities and townsfolk are reset only for newly learned
            // words.
            if (firstTimeLearning)
            {
                for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
                {
                    if (SceneController.sceneController.allEntities[i] != null)
                    {
                        SceneController.sceneController.allEntities[i].wordsChecked = false;
                    }
                }
                for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; i++)
                {
                    if (SceneController.sceneController.allTownsfolk[i] != null)
                    {
                        SceneController.sceneController.allTownsfolk[i].wordsChecked = false;
                    }
                }
            }
            activated = true;
        }
        public void AddWordToDictionaryFromInvoker()
        {
            AddWordToDictionary(otherName);
            activated = true;
        }
        public void AddQuest()                                  //Used to add a quest to a players quest log
        {
            print("Adding Quest: " + listOfThings[activationCount]);
            // GetQuestNum is used directly as an index, so the name must exist in
            // defaultQuestHolder.
            int i = Parser.GetQuestNum(Tracker.ST.database.defaultQuestHolder.myQuests, listOfThings[activationCount]);
            Tracker.ST.uiController.AddQuest(Tracker.ST.database.defaultQuestHolder.myQuests[i], genericBool, genericBool2);     //Will open an alert depending on what the global settings are
            activationCount++;
            activated = true;
        }

        public void CompleteQuestPhase2()                       //Completes a Phase in the quest controller based on activation count and list of things, and opens an alert
        {
            print("Completing Quest Phase");
            int questNum = Parser.GetQuestNum(Tracker.ST.gameVariables.myQuests, listOfThings[activationCount]);
            print(questNum);
            QuestBase thisQuest = Tracker.ST.gameVariables.myQuests[questNum];
            activationCount++;

            print(thisQuest.questName);
            // activationCount was advanced above, so the quest name and the phase name sit in
            // consecutive listOfThings slots. Example: count 0 reads the quest from [0] and the
            // phase from [1], leaving the count at 1.
            QuestPhaseBase thisQuestPhase = thisQuest.phases[Parser.GetQuestPhaseNum(thisQuest.phases, listOfThings[activationCount])];
            print(thisQuestPhase.phaseName);
            thisQuestPhase.completed = true;
            Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert("A quest has been updated.", 0, false, thisQuest.questName, true,true,false,null,true);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[4], 0.3f 
                * Tracker.ST.settingsController.masterSoundVolume);
            if (thisQuestPhase.unlockNextOnCompletion)
            {
                print("Need to unlock next phase now");
                int myNum = Parser.GetQuestPhaseNum(thisQuest.phases, thisQuestPhase.phaseName);

                // Unlocking uses index + 1 from the phase's position, so the completed phase must
                // not be the last one in the list.
                thisQuest.phases[myNum + 1].known = true;
                thisQuest.phases[myNum + 1].hidden = false;
            }
            activated = true;
        }
        public void ResolveQuest()                              //Looks at quest phases and tests to see if all prerequisite phases have been completed to then complete the quest.
        {
            int questNum = Parser.GetQuestNum(Tracker.ST.gameVariables.myQuests, listOfThings[activationCount]);
            print(questNum);
            QuestBase thisQuest = Tracker.ST.gameVariables.myQuests[questNum];

            // The alert and sound play only when CheckQuestCompletion reports true.
            if (Parser.CheckQuestCompletion(thisQuest))
            {
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert("A quest has been updated.", 0, false, thisQuest.questName, true, true, false, null, true);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[4], 0.3f 
                    * Tracker.ST.settingsController.masterSoundVolume);
            }
            activated = true;
        }
        public void ActivateStone()                                                 //Activates a truth gem like when picking one up
        {
            StartCoroutine(ActivateStoneDelay(otherName));
        }
        public IEnumerator ActivateStoneDelay(string stoneName)                     //Used to add a small delay to shaking the screen and searching the stone for a match
        {
            activated = false;
            CameraShake.Shake(1.25f, 0.2f);
            AudioClip newClip = Tracker.ST.soundController.soundFXBank[Parser.GetSoundNum("Earthquake_1")];
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(newClip, 1 * Tracker.ST.settingsController.masterSoundVolume);
            yield return new WaitForSeconds(1.5f);

            SceneController.sceneController.ActivateStone(stoneName);
            activated = true;
        }
        //Combat functions
        public void ShakeCamera()                                               //Shakes the screen as the results of an attack
        {
            CameraShake.Shake(GF.FixParse(listOfThings[0]), GF.FixParse(listOfThings[1]));
            activated = true;
        }
        //Tooltips
        public IEnumerator ToolTipFlash()                                   //Used to flash the tooltip buttons
        {
            Image toolTipSprite = Tracker.ST.uiController.tooltipButton.GetComponent<Image>();
            Image toolTipSprite2 = Tracker.ST.uiController.combatTooltipButton.GetComponent<Image>();

            Sprite flashOn = Tracker.ST.uiController.tooltipButton.transform.GetChild(1).GetComponent<Image>().sprite;
            Sprite flashOff = Tracker.ST.uiController.tooltipButton.transform.GetChild(0).GetComponent<Image>().sprite;

            // Loops while the tooltip is active and toggles twice per second. activated becomes
            // true only once tooltips are turned off.
            while (Tracker.ST.uiController.toolTipActive)
            {
                toolTipSprite.sprite = flashOn;
                toolTipSprite2.sprite = flashOn;
                yield return new WaitForSeconds(.5f);
                toolTipSprite.sprite = flashOff;
                toolTipSprite2.sprite = flashOff;
                yield return new WaitForSeconds(.5f);
            }
            activated = true;
        }
        public void AddTooltip()                                            //Adds a tooltip to the list controlled by the tooltip button
        {
            Tracker.ST.uiController.ActivateTooltipButton();
            Tracker.ST.messageQueuer.tooltipAlerts.Add(inputText);
            // From the second queued tooltip on, the shown index moves past the furthest one
            // already seen.
            if (Tracker.ST.messageQueuer.tooltipAlerts.Count > 1)                       //Makes sure available tooltips start at the next one for pop ups with invokers
            {
                Tracker.ST.uiController.tooltipNum = Tracker.ST.gameVariables.myVariables.furthestSeenTooltipNum + 1;
            }
            activated = true;
        }
        public void PlayersFaceObject()                                     //Makeres all party members face target location.
        {
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                // Every party member faces the whole-number x in listOfThings[0].
                Tracker.ST.partyController.allCharacterControllers[i].CheckFlip(int.Parse(listOfThings[0]), Tracker.ST.partyController.allCharacterControllers[i].transform.position.x);
            }
            activated = true;
        }
        public void PlayerFaceObject()                                      //The player version
        {
            Tracker.ST.playerController.myEntityController.CheckFlip(int.Parse(listOfThings[0]), Tracker.ST.player.transform.position.x);
            activated = true;
        }
        public void EntityFaceX()                                           //Universal version
        {
            EntityController myController = GetEntity(activationCount).GetComponent<EntityController>();

            // Unlike the party versions, the x is parsed as a float from listOfThings[1].
            myController.CheckFlip(GF.FixParse(listOfThings[1]), myController.gameObject.transform.position.x);      
            activated = true;
        }
        public void EntityFaceEntity()                                      //Like entity face x, but takes the target to look at as an entity rather than an X Value
        {
            // Two consecutive names are read as the viewer and the look target. activationCount
            // advances even if the target is missing. The early returns leave activated false.
            entity = GetEntity(activationCount);
            if(entity == null)
            {
                return;
            }
            EntityController myController = GetEntity(activationCount).GetComponent<EntityController>();

            activationCount++;
            GameObject target = GetEntity(activationCount);
            if (target == null)
            {
                return;
            }
            myController.CheckFlip(target.transform.position.x, myController.gameObject.transform.position.x);
            activated = true;
        }
        public void PlaySound()                                                 //This is for playing sounds in the NPC soundbank, but can be used to play general sounds
        {
            print("PLAYING SOUND!");
            // indexNum walks listOfThings and listOfFloats together, giving a name and a volume
            // per call, and advances once per sound.
            AudioClip newClip = Tracker.ST.soundController.soundFXBank[Parser.GetSoundNum(listOfThings[indexNum])];      //Data is in sound controller

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(newClip, listOfFloats[indexNum] * Tracker.ST.settingsController.masterSoundVolume);
            indexNum++;             //controls next sound
            activated = true;
        }
        public void PlaySound2()                                                    //This is for playing sounds from any sound bank
        {
            print("PLAYING SOUND!");
            print("Volume: " + amount);
            print("Index: " + indexNum);
            print("Sound: " + Tracker.ST.soundController.soundFXBank[int.Parse(listOfThings[indexNum])].name);
            //This only works with sound sounds
            AudioClip newClip = Tracker.ST.soundController.soundFXBank[int.Parse(listOfThings[indexNum])];

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(newClip, amount * Tracker.ST.settingsController.masterSoundVolume);
            activated = true;
        }
        public void PlaySound3()                                            //Same as above but with the sound bank sounds tho
        {
            print("PLAYING SOUND!");
            print("Volume: " + amount);
            print("Index: " + indexNum);
            print("Sound: " + Tracker.ST.soundController.spellSounds[int.Parse(listOfThings[indexNum])].name);
            //This only works with sound sounds
            AudioClip newClip = Tracker.ST.soundController.spellSounds[int.Parse(listOfThings[indexNum])];

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(newClip, amount * Tracker.ST.settingsController.masterSoundVolume);
            activated = true;
        }
        //Level Up Stuff
        public void SetLevelTabs()                              //Used to reset the level up tabs so they pop in
        {
            for (int i = 0; i < Tracker.ST.uiController.levelUpTabs.Count; i++)
            {
                Tracker.ST.uiController.levelUpTabs[i].gameObject.SetActive(genericBool);
            }
        }
        //Music stuff
        public void TempTransitionMusic()                                       //This activates a souce in the background that takes a global sound and loops it with volume control
        {
            print("Attemptng Temp Music Transition");
            string myName = substituteName;                                     //Used to check which character theme we want in here
            // listOfThings[0] must name a List<AudioClip> field on the sound controller. The as
            // cast gives null for any other type.
            List<AudioClip> myList = Tracker.ST.soundController.GetType().GetField(listOfThings[0]).GetValue(Tracker.ST.soundController) as List<AudioClip>; //Specify the list in the sound controller to get the right theme
            AudioClip myClip = null;
            // The theme list is indexed by the hero's position in partyCollection, so the two must
            // line up. If the name does not match, the clip stays null.
            for (int i = 0; i < Tracker.ST.partyController.partyCollection.Count; i++)
            {
                if (myName == Tracker.ST.partyController.partyCollection[i].name)
                {
                    myClip = myList[i];
                }
            }
            SceneController.sceneController.musicController.transitionMusicSourceTargetV = amount;
            SceneController.sceneController.musicController.PlayTransitionMusic(myClip, 10f);           //Streams music to transition music source before returning back to normal music
            if (genericBool3)                                                                           
            {
                // Only the music source that is currently the target gets its volume goal changed,
                // so the other track's fade is left alone.
                if (SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source1)       //Adds fade to scene controller targetsource tracking to ensure other tracks do not overlap
                {
                    SceneController.sceneController.musicController.source1TargetV = amount;
                }
                if (SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source2)
                {
                    SceneController.sceneController.musicController.source2TargetV = amount;
                }
            }
            print("Attempted Temp Music Transition");
            activated = true;
        }
        public void EndTransitionMusic()                                                    //Ends the temp transition music and returns to normal music depending on time of day
        {
            SceneController.sceneController.musicController.ChooseDayOrNightTrack(true);          //Makes sure there is no mistaken feedback
            SceneController.sceneController.musicController.transitionSpeed = amount;            //Amount determines fade speed
            SceneController.sceneController.musicController.transitionMusicSourceTargetV = 0;
            activated = true;
        }
        public void CheckForQuestCompletion()                                //This runs to ensure that if you missed the last questPhase completion, it will know that the quest was indeed completed
        {
            Tracker.ST.uiController.CheckForQuestCompletion();
            activated = true;
        }

        public void UnlockNextQuestPhase()                                   //Used to unlock the next quest phase after a quest phase completion
        {
            QuestBase qb = Parser.GetQuest(Tracker.ST.database._myQuests, otherName);
            if (qb == null)
            {
                return;
            }

            if (indexNum == 0)
            {
                //will find the next quest
                for (int i = 0; i < qb.phases.Count; i++)
                {
                    // Opens only the first phase that is both unknown and hidden, then stops. Each
                    // call reveals one phase. Only indexNum 0 takes this path; other values only
                    // set activated.
                    if (!(qb.phases[i].known) && qb.phases[i].hidden)       //Defaults to the next hidden and unknown phase - Running twice will run past all
                    {
                        qb.phases[i].known = true;
                        qb.phases[i].hidden = false;
                        print("Opening Alert from Invoker 2");
                        Sprite characterIcon = null;
                        Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert("A quest has been updated.", 0, false, qb.questName, true, true, false, characterIcon, true);
                        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[4], 0.3f 
                            * Tracker.ST.settingsController.masterSoundVolume);
                       break;
                    }
                }
            }
            activated = true;
        }

        public void CompleteQuestPhaseNew()                         //New Version
        {
            print(listOfThings[0]);
            QuestBase qb = Parser.GetQuest(Tracker.ST.database._myQuests, listOfThings[0]);

            if(qb == null)
            {
                print("Could not find quest");
                return;
            }
            QuestPhaseBase qp = Parser.GetQuestPhase(qb.phases, listOfThings[1]);
            if (qp == null)
            {
                print("Could not find quest phase");
                return;
            }
            qp.known = true;
            qp.hidden = false;
            qp.finalized = true;
            qp.completed = true;
            // The return value is ignored. Completion is only checked here, and no alert is shown.
            Parser.CheckQuestCompletion(qb);

            activated = true;
        }
        public void CompleteQuestPhase()                            //Deprecated, used otherName for questName and substitute name for questPhaseName
        {
            QuestBase qb = Parser.GetQuest(Tracker.ST.database._myQuests, otherName);
            if (qb == null)
            {
                return;
            }
            QuestPhaseBase qp = Parser.GetQuestPhase(qb.phases, substituteName);
            qp.known = true;
            qp.hidden = false;
            qp.finalized = true;
            qp.completed = true;
            Parser.CheckQuestCompletion(qb);

            activated = true;
        }
        //Juicy Stuff
        public IEnumerator InitializeItemSignal(ItemBase itemBase, GameObject slotObject)       //Activates juice on found items in inventory
        {
            print("Activating Item Signal");

            // Both this object and the universal invoker are switched on so the coroutine can run,
            // and both are switched off at the end. A coroutine stops when its GameObject is
            // deactivated.
            Tracker.ST.universalInvoker.SetActive(true);
            gameObject.SetActive(true);

            GameObject codexSlot;
            int myIndexNum = Parser.FindItemIndexInGroupInv("Codex");          //Juice on codex in inventory
                    
            
            // Flashes only when the item sits in the visible inventory window. With itemStartNum
            // 10 and 6 slots, indices 10 to 15 qualify.
            if(myIndexNum > Tracker.ST.partyController.itemStartNum-1 && myIndexNum <= Tracker.ST.partyController.itemStartNum + Tracker.ST.uiController.inventorySlots-1)
            {
                codexSlot = Parser.ReturnSlotInGroupInv("Codex");
                if (codexSlot)
                {
                    GameObject flash = Instantiate(Resources.Load("Prefabs/Spells/item_signal_1-1") as GameObject);
                    flash.transform.position = codexSlot.transform.position;
                    flash.transform.SetParent(codexSlot.transform);
                    flash.GetComponent<RectTransform>().localScale = new Vector3(70, 70, 70);
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[4], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
                    // WaitForRealSeconds is used so the flash timing does not depend on timeScale.
                    yield return StartCoroutine(Tracker.ST.uiController.WaitForRealSeconds(1.25f));
                }
            }

            myIndexNum = Parser.FindItemIndexInGroupInv(itemBase.identifiedName);           //Juice on the item alerted in scene
                                    
            if (myIndexNum > Tracker.ST.partyController.itemStartNum - 1 && myIndexNum <= Tracker.ST.partyController.itemStartNum + Tracker.ST.uiController.inventorySlots - 1 && slotObject)
            {
                GameObject flash = Instantiate(Resources.Load("Prefabs/Spells/item_signal_1-1") as GameObject);
                flash.transform.position = slotObject.transform.position;
                flash.transform.SetParent(slotObject.transform);
                flash.GetComponent<RectTransform>().localScale = new Vector3(70, 70, 70);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[5], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

                yield return StartCoroutine(Tracker.ST.uiController.WaitForRealSeconds(1.25f));
            }
            Tracker.ST.universalInvoker.SetActive(false);
            gameObject.SetActive(false);

        }

        public IEnumerator InitializeSingleItemSignal(ItemBase itemBase, GameObject slotObject)     //Same as above, but for a single item
        {

            Tracker.ST.universalInvoker.SetActive(true);
            gameObject.SetActive(true);
            
            if (slotObject)
            {
                GameObject flash = Instantiate(Resources.Load("Prefabs/Spells/item_signal_1-1") as GameObject);
                flash.transform.position = slotObject.transform.position;
                flash.transform.SetParent(slotObject.transform);
                flash.GetComponent<RectTransform>().localScale = new Vector3(70, 70, 70);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[4], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

                yield return StartCoroutine(Tracker.ST.uiController.WaitForRealSeconds(1.25f));
            }
            
            Tracker.ST.universalInvoker.SetActive(false);
            gameObject.SetActive(false);
        }
        public IEnumerator InitializeSingleItemSignal2(ItemBase itemBase, GameObject slotObject, Color newColor)       //Same as above, but with an altered color for the flash
        {

            Tracker.ST.universalInvoker.SetActive(true);
            gameObject.SetActive(true);

            if (slotObject)
            {
                GameObject flash = Instantiate(Resources.Load("Prefabs/Spells/item_signal_1-1") as GameObject);
                flash.GetComponent<Image>().color = newColor;
                flash.transform.position = slotObject.transform.position;
                flash.transform.SetParent(slotObject.transform);
                flash.GetComponent<RectTransform>().localScale = new Vector3(70, 70, 70);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[53]
                    , 0.5f * Tracker.ST.settingsController.masterSoundVolume);

                yield return StartCoroutine(Tracker.ST.uiController.WaitForRealSeconds(1.25f));
            }
            
            Tracker.ST.universalInvoker.SetActive(false);
            gameObject.SetActive(false);
        }
        public void HighlightButton()                                                   //Used to highlight a disc button to progress tutorials
        {
            // indexNum selects an entry in listOfInts, which then selects the button.
            Tracker.ST.uiController.GenerateButtonFlasher(Tracker.ST.uiController.buttonLineUp[listOfInts[indexNum]]);
            activated = true;
        }

        public void Blank()                         //For when invokers are only used to activate other scripts
        {
            activated = true;
        }

        //Arcane Flow Invoker, DEEP Code
        public void AddArcaneLeak()
        {
            bool givenStat = false;                     //Generic bool
            GameObject popUp = Resources.Load("Prefabs/Effects/lvl_up_1-1") as GameObject;

            for (int x = 0; x < Tracker.ST.database._heroBaseCollection.Count; x++)                         //Runs through the party collection
            {
                // Applies to every hero who has joined, plus one named hero even when not joined.
                // Each hero gets a given leak name at most once, which arcaneLeaksFound records.
                if (Tracker.ST.database._heroBaseCollection[x].hasJoined == true || Tracker.ST.database._heroBaseCollection[x].originalName == "Lannon")
                {
                    if (Tracker.ST.database._heroBaseCollection[x].arcaneLeaksFound.Contains(otherName) == false)       //If it does not contain the found arcane leak, does the following
                    {
                        bool inParty = false;
                        EntityStats thisEntity = null;
                        for (int i = 0; i < Tracker.ST.partyController.allCharacterStats.Count; i++)                    //Gets each partyMember
                        {
                            if (Tracker.ST.partyController.allCharacterStats[i].name == Tracker.ST.database._heroBaseCollection[x].originalName)
                            {
                                inParty = true;
                                thisEntity = Tracker.ST.partyController.allCharacterStats[i];
                            }

                        }
                        // otherName must contain an underscore. The part after the first
                        // underscore names the stat, and "enhanced" plus that part must be an int
                        // field on both HeroBase and EntityStats. Example: "Leak_Strength" bumps
                        // enhancedStrength.
                        string[] myArray = otherName.Split('_');    //Gets the arcane leak term from the name, which belongs to one of six stats
                        givenStat = true;
                        int enhancedValue = (int)Tracker.ST.database._heroBaseCollection[x].GetType().GetField("enhanced" + myArray[1]).GetValue(Tracker.ST.database._heroBaseCollection[x]);
                        Tracker.ST.database._heroBaseCollection[x].GetType().GetField("enhanced" + myArray[1]).SetValue(Tracker.ST.database._heroBaseCollection[x], enhancedValue + 1);
                        Tracker.ST.database._heroBaseCollection[x].arcaneLeaksFound.Add(otherName);

                        if (inParty)                                                                                   //If the character is in the party, gives the correct stat
                        {
                            substituteName = myArray[1];
                            invokeColor = Color.green;
                            // The party stat is set to the database value plus one, not to its own
                            // value plus one, so the two stay equal after this.
                            thisEntity.GetType().GetField("enhanced" + myArray[1]).SetValue(thisEntity, enhancedValue + 1);      //Adds a stat to a character
                            // entities grows across calls and is never cleared here. PopUpEffect
                            // later indexes this list by amount.
                            entities.Add(thisEntity.gameObject);                                                        //Stores them so they can exist later for the pop up
                            GameObject myPopUp = Instantiate(popUp, thisEntity.transform.position, Quaternion.identity); //Just a prefab of the pop up for a levelup that I used twice
                            myPopUp.transform.localPosition = new Vector3(myPopUp.transform.localPosition.x, myPopUp.transform.localPosition.y, 10);
                            Tracker.ST.gameVariables.TriggerPopUp(substituteName, entities[entities.Count - 1].transform, Vector3.zero, 1, 1f, invokeColor, Color.black, true, false, 1.65f, false, PopTextLocs.OABOVE);
                        }
                    }
                }
            }
            for (int i = 0; i < entities.Count; i++)                //A way to know if everything worked correctly
            {
                print("Gave stat to: " + entities[i]);
            }
            if (givenStat)                                                  //Plays odd sound tho
            {

                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[18], 1 * Tracker.ST.settingsController.masterSoundVolume);
                CameraShake.Shake(2, .075f);
            }
            else
            { 
                print("Nobody recieved the arcane flow"); 
            }
            activated = true;
        }
        //More Arcane Flow, like add arcane leak but with adds the pop up as well
        public void PopUpEffect()
        {
            // amount is truncated to an int index into entities. This does not set activated.
            Tracker.ST.gameVariables.TriggerPopUp(substituteName, entities[(int)amount].transform, Vector3.zero, 1, 1f, invokeColor, Color.black, true, false, .375f, false, PopTextLocs.OABOVE);
            
        }
        //DEEP CODE
        public IEnumerator DestroyMe(float timeToWait)
        {
            print("Beggining wait to Destroy");
            yield return new WaitForSecondsRealtime(timeToWait);
            // Waits first for timeToWait seconds, then polls every 0.01 real seconds until
            // activated is true, so a pending action finishes before the object goes. Real-time
            // waits keep running when timeScale is 0.
            while (!activated)
            {
                yield return new WaitForSecondsRealtime(.01f);
            }
            print("DESTROYING!!!!!!!!");
            Destroy(this.gameObject);
            activated = true;
        }
        //More DEEP CODE
        public void DestroyMeNow()                  
        {
            print("Destroy Now: " + this.name);
            print("DESTROYING!!!!!!!!");
            Destroy(this.gameObject);
            activated = true;
        }
        //More DEEP CODE
        public void SwapHeroIntoParty()
        {
            print(listOfThings[0]);
            GameObject myEntity = GetEntity(0);
            print(listOfThings[0]);
            if(myEntity == null)
            {
                print("Did not Find Entity");
            }
            else
            {
                print("Found: " + myEntity.name);
            }
            Tracker.ST.partyController.inviteReplace = true;
            Tracker.ST.uiController.scrollController.pickingCharacterToSwap = true;
            Tracker.ST.partyController.PopulateSwapChocies();
            Tracker.ST.partyController.tempInvited = myEntity;
            print("TMEP INVITED: " + Tracker.ST.partyController.tempInvited.name);
        }
        public void ChangeHSV()                         //Used for temple of insight shadow characters HSV shader to toggl them to normal colors for the enmd
        {
            GameObject myEntity = GetEntity(0);
            myEntity.SetActive(genericBool);
            SpriteRenderer myRenderer = myEntity.GetComponent<SpriteRenderer>();
            StartCoroutine(ChangeHSV(myRenderer));
        }

        /// <summary>
        /// Waits until the end of the frame so the object enabled just before this has set up its
        /// renderer. The three shader values come from listOfThings[1..3].
        /// </summary>
        public IEnumerator ChangeHSV(SpriteRenderer mySpriteRenderer)                         //Same as above but negates for overlapping shader names
        {
            yield return new WaitForEndOfFrame();

            float hue = GF.FixParse(listOfThings[1]);
            float saturation = GF.FixParse(listOfThings[2]);
            float value = GF.FixParse(listOfThings[3]);
            print(hue);
            print(saturation);
            print(value);
            mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.bruteH, hue);
            mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.bruteS, saturation);
            mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.bruteV, value);
            mySpriteRenderer.enabled = true;
            activated = true;
        }
        
        public void Fade()                              //Used for temple of insight, fades a character barely visible. Similar to HSV above
        {
            FadeInShader fade = GetEntity(0).GetComponent<FadeInShader>();
            fade.startingFade = GF.FixParse(listOfThings[1]);
            fade.amountToFadeIn = GF.FixParse(listOfThings[2]);
            fade.fadeSpeed = GF.FixParse(listOfThings[3]);
            // The starting alpha is written to the material before the fade component is enabled.
            fade.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, fade.startingFade);

            fade.enabled = true;
            activated = true;
        }

        public void PopEndingAchievement()              //Pops ending achievements based on current global variables - tehy need this far in, dont test early
        {
            if (Tracker.ST.gameVariables.myVariables.nightmareUninterrupted)        //There are three global achivements
            {
                // All three ending achievements are checked together, and each completes on its
                // own condition.
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_WIN_ON_NIGHTMARE").CompleteAchievement();
            }
            if (Tracker.ST.gameVariables.myVariables.statTracker.deaths == 0)
            {
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_WIN_WITHOUT_DYING").CompleteAchievement();
            }
            if(!Tracker.ST.gameVariables.myVariables.usedRespecc)
            {
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_DONT_USE_RESPECC").CompleteAchievement();
            }
        }

        public void PlaySpecificSound()             //Plays a specific sound directly from a soundbank
        {
            // listOfThings[0] names the bank field and listOfThings[1] is the clip index.
            List<AudioClip> myList = Tracker.ST.soundController.GetType().GetField(listOfThings[0]).GetValue(Tracker.ST.soundController) as List<AudioClip>;

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(myList[int.Parse(listOfThings[1])], amount * Tracker.ST.settingsController.masterSoundVolume);
        }
        
        public void ActivateCurseBurst()
        {
            // The curse sound index is offset by 10 from activationCount, and the float and bool
            // lists share the same index.
            StartCoroutine(SceneController.sceneController.ActivateCurseBurst(listOfFloats[activationCount], listOfBools[activationCount], true, Tracker.ST.soundController.curseSounds[activationCount + 10]));
            activationCount++;
        }

        public void ActivateCurseTemp()
        {
            StartCoroutine(SceneController.sceneController.ActivateCurseTemp(listOfBools[activationCount], true));
        }

        public void StayAtInn()
        {
            Tracker.ST.partyController.StayAtInn(false);
            activated = true;
        }

        public void OpenInput()
        {
            Tracker.ST.uiController.inputScroll.GetComponent<InputController>().OpenInput(otherName, false, null, "makeInt", 0, false);
            activated = true;
        }
        public void AddCounter()
        {
            print("Adding Counter");
            bool counted = false;
            // Returns before changing anything when gold is below the entered number, and
            // activated is not set on that path.
            if (Tracker.ST.partyController.goldCoins < Tracker.ST.uiController.inputController.inputNum)
            {
                return;
            }

            for (int i = 0; i < Tracker.ST.gameVariables.myVariables.numberCounters.Count; i++)
            {
                // Records are stored as "name/number". Contains matches by substring, so a name
                // that is part of another record's name also matches it. Example: existing
                // "Well/5" plus input 3 becomes "Well/8" and costs 3 gold.
                if (Tracker.ST.gameVariables.myVariables.numberCounters[i].Contains(otherName))
                {
                    counted = true;
                    string[] myString = Tracker.ST.gameVariables.myVariables.numberCounters[i].Split('/');
                    int myInt = int.Parse(myString[1]);
                    // The counter adds the rounded input, but gold is charged the truncated input.
                    // Example: an input of 2.6 adds 3 but charges 2.
                    myInt += Mathf.RoundToInt(Tracker.ST.uiController.inputController.inputNum);
                    Tracker.ST.gameVariables.myVariables.numberCounters[i] = myString[0] + "/" + myInt.ToString();

                    if(Tracker.ST.uiController.inputController.inputNum > 0)
                    {
                        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[16], 1 * Tracker.ST.settingsController.masterSoundVolume);
                        Tracker.ST.partyController.goldCoins -= (int)Tracker.ST.uiController.inputController.inputNum;
                    }

                    // Returning here skips the activated assignment at the end.
                    return;
                }
            }
            if (counted == false)
            {
                Tracker.ST.gameVariables.myVariables.numberCounters.Add(otherName + "/" + Tracker.ST.uiController.inputController.inputNum.ToString());
                if (Tracker.ST.uiController.inputController.inputNum > 0)
                {
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[16], 1 * Tracker.ST.settingsController.masterSoundVolume);
                    Tracker.ST.partyController.goldCoins -= (int)Tracker.ST.uiController.inputController.inputNum;
                }
            }
            activated = true;
        }
        public void SetJoystick()
        {
            Tracker.ST.uiController.joyStick.SetActive(genericBool);
            Tracker.ST.uiController.iaJoyStick.SetActive(genericBool);
            Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(genericBool);
            Tracker.ST.database._myVariables.joystickUse = genericBool;
            activated = true;
        }
        public void DetermineJoystick()
        {
            // Stores a flag in PlayerPrefs that persists across sessions.
            PlayerPrefs.SetInt("JoystickInitial" , 1);
            Tracker.ST.gameVariables.myVariables.joystickUse = true;
        }

        public void MoveEntity()
        {
            string[] posArray = listOfThings[1].Split('/');
            Vector3 newVec = new Vector3(int.Parse(posArray[0]), int.Parse(posArray[1]), 0);
            // Coordinates are whole numbers from "x/y" in listOfThings[1], with z 0. When slot
            // activationCount names nothing found, the entity from slot 0 is tried.
            print("Found Entity: Moving to: " + newVec.ToString());

            // GetEntity returns the previous entity when nothing matches, so the fallback runs
            // only while entity is still null.
            GameObject myEntity = GetEntity(activationCount);
            if(!myEntity)
            {
                myEntity = GetEntity(0);
                if (!myEntity)
                {
                    activated = true;
                    return;
                }
            }

            EntityController eController = myEntity.GetComponent<EntityController>();
            eController.enabled = true;
            originalSpeed = eController.animalMoveSpeed;
            // indexNum is used here as a speed, not as an index.
            eController.animalMoveSpeed = indexNum;
            eController.walkSpeed = indexNum;
            eController.anim.speed = eController.animalMoveSpeed / 3.5f;

            eController.TimelineMove(newVec);
            // An optional third entry names a look target.
            if(listOfThings.Count > 2)
            {
                GameObject lookTarget = GetEntity(2);
                if (lookTarget)
                {
                    eController.lookTarget = lookTarget;
                }
            }
            activated = true;
        }
        public void MovePlayer()
        {
            string[] posArray = listOfThings[1].Split('/');
            PlayerController pController = Tracker.ST.playerController;
            pController.moveSpeed = amount;
            pController.anim.speed = pController.moveSpeed / 3.5f;
            pController.TimelineMove(new Vector2(int.Parse(posArray[0]), int.Parse(posArray[1])));
        }
        public void SetIdleSpeed()
        {
            GameObject myEntity = GetEntity(activationCount);
            EntityController eController = myEntity.GetComponent<EntityController>();
            eController.anim.SetFloat("AnimalIdleSpeed", amount);
            activated = true;
        }

        public void ActivateAndPlace()
        {
            entity = GetEntity(activationCount);
            string[] posString = listOfThings[1].Split('/');
            entity.transform.position = new Vector3(GF.FixParse(posString[0]), GF.FixParse(posString[1]), GF.FixParse(posString[2]));
            entity.gameObject.SetActive(genericBool);
            activated = true;
        }

        /// <summary>
        /// Searches six places in order (party members, townsfolk, heroes, entities, triggers,
        /// other objects) for a child named exactly listOfThings[indexToUse]. A later match
        /// overwrites an earlier one, so when names repeat, the last container searched wins. The
        /// result is also stored in the entity field and activated is set true before returning.
        /// </summary>
        public GameObject GetEntity(int indexToUse)
        {
            print("Getting Entity");
            // The split result is never read. Matching is against the whole string, so an entry
            // like "3/4" only finds an object with that exact name.
            string[] thisArray = listOfThings[indexToUse].Split('/');
            
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                if (Tracker.ST.partyController.partyMembers[i].name == listOfThings[indexToUse])
                {
                    print("Found Entity in Party Member");
                    entity = Tracker.ST.partyController.partyMembers[i];
                }
            }

            for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).name == listOfThings[indexToUse])
                {
                    print("Found Entity in Townsfolk");
                    entity = SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).gameObject;
                }
            }

            for(int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.GetChild(i).name == listOfThings[indexToUse])
                {
                    print("Found Entity in Heroes");
                    entity = SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.GetChild(i).gameObject;
                }
            }

            for (int i = 0; i < SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).name == listOfThings[indexToUse])
                {
                    print("Found Entity in Entities");
                    entity = SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).gameObject;
                }
            }

            for(int i = 0; i < SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.GetChild(i).name == listOfThings[indexToUse])
                {
                    print("Found Entity in Entities");
                    entity = SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.GetChild(i).gameObject;
                }
            }

            if (SceneController.sceneController.containerDataHandler.otherObjectsTransform != null)
            {
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.childCount; i++)
                {
                    if (SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.GetChild(i).name == listOfThings[indexToUse])
                    {
                        print("Found Entity in Other");
                        entity = SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.GetChild(i).gameObject;
                    }
                }
            }

            // Returns the entity field, not just a fresh match. If nothing matches, whatever
            // entity held before the call is returned, and that is null only when it was already
            // null.
            if(entity == null)
            {
                print("Entity Null");
            }
            else
            {
                print(entity.name);
            }
            activated = true;
            return entity;
        }
        //Like GetEntity, but takes the name to search for directly
        public GameObject GetEntityByString(string nameToUse)
        {
            print("Getting Entity");

            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                if (Tracker.ST.partyController.partyMembers[i].name == nameToUse)
                {
                    print("Found Entity in Party Member");
                    entity = Tracker.ST.partyController.partyMembers[i];
                }
            }

            for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).name == nameToUse)
                {
                    print("Found Entity in Townsfolk");
                    entity = SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).gameObject;
                }
            }

            for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.GetChild(i).name == nameToUse)
                {
                    print("Found Entity in Heroes");
                    entity = SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.GetChild(i).gameObject;
                }
            }

            for (int i = 0; i < SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).name == nameToUse)
                {
                    print("Found Entity in Entities");
                    entity = SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).gameObject;
                }
            }

            for (int i = 0; i < SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.GetChild(i).name == nameToUse)
                {
                    print("Found Entity in Entities");
                    entity = SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.GetChild(i).gameObject;
                }
            }

            if (SceneController.sceneController.containerDataHandler.otherObjectsTransform != null)
            {
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.childCount; i++)
                {
                    if (SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.GetChild(i).name == nameToUse)
                    {
                        print("Found Entity in Other");
                        entity = SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.GetChild(i).gameObject;
                    }
                }
            }

            if (entity == null)
            {
                print("Entity Null");
            }
            else
            {
                print(entity.name);
            }
            return entity;
        }

        //This script puts triggers to sleep on screen, 
        //if they are on screen it activates the triggercontroller on select objects
        private void InitiateTriggerIfActive()
        {
            print("************************");
            for (int j = 0; j < listOfThings.Count; j++)
            {
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.triggerContainerTransform.childCount; i++)
                {
                    if (listOfThings[j] == SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).gameObject.name)
                    {
                        print("Enabling: " + listOfThings[j]);
                        if (SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).gameObject.activeSelf == true)
                        {
                            SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).gameObject.GetComponent<TriggerController>().TriggerInitiate();
                        }
                    }
                }
            }
            activated = true;
        }
        
        public void MoveTriggerToPlayer()           //This is used to wake up a trigger at a specific position
        {
            print("Waking up Triggers");
            for (int j = 0; j < listOfThings.Count; j++)
            {
                print(listOfThings[j]);

                for (int i = 0; i < SceneController.sceneController.containerDataHandler.triggerContainerTransform.childCount; i++)
                {
                    print(SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).gameObject.name);
                    if (listOfThings[j] == SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).gameObject.name)
                    {
                        print("Wake up Triggers");
                        // Moves every named trigger to the player's x and y, with z 0.
                        SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).transform.position
                            = new Vector3(Tracker.ST.player.transform.position.x, Tracker.ST.player.transform.position.y, 0);
                    }
                }
            }
            activated = true;
        }

        public void WakeUpEntities()                    //Obsolete, it used to optomize performance with entities waking up as they are on screen
        {
            for (int j = 0; j < listOfThings.Count; j++)
            {
                for (int i = 0; i < SceneController.sceneController.nearbyEntities.Count; i++)
                {
                    // Substring match, so one entry can drive several entities that share the
                    // text.
                    if (SceneController.sceneController.nearbyEntities[i].name.Contains(listOfThings[j]))
                    {
                        SceneController.sceneController.nearbyEntityController[i].WakeUp();
                    }
                }
            }
            activated = true;
        }

        public void IdleEntities()                      //Sets entities to idle behavior
        {
            for (int j = 0; j < listOfThings.Count; j++)
            {
                for (int i = 0; i < SceneController.sceneController.nearbyEntities.Count; i++)
                {
                    if (SceneController.sceneController.nearbyEntities[i].name.Contains(listOfThings[j]))
                    {
                        SceneController.sceneController.nearbyEntityController[i].InitiateIdleAction(false); //Ignoring the chance associated with flagging to idle, since this is used as a tell
                    }
                }
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.childCount; i++)
                {
                    if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).name.Contains(listOfThings[j]))
                    {
                        SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).GetComponent<EntityController>().InitiateIdleAction(false);
                    }
                }
            }
            activated = true;
        }

        public void WorkEntities()                      //Same as idling above
        {
            for (int j = 0; j < listOfThings.Count; j++)
            {
                for (int i = 0; i < SceneController.sceneController.nearbyEntities.Count; i++)
                {
                    if (SceneController.sceneController.nearbyEntities[i].name.Contains(listOfThings[j]))
                    {
                        SceneController.sceneController.nearbyEntityController[i].InitiateWorkAction(false);
                    }
                }
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.childCount; i++)
                {
                    if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).name.Contains(listOfThings[j]))
                    {
                        SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).GetComponent<EntityController>().InitiateWorkAction(false);
                    }
                }
            }
            activated = true;
        }

        public void TauntEntities()                     //Same as idling above
        {
            for (int j = 0; j < listOfThings.Count; j++)
            {
                for (int i = 0; i < SceneController.sceneController.nearbyEntities.Count; i++)
                {
                    if (SceneController.sceneController.nearbyEntities[i].name.Contains(listOfThings[j]))
                    {
                        print("Found: " + SceneController.sceneController.nearbyEntityController[i]);
                        SceneController.sceneController.nearbyEntityController[i].InitiateTauntAction(false);
                    }
                }
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.childCount; i++)
                {
                    if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).name.Contains(listOfThings[j]))
                    {
                        SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).GetComponent<EntityController>().InitiateTauntAction(false);
                    }
                }
            }
            activated = true;
        }
        //Some types of party control
        public void RestoreSpreadSettings()                                                     //Popper party memebers off screen
        {
            Tracker.ST.partyController.spreading = false;
            Tracker.ST.partyController.partySpread = false;
            activated = true;
        }
        public void SetCombatSafety()                                                           //Some attacks combat safety, if it is counting down then the player should not be able to enter combat.
        {
            Tracker.ST.playerController.combatSafety = indexNum;
            activated = true;
        }
        public void HeroCanLeaveParty()                                                         //Deciedes if a hero can be dismissed from the party, like avoiding auto-start combat
        {
            for (int j = 0; j < listOfThings.Count; j++)
            {
                // The collection lookup is not null-checked, so every name must exist there. The
                // second list may be missing a name.
                HeroBase thisBase = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, listOfThings[j]);
                thisBase.canBeDismissed = genericBool;
            }
            for (int j = 0; j < listOfThings.Count; j++)
            {
                HeroBase thisBase = Parser.GetHeroBase(Tracker.ST.database._heroBase, listOfThings[j]);
                if (thisBase != null)
                {
                    thisBase.canBeDismissed = genericBool;
                }
            }
            
        }
        public void DisableEntity()                                                             //Disables an entity by activation count when activationCount in inspector is greater than 1
        {
            GameObject myEntity = GetEntity(activationCount);
            myEntity.SetActive(false);
            activated = true;
        }
        public void DisableEntityIdleWork()                                                     //Disables specifically idle and work actions
        {
            GameObject myEntity = GetEntity(activationCount);
            EntityController myController = myEntity.GetComponent<EntityController>();

            myController.idles = false;
            myController.works = false;
            myController.entityState.pursuing = false;      //Reverse a prior target attempt if neccessary

            activated = true;
        }

        public void SetAnimSpeed()                                          //Used to set check or jump speed
        {
            GameObject myEntity = GetEntity(activationCount);
            myEntity.GetComponent<EntityController>().anim.speed = amount;
            activated = true;
        }
               
        public void MoveEntityToLocation()                                   //Causes an entity to move to a location defined by a string with /
        {
            string[] ListOfU;
            ListOfU = listOfThings[1].Split(new char[] { '/' });
            
            if (entityName == "Player")
            {
                PlayerController entity = GetEntity(activationCount).GetComponent<PlayerController>();

                originalSpeed = entity.moveSpeed;
                entity.moveSpeed = listOfFloats[activationCount];
                entity.anim.speed = entity.moveSpeed / 3.5f;
                print("Moving Player to: " + moveLocation[activationCount].ToString());
                entity.TimelineMove(moveLocation[activationCount]);
                activationCount++;
            }
            else
            {
                EntityController entity = GetEntity(activationCount).GetComponent<EntityController>();
                entity.animalMoveSpeed = amount;
                // The amount assignment is overwritten by animationSpeed two lines later, so
                // originalSpeed ends up equal to amount.
                originalSpeed = entity.animalMoveSpeed;
                entity.animalMoveSpeed = animationSpeed;
                entity.anim.speed = 1;
                entity.GoToLocation(new Vector3(int.Parse(ListOfU[0]), int.Parse(ListOfU[1]), -1));
            }
            activated = true;
        }

        public void ToggleDailyBehaviors()                                      //Toggles daily behaviors for an NPC from their souce or others
        {
            for (int j = 0; j < listOfThings.Count; j++)
            {
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.childCount; i++)
                {
                    if (listOfThings[j] == SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).gameObject.name)
                    {
                        SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(i).GetComponent<EntityController>().dailyBehaviors = genericBool;
                    }
                }
            }
            activated = true;
        }
        //Teleport Control
        public void AllowTeleportation()                                        //Allows the party to use the book to teleport around
        {
            // Returns when the book teleport option is already enabled, so the button pops only
            // once.
            if (Tracker.ST.gameVariables.myVariables.bookTeleportOption)
            {
                return;
            }
            entity = Tracker.ST.uiController.upperLeftButtons[1];
            Tracker.ST.uiController.ButtonPopIntoPlace(entity, "bookTeleportOption", true, Tracker.ST.uiController.subSpritesLore[2]);
            activated = true;
        }
        public void ActivateTriggers()                                          //Like wake up triggers, but for all attached triggers without regard to their position
        {
            print("************************");
            for (int j = 0; j < listOfThings.Count; j++)
            {
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.triggerContainerTransform.childCount; i++)
                {
                    if (listOfThings[j] == SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).gameObject.name)
                    {
                        print("Enabling: " + listOfThings[j]);
                        SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).gameObject.SetActive(true);
                    }
                }
            }
            activated = true;
        }
        //Shop Control
        public void AddItemToShop()             //This allows you to direct shopkeeps to learn this item.
        {
            print("KAZOW!!!!!!!!!!!!!!!!!!!!!");
            for(int i = 0; i < SceneController.sceneController.activeShops.Count; i++)
            {
                if (SceneController.sceneController.activeShops[i] != null)
                {
                    if (SceneController.sceneController.activeShops[i].gameObject.name == substituteName)
                    {
                        // When the shop owner has no hero record, this invoker's own GameObject is
                        // added to the database, and offersGoodsNow is set only on the else path.
                        if (Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, substituteName) == null)
                        {
                            Tracker.ST.partyController.AddHeroToDatabase(this.gameObject);
                            Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, this.name);
                        }
                        else
                        {
                            SceneController.sceneController.activeShops[i].shopBase.offersGoodsNow = true;
                        }

                        if (!SceneController.sceneController.activeShops[i].shopBase.additionalItemsICanGenerate.Contains(otherName))
                        {
                            SceneController.sceneController.activeShops[i].shopBase.additionalItemsICanGenerate.Add(otherName);
                        }
                    }
                }
            }
            activated = true;
        }
        public void AddItemsToShop()            //Plural version of above
        {
           print("KAZOW!!!!!!!!!!!!!!!!!!!!!");
            for (int i = 0; i < SceneController.sceneController.activeShops.Count; i++)
            {
                if (SceneController.sceneController.activeShops[i] != null)
                {
                    if (SceneController.sceneController.activeShops[i].gameObject.name == substituteName)
                    {
                        if (Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, substituteName) == null)
                        {
                            Tracker.ST.partyController.AddHeroToDatabase(this.gameObject);
                            Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, this.name);
                        }
                        else
                        {
                            SceneController.sceneController.activeShops[i].shopBase.offersGoodsNow = true;
                        }
                        for(int j = 0; j < listOfThings.Count; j++)
                        {
                            if (!SceneController.sceneController.activeShops[i].shopBase.additionalItemsICanGenerate.Contains(listOfThings[j]))
                            {
                                SceneController.sceneController.activeShops[i].shopBase.additionalItemsICanGenerate.Add(listOfThings[j]);
                            }
                        }
                    }
                }
            }
            activated = true;
        }

        public void RemoveItemsFromDNG()     //This takes a list of natural generation items (like apples from a vendor)
        {
            print("Removing From Do No Generate!!!!!!!!!!!!!!!!!!!!!");
            for (int i = 0; i < SceneController.sceneController.activeShops.Count; i++)
            {
                if (SceneController.sceneController.activeShops[i] != null)
                {
                    if (SceneController.sceneController.activeShops[i].gameObject.name == substituteName)
                    {
                        if (Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, substituteName) == null)
                        {
                            Tracker.ST.partyController.AddHeroToDatabase(this.gameObject);
                            Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, this.name);
                        }
                        else
                        {
                            SceneController.sceneController.activeShops[i].shopBase.offersGoodsNow = true;
                        }
                        for (int j = 0; j < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.childCount; j++)
                        {
                            if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(j).name == substituteName)
                            {
                                print("Found Entity in Townsfolk");
                                entity = SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(j).gameObject;
                            }
                        }
                        // entity is found by name among the townsfolk. If no townsfolk child
                        // matches, the entity from earlier is used.
                        EntityController myController = entity.GetComponent<EntityController>();
                        // Iterates backwards so removals do not shift entries that are still to be
                        // visited.
                        for (int j = listOfThings.Count - 1; j > -1; j--)
                        {
                            if (SceneController.sceneController.activeShops[i].shopBase.doNotGenerate.Contains(listOfThings[j]))
                            {
                                print("Found: " + listOfThings[j] + "... Removing");
                                SceneController.sceneController.activeShops[i].shopBase.doNotGenerate.Remove(listOfThings[j]);
                                myController.shopController.shopBase.doNotGenerate.Remove(listOfThings[j]);
                            }
                        }
                    }
                }
            }
            activated = true;
        }

        public void EnableUpperRightButtons()               //Enables upper right buttons
        {
            // Index 0 is always shown. Indices 1 to 6 each depend on their own unlock flag, and
            // indices past 6 stay as they are.
            for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
            {
                if (i == 0)
                {
                    Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                }
                else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                }
                else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                }
                else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                }
                else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                }
                else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                }
                else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled == true)
                {
                    Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                }
            }
        }

        public void StartCombatWithMonster()            //Starts combat between two entities - the root of which is a target entitycontroller using the TriggerCombatFromOtherSource function.
        {
            // The monster name and the target name are read from consecutive listOfThings slots
            // starting at activationCount, and the count ends one higher.
            EntityController monster = GetEntity(activationCount).GetComponent<EntityController>();
            List<EntityController> targets = new List<EntityController>();
            activationCount++;
            targets.Add(GetEntity(activationCount).GetComponent<EntityController>());

            Tracker.ST.playerController.TriggerCombatFromOtherSource(monster, targets);
            activated = true;
        }

        public void JumpEntity()                                //Causes an entity to jump to a location - requires the least directionS.
        {
            entity = GetEntity(activationCount);
            string[] ListOfU;
            ListOfU = listOfThings[1].Split(new char[] { '/' });

            EntityController myController = GetEntity(activationCount).GetComponent<EntityController>();
            Vector3 myLoc = new Vector3(int.Parse(ListOfU[0]), int.Parse(ListOfU[1]), -1);

            // Jumps to whole-number "x/y" from listOfThings[1] with z at -1.
            Tracker.ST.abilityDetails.TriggerJump(entity, "", 0f, 10f, true, false, myLoc);
            activated = true;
        }

        public void ChangeSizeOverTime()                        //Used to change the size of platforms
        {
            if(entity == null)
            {
                entity = GetEntity(0);
            }
            // listOfThings[1] and listOfThings[2] are parsed as floats for the size change.
            Tracker.ST.gameVariables.ChangeSizeOverTime(entity, GF.FixParse(listOfThings[1]), GF.FixParse(listOfThings[2]));
            activated = true;
        }
        public void GiveItem()                                  //Lets an entity attempt to give an item to a player
        {           
            print("Giving item/s to Player");
            //Entity Number
            EntityStats myEntity = GetEntity(activationCount).GetComponent<EntityStats>();
            bool lastItemInInventory = false;
            //How Many Items
            bool clearInventory = false;
            int myIndex = 0;

            // When no carried item has the name in listOfThings[1], myIndex stays 0 and the first
            // carried item is given.
            for (int i = 0; i < myEntity.myCarriedHolder.childCount; i++)
            {
                if (myEntity.myCarriedHolder.GetChild(i).name == listOfThings[1])
                {
                    myIndex = i;
                }
            }
            GameObject myItem = myEntity.myCarriedHolder.GetChild(myIndex).gameObject;

            // The held stack is decremented, and the clone is then forced to a stack of 1. The
            // check below reads the heroBase list at the same index, so the carried holder
            // children and myCarriedItems must stay in matching order.
            myEntity.myCarriedHolder.GetChild(myIndex).GetComponent<ItemHolder>().itemBase.numberInStack --;
            myItem = Instantiate(myItem, Vector3.zero, Quaternion.identity);
            ItemBase myItemBase = myItem.GetComponent<ItemHolder>().itemBase;
            myItemBase.numberInStack = 1;
            if(myEntity.heroBase.myCarriedItems[myIndex].numberInStack <= 0)
            {
                lastItemInInventory = true;
                clearInventory = true;
            }
            myItem.transform.SetParent(Tracker.ST.uiController.combatItemsHolder.transform);
            Tracker.ST.partyController.imagesToDisplay.Add(myItem.GetComponent<SpriteRenderer>().sprite);
            Tracker.ST.uiController.SendItemToSharedInventory(Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), myItem, myItemBase);
            
            if (lastItemInInventory)
            {
                myEntity.heroBase.myCarriedItems.RemoveAt(myIndex);
            }
            if (clearInventory)
            {
                // Only destroyed when this gift emptied the stack.
                Destroy(myEntity.myCarriedHolder.GetChild(myIndex).gameObject);
            }
            // Destroys the first child of the combat holder, which this call just parented the
            // clone under, assuming it was empty beforehand. activated is not set here.
            Destroy(Tracker.ST.uiController.combatItemsHolder.transform.GetChild(0).gameObject);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[(int)myItemBase.m_MaterialType], 1 * Tracker.ST.settingsController.masterSoundVolume);

            Tracker.ST.uiController.alertController.OpenAlert("A new quest has been added!", 0, false, "New Item Recieved", true, true, false, null, true);
            Tracker.ST.uiJoystickController.ShakeGamePad(.1f, .5f, .5f);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[19], 1 * Tracker.ST.settingsController.masterSoundVolume);
        }
        public void SetHaltTime()                                   //Used by some invokers to determine if the entity should be stopped while it is coming into a scene
        {
            SceneController.sceneController.haltTime = genericBool;
        }

        public void SaveGame()                      //Does something very similar to pushing a button
        {
            Tracker.ST.database._savingOrLoading = "Save";
            // Saving is requested through the database with the slot number from indexNum.
            Tracker.ST.database.SetSaveIndex(indexNum);
        }

        public void CompleteChapter()               //Victory is yours!!!!!!
        {
            Tracker.ST.gameVariables.myVariables.completedChapter1 = true;
        }

        public void ToggleSettings()                //Toggle Settings Screen
        {
            SceneController.sceneController.dialogueOpen = false;
            SceneController.sceneController.disableAllClicking = false;
            Tracker.ST.partyController.spreading = false;
            // Settings and credits both clear fades and acts, set the saved index to 11, and
            // finish with all clicking disabled and upper-left buttons hidden.
            Tracker.ST.database._savedIndex = 11;
            Tracker.ST.screenFade.gameObject.SetActive(false);
            foreach (GameObject thisObject in Tracker.ST.acts)
            {
                thisObject.SetActive(false);
            }
            Tracker.ST.uiController.saveLoadButtons[12].transform.parent.transform.parent.gameObject.SetActive(false);
            Tracker.ST.uiController.scrollController.allowSettings = true;
            Tracker.ST.uiController.ToggleSettings();
            SceneController.sceneController.disableAllClicking = true;
            for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
            {
                Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
            }
        }

        public void ToggleCredits()         //Open Credits Screen - This will cause crashes if you try to open a scroll with it. That is because scrolls follow each other.
        {
            SceneController.sceneController.dialogueOpen = false;
            SceneController.sceneController.disableAllClicking = false;
            Tracker.ST.partyController.spreading = false;
            Tracker.ST.database._savedIndex = 11;
            Tracker.ST.screenFade.gameObject.SetActive(false);
            foreach (GameObject thisObject in Tracker.ST.acts)
            {
                thisObject.SetActive(false);
            }
            Tracker.ST.uiController.ToggleCredits();
            SceneController.sceneController.disableAllClicking = true;
            for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
            {
                Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
            }
            Tracker.ST.uiController.creditsUIElements[0].transform.GetChild(0).transform.GetChild(3).gameObject.SetActive(false);
            Tracker.ST.uiController.creditsUIElements[0].transform.GetChild(0).transform.GetChild(11).gameObject.SetActive(false);
            Tracker.ST.uiController.creditsUIElements[0].transform.GetChild(0).transform.GetChild(12).gameObject.SetActive(true);
        }

        public void FadeElantrim()                                  //Fades Elantrim Slowly
        {
            GameObject thisAct = GetEntity(0);
            for(int i = 0; i < thisAct.transform.childCount; i++)
            {
                FadeToNothing myFade = thisAct.transform.GetChild(i).GetComponent<FadeToNothing>();
                if (myFade)
                {
                    myFade.reverseFade = genericBool;
                    // Only the child named "core" gets the slower speed.
                    if (myFade.gameObject.name == "core")
                    {
                        myFade.fadeSpeed = .05f;
                    }
                }
            }
        }

        public void SetFadeToReverse()                              //Sets fade to reverse if it will loop positive / negative repeatedly
        {
            FadeToNothing myFade = GetEntity(0).GetComponent<FadeToNothing>();
            myFade.reverseFade = !myFade.reverseFade;
        }

        public void ActiavteFunctionOnEntity()                      //This can get a message to another entity.
        {
            GetEntity(0).GetComponent<EntityController>().SendMessageMe(listOfThings[1]);
        }

        public void ToggleObjectsChild()                            //Toggle any child indexed higher than 0 to flicker lights.
        {
            entity = GetEntity(0);
            for(int i = 1; i < listOfThings.Count; i++)
            {
                // Each entry after the first is a child index whose active state is flipped.
                // Repeating an index flips it back.
                entity.transform.GetChild(int.Parse(listOfThings[i])).gameObject.SetActive(!entity.transform.GetChild(int.Parse(listOfThings[i])).gameObject.activeSelf);
            }
        }

        public void SetAlwaysIdling()                               //Used to make a character idle continously
        {
            for (int i = 0; i < listOfThings.Count; i++)
            {
                // Every entry is a name. GetEntity returns the previous entity when nothing
                // matches, so that entity is set again.
                entity = GetEntity(i);
                entity.GetComponent<EntityController>().alwaysIdling = amount;
            }
        }
    }
