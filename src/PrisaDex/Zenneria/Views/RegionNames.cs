/*
 * Holds a region name whose string value equals its identifier.
 */
namespace PrisaDex.Zenneria.Views;

public static class RegionNames
{
    public const string Ls346AboutViewAdSpace = nameof(Ls346AboutViewAdSpace);
}
