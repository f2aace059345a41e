/// <summary>
/// Screens: MainMenu is zero and the default, then Game and DailyChallenge.
/// </summary>
public enum ScreenType
{
    MainMenu,
    Game,
    DailyChallenge
}
