using UnityEngine;

[CreateAssetMenu(fileName = "Terrain", menuName = "Terrain")]
public class TerrainInfo : ScriptableObject
{
    /// <summary>
    /// 地貌类型
    /// </summary>
    public ETerrainType type;

    public string Title
    {
        get
        {
            return HelperTools.Localize("Terrains/TITLE_" + type.ToString().ToUpper(), (string)null);
        }
    }

    public string Description
    {
        get
        {
            return HelperTools.Localize(DescriptionKey, (string)null);
        }
    }

    public string DescriptionKey
    {
        get
        {
            return "Terrains/DESCRIPTION_" + type.ToString().ToUpper();
        }
    }

    /// <summary>
    /// 地面标记
    /// </summary>
	public bool isGround;
    /// <summary>
    /// 地下标记
    /// </summary>
    public bool isUnderground;

    /// <summary>
    /// Obsolete
    /// </summary>
    public bool applyAlphaMask;

    public bool topOnTop;
    public bool hideTopUnderBuilding;

    //Is Interactive，角色可以去探索
    public bool isPointOfInterest;
    //手册是否隐藏
    public bool hideInTerraformingHandbook;

    //Main Terrain (for Underground)
	public TerrainSprites terrainSprites;
    //Bottom Layer (for Surface)
    public TerrainSprites bottomSprites;
    public TerrainSprites bottomResourceSprites;

    //Terrain main sprites (Surface)
    public TerrainSprites topSprites;
    //Terrain shadow sprites (Surface)
    public TerrainSprites shadowSprites;

    //Terrain sprite sets (of main and alpha masks)
    public TerrainSpritesSet[] terrainSpritesSets;

    //动画速度
    public float animationSpeed;

    public bool IsMultilayer
    {
        get
        {
            return !topSprites.IsEmpty || (terrainSpritesSets != null && terrainSpritesSets.Length > 0);
        }
    }

    public bool IsAvailableDepth(int depth)
    {
        return depth == 0 ? isGround : isUnderground;
    }

    /// <summary>
    /// Skins for puzzle map (forest, caves, field)
    /// </summary>
    public bool hasSkinPuzzleInfo;
    public SkinPuzzleInfo skinPuzzleInfo;

    /// <summary>
    /// Skin for cave (changes scenario camera tilemap layout)
    /// </summary>
    public bool hasSkinCaveInfo;
    public TerrainInfo skinCaveInfo;

    //Sound
    [Header("Sounds")]
    /// <summary>
    /// Ambient
    /// </summary>
    public SoundInfo soundLoop;

    /// <summary>
    /// Multiple variants of sounds
    /// </summary>
    public SoundCollectionInfo soundsCollection;

    public SoundInfo soundVisiting;

    //Sound max distance
    public int minSoundDistance = 50;
    public int maxSoundDistance = 200;
}
