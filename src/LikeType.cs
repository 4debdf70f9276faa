/// <summary>
/// What a like is given to (LikeButton maps each to the server's name).
/// </summary>
public enum LikeType
{
    ALBUM,
    VIDEO,
}
