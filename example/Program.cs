// The host's part, as the game and its loader do it: sets the game folder, starts the plug-ins in
// BepInEx/plugins, loads the game data, shows the run-setup screens and starts a run.
// Arguments: [--squirrel-fish] [DECK [SLOT ...]]
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using DiskCardGame;
using GBC;
using InscryptionAPI.Ascension;
using UnityEngine;

// The flag may sit anywhere among the arguments; the other words are the side deck's card name and
// then slot indexes, so "--squirrel-fish Foo 0 2" gives deck Foo and slots 0 and 2.
List<string> words = args.Where(a => a != "--squirrel-fish").ToList();
string deck = words.FirstOrDefault();

// Must come before Chainloader.Start, which looks for the plug-ins under BepInEx/plugins and their
// .cfg files under BepInEx/config below this folder.
Paths.GameRootPath = AppContext.BaseDirectory;
Chainloader.Start();
MonoBehaviour game = new GameObject("Game").AddComponent<MonoBehaviour>();
game.StartCoroutine(game.gameObject.AddComponent<LoadingScreenManager>().LoadGameData());

Type plugin = Type.GetType("CustomSideDeck.Plugin, CustomSideDeck");
// The PluginInfos indexer throws if no plug-in with this GUID started.
Console.WriteLine("Setting GenerateAquaVersions: " + ((dynamic)Chainloader.PluginInfos["galrafen.inscryption.CustomSideDeck"].Instance).generateAquaVersions.Value);
// The field is static, so GetValue takes null; each entry's members are then read by name through
// dynamic.
foreach (dynamic sideDeck in (System.Collections.IEnumerable)Type.GetType("CustomSideDeck.SideDeckManager, CustomSideDeck").GetField("sideDecksList").GetValue(null))
{
    Console.WriteLine($"Side deck {sideDeck.internalName}: {sideDeck.csdType}, {sideDeck.numCards} cards, {sideDeck.challengePoints} points");
    if (sideDeck.cards.Count > 0) Console.WriteLine("  slots: " + string.Join(", ", sideDeck.cards));
    if (sideDeck.options.Count > 0) Console.WriteLine("  options: " + string.Join(", ", sideDeck.options));
}

// the run setup of the ascension mode
SaveManager.SaveFile.IsAscension = true;
SaveManager.SaveFile.CurrentDeck.Cards.AddRange(new[] { "Squirrel", "Bee", "EmptyVessel" }.Select(CardLoader.GetCardByName));
// The challenge is added before the screens run, so they and the point total below see it.
if (args.Contains("--squirrel-fish")) AscensionSaveData.Data.activeChallenges.Add(AscensionChallenge.SubmergeSquirrels);
AscensionMenuScreens menu = AscensionMenuScreens.Instance;
// Starts at the first registered screen, which throws when none is registered; each continue click
// below moves to the next registered screen and, after the last, to None, which ends the loop.
menu.SwitchToScreen(AscensionScreenManager.screens[0].screen);
while (menu.CurrentScreen != AscensionMenuScreens.Screen.None)
{
    AscensionRunSetupScreenBase screen = AscensionScreenManager.screens.First(s => s.screen == menu.CurrentScreen);
    // A local function, so each call reads the cards as they are at that moment, after any click.
    string Shown() => string.Join(", ", screen.cards.Where(c => c.enabled && c.Info != null).Select(c => c.Info.DisplayedNameLocalized));
    void Show()
    {
        Console.WriteLine($"Screen {screen.GetType().Name}: {Shown()}");
        foreach (string line in screen.gameObject.transform.Find("Header").gameObject.GetComponent<SequentialPixelTextLines>().lines) Console.WriteLine("  " + line);
    }
    Show();
    if (screen.GetType().Name == "SideDeckSelectionScreen" && deck != null)
    {
        PixelSelectableCard DeckCard() => screen.cards.FirstOrDefault(c => c.enabled && c.Info?.name == deck);
        // The right button is clicked until the card named deck is enabled, or until a click
        // leaves the shown names as they were. With pages "A, B" then "C", last becomes "A, B" and
        // a click shows "C". Then last becomes "C", and a further click that still shows "C" stops
        // the loop.
        for (string last = null; DeckCard() == null && Shown() != last; screen.RightButtonClicked(null)) last = Shown();
        // The match is on the card's name, not on its displayed name.
        if (DeckCard() == null) Console.WriteLine($"No side deck card named {deck}");
        else screen.CardClicked(DeckCard());
        Show();
    }
    if (screen.GetType().Name == "SideDeckConfigurationScreen" && words.Count > 1)
    {
        // Each word is an index into the screen's cards, clicked once in the given order; a word
        // that is not a number makes int.Parse throw.
        foreach (string slot in words.Skip(1)) screen.CardClicked(screen.cards[int.Parse(slot)]);
        Show();
    }
    screen.continueButton.CursorSelectStart();
}
Console.WriteLine("Total challenge points: " + AscensionSaveData.Data.GetActiveChallengePoints());

// the run: the board of Act 1
Part1CardDrawPiles piles = new GameObject("Board").AddComponent<Part1CardDrawPiles>();
Console.WriteLine("Side deck: " + string.Join(", ", piles.SideDeckData.Select(c => c.DisplayedNameLocalized)));
// Follows the BendableCard/Mesh path under the side pile's card back and prints the texture name
// of that mesh's second material.
Console.WriteLine("Side pile card back: " + piles.SidePile.cardbackPrefab.transform.Find("BendableCard/Mesh").gameObject.GetComponent<SkinnedMeshRenderer>().materials[1].mainTexture.name);

// the deck view: an editable side deck gets its own pile there
DeckReviewSequencer review = new GameObject("DeckReview").AddComponent<DeckReviewSequencer>();
review.OnEnterDeckView();
// Null when nothing named SideDeck was made, and then the edit is skipped.
GameObject sidePile = GameObject.Find("SideDeck");
if (sidePile != null)
{
    Console.WriteLine("Side deck choices: " + string.Join(", ", (List<string>)plugin.GetMethod("GetConfCards").Invoke(null, null)));
    sidePile.transform.Find("SelectionInteractable").gameObject.GetComponent<MainInputInteractable>().CursorSelectStart();
    review.laidOutCards[0].CursorSelectStart();
    review.OnExitDeckView();
    // Read again after the exit, so the line shows what the click and the exit changed.
    Console.WriteLine("Side deck choices after the edit: " + string.Join(", ", (List<string>)plugin.GetMethod("GetConfCards").Invoke(null, null)));
}
