// Offers sort by descending state: active, open, closed.
public enum EOfferState
{
    Close,
    Open,
    Active
}
