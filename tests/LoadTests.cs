/*
 * Boots the plug-in with a settings file that turns on only GenerateAquaVersions. It then checks
 * three results of loading: the settings as read back, the side-deck properties written onto the
 * game's own cards, and the two run-setup screens registered with the API, in order.
 */
using CustomSideDeck;
using DiskCardGame;
using InscryptionAPI.Ascension;
using InscryptionAPI.Card;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CustomSideDeck.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PluginLoadsItsSettingsMarksTheGameCardsAndRegistersBothScreens()
        {
            // Only this setting is given, so the two settings checked after it keep their default
            // of false.
            Game.Boot("[CSDConfig]\nGenerateAquaVersions = true\n");

            Assert.True(Plugin.plugin.generateAquaVersions.Value);
            Assert.False(Plugin.plugin.generateCardBacks.Value);
            Assert.False(Plugin.plugin.showAquasquirrelsWhenChallengeDisabled.Value);

            CardInfo squirrel = Resources.Load<CardInfo>("data/cards/nature/squirrel");
            CardInfo bee = Resources.Load<CardInfo>("data/cards/nature/bee");
            CardInfo aqua = Resources.Load<CardInfo>("data/cards/ascensionunlocks/aquasquirrel");
            CardInfo vessel = Resources.Load<CardInfo>("data/cards/technology/emptyvessel");
            CardInfo green = Resources.Load<CardInfo>("data/cards/technology/emptyvessel_greengem");
            Assert.All(new[] { squirrel, bee, aqua, vessel, green }, c => Assert.Equal("true", c.GetExtendedProperty("CSDIsSideDeck")));
            Assert.Equal(new[] { "squirrel", "bee", "aquasquirrel", "blank", "blank" }, new[] { squirrel, bee, aqua, vessel, green }.Select(c => c.GetExtendedProperty("CSDCardBack")));
            // Challenge points per deck: Bee lowers the total by 20, Empty Vessel raises it by 5,
            // and the other three add nothing.
            Assert.Equal(new[] { "0", "-20", "0", "5", "0" }, new[] { squirrel, bee, aqua, vessel, green }.Select(c => c.GetExtendedProperty("CSDChallengePoints")));
            Assert.Equal("true", aqua.GetExtendedProperty("CSDIsAqua"));
            Assert.Equal("true", bee.GetExtendedProperty("CSDAct1"));
            Assert.Equal("true", vessel.GetExtendedProperty("CSDAct3"));
            Assert.Equal("Configurable", green.GetExtendedProperty("CSDSideDeckType"));
            // The green-gem vessel is a configurable deck, and its third option is the blue-gem
            // vessel.
            Assert.Equal("EmptyVessel_BlueGem", green.GetExtendedProperty("CSDOption3"));
            Assert.Equal("true", green.GetExtendedProperty("CSDCanEditDuringRun"));
            // The pixel portraits are checked by size only: 41 wide for the bee and 28 high for
            // the aquasquirrel.
            Assert.Equal(41, bee.pixelPortrait.texture.width);
            Assert.Equal(28, aqua.pixelPortrait.texture.height);

            // The selection screen comes first, then the configuration screen, and no other screen
            // is registered.
            Assert.Equal(new[] { typeof(Plugin.SideDeckSelectionScreen), typeof(Plugin.SideDeckConfigurationScreen) }, AscensionScreenManager.screens.Select(s => s.GetType()));
        }
    }
}
