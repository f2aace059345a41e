/*
 * Holds a spaceship's sprite frame sets for flying, changing speed, landing, lifting off and
 * staying, stored as a ScriptableObject asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SpaceShipAnimInfo", menuName = "Data/Anim/SpaceShipAnimInfo")]
public class SpaceShipAnimInfo : ScriptableObject
{
    public Sprite[] Flying;
    public Sprite[] Accelerating;
    public Sprite[] Decelerating;

    public Sprite[] LandingLoop;
    public Sprite[] Landing;

    public Sprite[] LiftingLoop;
    public Sprite[] Lifting;

    public Sprite[] Staying;
}
