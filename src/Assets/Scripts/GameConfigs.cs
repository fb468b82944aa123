/// <summary>
/// Game constants: PlayerPrefs key names, coin rewards for sharing and for watching a video,
/// scoring and tower quantities. The landing-zone tags pair by index with POINT_GROUND_CHECK, so
/// Point1 scores 1, Point5 scores 5 and Point10 scores 10; the host's land command takes one of
/// these tags.
/// </summary>
public static class GameConfigs
{
    public const string KEY_COINS = "KEY_COINS";
    public const string KEY_SHARING = "KEY_SHARING";
    public const string KEY_HOUSE_STYLE = "KEY_HOUSE_STYLE";
    public const string KEY_ARRAY_HOUSE_STYLE = "KEY_ARRAY_HOUSE_STYLE";
    public const string KEY_RECORD = "KEY_RECORD";
    public const string KEY_BEST_RECORD = "KEY_BEST_RECORD";
    public const string KEY_BEST_SCORE = "KEY_BEST_SCORE";

    public const int COIN_SHARING = 100;
    public const int COIN_WATCH_VIDEO = 300;

    public const int TARGET_POINT = 20;
    public const int QUANTITY_FIRST_TOWER = 3;
    public const int QUANTITY_BONUS_TOWER = 2;

    // Landing zones on top of a block, and their points: the centre zone is the perfect one.
    public static readonly string[] TAG_GROUND_CHECK = { "Point1", "Point5", "Point10" };
    public static readonly int[] POINT_GROUND_CHECK = { 1, 5, 10 };

    public const bool ENABLE_FACEBOOK_LOGIN = false;
}
