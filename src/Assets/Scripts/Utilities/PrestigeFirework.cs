/*
 * Hides a Spine firework at Start, then waits until the MainGUI scene is loaded before subscribing
 * to GameController's prestige animation events. When the animation begins, it waits the
 * configured delay, then restarts and shows the firework; when the animation ends, it hides the
 * firework again. SkeletonAnimation, SkeletonGraphic, MeshRenderer and CanvasRenderer are each
 * optional and handled only if present.
 */
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PrestigeFirework : MonoBehaviour
{
	[SerializeField]
	private float delay;
	private SkeletonAnimation skeletonAnim;
	private SkeletonGraphic skeletonGraphic;
	private MeshRenderer meshRenderer;
	private CanvasRenderer canvasRenderer;
	/// <summary>
	/// Captured in DisableFireworks before the reset clears the animation, so EnableFireworks can
	/// restart it looping. If both skeleton components exist, the SkeletonGraphic value wins.
	/// </summary>
	private string animationName;
	
	void Start()
	{
		skeletonAnim = GetComponent<SkeletonAnimation>();
		skeletonGraphic = GetComponent<SkeletonGraphic>();
		meshRenderer = GetComponent<MeshRenderer>();
		canvasRenderer = GetComponent<CanvasRenderer>();
		DisableFireworks();
		
		StartCoroutine(AttachListeners());
	}
	
	IEnumerator AttachListeners()
	{
		// wait for the dialog and UI scene to load
		bool readyToGo = false;
		// Checks every half second; the listeners are never attached if the scene does not load.
		while (!readyToGo) {
			Scene UIScene = SceneManager.GetSceneByName("MainGUI");
			if (UIScene.IsValid() && UIScene.isLoaded) {
				readyToGo = true;
				break;
			}

			yield return new WaitForSeconds(0.5f);
		}

		GameController.instance.OnPrestigeAnimationBegin += PrestigeAnimBegan;
		GameController.instance.OnPrestigeAnimationEnd += PrestigeAnimEnded; 
	}

	private void PrestigeAnimBegan()
	{
		StartCoroutine(PrestigeAnimation());
	}
	
	IEnumerator PrestigeAnimation()
	{
		// The delay is in seconds, taken from the serialized field.
		yield return new WaitForSeconds(delay);
		EnableFireworks();
	}
	
	private void PrestigeAnimEnded()
	{
		DisableFireworks();
		UnloadTextures();
	}

	private void DisableFireworks()
	{
		if (skeletonAnim != null) {
			animationName = skeletonAnim.AnimationName;
			skeletonAnim.ResetAnimation(0, null);
		}
		
		if (skeletonGraphic != null) {
			animationName = skeletonGraphic.startingAnimation;
			skeletonGraphic.ResetAnimation(0, null);
		}
		
		if (meshRenderer != null) {
			meshRenderer.enabled = false;
		}
		
		if (canvasRenderer != null) {
			canvasRenderer.SetAlpha(0);
		}
	}
	
	private void EnableFireworks()
	{
		if (skeletonAnim != null) {
			skeletonAnim.ResetAndStartAnimation(animationName, true);
		}
		
		if (skeletonGraphic != null) {
			skeletonGraphic.ResetAndStartAnimation(animationName, true);
		}
		
		if (meshRenderer != null) {
			meshRenderer.enabled = true;
		}
		
		if (canvasRenderer != null) {
			canvasRenderer.SetAlpha(1);
		}
	}
	
	private void UnloadTextures()
	{
	}

}
