namespace UnityEngine.UI.Extensions
{
	public class TextWithIcons : Text
	{
		public Vector2 imageOffset = Vector2.zero;
	}
}
