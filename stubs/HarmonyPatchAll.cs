// Stand-in for HarmonyX's Harmony.PatchAll(Type), which Lib.Harmony lacks: applies the patches of that one type.
using System;

namespace HarmonyLib
{
    public static class HarmonyPatchAllType
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
