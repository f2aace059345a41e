// Stand-in for UnityEngine's small enums: TextAnchor, TextureFormat, FilterMode, SpriteMeshType, SystemLanguage.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum TextureFormat
    {
        R8 = 63,
        RGB24 = 3,
        RGBA32 = 4
    }

    /// <summary>
    /// Unity also has Trilinear here, and Tight in SpriteMeshType; neither exists in this stub.
    /// </summary>
    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum SpriteMeshType
    {
        FullRect
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }
}
