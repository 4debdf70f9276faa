/// <summary>
/// Order of the albums fetched from the server; any order but RECENT is sent as its number.
/// </summary>
public enum AlbumSortOrder
{
    RECENT,
    LIKES,
}
