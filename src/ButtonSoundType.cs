/// <summary>
/// The click sounds a button can play; ButtonSound has a resource for each value.
/// </summary>
public enum ButtonSoundType
{
    GENERIC_OK,
    GENERIC_OK2,
    DENY,
    GENERIC_CLICK,
}
