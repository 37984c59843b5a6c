/*
 * Relays enter and exit notifications from OnScreenDetector to optional delegates, ignoring either
 * one when it is unassigned.
 */
using System;
using IdleEngine.Models;
using UnityEngine;

public class OnScreenObserver : MonoBehaviour
	{
	public Action OnEnteredScreen;
	public Action OnExitedScreen;

	public void EnteredScreen()
		{
		if (OnEnteredScreen != null)
			OnEnteredScreen();
		}

	public void ExitedScreen()
		{
		if (OnExitedScreen != null)
			OnExitedScreen();
		}
	}
