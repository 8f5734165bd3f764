/*
 * Starts a board and checks what the plug-in puts in the side pile. In ascension that is the saved
 * deck with its saved choices, including the three kinds of entry of an advanced deck and the aqua
 * renaming under SubmergeSquirrels. In the story it follows act 1's figurine and gives act 3's
 * vessels. It also checks which card back the side pile shows and where that back comes from.
 */
using System.IO;
using System.Linq;
using BepInEx;
using CustomSideDeck;
using DiskCardGame;
using UnityEngine;
using Xunit;

namespace CustomSideDeck.Tests
{
    public class RunTests
    {
        /// <summary>
        /// Each call starts a new board, so the side deck is built again from the current save.
        /// </summary>
        static string[] SideDeck() => Game.StartBoard().SideDeckData.Select(c => c.name).ToArray();

        static Texture2D CardBack(Part1CardDrawPiles board) =>
            (Texture2D)board.SidePile.cardbackPrefab.transform.Find("BendableCard/Mesh").gameObject.GetComponent<SkinnedMeshRenderer>().materials[1].mainTexture;

        static void Ascension(string deck)
        {
            Game.Boot();
            Game.AddCard("Gems", "CSDIsSideDeck", "true", "CSDSideDeckType", "Configurable", "CSDNumCards", "3", "CSDNumOptions", "2", "CSDOption1", "Bee", "CSDOption2", "Squirrel");
            Game.AddCard("Mix", "CSDIsSideDeck", "true", "CSDSideDeckType", "Advanced", "CSDNumCards", "5", "CSDCard1", "conf", "CSDCard2", "def", "CSDCard3", "self", "CSDCard4", "Bee", "CSDCard5", "c", "CSDNumOptions", "2", "CSDOption1", "Squirrel", "CSDOption2", "AquaSquirrel");
            // Mantis starts with Reach, so the aqua change can be checked for not adding it twice.
            Game.AddCard("Mantis", "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic").abilities.Add(Ability.Reach);
            Game.LoadGameData();
            SaveManager.SaveFile.IsAscension = true;
            Game.Choose(deck);
        }

        [Fact]
        public void TheRunsSideDeckIsTheSavedDeckWithItsSavedChoices()
        {
            Ascension("_Bee");
            // A basic deck is ten copies of its card.
            Assert.Equal(Enumerable.Repeat("Bee", 10), SideDeck());

            Game.Choose("mymod_Gems");
            // Slot 1 is set to Squirrel and the others to Bee, and the new board reads them.
            for (int i = 0; i < 3; i++) Plugin.SetConfCard(i == 1 ? "Squirrel" : "Bee", i);
            Assert.Equal(new[] { "Bee", "Squirrel", "Bee" }, SideDeck());
        }

        [Fact]
        public void TheSidePileGetsTheDecksCardBack()
        {
            Ascension("_Bee");
            // The game's Bee carries the CSDCardBack value bee, which selects this built-in back.
            Assert.Equal("CSD_bee_back", CardBack(Game.StartBoard()).name);
        }

        [Fact]
        public void AdvancedEntriesGiveSavedChoicesTheDecksCardOrTheNamedCard()
        {
            Ascension("mymod_Mix");
            Plugin.SetConfCard("AquaSquirrel", 0);
            Plugin.SetConfCard("Squirrel", 1);

            // Entries in order: conf takes saved slot 0 (AquaSquirrel), def and self give the
            // deck's own card Mix, Bee names that card, and c takes slot 1 (Squirrel).
            Assert.Equal(new[] { "AquaSquirrel", "Mix", "Mix", "Bee", "Squirrel" }, SideDeck());
        }

        [Fact]
        public void UnderSquirrelFishADeckNotMarkedAquaIsRenamedAndGivenReachOnce()
        {
            Ascension("_Bee");
            // The challenge is switched on after the deck is chosen, and SideDeckCards reflects it
            // when read.
            AscensionSaveData.Data.activeChallenges.Add(AscensionChallenge.SubmergeSquirrels);
            Assert.All(Plugin.SideDeckCards, c => Assert.Equal(("Aquabee", 1), (c.DisplayedNameLocalized, c.abilities.Count(a => a == Ability.Reach))));

            Game.Choose("mymod_Mantis");
            // Mantis already had Reach, and its count stays at one.
            Assert.All(Plugin.SideDeckCards, c => Assert.Equal(("Aquamantis", 1), (c.DisplayedNameLocalized, c.abilities.Count(a => a == Ability.Reach))));
        }

        [Fact]
        public void TheStorysAct1SideDeckFollowsTheFigurine()
        {
            Game.Boot();
            Game.LoadGameData();
            // In the story's act 1 the side card follows the board's figurine, which is read again
            // each time SideDeckData is read.
            SaveManager.SaveFile.IsPart1 = true;
            Part1CardDrawPiles board = Game.StartBoard();

            Assert.Equal("Squirrel", board.SideDeckData[0].name);
            board.sidePileFigurine = Part1CardDrawPiles.SidePileFigurine.Bee;
            Assert.Equal("Bee", board.SideDeckData[0].name);
            board.sidePileFigurine = Part1CardDrawPiles.SidePileFigurine.AquaSquirrel;
            Assert.Equal("AquaSquirrel", board.SideDeckData[0].name);
        }

        [Fact]
        public void Act3GivesEveryCardOfTheDeckAsAVesselCloneBeforeAndAfterTheOrangeGemEvent()
        {
            Game.Boot();
            Game.LoadGameData();
            SaveManager.SaveFile.IsPart3 = true;
            Part3CardDrawPiles piles = new GameObject("Part3").AddComponent<Part3CardDrawPiles>();

            // Ten vessels, each a copy carrying one mod, while the game's vessel card keeps no
            // mods, so the mod goes onto the copies only.
            Assert.Equal(Enumerable.Repeat(("EmptyVessel", 1), 10), piles.SideDeckData.Select(c => (c.name, c.mods.Count)));
            Assert.Empty(Resources.Load<CardInfo>("data/cards/technology/emptyvessel").mods);
            Assert.Empty(CardLoader.GetCardByName("EmptyVessel").mods);

            // Once the orange gem event is done, the saved choices apply, and setting every slot
            // to the blue-gem vessel gives ten of them.
            StoryEventsData.SetEventCompleted(StoryEvent.TutorialRunCompleted_OrangeGem);
            for (int i = 0; i < 10; i++) Plugin.SetConfCard("EmptyVessel_BlueGem", i);
            Assert.Equal(Enumerable.Repeat(("EmptyVessel_BlueGem", 1), 10), piles.SideDeckData.Select(c => (c.name, c.mods.Count)));
        }

        [Fact]
        public void TheCardBackIsABuiltInOneAFileUnderPluginsAGeneratedOneOrTheSquirrelBack()
        {
            Texture2D Back(string cardBack, string settings = "")
            {
                // Each call boots afresh with a Bones deck whose CSDCardBack is the given value,
                // then starts a board and returns the side pile's back.
                Game.Boot("[CSDConfig]\n" + settings);
                Game.AddCard("Bones", "CSDIsSideDeck", "true", "CSDSideDeckType", "Basic", "CSDCardBack", cardBack);
                Game.LoadGameData();
                SaveManager.SaveFile.IsAscension = true;
                Game.Choose("mymod_Bones");
                Directory.CreateDirectory(Path.Combine(Paths.PluginPath, "art"));
                // The bee back from the plug-in's resources is written to art/bones_back.png under
                // plugins only after the data is loaded, so the file is looked for no earlier than
                // the board's start.
                using (Stream png = typeof(Plugin).Assembly.GetManifestResourceStream("CSD_bee_back.png"))
                using (Stream file = File.Create(Path.Combine(Paths.PluginPath, "art", "bones_back.png"))) png.CopyTo(file);
                // Marks one portrait pixel red so that the generated back can be checked against
                // it.
                CardLoader.GetCardByName("Bones").portraitTex.texture.SetPixel(2, 3, new Color32(255, 0, 0, 255));
                return CardBack(Game.StartBoard());
            }

            // waterborne names a built-in back, the aquasquirrel one.
            Assert.Equal("CSD_aquasquirrel_back", Back("waterborne").name);
            // A file found under plugins gives a texture named after the file, without its
            // extension.
            Assert.Equal("bones_back", Back("bones_back.png").name);
            // A file that is not found falls back to the squirrel back.
            Assert.Equal("CSD_squirrel_back", Back("missing.png").name);
            // With default backs generated, a file that is not found gives the template instead.
            Assert.Equal("CSD_card_back_template", Back("missing.png", "GenerateDefaultCardBacks = true").name);
            Color32[] generated = Back("gen").GetPixels32();
            // Read as row 52, column 7 of a 125-wide back, this pixel carries the portrait's red
            // as 247, and the pixel to its right is fully transparent.
            Assert.Equal((247, 0, 0, 255), (generated[52 * 125 + 7].r, generated[52 * 125 + 7].g, generated[52 * 125 + 7].b, generated[52 * 125 + 7].a));
            Assert.Equal(0, generated[52 * 125 + 8].a);
        }
    }
}
