/// <summary>
/// Colour groups a mission can ask for. Missions are written with NONE and the briefing reads
/// NoColorRequired: both name the one "no colour" value.
/// </summary>
public enum BrickColorCategory
{
    NONE,
    NoColorRequired = NONE,
    Black,
    Grey,
    White,
    Red,
    Orange,
    Yellow,
    Brown,
    Green,
    Blue,
}
