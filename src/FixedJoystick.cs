/*
 * Moves the player from either a gamepad stick or a pointer drag on an on-screen joystick. Each
 * frame, Update reads the gamepad axes from the key mapper. While they are non-zero, it passes
 * them, scaled by 100, to the player controller. When they return to zero, it runs the same
 * release path as lifting the pointer. OnPointerDown records the joystick's screen centre. OnDrag
 * turns the offset from that centre into an input vector and moves the handle. SimulatePointerUp
 * centres the handle, resets the player's speed and queued movement, and restores the drag
 * threshold.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FixedJoystick : Joystick
{
	public PlayerController playerController;
	public bool joyStickInUse;
	public Vector2 direction;
	public bool controllerInUse;
	public bool controllerLastFrame;
	private Vector2 controllerDirection;
	public GameObject fakeHandle;

	public void ResetJoystick()
	{
		inputVector = Vector2.zero;
		handle.anchoredPosition = Vector2.zero;
		joyStickInUse = false;
	}

	void Update()
	{
		//if the player is using keyboard to move just skip
		if (Tracker.ST.playerController.keyboardMovement || Tracker.ST.uiJoystickController.radialOpen || Tracker.ST.uiJoystickController.movingUnderRadial > 0 || Tracker.ST.keyMapperController.gpadNorth[1])
			return;

		//else use controller if input is occuring
		if (Tracker.ST.keyMapperController.gpadHorizontal != 0 || Tracker.ST.keyMapperController.gpadVertical != 0)
		{
			direction = new Vector2(Tracker.ST.keyMapperController.gpadHorizontal * 100, Tracker.ST.keyMapperController.gpadVertical * 100);
			joyStickInUse = true;
			controllerInUse = true;
			controllerLastFrame = true;
		}
		else
		{
			// controllerLastFrame makes the release run only on the first idle gamepad frame, so a
			// touch drag is not cancelled on every frame without gamepad input.
			if (controllerLastFrame)
			{
				controllerLastFrame = false;
				joyStickInUse = false;
				direction = new Vector2(0, 0);
				SimulatePointerUp();
			}
			controllerInUse = false;
		}
		// OnPointerDown also sets joyStickInUse, so this also moves the player during a touch
		// drag. In that case direction is the last drag offset in screen pixels.
		if (joyStickInUse && !playerController.keyboardMovement)
			playerController.JoyStickDirectionMove(direction, false);
	}	
	
	public Vector2 joystickPosition = Vector2.zero;
	public Camera cam = new Camera();
	public float divider1 = 1;
	public float divider2 = 2;
	public float handLimitReplacer = 1;

	public override void OnDrag(PointerEventData eventData)
	{
		if (SceneController.sceneController.disableAllClicking)
			return;
		if (!joyStickInUse)
			return;

		direction = eventData.position - joystickPosition;
		// Offsets longer than the background width divided by divider1 are normalized to length 1.
		// Shorter offsets scale linearly: a width of 200, divider1 of 1 and an offset of (100,0)
		// give (0.5,0).
		inputVector = (direction.magnitude > background.sizeDelta.x / divider1) ? direction.normalized : direction / (background.sizeDelta.x/ divider1);
		print(inputVector);
		ClampJoystick();
		handle.anchoredPosition = (inputVector * background.sizeDelta.x / divider2) * handLimitReplacer;
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		if (SceneController.sceneController.disableAllClicking)
			return;
		joystickPosition = RectTransformUtility.WorldToScreenPoint(cam, background.position);
		joyStickInUse = true;
		OnDrag(eventData);
		// The drag threshold stays at a sixth of the configured value while the joystick is held,
		// and SimulatePointerUp restores it.
		EventSystem.current.pixelDragThreshold = Tracker.ST.gameVariables.dragThreshold / 6;
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		// This returns only when clicking is disabled and the joystick is idle, so a held joystick
		// is still released.
		if (SceneController.sceneController.disableAllClicking && !joyStickInUse)
			return;

		SimulatePointerUp();
	}

	public void SimulatePointerUp()
	{
		inputVector = Vector2.zero;
		handle.anchoredPosition = Vector2.zero;
		joyStickInUse = false;

		if (!SceneController.sceneController.disableAllClicking)
		{
			if (playerController.myEntityController.entityState.sneaking)
            {
				// Animation speed is base speed divided by 3.5, giving 0.5 while sneaking and 1
				// otherwise.
				playerController.baseSpeed = 1.75f;
				playerController.anim.speed = playerController.baseSpeed / 3.5f;
            }
            else
            {
				playerController.baseSpeed = 3.5f;
				playerController.anim.speed = playerController.baseSpeed / 3.5f;
			}

			playerController.pos = playerController.gameObject.transform.position;
			playerController.movementList.Clear();
			playerController.walkCounter = -1;
			playerController.flipXTicker = 0;
			playerController.currentlyMoving = false;
			playerController.upClickDamper = 2;
		}

		EventSystem.current.pixelDragThreshold = Tracker.ST.gameVariables.dragThreshold;
		fakeHandle.transform.SetParent(transform);
		fakeHandle.SetActive(Tracker.ST.buttonLocManager.useDynamicThumbstick);
		if (Tracker.ST.buttonLocManager.useDynamicThumbstick)
			Tracker.ST.uiController.JoystickToggleAlpha(0);
	}


}
