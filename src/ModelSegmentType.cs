/// <summary>
/// Kinds of ship segment. Prefab and connector names are matched against these names as
/// substrings, the first in this order winning (ModelSegment.GetConnectorType/GetPrefabType).
/// </summary>
public enum ModelSegmentType
{
    None,
    BaseStart,
    Core,
    Engine,
    Gun,
    Flap,
    Front,
    L_Wing,
    R_Wing,
    Attached,
}
