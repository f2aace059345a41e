/// <summary>
/// Campaign ids; Campaign_1 is an alias of Classic, so both equal 1.
/// </summary>
public enum ECampaign
{
    Casual = 0,
    Classic = 1,
    Campaign_1 = Classic
}
