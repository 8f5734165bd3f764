/*
 * Drives the ascension run-setup screens. It covers picking a side deck on the selection screen
 * and the header that choice shows, and the configuration screen's slots and how a click cycles
 * them. It also checks the challenge-point total, which decks are listed under SubmergeSquirrels
 * and the two aqua settings, and paging. Finally it checks when the selector mod's screen or the
 * configuration screen is passed over.
 */
using System.Linq;
using CustomSideDeck;
using DiskCardGame;
using GBC;
using InscryptionAPI.Ascension;
using Xunit;

namespace CustomSideDeck.Tests
{
    public class RunSetupTests
    {
        /// <summary>
        /// Header is a child of the screen's object, and its text lines are what the screen last
        /// wrote there.
        /// </summary>
        static string[] Header(AscensionRunSetupScreenBase screen) => screen.gameObject.transform.Find("Header").gameObject.GetComponent<SequentialPixelTextLines>().lines;

        [Fact]
        public void ClickingADeckOnTheSelectionScreenMakesItCurrentAndShowsItsPoints()
        {
            Game.Boot();
            Game.LoadGameData();
            AscensionRunSetupScreenBase screen = Game.StartRunSetup();
            Assert.IsType<Plugin.SideDeckSelectionScreen>(screen);
            Assert.Equal(new[] { "Squirrel", "Bee" }, Game.Slots(screen));

            // cards[1] holds Bee, saved under its internal name: empty prefix, underscore, card
            // name.
            screen.CardClicked(screen.cards[1]);

            Assert.Equal("_Bee", Game.Saved("CurrentSideDeck"));
            // Selecting adds a border object under the clicked slot's Base/PixelSnap, and the slot
            // not clicked gets none.
            Assert.True(screen.cards[1].transform.Find("Base/PixelSnap/PixelSelectionBorder").gameObject.activeSelf);
            Assert.Null(screen.cards[0].transform.Find("Base/PixelSnap/PixelSelectionBorder"));
            // Bee's -20 with no active challenges makes both lines -20; the numbers are wrapped in
            // rich-text colour tags.
            Assert.Equal(new[] { "CURRENT SIDE DECK: <color=#eef4c6>-20</color> Challenge Points", "Total Challenge Points: <color=#eef4c6>-20</color>" }, Header(screen));
        }

        [Fact]
        public void TheConfigurationScreenSavesEachSlotAndAClickMovesItToTheNextOptionWrapping()
        {
            Game.Boot();
            // Gems cycles Bee and Squirrel over three slots, while Many has seven slots and a
            // single option.
            Game.AddCard("Gems", "CSDIsSideDeck", "true", "CSDSideDeckType", "Configurable", "CSDNumCards", "3", "CSDNumOptions", "2", "CSDOption1", "Bee", "CSDOption2", "Squirrel");
            Game.AddCard("Many", "CSDIsSideDeck", "true", "CSDSideDeckType", "Configurable", "CSDNumCards", "7", "CSDNumOptions", "1", "CSDOption1", "Bee");
            Game.LoadGameData();
            AscensionRunSetupScreenBase selection = Game.StartRunSetup();
            // The slots read Squirrel, Bee, Gems, Many, so index 3 is Many and index 2 further
            // down is Gems.
            selection.CardClicked(selection.cards[3]);
            selection.continueButton.CursorSelectStart();
            // Paging Many's configuration screen and then going back checks that Gems's screen
            // afterwards shows its own three slots rather than Many's page.
            Game.Shown().RightButtonClicked(null);
            Game.Shown().backButton.CursorSelectStart();
            selection.CardClicked(selection.cards[2]);
            selection.continueButton.CursorSelectStart();

            AscensionRunSetupScreenBase screen = Game.Shown();
            Assert.IsType<Plugin.SideDeckConfigurationScreen>(screen);
            Assert.Equal(new[] { "Bee", "Bee", "Bee" }, Game.Slots(screen));
            // Opening the screen already saves each of the three slots as the first option, Bee.
            Assert.Equal(new[] { "Bee", "Bee", "Bee" }, new[] { 0, 1, 2 }.Select(i => Game.Saved($"ConfCard{i}")));

            screen.CardClicked(screen.cards[1]);
            Assert.Equal(new[] { "Bee", "Squirrel", "Bee" }, Game.Slots(screen));
            Assert.Equal("Squirrel", Game.Saved("ConfCard1"));
            // With two options, the one after Squirrel wraps round to the first, Bee.
            screen.CardClicked(screen.cards[1]);
            Assert.Equal("Bee", Game.Saved("ConfCard1"));
        }

        [Fact]
        public void ActiveChallengePointsIncludeTheCurrentDecksPoints()
        {
            Game.Boot();
            Game.LoadGameData();
            SaveManager.SaveFile.IsAscension = true;
            AscensionSaveData.Data.activeChallenges.Add(AscensionChallenge.SubmergeSquirrels);
            Game.Choose("_EmptyVessel");

            // SubmergeSquirrels counts 10 and the chosen Empty Vessel deck adds its 5, giving 15.
            Assert.Equal(10 + 5, AscensionSaveData.Data.GetActiveChallengePoints());
        }

        [Fact]
        public void TheSelectorModsScreenIsPassedOverAndBackLeadsToTheScreenBeforeIt()
        {
            // selector also installs the side-deck selector mod, whose screen registers alongside
            // this plug-in's.
            Game.Boot(selector: true);
            Game.LoadGameData();
            AscensionRunSetupScreenBase screen = Game.StartRunSetup();

            Assert.IsType<Plugin.SideDeckSelectionScreen>(screen);
            // The plug-in records the screen it came from, so back skips the selector mod's screen
            // as well.
            Assert.Equal(AscensionMenuScreens.Screen.SelectChallenges, Plugin.plugin.screenBeforeSDS);
            screen.backButton.CursorSelectStart();
            Assert.Equal(AscensionMenuScreens.Screen.SelectChallenges, AscensionMenuScreens.Instance.CurrentScreen);
        }

        [Fact]
        public void TheDecksListedFollowTheChallengeAndTheTwoSettings()
        {
            string[] Listed(string settings, params AscensionChallenge[] challenges)
            {
                Game.Boot("[CSDConfig]\n" + settings);
                Game.AddCard("Kaycee", "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic");
                Game.AddCard("Wet", "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic", "CSDIsAqua", "true");
                Game.AddCard("Story", "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic", "CSDAct1", "true");
                Game.LoadGameData();
                return Game.Slots(Game.StartRunSetup(challenges)).ToArray();
            }

            // Without the challenge, Wet (marked aqua) and Story (marked Act1) are left out.
            Assert.Equal(new[] { "Squirrel", "Bee", "Kaycee" }, Listed(""));
            // Under the challenge, only the decks marked aqua are listed.
            Assert.Equal(new[] { "Aquasquirrel", "Wet" }, Listed("", AscensionChallenge.SubmergeSquirrels));
            // This setting lists aqua and non-aqua decks together, the game's decks before the
            // modded ones.
            Assert.Equal(new[] { "Squirrel", "Bee", "Aquasquirrel", "Kaycee", "Wet" }, Listed("ShowAquaSideDecksWhenSquirrelFishChallengeDisabled = true"));
            // Generated versions come after the real aqua decks and are named Aqua plus the name
            // with its first letter lowercased, so Empty Vessel gives Aquaempty Vessel.
            Assert.Equal(new[] { "Aquasquirrel", "Wet", "Aquasquirrel", "Aquabee", "Aquaempty Vessel", "Aquagreen Vessel", "Aquakaycee" }, Listed("GenerateAquaVersions = true", AscensionChallenge.SubmergeSquirrels));
        }

        [Fact]
        public void PagingStopsAtBothEnds()
        {
            Game.Boot();
            // With Squirrel and Bee that makes ten decks at seven to a page, so the second page
            // holds the last three.
            for (int i = 0; i < 8; i++) Game.AddCard("Deck" + i, "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic");
            Game.LoadGameData();
            AscensionRunSetupScreenBase screen = Game.StartRunSetup();

            screen.RightButtonClicked(null);
            Assert.Equal(new[] { "Deck5", "Deck6", "Deck7" }, Game.Slots(screen));
            screen.RightButtonClicked(null);
            // Right on the last page leaves it unchanged.
            Assert.Equal(new[] { "Deck5", "Deck6", "Deck7" }, Game.Slots(screen));
            screen.LeftButtonClicked(null);
            screen.LeftButtonClicked(null);
            // Two clicks left from the second page stop at the first page.
            Assert.Equal(new[] { "Squirrel", "Bee", "Deck0", "Deck1", "Deck2", "Deck3", "Deck4" }, Game.Slots(screen));
        }

        [Fact]
        public void TheConfigurationScreenIsPassedOverWhenThereIsNothingToConfigure()
        {
            Game.Boot();
            Game.LoadGameData();
            Game.StartRunSetup().continueButton.CursorSelectStart();

            // With no deck clicked there is nothing to configure, so continue skips the
            // configuration screen and leaves run setup with no screen shown.
            Assert.Equal(AscensionMenuScreens.Screen.None, AscensionMenuScreens.Instance.CurrentScreen);
        }
    }
}
