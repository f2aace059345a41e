/*
 * Map helpers: radius and bounds checks on Vector2Int grids, sprite sorting orders from map rows,
 * camera layers by depth, and tests over terrain, terraform and building enums. Resource and
 * tooltip types convert by matching enum names, penalties map to the resource they lack, and
 * EDiscovery tests work on bit masks. Terrain upgrades use the negative encoding of ETerrainType,
 * and scan effort reads its speeds from Config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class HelperTools
{
    #region Grid

    /// <summary>
    /// The same disc as Location.GetLocationsInRadius, centre included, with bounds as an exclusive
    /// maximum from zero.
    /// </summary>
    public static List<Vector2Int> GetLocationsInRadius(this Vector2Int center, float radius, Vector2Int bounds)
    {
        List<Vector2Int> locations = new List<Vector2Int>();
        int r = Mathf.FloorToInt(radius);
        for (int dx = -r; dx <= r; dx++)
        {
            for (int dy = -r; dy <= r; dy++)
            {
                Vector2Int location = new Vector2Int(center.x + dx, center.y + dy);
                if (dx * dx + dy * dy <= radius * radius && IsInSquare(location, bounds))
                    locations.Add(location);
            }
        }
        return locations;
    }

    public static bool IsInSquare(Vector2Int location, Vector2Int bounds)
    {
        return location.x >= 0 && location.y >= 0 && location.x < bounds.x && location.y < bounds.y;
    }

    public static RectTransform ToRect(this Transform transform)
    {
        // An explicit cast, so a Transform that is not a RectTransform throws
        // InvalidCastException.
        return (RectTransform)transform;
    }

    public static Location ToLocation(this EDirection direction)
    {
        // The unit step of a direction, e.g. Top gives (0, 1, 0) and Above gives (0, 0, -1).
        return Location.Zero.GetNeighbor(direction);
    }

    #endregion

    #region Sorting

    // Lower rows are nearer and drawn over higher ones; each row leaves room for the offsets the views add.
    public static int SortingOrderY_Positive(Location location, Location dimension)
    {
        // Example: map height 20 gives row 3 the value 170 and row 4 the value 160, so the lower
        // row sorts in front.
        return (dimension.y - location.y) * 10;
    }

    // Ground layers, below everything else, one step per column (views subtract x).
    public static int SortingOrderY_Negative(Location location, Location dimension)
    {
        // Example: width 8 gives row 0 the value -10 and row 1 the value -20; each row spans width
        // + 2 steps, so subtracting an x up to 7 stays above the next row.
        return -(location.y + 1) * (dimension.x + 2);
    }

    public static int SortingOrder(Location location, Location dimension)
    {
        // The + 5 puts the object midway in its row's band of 10, e.g. row 3 of height 20 gives
        // 175.
        return SortingOrderY_Positive(location, dimension) + 5;
    }

    // The camera of a depth shows layer depth + 6 (CameraBehavior.SetLevelDepthLayer).
    public static void SetDepthLayerToAll(GameObject gameObject, int depth)
    {
        // true includes inactive children, and the root is set too since GetComponentsInChildren
        // returns its own Transform; depth 0 gives layer 6.
        foreach (Transform child in gameObject.GetComponentsInChildren<Transform>(true))
        {
            child.gameObject.layer = depth + 6;
        }
    }

    #endregion

    #region Terrain

    public static bool IsWall(ETerrainType terrain)
    {
        return terrain == ETerrainType.Wall || terrain == ETerrainType.WallSolid;
    }

    public static bool IsDeposit(this ETerrainType terrain)
    {
        return terrain == ETerrainType.Mineral || terrain == ETerrainType.Silicon || terrain == ETerrainType.RareMetal;
    }

    // -(t) - 100 marks a forced upgrade to t; the same map decodes it.
    public static ETerrainType UpgradedType(this ETerrainType terrain)
    {
        // Applying it twice gives back the start: Water (0) becomes -100 and -100 becomes 0;
        // Mountain becomes -101.
        return (ETerrainType)(-(int)terrain - 100);
    }

    public static int GetScanEffort(ETerrainType terrain, bool isSpeleologist)
    {
        if (IsWall(terrain))
        {
            // A speleologist scans any wall at the regular speed; otherwise plain and solid walls
            // have their own speeds, as do mountains.
            return isSpeleologist ? Config.SCANNER_SPEED_REGULAR : terrain == ETerrainType.Wall ? Config.SCANNER_SPEED_WALL : Config.SCANNER_SPEED_STRONG_WALL;
        }
        return terrain == ETerrainType.Mountain ? Config.SCANNER_SPEED_MOUNTAIN : Config.SCANNER_SPEED_REGULAR;
    }

    public static bool IsCondition(ETerraformType type)
    {
        return type == ETerraformType.HasCanyon || type == ETerraformType.HasFlat || type == ETerraformType.HasMountain;
    }

    #endregion

    #region Buildings

    public static bool IsElevator(this EBuildingType type)
    {
        return type == EBuildingType.ElevatorTop || type == EBuildingType.ElevatorBottom;
    }

    public static bool IsUtility(this EBuildingType type)
    {
        return type == EBuildingType.PowerLine || type == EBuildingType.PowerLineStrong || type == EBuildingType.WaterPipe || type == EBuildingType.WaterPipeStrong;
    }

    // A strong line or pipe also carries what a regular one does.
    public static EBuildingType[] ConnectedTypes(EBuildingType type)
    {
        // The regular and the strong type of a line or pipe give the same pair, strong first; any
        // other type gives only itself.
        switch (type)
        {
            case EBuildingType.PowerLine:
            case EBuildingType.PowerLineStrong:
                return new[] { EBuildingType.PowerLineStrong, EBuildingType.PowerLine };
            case EBuildingType.WaterPipe:
            case EBuildingType.WaterPipeStrong:
                return new[] { EBuildingType.WaterPipeStrong, EBuildingType.WaterPipe };
            default:
                return new[] { type };
        }
    }

    public static Color GetHighlightedColor(EBuildingType type)
    {
        switch (type)
        {
            case EBuildingType.PowerLine:
            case EBuildingType.PowerLineStrong:
                return Color.yellow;
            case EBuildingType.WaterPipe:
            case EBuildingType.WaterPipeStrong:
                return Color.cyan;
            default:
                return Color.white;
        }
    }

    #endregion

    #region Conversions

    public static TooltipArea.ETooltipType ToETooltipType(this EResourceType resourceType)
    {
        // House maps by hand to Houses; other values map to the tooltip type of the same name, or
        // None when there is none.
        if (resourceType == EResourceType.House)
        {
            return TooltipArea.ETooltipType.Houses;
        }
        return Enum.TryParse(resourceType.ToString(), out TooltipArea.ETooltipType tooltipType) ? tooltipType : TooltipArea.ETooltipType.None;
    }

    public static bool ToEResourceType(this TooltipArea.ETooltipType tooltipType, out EResourceType resourceType)
    {
        if (tooltipType == TooltipArea.ETooltipType.Houses)
        {
            resourceType = EResourceType.House;
            return true;
        }
        // Parsing also accepts number strings, which an undefined value prints as, so IsDefined
        // checks the result is a declared resource.
        return Enum.TryParse(tooltipType.ToString(), out resourceType) && Enum.IsDefined(typeof(EResourceType), resourceType);
    }

    public static EResourceType ToEResource(this Building.EPenalty penalty)
    {
        switch (penalty)
        {
            case Building.EPenalty.NoElectricity: return EResourceType.Energy;
            case Building.EPenalty.NoWater: return EResourceType.Water;
            case Building.EPenalty.NoSpices: return EResourceType.Spices;
            case Building.EPenalty.NoWorkers: return EResourceType.Workers;
            // Any other penalty throws instead of giving a resource.
            default: throw new ArgumentOutOfRangeException(nameof(penalty), penalty, null);
        }
    }

    public static int GetFlagExcluding(this EDiscovery state, EDiscovery excluded)
    {
        // Clears the excluded bits and returns the rest as an int; a state with bits 2 and 4 set,
        // excluding 2, gives 4.
        return (int)(state & ~excluded);
    }

    public static bool IsIn(this EDiscovery state, params EDiscovery[] flags)
    {
        foreach (EDiscovery flag in flags)
        {
            // True when any bit of any flag is set in state, not only when all are; a zero flag
            // never matches.
            if ((state & flag) != 0)
            {
                return true;
            }
        }
        return false;
    }

    #endregion
}
