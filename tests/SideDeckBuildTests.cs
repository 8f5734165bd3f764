using System.Linq;
using CustomSideDeck;
using CustomSideDeck.Info;
using DiskCardGame;
using Infiniscryption.SideDecks.UserInterface;
using InscryptionAPI.Card;
using Xunit;

namespace CustomSideDeck.Tests
{
    public class SideDeckBuildTests
    {
        [Fact]
        public void CardsOfOtherModsBecomeSideDecksOfEachTypeWhenTheGameDataLoads()
        {
            Game.Boot();
            // With no CSDNumCards, a Basic deck gets 10 cards, uses the card itself as its default
            // card and leaves isAqua false. Loading also writes the deck's name back onto the card
            // as CSDAssociatedSideDeck.
            CardInfo bones = Game.AddCard("Bones", "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic", "CSDCardBack", "bones.png", "CSDChallengePoints", "7");
            Game.AddCard("Stones", "CSDIsSideDeck", "true", "CSDSideDeckType", "SetCount", "CSDNumCards", "4", "CSDIsAqua", "true");
            // The lowercase type "configurable" is stored as "Configurable", so type names are
            // matched without regard to case.
            Game.AddCard("Gems", "CSDIsSideDeck", "true", "CSDSideDeckType", "configurable", "CSDNumCards", "3", "CSDNumOptions", "2", "CSDOption1", "Bee", "CSDOption2", "Squirrel", "CSDCanEditDuringRun", "true");
            Game.AddCard("Mix", "CSDIsSideDeck", "true", "CSDSideDeckType", "Advanced", "CSDNumCards", "3", "CSDCard1", "conf", "CSDCard2", "def", "CSDCard3", "Bee", "CSDNumOptions", "1", "CSDOption1", "Squirrel");
            // An unknown type such as "Strange" falls back to a Basic deck of 10 cards.
            Game.AddCard("Odd", "CSDIsSideDeck", "true", "CSDSideDeckType", "Strange");
            // CSDIsSideDeck set to false produces no deck at all.
            Game.AddCard("Plain", "CSDIsSideDeck", "false", "CSDSideDeckType", "Basic");

            Game.LoadGameData();

            SideDeckInfo deck = Game.Deck("mymod_Bones");
            Assert.Equal(("Basic", 10, "Bones", "bones.png", 7, false), (deck.csdType, deck.numCards, deck.defaultCard, deck.cardBack, deck.challengePoints, deck.isAqua));
            Assert.Equal("mymod_Bones", bones.GetExtendedProperty("CSDAssociatedSideDeck"));
            deck = Game.Deck("mymod_Stones");
            Assert.Equal(("SetCount", 4, true), (deck.csdType, deck.numCards, deck.isAqua));
            deck = Game.Deck("mymod_Gems");
            Assert.Equal(("Configurable", 3, true), (deck.csdType, deck.numCards, deck.canEditDuringRun));
            Assert.Equal(new[] { "Bee", "Squirrel" }, deck.options);
            deck = Game.Deck("mymod_Mix");
            Assert.Equal(("Advanced", 3), (deck.csdType, deck.numCards));
            Assert.Equal(new[] { "conf", "def", "Bee" }, deck.cards);
            Assert.Equal(new[] { "Squirrel" }, deck.options);
            Assert.Equal(("Basic", 10), (Game.Deck("mymod_Odd").csdType, Game.Deck("mymod_Odd").numCards));
            Assert.Null(Game.Deck("mymod_Plain"));
            // The five built-in decks come first in sideDecksList, in this order, ahead of any
            // deck built from a mod card.
            Assert.Equal(new[] { "_Squirrel", "_Bee", "_AquaSquirrel", "_EmptyVessel", "_EmptyVessel_GreenGem" }, SideDeckManager.sideDecksList.Take(5).Select(d => d.internalName));
        }

        [Fact]
        public void ActFlagsAreKeptUnlessTheCardSetsOneOfThem()
        {
            Game.Boot();
            Game.AddCard("Unset", "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic");
            Game.AddCard("Act1Only", "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic", "CSDAct1", "true");
            Game.LoadGameData();

            SideDeckInfo unset = Game.Deck("mymod_Unset"), act1 = Game.Deck("mymod_Act1Only");
            // A card that sets no act flag gets act1 false, act3 false and kayceesMod true.
            // Setting only CSDAct1 also turns kayceesMod off, so the defaults are dropped as a
            // group once any flag is given.
            Assert.Equal((false, false, true), (unset.act1, unset.act3, unset.kayceesMod));
            Assert.Equal((true, false, false), (act1.act1, act1.act3, act1.kayceesMod));
        }

        [Fact]
        public void TheSelectorModsNatureSideDeckCardsBecomeBasicDecksWithTheirValueNegated()
        {
            Game.Boot(selector: true);
            Game.AddCard("Mole", "SideDeckValue", "5").metaCategories.Add(SideDecksPlugin.SideDeck);
            CardInfo robot = Game.AddCard("Robot", "SideDeckValue", "5");
            robot.metaCategories.Add(SideDecksPlugin.SideDeck);
            robot.temple = CardTemple.Tech;
            Game.AddCard("Marked", "CSDIsSideDeck", "true", "CSDSideDeckType", "SetCount", "CSDNumCards", "3", "SideDeckValue", "5").metaCategories.Add(SideDecksPlugin.SideDeck);
            Game.LoadGameData();

            // A nature card in the SideDeck category becomes a Basic deck of 10, and its
            // SideDeckValue of 5 becomes -5 challenge points.
            Assert.Equal(("Basic", 10, -5), (Game.Deck("mymod_Mole").csdType, Game.Deck("mymod_Mole").numCards, Game.Deck("mymod_Mole").challengePoints));
            // A Tech-temple card is skipped.
            Assert.Null(Game.Deck("mymod_Robot"));
            // A card that already has CSD properties keeps its own type, and its SideDeckValue is
            // ignored, leaving challenge points at 0.
            Assert.Equal(("SetCount", 0), (Game.Deck("mymod_Marked").csdType, Game.Deck("mymod_Marked").challengePoints));
        }

        [Fact]
        public void SideDecksAreBuiltOncePerBoot()
        {
            Game.Boot();
            Game.LoadGameData();
            Game.LoadGameData();
            // Neither the second load nor continuing from the start screen adds decks again, so
            // only the five built-ins remain.
            new UnityEngine.GameObject("Start").AddComponent<AscensionStartScreen>().ContinueGameSequence();

            Assert.Equal(5, SideDeckManager.sideDecksList.Count);
        }
    }
}
