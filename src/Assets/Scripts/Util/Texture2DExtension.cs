/*
 * Turns textures into sprites pivoted at their centre and hands posterizing on to ImageProcessor.
 */
using UnityEngine;

public static class Texture2DExtension {

	public static Sprite ToSprite(this Texture2D original) {
        if(original == null) {
            return null;
        }

        return Sprite.Create(original, new Rect(0, 0, original.width, original.height), 0.5f * Vector2.one);
    }

	/// <summary>
	/// This overload is not an extension method, so it must be called as
	/// Texture2DExtension.ToSprite(texture, rect).
	/// </summary>
	public static Sprite ToSprite(Texture2D original, Rect rect) {
        return Sprite.Create(original, rect, 0.5f * Vector2.one);
    }

	public static Texture2D Posterize(this Texture2D original, int levels) {
        return ImageProcessor.Posterize(original, levels);
    }
}
