using UnityEngine;

/// <summary>
/// Maps screen positions into the NGUI root's local space: a virtual screen of the size given to
/// Setup, centred on the origin, scaled to fit the real screen's height.
/// </summary>
public static class NGUIPosition
{
	public static float Width { get; private set; }
	public static float Height { get; private set; }

	public static void Setup(float width, float height)
	{
		Width = width;
		Height = height;
	}

	public static Vector2 TouchPosToNGUILocalPos(Vector2 screenPos)
	{
		float scale = Height / Screen.height;
		return new Vector2((screenPos.x - Screen.width * 0.5f) * scale, (screenPos.y - Screen.height * 0.5f) * scale);
	}
}
