/// <summary>
/// House styles, the block kinds of a house, and the two HUD screens.
/// </summary>
public enum HouseStyle
{
    Style1,
    Style2,
    Style3,
}

public enum HouseLevelBlock
{
    BigBlock,
    RoofBlock,
    SmallBlock,
}

public enum HUD
{
    Menu,
    MainGame,
}
