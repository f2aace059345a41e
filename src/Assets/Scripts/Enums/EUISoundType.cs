// Values index the UI sound list of SoundPlayer.
public enum EUISoundType
{
    MouseDown,
    UIAppears,
    UIHides,
    PageFlip,
    GotResource,
    LostResource,
    TechnologyLearn,
    TerraformingAdded,
    LoanTake,
    LoanPay,
    Victory,
    GameOver,
    Mode0to50,
    Mode50to0,
    Mode0to100,
    Mode100to0,
    Mode100to50
}
