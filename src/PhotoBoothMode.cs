/// <summary>
/// What the photo booth shows: the camera view or the ship.
/// </summary>
public enum PhotoBoothMode
{
    CAMERA,
    SHIP,
}
