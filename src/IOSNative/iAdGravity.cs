/// <summary>
/// Vertical placement of an ad banner: top or bottom of the screen.
/// </summary>
public enum iAdGravity { TOP, BOTTOM }
