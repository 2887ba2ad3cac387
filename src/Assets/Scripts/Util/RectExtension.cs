/*
 * Extension helpers that return new Rects, either grown evenly around their centre or shifted by
 * an offset.
 */
using UnityEngine;

public static class RectExtension {

	/// <summary>
	/// Example: (10,10,100,50).Push(4) gives (8,8,104,54).
	/// </summary>
	public static Rect Push(this Rect original, float offset) {
		float h = offset * 0.5f;
		return new Rect(original.x - h, original.y - h, original.width + offset, original.height + offset);
	}

	public static Rect Move(this Rect original, Vector2 position) {
		return new Rect(original.x + position.x, original.y + position.y, original.width, original.height);
	}
}
