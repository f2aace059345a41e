/*
 * Draws a dust storm event on the board. Show places pooled StormTile objects on each grid cell
 * inside the storm circle and on a ring of edge cells around it. It also flags the board tiles
 * that are in the storm and starts a hurricane cloud. Update then strikes lightning on random
 * interior tiles at a rate scaled by how much of the circle is filled. Move tweens the whole
 * object and shifts the tile locations and sorting orders, and Hide clears the flags and empties
 * the pool once the fade-out has run. Show must run first, because the other methods use the
 * level, hurricane and pool it sets up.
 */
using System.Collections.Generic;

using UnityEngine;

public class DustStormDisplay : MonoBehaviour
{
    /// <summary>
    /// After Show, the interior tiles come first in this pool, followed by the edge tiles.
    /// </summary>
    private List<StormTile> stormTilesPool = new List<StormTile>();
    private DustStormEvent data;
    private GameObject stormTilePrefab;
    private GameObject stormCloudAnimationPrefab;
    private Level level;
    private HurricaneController hurricane;
    /// <summary>
    /// Filled cells divided by the circle's area. For example, radius 2 with 13 cells gives
    /// 13/(π·4) ≈ 1.03, so bolts come about every 20/1.03 ≈ 19.4 seconds.
    /// </summary>
    private float sizeModifier;

    public const float STORM_ANIMATION_TIME = 1f;
    private const float BOLT_PERIOD = 20;

    /// <summary>
    /// Seconds left until the next bolt attempt.
    /// </summary>
    private float timeTillBolt;
    public bool IsActive => data != null && data.isActive;

    void Update()
    {
        if (IsActive)
        {
            if (timeTillBolt > 0)
            {
                timeTillBolt -= Time.deltaTime;
                return;
            }
            // Assumes Show has filled the pool. Edge tiles can be picked too; they play no bolt
            // but still reset the timer, which lowers the real bolt rate.
            StormTile stormTile = stormTilesPool[Random.Range(0, stormTilesPool.Count)];
            if (!stormTile.IsOnEdge)
            {
                stormTile.PlayBoltAnimation();
            }
            // The interval is jittered by ±20% so that bolts don't land on a fixed beat.
            timeTillBolt = (BOLT_PERIOD / sizeModifier) * Random.Range(0.8f, 1.2f);
        }
    }
    public void Show(Level level, GameObject stormTilePrefab, GameObject stormCloudAnimationPrefab, DustStormEvent dustStormEvent)
    {
        this.level = level;
        this.stormTilePrefab = stormTilePrefab;
        data = dustStormEvent;
        dustStormEvent.isActive = true;
        List<Location> locationsToInitWithAlpha = new List<Location>();
        List<Location> stormLocations = new List<Location>();
        // Scans the board bounds widened by radius + 1 on every side, so the circle and its ring
        // get tiles even beyond the board.
        for (int x = -(int)data.radius - 1; x <= level.Dimension.x + (int)data.radius + 1; x++)
        {
            for (int y = -(int)data.radius - 1; y <= level.Dimension.y + (int)data.radius + 1; y++)
            {
                Location location = new Location(x, y);
                //Inside
                if (location.IsInCircleXY(data.currentLocation, data.radius))
                {
                    stormLocations.Add(location);
                    // Only cells that are on the board have a Tile whose storm flag can be set.
                    if (location.IsInSquareXY(level.Dimension))
                    {
                        level.GetTile(location).SetInStorm(true);
                    }
                }
                //Outside
                else
                {
                    // Cells outside the circle are cleared, which removes flags left by an earlier
                    // Show.
                    if (location.IsInSquareXY(level.Dimension))
                    {
                        level.GetTile(location).SetInStorm(false);
                    }
                    // Cells within 1.22 beyond the radius form the soft edge ring.
                    if (location.IsInCircleXY(data.currentLocation, data.radius + 1.22f))
                    {
                        locationsToInitWithAlpha.Add(location);
                    }
                }
            }
        }
       // Resizes the pool to exactly one tile per interior cell plus one per edge cell.
       HelperTools.NormalizePool<StormTile>(ref stormTilesPool, stormTilePrefab, transform, stormLocations.Count + locationsToInitWithAlpha.Count);
        int index = 0;
        foreach (Location location in stormLocations)
        {
            stormTilesPool[index].Show(level, location, data.currentLocation, data.radius);
            index++;
        }
        foreach (Location location in locationsToInitWithAlpha)
        {
            // The mask order is up, right, down, left. StormTile uses the position of a true entry
            // to pick its shadow rotation.
            stormTilesPool[index].Show(level, location, data.currentLocation, data.radius, new bool[] {
                stormLocations.Contains(location + new Location(0,1)),
                stormLocations.Contains(location + new Location(1,0)),
                stormLocations.Contains(location + new Location(0,-1)),
                stormLocations.Contains(location + new Location(-1,0)),
            });
            index++;
        }

        // The cloud is created once and reused on later shows.
        if(hurricane == null)
            hurricane = Instantiate(stormCloudAnimationPrefab, this.transform).GetComponent<HurricaneController>();
        // The cloud sorts by the lower-left corner of the storm's bounding square, which is the
        // center minus the truncated radius.
        hurricane.Init(dustStormEvent.currentLocation, HelperTools.SortingOrder(dustStormEvent.currentLocation - new Location((int)dustStormEvent.radius,
            (int)dustStormEvent.radius), level.Dimension));
        hurricane.ToggleDisplay(true);
        // Radius 3 with 29 cells gives about 29/28.3 ≈ 1.03.
        sizeModifier = stormLocations.Count / (Mathf.PI * data.radius * data.radius);
        timeTillBolt = (BOLT_PERIOD / sizeModifier) * Random.Range(0.8f, 1.2f);
        data.isActive = true;
    }
    public void Hide()
    {
        if (data != null)
        {
            data.isActive = false;
        }

        // Board flags must be cleared here, because the tiles hold the only record of which cells
        // were in the storm.
        foreach (StormTile stormTile in stormTilesPool)
        {
            if (stormTile.Location.IsInSquareXY(Location.Zero, level.Dimension))
            {
                level.GetTile(stormTile.Location).SetInStorm(false);
            }
            stormTile.Hide();
        }
        // Shrinking the pool waits STORM_ANIMATION_TIME so the tiles' fade-out tweens can finish
        // first.
        GameManager.Instance.DelayMethod(() =>
        {
            HelperTools.NormalizePool<StormTile>(ref stormTilesPool, stormTilePrefab, transform, 0);
        }, STORM_ANIMATION_TIME);

        hurricane.ToggleDisplay(false);
    }
    public void SetMaterial(Material[] material)
    {
        hurricane.SetMaterial(material);
        foreach (StormTile stormTile in stormTilesPool)
        {
            stormTile.SetMaterial(material);
        }
    }
    public void Move(DustStormEvent dustStormEvent, Location oldLocation)
    {
        Location offset = dustStormEvent.currentLocation - oldLocation;
        // When the storm moves up, or right with no vertical change, locations and sorting are
        // updated after the tween completes. Otherwise they are updated at once, while the tween
        // starts.
        if (offset.y > 0 || (offset.y == 0 && offset.x > 0))
        {
            // Moves this whole object, so the child tiles move on screen. Their stored Location is
            // shifted separately in UpdateStormLocations.
            LeanTween.move(gameObject, transform.position + (dustStormEvent.currentLocation - oldLocation).ToWorldCoordinates(0), STORM_ANIMATION_TIME)
                .setEase(LeanTweenType.easeOutQuart).setOnComplete(() =>
            {
                UpdateStormLocations(dustStormEvent, offset);
            });
        }
        else
        {
            LeanTween.move(gameObject, transform.position + (dustStormEvent.currentLocation - oldLocation).ToWorldCoordinates(0), STORM_ANIMATION_TIME)
                .setEase(LeanTweenType.easeOutQuart);
            UpdateStormLocations(dustStormEvent, offset);
        }
    }

    /// <summary>
    /// Clears the flags at the old cells, shifts every tile by the offset, then flags the new
    /// cells. Edge tiles never flag board tiles.
    /// </summary>
    private void UpdateStormLocations(DustStormEvent dustStormEvent, Location offset)
    {
        foreach (StormTile stormTile in stormTilesPool)
        {
            if (stormTile.Location.IsInSquareXY(Location.Zero, level.Dimension))
            {
                level.GetTile(stormTile.Location).SetInStorm(false);
            }
        }

        UpdateOrder(dustStormEvent, offset);

        foreach (StormTile stormTile in stormTilesPool)
        {
            if (stormTile.Location.IsInSquareXY(Location.Zero, level.Dimension) && !stormTile.IsOnEdge)
            {
                level.GetTile(stormTile.Location).SetInStorm(true);
            }
        }
    }

    private void UpdateOrder(DustStormEvent dustStormEvent, Location offset)
    {
        foreach (var storm in stormTilesPool)
        {
            // Pooled objects that are inactive are skipped, so their Location does not shift.
            if (storm.gameObject.activeSelf)
                storm.UpdateOrder(offset);
        }
        // Uses the same corner-based sorting order as Show, recomputed for the new center.
        hurricane.UpdateSortingOrder(HelperTools.SortingOrder(dustStormEvent.currentLocation
            - new Location((int)dustStormEvent.radius, (int)dustStormEvent.radius), level.Dimension));
    }
}
