/// <summary>
/// The hangar camera move under way, if any.
/// </summary>
public enum HangarAnimation
{
    None,
    FromTunnel,
    ToTunnel,
    ToGarage,
    FromGarage,
}
