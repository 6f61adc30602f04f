/*
 * Text helpers of the wrapper, imported with "using static" by the section classes; none of its
 * members is used by the built code, so it holds none.
 */
namespace sFndCLIWrapper
{
    public static class StringTranslations
    {
    }
}
