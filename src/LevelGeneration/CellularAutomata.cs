using System;
using System.Collections.Generic;
using UnityEngine;

public class CellularAutomata
{
    [Serializable]
    public struct Configuration
    {
        public int fillPercent;
        // a cell fills with more filled neighbours than this, empties with fewer
        public int neighborsThreshold;

        public Configuration(int fillPercent, int neighborsThreshold)
        {
            this.fillPercent = fillPercent;
            this.neighborsThreshold = neighborsThreshold;
        }
    }

    /// <summary>
    /// A fixed number of passes, whatever the map size.
    /// </summary>
    private const int SmoothingPasses = 4;

    // cells of types 1..smoothingProcesses grow into clusters, 0 is empty; the callers read each type as a key
    public int[,] GenerateMap(Configuration config, int width, int height, int smoothingProcesses)
    {
        int[,] map = new int[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // The integer Range excludes its max, so fillPercent 30 fills about 30 of 100
                // cells with a type from 1 to smoothingProcesses.
                map[x, y] = UnityEngine.Random.Range(0, 100) < config.fillPercent ? UnityEngine.Random.Range(1, smoothingProcesses + 1) : 0;
            }
        }
        for (int i = 0; i < SmoothingPasses; i++)
        {
            // Each pass reads the previous map and writes a new array, so changes within a pass
            // never feed its neighbours.
            map = SmoothMap(map, config.neighborsThreshold, smoothingProcesses);
        }
        return map;
    }

    private static int[,] SmoothMap(int[,] map, int neighborsThreshold, int types)
    {
        int width = map.GetLength(0);
        int height = map.GetLength(1);
        int[,] result = new int[width, height];
        // Index 0 counts empty cells, so every map value must lie in 0..types.
        int[] counts = new int[types + 1];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Array.Clear(counts, 0, counts.Length);
                // Bounds are clamped, so edge cells see 5 neighbours and corners 3.
                for (int nx = Mathf.Max(0, x - 1); nx <= Mathf.Min(width - 1, x + 1); nx++)
                {
                    for (int ny = Mathf.Max(0, y - 1); ny <= Mathf.Min(height - 1, y + 1); ny++)
                    {
                        if (nx != x || ny != y)
                        {
                            counts[map[nx, ny]]++;
                        }
                    }
                }
                int neighbors = 0;
                int commonest = 1;
                for (int type = 1; type <= types; type++)
                {
                    neighbors += counts[type];
                    if (counts[type] > counts[commonest])
                    {
                        commonest = type;
                    }
                }
                // a cell fills with the commonest filled type around it
                result[x, y] = neighbors > neighborsThreshold ? commonest : neighbors < neighborsThreshold ? 0 : map[x, y];
            }
        }
        return result;
    }

    public static void CutOutsideTiles(ref List<Vector2Int> tiles, int[,] map, int value)
    {
        // Every tile must lie inside the map's bounds.
        tiles.RemoveAll(tile => map[tile.x, tile.y] != value);
    }
}
