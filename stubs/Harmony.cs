// Stand-in for the loader's own Harmony build, which has UnpatchSelf; the served Lib.Harmony does
// the patching, and this hands on to it.
namespace HarmonyLib
{
	public static class HarmonyUnpatchSelf
	{
		/// <summary>
		/// Removes every patch this Harmony instance made.
		/// </summary>
		public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
	}
}
