// Stand-in for ArabicSupport: only the namespace and its type name, which DailyGift imports.
namespace ArabicSupport
{
    public static class ArabicFixer { }
}
