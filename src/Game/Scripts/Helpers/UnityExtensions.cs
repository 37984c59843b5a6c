using System.Collections;
using System.Text;
using UnityEngine;

public static class UnityExtensions
{
	public static string GetPath(this Transform transform)
	{
		StringBuilder path = new StringBuilder(transform.name);
		for (Transform parent = transform.parent; parent != null; parent = parent.parent)
		{
			path.Insert(0, parent.name + "/");
		}
		return path.ToString();
	}

	public static GameObject[] Children(this GameObject gameObject)
	{
		Transform transform = gameObject.transform;
		GameObject[] children = new GameObject[transform.childCount];
		for (int i = 0; i < children.Length; i++)
		{
			children[i] = transform.GetChild(i).gameObject;
		}
		return children;
	}

	public static void DestroyAllChildren(this Transform transform)
	{
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			GameObject child = transform.GetChild(i).gameObject;
			child.transform.SetParent(null, false);
			Object.Destroy(child);
		}
	}

	public static void CloneRectTransform(this RectTransform rectTransform, RectTransform source)
	{
		rectTransform.anchorMin = source.anchorMin;
		rectTransform.anchorMax = source.anchorMax;
		rectTransform.pivot = source.pivot;
		rectTransform.sizeDelta = source.sizeDelta;
		rectTransform.anchoredPosition = source.anchoredPosition;
		rectTransform.localRotation = source.localRotation;
		rectTransform.localScale = source.localScale;
	}

	public static Vector3 GetPivotedLocalPosition(this RectTransform rectTransform, Vector2 pivot)
	{
		Rect rect = rectTransform.rect;
		Vector3 scale = rectTransform.localScale;
		Vector3 offset = new Vector3((pivot.x - rectTransform.pivot.x) * rect.width * scale.x, (pivot.y - rectTransform.pivot.y) * rect.height * scale.y, 0f);
		return rectTransform.localPosition + rectTransform.localRotation * offset;
	}

	public static string ToHexWithAlpha(this Color color)
	{
		Color32 c = color;
		return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
	}

	public static IEnumerator FadeAlphaRoutine(this GameObject gameObject, float from, float to, float duration, float delay = 0f)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		float elapsed = 0f;
		while (elapsed < duration && gameObject != null)
		{
			SetAlpha(gameObject, Mathf.Lerp(from, to, elapsed / duration));
			elapsed += Time.deltaTime;
			yield return null;
		}
		if (gameObject != null)
		{
			SetAlpha(gameObject, to);
		}
	}

	private static void SetAlpha(GameObject gameObject, float alpha)
	{
		CanvasGroup group = gameObject.GetComponent<CanvasGroup>();
		if (group != null)
		{
			group.alpha = alpha;
			return;
		}
		CanvasRenderer canvasRenderer = gameObject.GetComponent<CanvasRenderer>();
		if (canvasRenderer != null)
		{
			canvasRenderer.SetAlpha(alpha);
		}
	}
}
