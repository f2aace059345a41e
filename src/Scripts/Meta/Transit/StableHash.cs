// string.GetHashCode() changes from one run to the next on .NET; seeds saved with a game need a hash that does not.
public static class StableHash
{
    public static int GetStableHashCode(this string value)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in value)
            {
                // FNV-1a: xor each UTF-16 char, then multiply by the prime, wrapping inside
                // unchecked.
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }
}
