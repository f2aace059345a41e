/*
 * Defines the common shape of an offer shown to the player: id, round, depot cost, description and
 * state. It also declares activation, state refresh, and the texts and detail rows used by the
 * offer views.
 */
using UnityEngine;

public abstract class TransitOffer
{
    public abstract int Id { get; }
    public abstract int Round { get; }
    public EOfferState State { get; protected set; }
    public abstract int Depots { get; }
    public abstract string Description { get; }

    public abstract void Activate(PlayData playData);
    public abstract void RefreshState(PlayData playData);
    public abstract string GetUnitActionText();
    public abstract void GetUnitsDetails(PlayData playData, out ViewPoolItemUI.Detail[] detailsUp, out ViewPoolItemUI.Detail[] detailsDown, out ViewPoolItemUI.Detail detailPlatform);
    public abstract string GetBookOfferText();
}
