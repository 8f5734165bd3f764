/*
 * Checks the deck view of an ascension run. When the chosen side deck may be edited during the
 * run, entering the view shows a main-deck pile and a side-deck pile instead of laying out cards,
 * and picking a pile lays out its cards. Clicking a laid-out side-deck card moves that slot to its
 * next option and saves it. A deck that cannot be edited keeps the game's own layout of the run's
 * deck.
 */
using System.Linq;
using CustomSideDeck;
using DiskCardGame;
using UnityEngine;
using Xunit;

namespace CustomSideDeck.Tests
{
    public class DeckViewTests
    {
        // a run with a deck of two cards and the side deck given, opened in the deck view
        static DeckReviewSequencer Open(string deck)
        {
            Game.Boot();
            Game.AddCard("Gems", "CSDIsSideDeck", "true", "CSDSideDeckType", "Configurable", "CSDNumCards", "3", "CSDNumOptions", "2", "CSDOption1", "Bee", "CSDOption2", "Squirrel", "CSDCanEditDuringRun", "true");
            Game.LoadGameData();
            SaveManager.SaveFile.IsAscension = true;
            SaveManager.SaveFile.CurrentDeck.Cards.AddRange(new[] { CardLoader.GetCardByName("Squirrel"), CardLoader.GetCardByName("EmptyVessel") });
            Game.Choose(deck);
            // Every slot starts at Bee, the first option; the clicks below change the saved keys
            // ConfCard0 to ConfCard2.
            for (int i = 0; i < 3; i++) Plugin.SetConfCard("Bee", i);
            Game.StartBoard();
            DeckReviewSequencer review = new GameObject("DeckReview").AddComponent<DeckReviewSequencer>();
            review.OnEnterDeckView();
            return review;
        }

        static string[] LaidOut(DeckReviewSequencer review) => review.laidOutCards.Select(c => c.Info.name).ToArray();

        [Fact]
        public void AnEditableSideDeckIsEditedFromItsPileInTheDeckView()
        {
            DeckReviewSequencer review = Open("mymod_Gems");
            Assert.Empty(review.laidOutCards);
            Assert.Equal((2, 3), (Plugin.mainDeckPile.cards.Count, Plugin.sideDeckPile.cards.Count));
            Assert.Same(GameObject.Find("SquirrelPile").GetComponent<CardPile>().cardbackPrefab, Plugin.sideDeckPile.cardbackPrefab);

            Plugin.sideDeckInteractable.CursorSelectStart();
            Assert.Equal(new[] { "Bee", "Bee", "Bee" }, LaidOut(review));
            // Bee is the first of two options, so this click moves slot 0 to Squirrel, saves it,
            // and replaces the laid-out card in place.
            review.laidOutCards[0].CursorSelectStart();

            Assert.Equal(new[] { "Squirrel", "Bee", "Bee" }, new[] { 0, 1, 2 }.Select(i => Game.Saved($"ConfCard{i}")));
            Assert.Equal("Squirrel", review.laidOutCards[0].Info.name);
            review.OnExitDeckView();
        }

        [Fact]
        public void ADeckThatIsNotEditableGetsTheGamesDeckView()
        {
            DeckReviewSequencer review = Open("_Bee");

            Assert.Equal(new[] { "Squirrel", "EmptyVessel" }, LaidOut(review));
            // No active object with that name exists, so no side-deck pile was made for a deck
            // that cannot be edited.
            Assert.Null(GameObject.Find("SideDeck"));
        }

        [Fact]
        public void PickingTheMainPileLaysOutTheRunsDeck()
        {
            DeckReviewSequencer review = Open("mymod_Gems");
            Plugin.mainDeckInteractable.CursorSelectStart();

            Assert.Equal(new[] { "Squirrel", "EmptyVessel" }, LaidOut(review));
            // Choosing the main pile leaves the side pile with no cards.
            Assert.Empty(Plugin.sideDeckPile.cards);
        }

        [Fact]
        public void LeavingFromThePileChoiceClearsBothPiles()
        {
            DeckReviewSequencer review = Open("mymod_Gems");
            // Leaving before either pile is picked empties both piles.
            review.OnExitDeckView();

            Assert.Equal((0, 0), (Plugin.mainDeckPile.cards.Count, Plugin.sideDeckPile.cards.Count));
        }
    }
}
