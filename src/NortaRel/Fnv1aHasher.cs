/// <summary>
/// Hashes a string by XOR-ing each UTF-16 char into a 32-bit value and multiplying by a fixed
/// constant with wraparound; null gives 0.
/// </summary>
internal sealed class Fnv1aHasher
{
    internal static uint ComputeHash(string text)
    {
        uint hash = 0;
        uint index;
        if (text != null)
        {
            hash = 2166136261u;
            for (index = 0; index < text.Length; index++)
            {
                hash = ((uint)text[(int)index] ^ hash) * 16777619u;
            }
        }
        return hash;
    }
}
