/*
 * Four named 32-bit starting words, A to D, for MD5 state.
 */
namespace MD5lib
{
    public enum MD5InitializerConstant : uint
    {
        A = 0x67452301,
        B = 0xefcdab89,
        C = 0x98badcfe,
        D = 0x10325476
    }
}
