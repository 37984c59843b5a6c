using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class BigTextManager : SceneSingleton<BigTextManager> {

	public enum EpicStyle { Default, SigMove, MainEvent, BossOnlyStart, BossOnlyEnd };

	class QueuedText {
		public EpicElement element;
		public bool showDuringGuide;
	}

	[SerializeField] EpicElement defaultPrefab;
	[SerializeField] SigMoveEpicElement sigMovePrefab;
	[SerializeField] MainEventElement mainEventPrefab;
	[SerializeField] MainEventElement bossOnlyStartPrefab;
	[SerializeField] BossOnlyEndEventElement bossOnlyEndPrefab;

	readonly List<QueuedText> queue = new List<QueuedText>();
	EpicElement current;
	bool currentEnding;

	public EpicElement EnqueueText(string text, Color color, EpicStyle style, bool showDuringGuide = false, bool alwaysShow = false, float holdTime = 0.1f, EpicElement.EndAnimation endAnimation = EpicElement.EndAnimation.FadeOut, int fontSize = 0) {
		queue.RemoveAll(q => q.element == null);
		if (!alwaysShow && queue.Count >= ConfigManager.instance.BigTextManagerQueueMax) {
			return null;
		}

		EpicElement element = CreateElement(style);
		element.holdTime = holdTime;
		element.endAnimation = endAnimation;

		Text label = element.BigText();
		if (label != null) {
			if (text == null) {
				label.gameObject.SetActive(false);
			}
			else {
				label.text = text;
			}
			label.color = color;
			if (fontSize > 0) {
				label.fontSize = fontSize;
			}
		}

		queue.Add(new QueuedText { element = element, showDuringGuide = showDuringGuide });
		return element;
	}

	public EpicElement EnqueueTerm(string term, Color color, EpicStyle style, bool showDuringGuide = false, bool alwaysShow = false, float holdTime = 0.1f, EpicElement.EndAnimation endAnimation = EpicElement.EndAnimation.FadeOut, int fontSize = 0) {
		string text = term == null ? null : LocalizationManager.GetTermTranslation(term);
		return EnqueueText(text, color, style, showDuringGuide, alwaysShow, holdTime, endAnimation, fontSize);
	}

	void Update() {
		if (current != null && !currentEnding) {
			return;
		}

		queue.RemoveAll(q => q.element == null);
		bool guideRunning = GuideManager.instance.ActiveGuide != null;
		for (int i = 0; i < queue.Count; i++) {
			if (guideRunning && !queue[i].showDuringGuide) {
				continue;
			}

			EpicElement next = queue[i].element;
			queue.RemoveAt(i);
			current = next;
			currentEnding = false;
			next.OnEndAnimationStart += () => {
				if (current == next) {
					currentEnding = true;
				}
			};
			next.BeEpic();
			return;
		}
	}

	EpicElement CreateElement(EpicStyle style) {
		EpicElement prefab = defaultPrefab;
		switch (style) {
			case EpicStyle.SigMove:
				prefab = sigMovePrefab;
				break;
			case EpicStyle.MainEvent:
				prefab = mainEventPrefab;
				break;
			case EpicStyle.BossOnlyStart:
				prefab = bossOnlyStartPrefab;
				break;
			case EpicStyle.BossOnlyEnd:
				prefab = bossOnlyEndPrefab;
				break;
		}
		if (prefab == null) {
			prefab = defaultPrefab;
		}
		if (prefab != null) {
			return Instantiate(prefab, transform);
		}

		GameObject go = new GameObject(style.ToString(), typeof(RectTransform), typeof(CanvasGroup));
		go.transform.SetParent(transform, false);
		GameObject label = new GameObject("Text", typeof(RectTransform));
		label.transform.SetParent(go.transform, false);
		label.AddComponent<Text>();
		return go.AddComponent<EpicElement>();
	}
}
