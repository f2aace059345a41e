using System;

/// <summary>
/// Contains header data about a <see cref="PlayData"/> object.
/// </summary>
[Serializable]
public class PlayDataHeader : IData
{
    /// <summary>
    /// Random seed used to initialize map and generators.
    /// </summary>
    public string seed;

    /// <summary>
    /// Unique letter-number code for multiplayer.
    /// </summary>
    public string gameplayID;

    /// <summary>
    /// True if the seed was generated randomly.
    /// </summary>
    public bool isSeedRandom;

    /// <summary>
    /// Version of the game that was used.
    /// </summary>
    public string gameVersion;

    /// <summary>
    /// Date and time the game was saved.
    /// </summary>
    public JsonDateTime dateTime;

    /// <summary>
    /// Preview image that shows the state of the map.
    /// </summary>
    public byte[] previewImage;

    /// <summary>
    /// Save slot number.
    /// </summary>
    public string slotNumber;

    /// <summary>
    /// Game mode of this save.
    /// </summary>
    public EGameMode gameMode;

    /// <summary>
    /// The scenario the opened save was based on.
    /// </summary>
    public string scenarioId;

    /// <summary>
    /// The population of this save.
    /// </summary>
    public int population;

    public int objectiveIndex = -1;

    public int turnNumber = 1;
}
