// Stand-in for UnpatchSelf, which BepInEx's own fork of Harmony adds and Lib.Harmony lacks: it removes
// the patches that this Harmony instance made.
namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
