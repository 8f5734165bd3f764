// The host's part for the tests: each test boots the stand-in game afresh, with the plug-ins that it
// installs, as the example does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using CustomSideDeck;
using CustomSideDeck.Info;
using DiskCardGame;
using HarmonyLib;
using Infiniscryption.SideDecks.UserInterface;
using InscryptionAPI.Ascension;
using InscryptionAPI.Card;
using InscryptionAPI.Saves;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomSideDeck.Tests
{
    /// <summary>
    /// Holds the helpers every test goes through. Boot resets the plug-in's static state and runs
    /// the BepInEx chain loader over a fresh temporary game folder. LoadGameData runs the game's
    /// loading coroutine to its end. The other helpers add modded side-deck cards, open the
    /// ascension run setup, read the shown screen and its filled slots, and read or write values
    /// under the plug-in's key in the modded save. Tests call Boot, then AddCard for any extra
    /// decks, then LoadGameData, in that order. Parallel runs are switched off for the assembly
    /// because all of this is shared static state.
    /// </summary>
    static class Game
    {
        /// <summary>
        /// The plug-in's GUID names its settings file and is the key under which the side-deck
        /// choices are saved.
        /// </summary>
        public const string Guid = "galrafen.inscryption.CustomSideDeck";

        // a new boot: what a new process would start with, then Chainloader.Start() over a new game folder
        public static void Boot(string settings = null, bool selector = false)
        {
            // Without an id this removes the patches of every Harmony instance, so the patches
            // from an earlier boot are not applied twice when the loader starts the plug-in again.
            new Harmony("tests").UnpatchAll();
            // Static fields keep their values between tests in one process, so the initialised
            // flag, the side-deck list and the deck-view piles are reset by hand.
            Plugin.alreadyInitialized = false;
            SideDeckManager.sideDecksList.Clear();
            Plugin.mainDeckPile = Plugin.sideDeckPile = null;
            Plugin.mainDeckInteractable = Plugin.sideDeckInteractable = null;
            // Each boot gets its own folder under the temp path, so no settings or plug-in files
            // carry over from an earlier test.
            Paths.GameRootPath = Path.Combine(Path.GetTempPath(), "csd-tests", System.Guid.NewGuid().ToString());
            Directory.CreateDirectory(Paths.PluginPath);
            Directory.CreateDirectory(Paths.ConfigPath);
            // Copies the plug-in's assembly into the plugins folder for the chain loader to find,
            // plus the selector mod's assembly when selector is true.
            foreach (Type type in selector ? new[] { typeof(Plugin), typeof(SideDeckSelectorScreen) } : new[] { typeof(Plugin) })
                File.Copy(type.Assembly.Location, Path.Combine(Paths.PluginPath, Path.GetFileName(type.Assembly.Location)));
            // With no settings given, no config file exists and the plug-in starts from its
            // defaults.
            if (settings != null) File.WriteAllText(Path.Combine(Paths.ConfigPath, Guid + ".cfg"), settings);
            Chainloader.Start();
        }

        public static void LoadGameData()
        {
            MonoBehaviour game = new GameObject("Game").AddComponent<MonoBehaviour>();
            // Under the host's coroutine runner, loading has finished by the time this call
            // returns.
            game.StartCoroutine(game.gameObject.AddComponent<LoadingScreenManager>().LoadGameData());
        }

        // a card of another mod, added through the API with these extended properties
        public static CardInfo AddCard(string name, params string[] properties)
        {
            // Each added card takes the squirrel's portrait.
            CardInfo card = new CardInfo { name = name, displayedName = name, portraitTex = Resources.Load<CardInfo>("data/cards/nature/squirrel").portraitTex };
            // Properties come as name and value pairs; an odd count makes the last read run past
            // the end of the array and throw.
            for (int i = 0; i < properties.Length; i += 2) card.SetExtendedProperty(properties[i], properties[i + 1]);
            // The prefix mymod becomes part of the deck's internal name, as in mymod_Gems, while
            // the game's own decks have an empty prefix, as in _Bee.
            CardManager.Add("mymod", card);
            return card;
        }

        public static SideDeckInfo Deck(string internalName) => SideDeckManager.GetSideDeckByName(internalName);

        // the ascension run setup, from its first screen
        public static AscensionRunSetupScreenBase StartRunSetup(params AscensionChallenge[] challenges)
        {
            SaveManager.SaveFile.IsAscension = true;
            AscensionSaveData.Data.activeChallenges.AddRange(challenges);
            // Switches to the first registered screen and returns whichever screen ends up shown,
            // which can differ when that screen passes itself over.
            AscensionMenuScreens.Instance.SwitchToScreen(AscensionScreenManager.screens[0].screen);
            return Shown();
        }

        /// <summary>
        /// Gives null when the current screen is not one registered with the API, for example after
        /// run setup has been left.
        /// </summary>
        public static AscensionRunSetupScreenBase Shown() =>
            AscensionScreenManager.screens.FirstOrDefault(s => s.screen == AscensionMenuScreens.Instance.CurrentScreen);

        public static List<string> Slots(AscensionRunSetupScreenBase screen) =>
            screen.cards.Where(c => c.enabled && c.Info != null).Select(c => c.Info.DisplayedNameLocalized).ToList();

        public static void Choose(string internalName) => ModdedSaveManager.SaveData.SetValue(Guid, "CurrentSideDeck", internalName);

        public static string Saved(string key) => ModdedSaveManager.SaveData.GetValue(Guid, key);

        /// <summary>
        /// Adding the component runs its Awake, OnEnable and Start at once under the host, so the
        /// board is ready on return.
        /// </summary>
        public static Part1CardDrawPiles StartBoard() => new GameObject("Board").AddComponent<Part1CardDrawPiles>();
    }
}
