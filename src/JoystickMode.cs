/*
 * Three joystick modes: all axes, horizontal only or vertical only.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public enum JoystickMode
{
	AllAxis,
	Horizontal,
	Vertical,
}
