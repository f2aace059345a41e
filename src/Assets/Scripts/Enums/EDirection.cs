// Declaration order builds the cross masks: the four planar directions first.
public enum EDirection
{
    Top,
    Right,
    Bottom,
    Left,
    Above,
    Under
}
