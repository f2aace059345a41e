// 0 is the normal emotion.
public enum ECharacterEmotion
{
    Agree = 1,
    Smile,
    Serious,
    Talk
}
