/*
 * Harmony patches that point the game's side-deck piles at the deck held by Plugin, add that
 * deck's challenge points to the run score, retexture the side pile's card back, and take over the
 * deck review screen with a pile-choosing step. Part 1 gets Plugin.SideDeckCards as is, while Part
 * 3 gets vessel-modded clones. Plugin.InitializeSideDecks is called after game data finishes
 * loading and when an ascension run is continued. The enter and exit review patches share Plugin's
 * static pile objects, interactables and deckReviewState, and they hand the visible work to
 * Plugin's SpawnDeckPiles and CleanUpDeckPiles coroutines.
 */
using BepInEx;
using BepInEx.Configuration;
using DiskCardGame;
using HarmonyLib;
using InscryptionAPI.Card;
using InscryptionAPI.Helpers;
using Pixelplacement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Random = System.Random;


namespace CustomSideDeck
{
    class Patches
    {
        [HarmonyPatch(typeof(DiskCardGame.Part1CardDrawPiles), "SideDeckData", MethodType.Getter)]
        public class Part1CardDrawPiles_SideDeckData_Patch
        {
            public static void Postfix(ref List<DiskCardGame.CardInfo> __result, DiskCardGame.Part1CardDrawPiles __instance)
            {
                // Writes to the Unity log on every read of the getter, not once per run.
                MonoBehaviour.print("Setting side deck!");
                List<CardInfo> cards = Plugin.SideDeckCards;
                // The getter now returns Plugin's own list instance, so a caller that edits the
                // result also edits Plugin.SideDeckCards.
                __result = cards;
            }
        }
        [HarmonyPatch(typeof(DiskCardGame.Part3CardDrawPiles), "SideDeckData", MethodType.Getter)]
        public class Part3CardDrawPiles_SideDeckData_Patch
        {
            public static void Postfix(ref List<DiskCardGame.CardInfo> __result, DiskCardGame.Part3CardDrawPiles __instance)
            {
                // A new list is built on every read; an empty Plugin.SideDeckCards yields an empty
                // side deck.
                List<DiskCardGame.CardInfo> vesselDeck = new List<DiskCardGame.CardInfo>();
                for(int i = 0; i < Plugin.SideDeckCards.Count; i++)
                {
                    // Cloning keeps AddModsToVessel from changing the shared cards that Part 1
                    // also returns.
                    CardInfo card = Plugin.SideDeckCards[i].Clone() as CardInfo;
                    Part3CardDrawPiles.AddModsToVessel(card);
                    vesselDeck.Add(card);
                }
                __result = vesselDeck;
            }
        }
        [HarmonyPatch(typeof(AscensionSaveData), "GetActiveChallengePoints")]
        public class AscensionSaveData_GetActiveChallengePoints_Patch
        {
            public static void Postfix(ref int __result, AscensionSaveData __instance)
            {
                // With no side deck chosen, the score is left as the game computed it; otherwise
                // it is added, e.g. a base of 10 with challengePoints 3 gives 13.
                if (Plugin.CurrentSideDeck != null)
                {
                    __result += Plugin.CurrentSideDeck.challengePoints;
                }
            }
        }
        [HarmonyPatch(typeof(LoadingScreenManager), nameof(LoadingScreenManager.LoadGameData))]
        public class LoadingScreenManager_LoadGameData_Patch
        {
            /// <summary>
            /// Taking and returning an IEnumerator wraps the loading coroutine, so the game still
            /// yields through it.
            /// </summary>
            public static IEnumerator Postfix(IEnumerator values, LoadingScreenManager __instance) 
            {
                // Yielding the original enumerator runs the whole load inside this coroutine
                // before the next step.
                yield return values;
                // Side decks are set up only after loading has finished, because this line runs
                // after the yield.
                Plugin.InitializeSideDecks();
            }
        }
        [HarmonyPatch(typeof(Part1CardDrawPiles), "Start")]
        public class Part1CardDrawPiles_Start_Patch
        {
            public static void Postfix(Part1CardDrawPiles __instance)
            {
                // Set once a named or file-based back is chosen; while it stays false, the
                // generated back may replace the default.
                bool back = false;

                // The squirrel back is the fallback when cardBack is null or matches nothing and
                // generation does not apply.
                Texture2D cardBackTex = TextureHelper.GetImageAsTexture("CSD_squirrel_back.png");
                if (Plugin.CurrentSideDeck.cardBack != null)
                {
                    if (Plugin.CurrentSideDeck.cardBack == "squirrel")
                    {
                        cardBackTex = TextureHelper.GetImageAsTexture("CSD_squirrel_back.png");
                        back = true;
                    }
                    else if (Plugin.CurrentSideDeck.cardBack == "bee")
                    {
                        cardBackTex = TextureHelper.GetImageAsTexture("CSD_bee_back.png");
                        back = true;
                    }
                    else if (Plugin.CurrentSideDeck.cardBack == "waterborne" || Plugin.CurrentSideDeck.cardBack == "aquasquirrel" || Plugin.CurrentSideDeck.cardBack == "aqua" || Plugin.CurrentSideDeck.cardBack == "submerge")
                    {
                        cardBackTex = TextureHelper.GetImageAsTexture("CSD_aquasquirrel_back.png");
                        back = true;
                    }
                    else if (Plugin.CurrentSideDeck.cardBack == "blank")
                    {
                        cardBackTex = TextureHelper.GetImageAsTexture("CSD_card_back_template.png");
                        back = true;
                    }
                    // Any other value except the "generated"/"gen" aliases is treated as a file
                    // name and searched for through every subfolder of the plugins folder.
                    if (!back && !(Plugin.CurrentSideDeck.cardBack == "generated" || Plugin.CurrentSideDeck.cardBack == "gen"))
                    {
                        // Search for file with file name Plugin.CurrentSideDeck.cardBack in BepInEx's plugins folder and its subdirectories
                        DirectoryInfo directory = new DirectoryInfo(Paths.PluginPath);
                        FileInfo[] files = directory.GetFiles(Plugin.CurrentSideDeck.cardBack, SearchOption.AllDirectories);
                        // Only the first match is used; with no match, back stays false and the
                        // default or a generated back is used.
                        if (files.Length > 0)
                        {
                            string path = files[0].FullName;
                            // A file counts only if it loads as a non-null texture.
                            if (TextureHelper.GetImageAsTexture(path) != null)
                            {
                                cardBackTex = TextureHelper.GetImageAsTexture(path);
                                back = true;
                            }
                        }
                    }
                }
                // A back is generated when the config option is on or the deck asks for
                // "generated"/"gen", but never when an explicit back was found.
                if ((Plugin.plugin.generateCardBacks.Value || (Plugin.CurrentSideDeck.cardBack != null && (Plugin.CurrentSideDeck.cardBack == "generated" || Plugin.CurrentSideDeck.cardBack == "gen"))) && !back)
                {
                    cardBackTex = TextureHelper.GetImageAsTexture("CSD_card_back_template.png");
                    // The art comes from the portrait of the deck's defaultCard.
                    Texture2D portrait = CardLoader.GetCardByName(Plugin.CurrentSideDeck.defaultCard).portraitTex.texture;
                    if (portrait != null)
                    {
                        Color32[] data = portrait.GetPixels32();
                        Color32[] cardBackData = cardBackTex.GetPixels32();
                        // Index i maps to portrait pixel x = i % width, y = i / width, drawn at (x
                        // + 5, y + 49) on the template; e.g. width 114 and i = 230 give x 2, y 2,
                        // drawn at (7, 51).
                        for (int i = 0; i < data.Length; i++)
                        {
                            // Fully transparent pixels leave the template untouched.
                            if (data[i].a > 0)
                            {
                                // The blend weight is (alpha − 8) / 255, so alpha 255 gives about
                                // 0.97 portrait colour; Color.Lerp clamps weights below 0, so
                                // alpha 1–8 keeps the template colour.
                                Color32 col = Color.Lerp(cardBackData[(i / portrait.width + 49) * cardBackTex.width + (i % portrait.width + 5)], data[i], (data[i].a - 8f)/255);
                                // The blended pixel is written fully opaque whatever the
                                // portrait's alpha.
                                cardBackTex.SetPixel((i % portrait.width + 5), (i / portrait.width + 49), new Color32(col.r, col.g, col.b, 255));
                            }
                        }
                        // SetPixel changes are not shown until Apply uploads them to the GPU.
                        cardBackTex.Apply();
                    }
                }
                // Changing the pile's card back prefab affects the card backs it creates from then
                // on.
                Transform bendableCard = __instance.SidePile.cardbackPrefab.transform.Find("BendableCard");
                GameObject mesh = bendableCard.Find("Mesh").gameObject;
                SkinnedMeshRenderer meshRenderer = mesh.GetComponentByName("SkinnedMeshRenderer") as SkinnedMeshRenderer;
                meshRenderer.materials[1].mainTexture = cardBackTex;
            }
        }
        [HarmonyPatch(typeof(AscensionStartScreen), "ContinueGameSequence")]
        public class AscensionStartScreen_ContinueGameSequence_Patch
        {
            public static void Postfix()
            {
                Plugin.InitializeSideDecks();
            }
        }
        [HarmonyPatch(typeof(DiskCardGame.DeckReviewSequencer), nameof(DiskCardGame.DeckReviewSequencer.OnEnterDeckView))]
        public class DeckReviewSequencer_OnEnterDeckView_Patch
        {
            /// <summary>
            /// Returning false skips the game's own OnEnterDeckView; only Configurable or Advanced
            /// decks with canEditDuringRun take this path.
            /// </summary>
            public static bool Prefix(DiskCardGame.DeckReviewSequencer __instance)
            {
                if (Plugin.CurrentSideDeck.canEditDuringRun && (Plugin.CurrentSideDeck.csdType == "Configurable" || Plugin.CurrentSideDeck.csdType == "Advanced"))
                {
                    // The two piles and their interactables are built on first use and kept in
                    // Plugin statics; if any one is null, all four are rebuilt.
                    if (Plugin.mainDeckPile == null || Plugin.sideDeckPile == null || Plugin.mainDeckInteractable == null || Plugin.sideDeckInteractable == null)
                    {
                        Plugin.mainDeckObject = new GameObject("MainDeck");
                        GameObject selectionInteractable = new GameObject("SelectionInteractable");
                        selectionInteractable.transform.parent = Plugin.mainDeckObject.transform;
                        Plugin.mainDeckPile = Plugin.mainDeckObject.AddComponent<CardPile>();
                        Plugin.mainDeckInteractable = selectionInteractable.AddComponent<GenericMainInputInteractable>();

                        Plugin.sideDeckObject = new GameObject("SideDeck");
                        GameObject selectionInteractable2 = new GameObject("SelectionInteractable");
                        selectionInteractable2.transform.parent = Plugin.sideDeckObject.transform;
                        Plugin.sideDeckPile = Plugin.sideDeckObject.AddComponent<CardPile>();
                        Plugin.sideDeckInteractable = selectionInteractable2.AddComponent<GenericMainInputInteractable>();

                        // GameObject.Find needs a PlayerDeckPile and a SquirrelPile in the scene
                        // to copy visuals and sounds from.
                        CardPile main = GameObject.Find("PlayerDeckPile").GetComponent<CardPile>();
                        CardPile side = GameObject.Find("SquirrelPile").GetComponent<CardPile>();

                        Plugin.mainDeckPile.CardBackPrefab = main.cardbackPrefab;
                        Plugin.sideDeckPile.CardBackPrefab = side.cardbackPrefab;

                        Plugin.mainDeckPile.tapSoundEvent = main.tapSoundEvent;
                        Plugin.sideDeckPile.tapSoundEvent = side.tapSoundEvent;
                        Plugin.mainDeckPile.shadow = main.shadow;
                        Plugin.sideDeckPile.shadow = side.shadow;

                        // The handlers capture the sequencer from the call that built them, and
                        // later calls keep that sequencer until the objects are rebuilt.
                        Plugin.mainDeckInteractable.CursorSelectStarted += (MainInputInteractable i) => { Plugin.OnMainDeckSelected(__instance); };
                        Plugin.sideDeckInteractable.CursorSelectStarted += (MainInputInteractable i) => { Plugin.OnSideDeckSelected(__instance); };
                        Plugin.mainDeckInteractable.cursorType = CursorType.Inspect;
                        Plugin.sideDeckInteractable.cursorType = CursorType.Inspect;
                        Plugin.mainDeckInteractable.is2D = false;
                        Plugin.sideDeckInteractable.is2D = false;
                        Plugin.mainDeckInteractable.ParentInteractables.Add(Plugin.mainDeckPile);
                        Plugin.sideDeckInteractable.ParentInteractables.Add(Plugin.sideDeckPile);

                        // Each collider is 1.4 × 1 × 2 units, centred half a unit up; extents are
                        // set to half the size so both agree.
                        Plugin.mainDeckInteractable.coll = selectionInteractable.AddComponent<BoxCollider>();
                        Plugin.sideDeckInteractable.coll = selectionInteractable2.AddComponent<BoxCollider>();
                        (Plugin.mainDeckInteractable.coll as BoxCollider).center = new UnityEngine.Vector3(0f, 0.5f, 0f);
                        (Plugin.sideDeckInteractable.coll as BoxCollider).center = new UnityEngine.Vector3(0f, 0.5f, 0f);

                        (Plugin.mainDeckInteractable.coll as BoxCollider).extents = new Vector3(0.7f, 0.5f, 1f);
                        (Plugin.sideDeckInteractable.coll as BoxCollider).extents = new Vector3(0.7f, 0.5f, 1f);
                        (Plugin.mainDeckInteractable.coll as BoxCollider).size = new Vector3(1.4f, 1f, 2f);
                        (Plugin.sideDeckInteractable.coll as BoxCollider).size = new Vector3(1.4f, 1f, 2f);
                        // The interactables start disabled, and the exit patch disables them
                        // again.
                        Plugin.mainDeckInteractable.SetEnabled(false);
                        Plugin.sideDeckInteractable.SetEnabled(false);
                    }
                    // "ChoosePile" marks the pile-choosing step; the exit patch cleans up only
                    // from this state.
                    Plugin.deckReviewState = "ChoosePile";

                    Plugin.entering = true;
                    // Setting entering before starting the coroutine lets Plugin code see that the
                    // piles are still being spawned.
                    __instance.StartCoroutine(Plugin.SpawnDeckPiles(__instance));
                    return false;
                }
                else
                {
                    // Clearing the state lets the game's normal review run.
                    Plugin.deckReviewState = "";
                    return true;
                }
            }
        }
        [HarmonyPatch(typeof(DiskCardGame.DeckReviewSequencer), nameof(DiskCardGame.DeckReviewSequencer.OnExitDeckView))]
        public class DeckReviewSequencer_OnExitDeckView_Patch
        {
            /// <summary>
            /// For matching decks, the game's own OnExitDeckView never runs, whatever the state.
            /// </summary>
            public static bool Prefix(DiskCardGame.DeckReviewSequencer __instance)
            {
                if (Plugin.CurrentSideDeck.canEditDuringRun && (Plugin.CurrentSideDeck.csdType == "Configurable" || Plugin.CurrentSideDeck.csdType == "Advanced"))
                {
                    Plugin.mainDeckInteractable.SetEnabled(false);
                    Plugin.sideDeckInteractable.SetEnabled(false);
                    // The exiting flag stops repeated exit calls from starting a second cleanup
                    // coroutine.
                    if (Plugin.deckReviewState == "ChoosePile" && !Plugin.exiting)
                    {
                        Plugin.exiting = true;
                        __instance.StartCoroutine(Plugin.CleanUpDeckPiles(true, true, __instance));
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
