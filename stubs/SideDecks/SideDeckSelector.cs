// Stand-in for the side-deck selector mod (Infiniscryption.SideDecks): a small working replacement, a
// plug-in that registers its run-setup screen, which shows that mod's own side-deck picker.
using System.Linq;
using BepInEx;
using DiskCardGame;
using InscryptionAPI.Ascension;
using InscryptionAPI.Card;
using InscryptionAPI.Guid;

namespace Infiniscryption.SideDecks.UserInterface
{
    [BepInPlugin(Guid, "Infiniscryption Side Decks", "1.0.0")]
    public class SideDecksPlugin : BaseUnityPlugin
    {
        public const string Guid = "zorro.inscryption.infiniscryption.sidedecks";

        // its side-deck cards carry this meta category and the property SideDeckValue
        public static CardMetaCategory SideDeck => GuidManager.GetEnumValue<CardMetaCategory>(Guid, "SideDeck");

        void Awake() => AscensionScreenManager.RegisterScreen<SideDeckSelectorScreen>();
    }

    public class SideDeckSelectorScreen : AscensionRunSetupScreenBase
    {
        public override string headerText => "Choose Side Deck";
        public override bool showCardDisplayer => true;
        public override bool showCardPanel => true;

        // the picker: the side-deck cards
        public override void OnEnable() => ShowCards(CardManager.AllCardsCopy.Where(c => c.HasCardMetaCategory(SideDecksPlugin.SideDeck)).Take(cards.Count).ToList());
    }
}
