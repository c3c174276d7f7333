/*
 * Stand-in for the two calls of HarmonyX, the Harmony build the loader ships, that Lib.Harmony
 * lacks: PatchAll(Type) and UnpatchSelf(). Both hand on to Lib.Harmony.
 */
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// Applies the patches declared by the attributes of one patch class.
        public static void PatchAll(this Harmony harmony, System.Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }

        /// Removes every patch this Harmony instance applied.
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
