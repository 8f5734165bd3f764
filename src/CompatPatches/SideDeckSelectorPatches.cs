/*
 * Registers a Harmony prefix on the side deck selector screen's OnEnable. The prefix records the
 * screen the back button would return to in Plugin.plugin.screenBeforeSDS, triggers the continue
 * button's selection, and skips the original OnEnable. The print calls write the patch type and
 * its Prefix method to the log before patching.
 */
using HarmonyLib;
using InscryptionAPI.Ascension;
using Infiniscryption.SideDecks.UserInterface;
using UnityEngine;

namespace CustomSideDeck.CompatPatches
{
	internal class SideDeckSelectorPatches
	{
		public static void Patch(Harmony harmony)
		{
			MonoBehaviour.print("!!!");
			MonoBehaviour.print(typeof(SideDeckSelectorScreen_OnEnable_Patch));
			MonoBehaviour.print(typeof(SideDeckSelectorScreen_OnEnable_Patch).GetMethod("Prefix"));
			MonoBehaviour.print("!!!");
			// Prefix is found by name through reflection, so renaming it or making it non-public
			// leaves GetMethod returning null.
			harmony.Patch(
				original: typeof(SideDeckSelectorScreen).GetMethod("OnEnable"),
				prefix: new HarmonyMethod(typeof(SideDeckSelectorScreen_OnEnable_Patch).GetMethod("Prefix"))
			);
		}
		
		public class SideDeckSelectorScreen_OnEnable_Patch
		{
			public static bool Prefix(SideDeckSelectorScreen __instance)
			{
				Plugin.plugin.screenBeforeSDS = __instance.backButton.screenToReturnTo;
				__instance.continueButton.CursorSelectStarted(__instance.continueButton);
				// Returning false tells Harmony not to run the original OnEnable.
				return false;
			}
		}
	}
}
