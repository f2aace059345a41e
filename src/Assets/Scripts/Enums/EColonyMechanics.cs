/// <summary>
/// Fifteen colony mechanics numbered 0 to 14; Default is zero, the value an unset field holds.
/// </summary>
public enum EColonyMechanics
{
    Default = 0,
    Happiness,
    Specialists,
    Subsidy,
    TradeBuy,
    TradeTerraform,
    WorkersPayment,
    PeopleLeaveFine,
    ScienceToMoney,
    Loans,
    Parties,
    Recycling,
    TechTree,
    TerraformSave,
    TerraformSave2
}
