/*
 * Immediate-mode GUI helpers that draw each control twice: a copy shifted down and right in
 * ConstantManager.SHADOW_COLOR, then the real one in the current GUI.color, which is restored in
 * between.
 */
using UnityEngine;

public static class GuiManager
{
    public enum ShadowType
    {
        Tiny,
        Small,
        Big
    }

    // Draws the control's drop shadow, then the control itself
    public static bool ShadowButton(Rect rect, GUIContent content, GUIStyle style, ShadowType type)
    {
        Color color = GUI.color;
        GUI.color = ShadowColor(color);
        // The shadow is a Label, so only the real Button reacts and its click is returned.
        GUI.Label(ShadowRect(rect, type), content, style);
        GUI.color = color;
        return GUI.Button(rect, content, style);
    }

    public static void ShadowTexture(Rect rect, Texture texture, ShadowType type, ScaleMode mode)
    {
        Color color = GUI.color;
        GUI.color = ShadowColor(color);
        GUI.DrawTexture(ShadowRect(rect, type), texture, mode);
        GUI.color = color;
        GUI.DrawTexture(rect, texture, mode);
    }

    private static Color ShadowColor(Color color)
    {
        Color shadow = ConstantManager.SHADOW_COLOR;
        // The shadow takes the control's transparency, so it fades with it.
        shadow.a *= color.a;
        return shadow;
    }

    private static Rect ShadowRect(Rect rect, ShadowType type)
    {
        // Offsets are scaled to an 800-pixel-high screen: Small on a 1600-pixel screen is 8
        // pixels.
        float offset = (type == ShadowType.Tiny ? 2f : type == ShadowType.Small ? 4f : 8f) * Screen.height / 800f;
        return new Rect(rect.x + offset, rect.y + offset, rect.width, rect.height);
    }
}
