using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class TabButton : MonoBehaviour
{
	public enum PanelType
	{
		Wrestler,
		Teammates,
		Events,
		Shop
	}

	protected enum AnimationState
	{
		Idle,
		AnimatingIn,
		AnimatingOut
	}

	[SerializeField]
	protected GameObject _panel;

	public Action OnTabClicked;
	public Action OnAnimateIn;
	public Action OnAnimatedIn;
	public Action OnAnimateOut;
	public Action OnAnimatedOut;

	protected AnimationState _buttonAnimationState = AnimationState.Idle;
	protected AnimationState _panelAnimationState = AnimationState.Idle;

	protected abstract bool _clickClosesTab { get; }

	protected abstract IEnumerator AnimateButtonIn();
	protected abstract IEnumerator AnimateButtonOut();
	protected abstract IEnumerator AnimatePanelIn();
	protected abstract IEnumerator AnimatePanelOut();

	public virtual void Awake()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClick);
		}
	}

	public void OnClick()
	{
		if (IsPanelActive())
		{
			if (_clickClosesTab)
			{
				StartCoroutine(Animate(false));
			}
		}
		else
		{
			StartCoroutine(Animate(true));
			if (transform.parent != null)
			{
				for (int i = 0; i < transform.parent.childCount; i++)
				{
					TabButton other = transform.parent.GetChild(i).GetComponent<TabButton>();
					if (other != null && other != this && other.IsPanelActive())
					{
						other.StartCoroutine(other.Animate(false));
					}
				}
			}
		}

		if (OnTabClicked != null)
		{
			OnTabClicked();
		}
	}

	public bool IsPanelActive(bool includeIfAnimatingIn = true, bool includeIfAnimatingOut = false)
	{
		switch (_panelAnimationState)
		{
			case AnimationState.AnimatingIn:
				return includeIfAnimatingIn;
			case AnimationState.AnimatingOut:
				return includeIfAnimatingOut;
			default:
				return _panel != null && _panel.activeSelf;
		}
	}

	protected bool IsOtherPanelActive()
	{
		if (transform.parent == null)
		{
			return false;
		}
		for (int i = 0; i < transform.parent.childCount; i++)
		{
			TabButton other = transform.parent.GetChild(i).GetComponent<TabButton>();
			if (other != null && other != this && other.IsPanelActive())
			{
				return true;
			}
		}
		return false;
	}

	private IEnumerator Animate(bool animateIn)
	{
		AnimationState state = animateIn ? AnimationState.AnimatingIn : AnimationState.AnimatingOut;
		_buttonAnimationState = state;
		_panelAnimationState = state;

		Action starting = animateIn ? OnAnimateIn : OnAnimateOut;
		if (starting != null)
		{
			starting();
		}

		Coroutine buttonRoutine = StartCoroutine(animateIn ? AnimateButtonIn() : AnimateButtonOut());
		Coroutine panelRoutine = StartCoroutine(animateIn ? AnimatePanelIn() : AnimatePanelOut());
		yield return buttonRoutine;
		yield return panelRoutine;

		if (_panelAnimationState != state)
		{
			yield break;
		}
		_buttonAnimationState = AnimationState.Idle;
		_panelAnimationState = AnimationState.Idle;

		Action finished = animateIn ? OnAnimatedIn : OnAnimatedOut;
		if (finished != null)
		{
			finished();
		}
	}
}
