/// <summary>
/// The brick colours a ship can be painted in. Each value is the colour packed as 0xRRGGBBAA (see
/// BrickColorUtils.ToColor32) and each name spells the RGB part. The extras give the display name,
/// the place in the picker and whether the picker offers the colour.
/// </summary>
public enum BrickColor : uint
{
    [BrickColorExtras(Name = "White", Order = 0)]
    Color0xFFFFFF = 0xFFFFFFFF,
    [BrickColorExtras(Name = "Pale Grey", Order = 1)]
    Color0xE8E7E5 = 0xE8E7E5FF,
    [BrickColorExtras(Name = "Light Grey", Order = 2)]
    Color0xCBC8C1 = 0xCBC8C1FF,
    [BrickColorExtras(Name = "Grey", Order = 3)]
    Color0x7C7C7C = 0x7C7C7CFF,
    [BrickColorExtras(Name = "Dark Grey", Order = 4)]
    Color0x535353 = 0x535353FF,
    [BrickColorExtras(Name = "Charcoal", Order = 5)]
    Color0x262626 = 0x262626FF,
    [BrickColorExtras(Name = "Black", Order = 6)]
    Color0x101010 = 0x101010FF,
    [BrickColorExtras(Name = "Bright Red", Order = 7)]
    Color0xD80008 = 0xD80008FF,
    [BrickColorExtras(Name = "Red", Order = 8)]
    Color0xB5241D = 0xB5241DFF,
    [BrickColorExtras(Name = "Deep Red", Order = 9)]
    Color0xA10000 = 0xA10000FF,
    [BrickColorExtras(Name = "Dark Red", Order = 10)]
    Color0x8F2B2B = 0x8F2B2BFF,
    [BrickColorExtras(Name = "Orange", Order = 11)]
    Color0xF66D0D = 0xF66D0DFF,
    [BrickColorExtras(Name = "Amber", Order = 12)]
    Color0xFFB801 = 0xFFB801FF,
    [BrickColorExtras(Name = "Yellow", Order = 13)]
    Color0xFFCC3D = 0xFFCC3DFF,
    [BrickColorExtras(Name = "Pale Yellow", Order = 14)]
    Color0xFED36A = 0xFED36AFF,
    [BrickColorExtras(Name = "Tan", Order = 15)]
    Color0xBAAD94 = 0xBAAD94FF,
    [BrickColorExtras(Name = "Sand", Order = 16)]
    Color0xB09A72 = 0xB09A72FF,
    [BrickColorExtras(Name = "Brown", Order = 17)]
    Color0x995C18 = 0x995C18FF,
    [BrickColorExtras(Name = "Dark Brown", Order = 18)]
    Color0x48383B = 0x48383BFF,
    [BrickColorExtras(Name = "Sand Green", Order = 19)]
    Color0x7A8A66 = 0x7A8A66FF,
    [BrickColorExtras(Name = "Blue Grey", Order = 20)]
    Color0xB2C3CA = 0xB2C3CAFF,
    [BrickColorExtras(Name = "Blue", Order = 21)]
    Color0x014691 = 0x014691FF,
}
