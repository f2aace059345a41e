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

    public int[,] GenerateMap(Configuration config, int width, int height, int smoothingProcesses)
    {
        int[,] map = new int[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                map[x, y] = UnityEngine.Random.Range(0, 100) < config.fillPercent ? 1 : 0;
            }
        }
        for (int i = 0; i < smoothingProcesses; i++)
        {
            map = SmoothMap(map, config.neighborsThreshold);
        }
        return map;
    }

    private static int[,] SmoothMap(int[,] map, int neighborsThreshold)
    {
        int width = map.GetLength(0);
        int height = map.GetLength(1);
        int[,] result = new int[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                int neighbors = 0;
                for (int nx = Mathf.Max(0, x - 1); nx <= Mathf.Min(width - 1, x + 1); nx++)
                {
                    for (int ny = Mathf.Max(0, y - 1); ny <= Mathf.Min(height - 1, y + 1); ny++)
                    {
                        if ((nx != x || ny != y) && map[nx, ny] == 1)
                        {
                            neighbors++;
                        }
                    }
                }
                result[x, y] = neighbors > neighborsThreshold ? 1 : neighbors < neighborsThreshold ? 0 : map[x, y];
            }
        }
        return result;
    }

    public static void CutOutsideTiles(ref List<Vector2Int> tiles, int[,] map, int value)
    {
        tiles.RemoveAll(tile => map[tile.x, tile.y] != value);
    }
}
