/// <summary>
/// Four directions, plus Max, whose value equals the number of directions.
/// </summary>
public enum Direction4
{
    Left,
    Up,
    Right,
    Down,
    Max
}
