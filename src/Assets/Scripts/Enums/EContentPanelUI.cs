/// <summary>
/// Content panel ids 0 to 7; the next-turn panel's id is NextTurn.
/// </summary>
public enum EContentPanelUI
{
    ResTopLeft,
    ResTopRight,
    ResBottom,
    Colony,
    Book,
    NextTurn,
    Buildings,
    Terraform
}
