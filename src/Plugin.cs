/*
 * Tags vanilla cards with side-deck metadata stored as extended properties, turns every tagged
 * card into a side deck record once per boot, and expands the chosen record into the card list a
 * run uses. The chosen deck and its configurable slots live in modded save data under the keys
 * "CurrentSideDeck" and "ConfCard0", "ConfCard1" and so on, which every reader here looks up again
 * on each access. Awake binds config, patches, registers two ascension setup screens and tags
 * cards. The selection screen then builds decks and picks one, and the configuration screen resets
 * and edits the slots. The deck-review helpers let the player view and cycle the same slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using HarmonyLib;
using DiskCardGame;
using Pixelplacement;
using UnityEngine;
using GBC;
using InscryptionAPI.Card;
using InscryptionAPI.Ascension;
using InscryptionAPI.Saves;
using InscryptionAPI.Helpers;
using InscryptionAPI.Helpers.Extensions;
using InscryptionAPI.Guid;
using CustomSideDeck.Info;

namespace CustomSideDeck
{
    /// <summary>
    /// The API is a hard dependency. The side deck mod is soft, so it only affects load order, and
    /// its presence is checked at runtime through Chainloader before its cards are converted or its
    /// selector is patched.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, MyPluginInfo.PLUGIN_VERSION)]
    [BepInDependency("cyantist.inscryption.api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("zorro.inscryption.infiniscryption.sidedecks", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        // PLUGINSTUFF
        private const string PluginGuid = "galrafen.inscryption.CustomSideDeck";
        private const string PluginName = "CustomSideDeck";
        private const string PluginVersion = "2.3.0";
        private const string PluginPrefix = "CustomSideDeck";

        // Plugin object
        public static Plugin plugin;

        // screens
        public AscensionMenuScreens.Screen screenBeforeSDS = default(AscensionMenuScreens.Screen);

        /// <summary>
        /// The Harmony instance uses the plugin GUID as its id and is also handed to the
        /// compatibility patcher, so all patches share that id.
        /// </summary>
        private Harmony harmony = new Harmony(PluginGuid);

        // is this the first time side decks are initializing on this boot
        public static bool alreadyInitialized = false;

        // config
        public ConfigEntry<bool> generateCardBacks;
        /// <summary>
        /// Read by the selection screen, both when listing decks and when drawing them, and only
        /// while the SubmergeSquirrels challenge is active.
        /// </summary>
        public ConfigEntry<bool> generateAquaVersions;
        /// <summary>
        /// When true, decks flagged CSDIsAqua, including the Aqua Squirrel, are listed even without
        /// the SubmergeSquirrels challenge.
        /// </summary>
        public ConfigEntry<bool> showAquasquirrelsWhenChallengeDisabled;

        private void Awake()
        {
            // Stored statically so the nested screens can reach the config entries and
            // screenBeforeSDS through Plugin.plugin.
            plugin = this; // work work work

            // create the config entries
            this.generateCardBacks = base.Config.Bind<bool>(key: "GenerateDefaultCardBacks", defaultValue: false, description: "How the mod should handle side deck card backs for side decks that don't add their own custom card back. If enabled, automatically generates a unique card back based on the side deck's main card's portrait. Otherwise, the default squirrel back will be used.", section: "CSDConfig");
            this.generateAquaVersions = base.Config.Bind<bool>(key: "GenerateAquaVersions", defaultValue: false, description: "Whether to automatically add an Aqua version of all custom side decks. Buggy, not recommended.", section: "CSDConfig");
            this.showAquasquirrelsWhenChallengeDisabled = base.Config.Bind<bool>(key: "ShowAquaSideDecksWhenSquirrelFishChallengeDisabled", defaultValue: false, description: "Whether or not Aquasquirrels and custom side decks marked as `CSDIsAqua` should be shown as options even when the Squirrel Fish challenge isn't on.", section: "CSDConfig");
            
            // logging
            base.Logger.LogInfo("Loaded CustomSideDeck!");
            // Applies every Harmony-attributed patch class in this assembly, before the optional
            // compatibility patches are added on the same instance.
            harmony.PatchAll();
            
            // SDS compatibility
            if (Chainloader.PluginInfos.ContainsKey("zorro.inscryption.infiniscryption.sidedecks")) {
                // Only patched when the side deck mod is loaded, because the patches target its
                // types.
                CompatPatches.SideDeckSelectorPatches.Patch(this.harmony);
            }
            
            // add card screen
            AscensionScreenManager.RegisterScreen<SideDeckSelectionScreen>();
            // Registration makes both screens part of the ascension run setup flow. Their
            // placement comes from the AscensionScreenSort attributes on each class.
            AscensionScreenManager.RegisterScreen<SideDeckConfigurationScreen>();
            
            // register side decks in the api
            RegisterSideDecks();
        }

        /// <summary>
        /// Only writes extended properties. Nothing is built here. InitializeSideDecks later reads
        /// these string values, parses them and creates the SideDeckInfo records, so this must run
        /// before that.
        /// </summary>
        private void RegisterSideDecks()
        {
            
            // These resource paths load the vanilla card assets. The properties set below
            // therefore apply to those shared CardInfo objects.
            CardInfo squirrel = Resources.Load<CardInfo>("data/cards/nature/squirrel");
            CardInfo aqua_squirrel = Resources.Load<CardInfo>("data/cards/ascensionunlocks/aquasquirrel");
            CardInfo bee = Resources.Load<CardInfo>("data/cards/nature/bee");
            CardInfo empty_vessel = Resources.Load<CardInfo>("data/cards/technology/emptyvessel");
            CardInfo empty_vessel_green = Resources.Load<CardInfo>("data/cards/technology/emptyvessel_greengem");
            
            // A Basic deck is ten copies of its own card. The squirrel costs no challenge points
            // and is offered in Act 1 and in Kaycee's mod.
            squirrel.SetExtendedProperty("CSDIsSideDeck", "true");
            squirrel.SetExtendedProperty("CSDSideDeckType", "Basic");
            squirrel.SetExtendedProperty("CSDCardBack", "squirrel");
            squirrel.SetExtendedProperty("CSDChallengePoints", "0");
            squirrel.SetExtendedProperty("CSDAct1", "true");
            squirrel.SetExtendedProperty("CSDKayceesMod", "true");

            bee.SetExtendedProperty("CSDIsSideDeck", "true");
            bee.SetExtendedProperty("CSDSideDeckType", "Basic");
            bee.SetExtendedProperty("CSDCardBack", "bee");
            // Negative challenge points lower the run's total. The selection header shows this one
            // as "-20".
            bee.SetExtendedProperty("CSDChallengePoints", "-20");
            bee.SetExtendedProperty("CSDAct1", "true");
            bee.SetExtendedProperty("CSDKayceesMod", "true");
            // The pixel portrait is what the GBC-style setup screens draw for this card.
            bee.SetPixelPortrait(TextureHelper.GetImageAsSprite("pixelportrait_bee.png", TextureHelper.SpriteType.PixelPortrait, FilterMode.Point));

            aqua_squirrel.SetExtendedProperty("CSDIsSideDeck", "true");
            aqua_squirrel.SetExtendedProperty("CSDSideDeckType", "Basic");
            aqua_squirrel.SetExtendedProperty("CSDCardBack", "aquasquirrel");
            // The Aqua flag hides this deck unless the SubmergeSquirrels challenge is active or
            // the config entry allows it. It has no CSDAct1, so act1 ends up false, because
            // another act flag is present.
            aqua_squirrel.SetExtendedProperty("CSDIsAqua", "true");
            aqua_squirrel.SetExtendedProperty("CSDChallengePoints", "0");
            aqua_squirrel.SetExtendedProperty("CSDKayceesMod", "true");
            aqua_squirrel.SetPixelPortrait(TextureHelper.GetImageAsSprite("pixelportrait_aquasquirrel.png", TextureHelper.SpriteType.PixelPortrait, FilterMode.Point));

            // Only CSDAct3 is set. Because at least one act flag exists, InitializeSideDecks sets
            // act1 and kayceesMod to false rather than leaving defaults.
            empty_vessel.SetExtendedProperty("CSDIsSideDeck", "true");
            empty_vessel.SetExtendedProperty("CSDSideDeckType", "Basic");
            empty_vessel.SetExtendedProperty("CSDCardBack", "blank");
            empty_vessel.SetExtendedProperty("CSDChallengePoints", "5");
            empty_vessel.SetExtendedProperty("CSDAct3", "true");

            empty_vessel_green.SetExtendedProperty("CSDIsSideDeck", "true");
            // A Configurable deck has ten slots, and each slot cycles through the three gem
            // vessels in this order. Option keys start at 1 and become list indices 0 to 2.
            empty_vessel_green.SetExtendedProperty("CSDSideDeckType", "Configurable");
            empty_vessel_green.SetExtendedProperty("CSDNumCards", "10");
            empty_vessel_green.SetExtendedProperty("CSDNumOptions", "3");
            empty_vessel_green.SetExtendedProperty("CSDOption1", "EmptyVessel_GreenGem");
            empty_vessel_green.SetExtendedProperty("CSDOption2", "EmptyVessel_OrangeGem");
            empty_vessel_green.SetExtendedProperty("CSDOption3", "EmptyVessel_BlueGem");
            empty_vessel_green.SetExtendedProperty("CSDCardBack", "blank");
            empty_vessel_green.SetExtendedProperty("CSDChallengePoints", "0");
            // Marks the green gem deck as editable mid-run.
            empty_vessel_green.SetExtendedProperty("CSDCanEditDuringRun", "true");
            empty_vessel_green.SetExtendedProperty("CSDAct3", "true");

        }
        
        /// <summary>
        /// Returns the saved card name for every configurable slot, in slot order. Non-Advanced
        /// decks have numCards slots, but only when they have options. A Basic deck therefore
        /// yields an empty list.
        /// </summary>
        public static List<string> GetConfCards()
        {
            List<string> cards = new List<string>();
            if (CurrentSideDeck.csdType != "Advanced")
            {
                // For example, the green gem vessel deck reads ConfCard0 through ConfCard9.
                if (CurrentSideDeck.options.Count > 0) { for (int i = 0; i < CurrentSideDeck.numCards; i++) { cards.Add(ModdedSaveManager.SaveData.GetValue(PluginGuid, $"ConfCard{i}")); } }
            } else {
                // For Advanced decks the index counts only "conf" and "c" slots, so the save keys stay
                // dense. For example, cards [def, conf, Squirrel, conf] read ConfCard0 and
                // ConfCard1.
                int i = 0;
                foreach (string card in CurrentSideDeck.cards)
                {
                    if (card == "conf" || card == "c")
                    {
                        cards.Add(ModdedSaveManager.SaveData.GetValue(PluginGuid, $"ConfCard{i}"));
                        i += 1;
                    }
                }
            }
            return cards;
        }
        /// <summary>
        /// Writes a single slot. Every caller rewrites all slots from 0 upward after any change, so
        /// the saved list stays in step with the on-screen list.
        /// </summary>
        public static void SetConfCard(string card, int cardNum)
        {
            ModdedSaveManager.SaveData.SetValue(PluginGuid, $"ConfCard{cardNum}", card);
        }
        
        /// <summary>
        /// Builds fresh CardInfo objects for the current deck on every access, so the result
        /// reflects the current save values each time.
        /// </summary>
        public static List<CardInfo> SideDeckCards
        {
            get
            {
                
                List<CardInfo> sideDeck = new List<CardInfo>();

                if (CurrentSideDeck.csdType != "Advanced")
                {
                    // For a Basic squirrel deck with numCards 10 and no options, this yields ten
                    // Squirrel cards. For a Configurable deck, slot i takes saved entry i.
                    for (int i = 0; i < CurrentSideDeck.numCards; i++)
                    {
                        // GetConfCards rereads every save key on each iteration, so its length
                        // must be at least numCards for the indexing to hold.
                        if (CurrentSideDeck.options.Count > 0) { sideDeck.Add(CardLoader.GetCardByName(GetConfCards()[i])); }
                        else { sideDeck.Add(CardLoader.GetCardByName(CurrentSideDeck.defaultCard)); }
                    }
                } else {
                    // Counts only conf markers, matching the dense ConfCard numbering used by
                    // GetConfCards.
                    int i = 0;
                    // Each entry is either a marker ("conf" or "c", "def", "self") or a literal card name
                    // that is loaded as is.
                    foreach (string card in CurrentSideDeck.cards)
                        if (card == "conf" || card == "c")
                        {
                            // The i-th conf marker takes the i-th saved slot.
                            sideDeck.Add(CardLoader.GetCardByName(GetConfCards()[i]));
                            i += 1;
                        } else if (card == "def" || card == "self")
                        {
                            sideDeck.Add(CardLoader.GetCardByName(CurrentSideDeck.defaultCard));
                        } else {
                            sideDeck.Add(CardLoader.GetCardByName(card));
                        }
                }
                // With the SubmergeSquirrels challenge active, every card of a non-aqua deck is
                // renamed with an "Aqua" prefix and given Reach. Decks flagged CSDIsAqua are left
                // as they are.
                if (AscensionSaveData.Data.ChallengeIsActive(AscensionChallenge.SubmergeSquirrels) && !CurrentSideDeck.isAqua)
                {
                    foreach (CardInfo card in sideDeck)
                    {
                        string modifiedName = card.DisplayedNameLocalized;
                        // Only the first letter is lowered. For example, "Squirrel" becomes
                        // "squirrel" and then "Aquasquirrel", and a one-letter name such as "X"
                        // becomes "Aquax".
                        if (char.IsUpper(modifiedName[0]))
                        {
                            if (modifiedName.Length > 1)
                            {
                                modifiedName = char.ToLower(modifiedName[0]) + modifiedName.Substring(1);
                            } else {
                                modifiedName = modifiedName.ToLower();
                            }
                        }
                        card.SetDisplayedName("Aqua" + modifiedName);
                        // The check keeps Reach from being added twice to cards that already have
                        // it.
                        if (!card.HasAbility(Ability.Reach)) { card.AddAbilities(Ability.Reach); }
                    }
                }
                return sideDeck;

            }
        }
        
        /// <summary>
        /// The getter checks the modes in order: ascension, then Part 1, then Part 3, falling back
        /// to "_Squirrel". Only ascension consults the saved choice.
        /// </summary>
        public static SideDeckInfo CurrentSideDeck
        {
            get
            {
                string deckToFind = "_Squirrel";
                if (SaveManager.SaveFile.IsAscension)
                {
                    // An unset or empty key means no choice was made yet, so the squirrel deck is
                    // used.
                    string currentSideDeckName = ModdedSaveManager.SaveData.GetValue(PluginGuid, "CurrentSideDeck");

                    if (String.IsNullOrEmpty(currentSideDeckName)) { deckToFind = "_Squirrel"; }
                    else { deckToFind = currentSideDeckName; }

                    return SideDeckManager.GetSideDeckByName(deckToFind);
                }
                if (SaveManager.SaveFile.IsPart1)
                {
                    // In Part 1 the deck follows the side pile figurine. Bee and AquaSquirrel map
                    // to their decks, and anything else gives the squirrel deck.
                    if ((Singleton<CardDrawPiles>.Instance as Part1CardDrawPiles).sidePileFigurine is Part1CardDrawPiles.SidePileFigurine.Bee) { return SideDeckManager.GetSideDeckByName("_Bee"); }
                    else if ((Singleton<CardDrawPiles>.Instance as Part1CardDrawPiles).sidePileFigurine is Part1CardDrawPiles.SidePileFigurine.AquaSquirrel) { return SideDeckManager.GetSideDeckByName("_AquaSquirrel"); }
                    else { return SideDeckManager.GetSideDeckByName("_Squirrel"); }
                }
                if (SaveManager.SaveFile.IsPart3)
                {
                    // In Part 3 the configurable green gem deck is used once the orange gem
                    // tutorial run is complete, and the plain empty vessel deck before that.
                    if (StoryEventsData.EventCompleted(StoryEvent.TutorialRunCompleted_OrangeGem)) { return SideDeckManager.GetSideDeckByName("_EmptyVessel_GreenGem"); }
                    else { return SideDeckManager.GetSideDeckByName("_EmptyVessel"); }
                }
                return SideDeckManager.GetSideDeckByName("_Squirrel");
            }
            set
            {
                // Only the internal name is saved, and the getter resolves it back through
                // SideDeckManager. Assigning a deck therefore persists immediately.
                ModdedSaveManager.SaveData.SetValue(PluginGuid, "CurrentSideDeck", value.internalName);
            }
        }
        
        // Deck review stuff here!

        public static string deckReviewState = "";
        
        /// <summary>
        /// The piles and interactables must be assigned before the deck-review methods run, since
        /// every one of them dereferences these fields.
        /// </summary>
        public static CardPile mainDeckPile = null;
        public static CardPile sideDeckPile = null;

        public static GenericMainInputInteractable mainDeckInteractable = null;
        public static GenericMainInputInteractable sideDeckInteractable = null;

        public static GameObject mainDeckObject = null;
        public static GameObject sideDeckObject = null;

        /// <summary>
        /// Both spawn positions are world coordinates. CleanUpDeckPiles slides each pile 3.5 units
        /// back from these points.
        /// </summary>
        public static Vector3 defaultMainPilePos = new Vector3(-1.09f, 5.0196f, 1.36f);
        
        static Vector3 defaultSidePilePos = new Vector3(1.71f, 5.0199f, 1.36f);
        
        /// <summary>
        /// SpawnDeckPiles clears entering when it finishes, and CleanUpDeckPiles clears exiting.
        /// </summary>
        public static bool entering = false;
        public static bool exiting = false;
        
        /// <summary>
        /// Holds the working copy of the configurable slots during deck review. It is rebuilt from
        /// save each time the side pile is opened and written back after every click.
        /// </summary>
        public static List<CardInfo> sideDeckCards = new List<CardInfo>();
        
        // initializes after save has loaded, registers basic properties and Infiniscryption.Sidedecks side decks
        public static void InitializeSideDecks()
        {
            // The selection screen calls this on every OnEnable. The flag limits the work to the
            // first call after boot, after all cards are loaded.
            if (!alreadyInitialized) {

                // Converts the side deck mod's Nature cards that are not already flagged into
                // Basic decks. Its SideDeckValue is negated into challenge points, so a value of 5
                // becomes -5.
                if (Chainloader.PluginInfos.ContainsKey("zorro.inscryption.infiniscryption.sidedecks"))
                {
                    foreach (CardInfo card in CardManager.AllCardsCopy)
                    {
                        if (card.HasCardMetaCategory(GuidManager.GetEnumValue<CardMetaCategory>("zorro.inscryption.infiniscryption.sidedecks", "SideDeck")))
                        {
                            if ((!card.GetExtendedPropertyAsBool("CSDIsSideDeck").HasValue || !card.GetExtendedPropertyAsBool("CSDIsSideDeck").Value) && card.temple == CardTemple.Nature)
                            {
                                card.SetExtendedProperty("CSDIsSideDeck", "true");
                                card.SetExtendedProperty("CSDSideDeckType", "Basic");
                                int? sideDeckValue = card.GetExtendedPropertyAsInt("SideDeckValue");
                                if (sideDeckValue.HasValue) { card.SetExtendedProperty("CSDChallengePoints", -sideDeckValue); }
                            }
                        }
                    }
                }

                // Every card flagged CSDIsSideDeck becomes one SideDeckInfo. The card's own name
                // serves as the default card, and its mod prefix goes to the record.
                foreach (CardInfo card in CardManager.AllCardsCopy)
                {
                    if (card.GetExtendedPropertyAsBool("CSDIsSideDeck").HasValue && card.GetExtendedPropertyAsBool("CSDIsSideDeck").Value)
                    {
                        SideDeckInfo sideDeck;
                        // Type names are matched case-insensitively. Basic always has ten cards,
                        // while SetCount takes CSDNumCards and falls back to 10 when it is
                        // missing.
                        if (card.GetExtendedProperty("CSDSideDeckType").ToLower() == "basic") { sideDeck = SideDeckManager.New(card.GetModPrefix(), name: card.name, type: "Basic", cards: new List<string>(), options: new List<string>(), defaultCard: card.name, numCards: 10); }
                        else if (card.GetExtendedProperty("CSDSideDeckType").ToLower() == "setcount") { sideDeck = SideDeckManager.New(card.GetModPrefix(), name: card.name, type: "SetCount", cards: new List<string>(), options: new List<string>(), defaultCard: card.name, numCards: card.GetExtendedPropertyAsInt("CSDNumCards") ?? 10); }
                        else if (card.GetExtendedProperty("CSDSideDeckType").ToLower() == "configurable")
                        {
                            List<string> options = new List<string>();
                            // CSDOption keys start at 1, so with CSDNumOptions 3 this reads
                            // CSDOption1 through CSDOption3 into indices 0 to 2. If the count is
                            // missing, the deck gets no options.
                            for (int i = 0; i < (card.GetExtendedPropertyAsInt("CSDNumOptions") ?? 0); i++)
                            { options.Add(card.GetExtendedProperty($"CSDOption{i + 1}")); }
                            sideDeck = SideDeckManager.New(card.GetModPrefix(), name: card.name, type: "Configurable", cards: new List<string>(), options: options, defaultCard: card.name, numCards: card.GetExtendedPropertyAsInt("CSDNumCards") ?? 10);
                        }
                        else if (card.GetExtendedProperty("CSDSideDeckType").ToLower() == "advanced")
                        {
                            List<string> options = new List<string>();
                            for (int i = 0; i < (card.GetExtendedPropertyAsInt("CSDNumOptions") ?? 0); i++)
                            { options.Add(card.GetExtendedProperty($"CSDOption{i + 1}")); }
                            List<string> cards = new List<string>();
                            // Advanced fixed cards come from CSDCard1 through CSDCardN. The loop
                            // defaults to one card when CSDNumCards is missing, while numCards
                            // below defaults to 10.
                            for (int i = 0; i < (card.GetExtendedPropertyAsInt("CSDNumCards") ?? 1); i++)
                            { cards.Add(card.GetExtendedProperty($"CSDCard{i + 1}")); }
                            sideDeck = SideDeckManager.New(card.GetModPrefix(), name: card.name, type: "Advanced", cards: cards, options: options, defaultCard: card.name, numCards: card.GetExtendedPropertyAsInt("CSDNumCards") ?? 10);
                        } else { sideDeck = SideDeckManager.New(card.GetModPrefix(), name: card.name, type: "Basic", cards: new List<string>(), options: new List<string>(), defaultCard: card.name, numCards: 10); }
                        // The act flags are only set when at least one of the three is present. A
                        // missing flag then counts as false, and otherwise the record keeps its
                        // own defaults.
                        if (card.GetExtendedPropertyAsBool("CSDAct1").HasValue || card.GetExtendedPropertyAsBool("CSDAct3").HasValue || card.GetExtendedPropertyAsBool("CSDKayceesMod").HasValue)
                        {
                            sideDeck.act1 = card.GetExtendedPropertyAsBool("CSDAct1").HasValue && card.GetExtendedPropertyAsBool("CSDAct1").Value;
                            sideDeck.act3 = card.GetExtendedPropertyAsBool("CSDAct3").HasValue && card.GetExtendedPropertyAsBool("CSDAct3").Value;
                            sideDeck.kayceesMod = card.GetExtendedPropertyAsBool("CSDKayceesMod").HasValue && card.GetExtendedPropertyAsBool("CSDKayceesMod").Value;
                        }
                        sideDeck.cardBack = card.GetExtendedProperty("CSDCardBack");
                        sideDeck.isAqua = card.GetExtendedPropertyAsBool("CSDIsAqua").HasValue && card.GetExtendedPropertyAsBool("CSDIsAqua").Value;
                        sideDeck.challengePoints = card.GetExtendedPropertyAsInt("CSDChallengePoints") ?? 0;
                        sideDeck.canEditDuringRun = card.GetExtendedPropertyAsBool("CSDCanEditDuringRun").HasValue && card.GetExtendedPropertyAsBool("CSDCanEditDuringRun").Value;
                        // Stores a link back to the record, which the selection screen uses to map
                        // a clicked or displayed card to its deck.
                        card.SetExtendedProperty("CSDAssociatedSideDeck", sideDeck.internalName);
                    }
                }
                // Set only after all cards are processed.
                alreadyInitialized = true;
            }
        }

        // controls deck review for side deck customizatIon

        public static void OnMainDeckSelected(DeckReviewSequencer deckReviewSequencer)
        {
            // Disables both piles so they can't be clicked twice, removes the side pile at once
            // and animates the main pile away, then lays out the main deck 0.2 seconds later.
            deckReviewState = "MainDeck";
            mainDeckInteractable.SetEnabled(false);
            sideDeckInteractable.SetEnabled(false);
            deckReviewSequencer.StartCoroutine(CleanUpDeckPiles(true, false, deckReviewSequencer));
            ViewManager.Instance.Controller.LockState = ViewLockState.Locked;
            CustomCoroutine.WaitThenExecute(0.2f, delegate()
            {
                deckReviewSequencer.ArrayDeck(SaveManager.SaveFile.CurrentDeck.Cards);
            }, false);
        }

        public static void OnSideDeckSelected(DeckReviewSequencer deckReviewSequencer)
        {
            // Reloads the slot cards from save before laying them out, so clicks edit the stored
            // configuration.
            deckReviewState = "EditSideDeck";
            deckReviewSequencer.StartCoroutine(CleanUpDeckPiles(false, true, deckReviewSequencer));
            mainDeckInteractable.SetEnabled(false);
            sideDeckInteractable.SetEnabled(false);
            ViewManager.Instance.Controller.LockState = ViewLockState.Locked;
            sideDeckCards.Clear();
            foreach (string card in GetConfCards())
            {
                sideDeckCards.Add(CardLoader.GetCardByName(card));
            }
            
            // staggered card spawning like normal deck review does when you select a pile
            CustomCoroutine.WaitThenExecute(0.2f, delegate()
            {
                // Passing the callback makes each laid-out card cycle its slot when clicked.
                deckReviewSequencer.ArrayDeck(sideDeckCards, OnSideDeckCardSelected);
            }, false);
            
        }
        
        /// <summary>
        /// Replaces the clicked slot's card with the next option in the current deck's list,
        /// wrapping from last to first. With options [Green, Orange, Blue], Green becomes Orange
        /// and Blue becomes Green. The ConfIndex property carries over to the new card.
        /// </summary>
        private static void OnSideDeckCardSelected(SelectableCard card)
        {
            if (card != null && card.Info != null)
            {
                // IndexOf matches by CardInfo reference, so the slot found is the first entry
                // holding this exact object.
                int index = sideDeckCards.IndexOf(card.Info);
                string conf = card.Info.GetExtendedProperty("ConfIndex");
                sideDeckCards.RemoveAt(index);
                int i = 0;
                while (i <= CurrentSideDeck.options.Count)
                {
                    if (card.Info.name == CurrentSideDeck.options[i])
                    {
                        if (i == CurrentSideDeck.options.Count - 1) { card.SetInfo(CardLoader.GetCardByName(CurrentSideDeck.options[0]).SetExtendedProperty("ConfIndex", conf)); break; }
                        else { card.SetInfo(CardLoader.GetCardByName(CurrentSideDeck.options[i + 1]).SetExtendedProperty("ConfIndex", conf)); break; }
                    }
                    i += 1;
                }
                // The new card goes back at the same position, and then every slot is rewritten to
                // save in list order.
                sideDeckCards.Insert(index, card.Info);
                int cardNum = 0;
                foreach (CardInfo currCard in Plugin.sideDeckCards)
                {
                    Plugin.SetConfCard(currCard.name, cardNum);
                    cardNum += 1;
                }
                card.SetInfo(Plugin.sideDeckCards[index]);
            }
            // The feedback animation plays after the change.
            card.Anim.LightNegationEffect();
        }

        /// <summary>
        /// The side pile spawns only as many cards as there are configurable slots, not the full
        /// side deck. Input stays locked until both piles finish and a further half second passes.
        /// </summary>
        public static System.Collections.IEnumerator SpawnDeckPiles(DeckReviewSequencer deckReviewSequencer)
        {
            ViewManager.Instance.Controller.LockState = ViewLockState.Locked;
            mainDeckPile.transform.position = defaultMainPilePos;
            sideDeckPile.transform.position = defaultSidePilePos;
            deckReviewSequencer.StartCoroutine(mainDeckPile.SpawnCards(SaveManager.SaveFile.CurrentDeck.Cards.Count));
            deckReviewSequencer.StartCoroutine(sideDeckPile.SpawnCards(GetNumConfCards()));
            // Waits for both piles to finish their spawn operations before enabling clicks.
            yield return new WaitUntil(() => !mainDeckPile.DoingCardOperation && !sideDeckPile.DoingCardOperation);
            yield return new WaitForSeconds(0.5f);
            ViewManager.Instance.Controller.LockState = ViewLockState.Unlocked;
            mainDeckInteractable.SetEnabled(true);
            sideDeckInteractable.SetEnabled(true);
            entering = false;
        }

        /// <summary>
        /// Both piles slide 3.5 units back. The selected pile moves over 0.15 seconds after a 0.15
        /// second delay and plays the animated DestroyCards. The other pile moves over 0.2 seconds
        /// at once and drops its cards immediately when the tween completes.
        /// </summary>
        public static System.Collections.IEnumerator CleanUpDeckPiles(bool selectedMainPile, bool selectedSidePile, DeckReviewSequencer deckReviewSequencer)
        {

            ViewManager.Instance.Controller.LockState = ViewLockState.Locked;
            
            Tween.Position(mainDeckPile.transform, defaultMainPilePos + Vector3.back * 3.5f, selectedMainPile ? 0.15f : 0.2f, selectedMainPile ? 0.15f : 0f, Tween.EaseLinear, Tween.LoopType.None, null, () => { if (!selectedMainPile) { mainDeckPile.DestroyCardsImmediate(); } }, true);
            Tween.Position(sideDeckPile.transform, defaultSidePilePos + Vector3.back * 3.5f, selectedSidePile ? 0.15f : 0.2f, selectedSidePile ? 0.15f : 0f, Tween.EaseLinear, Tween.LoopType.None, null, () => { if (!selectedSidePile) { sideDeckPile.DestroyCardsImmediate(); } }, true);
            
            if (selectedMainPile) { deckReviewSequencer.StartCoroutine(mainDeckPile.DestroyCards(0.2f)); }
            if (selectedSidePile) { deckReviewSequencer.StartCoroutine(sideDeckPile.DestroyCards(0.2f)); }

            // The view is unlocked only after both piles finish their card operations.
            yield return new WaitUntil(() => !mainDeckPile.DoingCardOperation && !sideDeckPile.DoingCardOperation);
            ViewManager.Instance.Controller.LockState = ViewLockState.Unlocked;
            
            exiting = false;
        }

        // helper functions

        private static int GetNumConfCards()
        {
            // Counts the same slots as GetConfCards. Advanced decks count conf markers, and other
            // decks use numCards only if they have options. For example, a Basic deck gives 0.
            int numConfCards = 0;
            if (CurrentSideDeck.csdType == "Advanced")
            {
                foreach (string card in CurrentSideDeck.cards)
                {
                    if (!card.IsNullOrWhiteSpace() && (card == "conf" || card == "c")) { numConfCards += 1; }
                }
            } else if (CurrentSideDeck.options.Count > 0) {
                numConfCards = CurrentSideDeck.numCards;
            }
            return numConfCards;
        }
        
        /// <summary>
        /// Lists every deck valid for the run as its default card, seven per page. Clicking a card
        /// makes its deck current.
        /// </summary>
        [AscensionScreenSort(AscensionScreenSort.Direction.Left)]
        public class SideDeckSelectionScreen : AscensionRunSetupScreenBase
        {
            
            // parameters
            public override string headerText { get { return "Select Side Deck"; } }
            public override bool showCardDisplayer { get { return true; } }
            public override bool showCardPanel { get { return true; } }
            GameObject selectedBorder;
            int numCardsToShow = 7;
            List<SideDeckInfo> validSideDecks = new List<SideDeckInfo>();
            public int scrollIndex = 0;

            public static SideDeckSelectionScreen Instance;

            public override void InitializeScreen(GameObject partialScreen)
            {
                // The selection border is created once under the first card slot. ShowPage later
                // moves it onto whichever card belongs to the current deck.
                GameObject selectionBorderPrefab = Resources.Load<GameObject>("prefabs/gbcui/pixelselectionborder");
                GameObject selectionBorder = UnityEngine.Object.Instantiate<GameObject>(selectionBorderPrefab, cards[0].gameObject.transform);
                selectionBorder.GetComponent<SpriteRenderer>().color = GameColors.Instance.brightNearWhite;
                selectionBorder.AddComponent<PixelSnapElement>();
                selectedBorder = selectionBorder;
                SideDeckSelectionScreen.Instance = this;
            }

            /// <summary>
            /// The deck is resolved through the card's CSDAssociatedSideDeck link, then the page is
            /// redrawn to move the border and refresh the points.
            /// </summary>
            public override void CardClicked(PixelSelectableCard card)
            {
                if (card != null && card.Info != null)
                {
                    Plugin.CurrentSideDeck = SideDeckManager.GetSideDeckByName(card.Info.GetExtendedProperty("CSDAssociatedSideDeck"));
                    ShowPage();
                }
            }
            
            public override void OnEnable()
            {
                base.OnEnable();
                // A non-default screenBeforeSDS redirects the back button to that screen.
                if (Plugin.plugin.screenBeforeSDS != 0) { backButton.screenToReturnTo = Plugin.plugin.screenBeforeSDS; } // when returning from Side deck selection screen
                // The decks must exist before the vanilla cards' CSDAssociatedSideDeck links can
                // be read below.
                Plugin.InitializeSideDecks();
                validSideDecks.Clear();
                // Vanilla decks come first. Squirrel and Bee are shown only without the challenge,
                // and AquaSquirrel with the challenge or the config entry.
                if (!AscensionSaveData.Data.ChallengeIsActive(AscensionChallenge.SubmergeSquirrels))
                {
                    validSideDecks.Add(SideDeckManager.GetSideDeckByName(CardLoader.GetCardByName("Squirrel").GetExtendedProperty("CSDAssociatedSideDeck")));
                    validSideDecks.Add(SideDeckManager.GetSideDeckByName(CardLoader.GetCardByName("Bee").GetExtendedProperty("CSDAssociatedSideDeck")));
                }
                if (AscensionSaveData.Data.ChallengeIsActive(AscensionChallenge.SubmergeSquirrels) || Plugin.plugin.showAquasquirrelsWhenChallengeDisabled.Value)
                {
                    validSideDecks.Add(SideDeckManager.GetSideDeckByName(CardLoader.GetCardByName("AquaSquirrel").GetExtendedProperty("CSDAssociatedSideDeck")));
                }
                // Other Kaycee's-mod decks follow the same aqua rule. The Contains check keeps the
                // vanilla decks, which also have kayceesMod, from being listed twice.
                foreach (SideDeckInfo sideDeck in SideDeckManager.sideDecksList)
                    {
                        if (sideDeck.kayceesMod && !validSideDecks.Contains(sideDeck)) { 
                            if (!AscensionSaveData.Data.ChallengeIsActive(AscensionChallenge.SubmergeSquirrels) && !sideDeck.isAqua) { validSideDecks.Add(sideDeck); }
                            if ((AscensionSaveData.Data.ChallengeIsActive(AscensionChallenge.SubmergeSquirrels) || Plugin.plugin.showAquasquirrelsWhenChallengeDisabled.Value) && sideDeck.isAqua) { validSideDecks.Add(sideDeck); }
                        }
                    }
                // With the config entry on during the challenge, any remaining deck is also listed
                // if its default card, fixed cards or options include a loadable card without
                // Reach. Decks whose every loadable card already has Reach stay hidden.
                if (AscensionSaveData.Data.ChallengeIsActive(AscensionChallenge.SubmergeSquirrels) && Plugin.plugin.generateAquaVersions.Value)
                {
                    foreach (SideDeckInfo sideDeck in SideDeckManager.sideDecksList)
                    {
                        if (!validSideDecks.Contains(sideDeck))
                        {
                            bool lacksReach = false;
                            if (CardLoader.GetCardByName(sideDeck.defaultCard) != null && !CardLoader.GetCardByName(sideDeck.defaultCard).HasAbility(Ability.Reach)) { lacksReach = true; }
                            if (!lacksReach) { foreach (string card in sideDeck.cards) { if (CardLoader.GetCardByName(card) != null && !CardLoader.GetCardByName(card).HasAbility(Ability.Reach)) { lacksReach = true; break; } } }
                            if (!lacksReach) { foreach (string option in sideDeck.options) { if (CardLoader.GetCardByName(option) != null && !CardLoader.GetCardByName(option).HasAbility(Ability.Reach)) { lacksReach = true; break; } } }
                            if (lacksReach)
                            {
                                validSideDecks.Add(sideDeck);
                            }
                        }
                    }
                }
                // Every time the screen opens, the first listed deck becomes current, overriding
                // any earlier choice.
                Plugin.CurrentSideDeck = validSideDecks[0];
                scrollIndex = 0;
                ShowPage();
                // At scrollIndex 0 the first displayed card is validSideDecks[0], so this just
                // reselects it through the normal click path.
                CardClicked(cards[0]);
            }
            
            /// <summary>
            /// Draws the current page. During the challenge with aqua versions on, non-aqua default
            /// cards get the same Aqua rename and Reach as in SideDeckCards.
            /// </summary>
            public void ShowPage()
            {
                
                List<CardInfo> deckCards = new List<CardInfo>();
                foreach (SideDeckInfo sideDeck in validSideDecks)
                {
                    CardInfo card = CardLoader.GetCardByName(sideDeck.defaultCard);
                    if (AscensionSaveData.Data.ChallengeIsActive(AscensionChallenge.SubmergeSquirrels) && Plugin.plugin.generateAquaVersions.Value && !sideDeck.isAqua)
                    {
                        string modifiedName = card.DisplayedNameLocalized;
                        if (char.IsUpper(modifiedName[0]))
                        {
                            if (modifiedName.Length > 1)
                            {
                                modifiedName = char.ToLower(modifiedName[0]) + modifiedName.Substring(1);
                            } else {
                                modifiedName = modifiedName.ToLower();
                            }
                        }
                        card.SetDisplayedName("Aqua" + modifiedName);
                        if (!card.HasAbility(Ability.Reach)) { card.AddAbilities(Ability.Reach); }
                    }
                    deckCards.Add(card);
                }
                // With 10 decks and scrollIndex 7, this shows GetRange(7, 3).
                ShowCards(deckCards.GetRange(scrollIndex, Math.Min(deckCards.Count - scrollIndex, numCardsToShow)));   
                // The border stays hidden unless the current deck's card is on this page.
                selectedBorder.SetActive(false);
                foreach (PixelSelectableCard card in cards)
                {
                    if (card != null)
                    {
                        if (card.enabled && card.Info != null)
                        {
                            if (card.Info.GetExtendedProperty("CSDAssociatedSideDeck") != null && card.Info.GetExtendedProperty("CSDAssociatedSideDeck") == Plugin.CurrentSideDeck.internalName)
                            {
                                selectedBorder.transform.SetParent(card.transform.Find("Base/PixelSnap"), false);
                                selectedBorder.SetActive(true);
                                break;
                            }
                        }
                    }
                }
                // Positive points get a plus sign. For example, 5 shows "+5", -20 shows "-20" and
                // 0 shows "0".
                string challengePointsString = "<color=#eef4c6>0</color> Challenge Points";
                if (Plugin.CurrentSideDeck.challengePoints != 0)
                {
                    if (Plugin.CurrentSideDeck.challengePoints > 0) { challengePointsString = "<color=#eef4c6>+" + Plugin.CurrentSideDeck.challengePoints.ToString() + "</color> Challenge Points"; }
                    else { challengePointsString = "<color=#eef4c6>" + Plugin.CurrentSideDeck.challengePoints.ToString() + "</color> Challenge Points"; }
                }
                SequentialPixelTextLines subtitlesDisplayer = base.gameObject.FindChild("Header").GetComponent<SequentialPixelTextLines>();
                subtitlesDisplayer.ShowText(0.1f, new string[] { $"CURRENT SIDE DECK: {challengePointsString}", $"Total Challenge Points: <color=#eef4c6>{AscensionSaveData.Data.GetActiveChallengePoints()}</color>" }, true);
            }
            
            public override void LeftButtonClicked(MainInputInteractable button)
            {
                if (scrollIndex > 0)
                {
                    // Steps back one page, clamped at 0.
                    scrollIndex = Math.Max(0, scrollIndex - numCardsToShow);
                    ShowPage();
                }
            }
            public override void RightButtonClicked(MainInputInteractable button)
            {
                // Advances only if another page starts within the list. With 10 decks, index 0
                // moves to 7, and at 7 the check 7 < 3 fails.
                if (scrollIndex < validSideDecks.Count - numCardsToShow)
                {
                    scrollIndex += numCardsToShow;
                    ShowPage();
                }
            }
            
        }
        
        /// <summary>
        /// Shows the current deck's configurable slots five at a time. Each click cycles a slot
        /// through the deck's options and saves all slots.
        /// </summary>
        [AscensionScreenSort(AscensionScreenSort.Direction.Right)]
        public class SideDeckConfigurationScreen : AscensionRunSetupScreenBase
        {
            
            // parameters
            public override string headerText { get { return "Configure Side Deck"; } }
            public override bool showCardDisplayer { get { return true; } }
            public override bool showCardPanel { get { return true; } }
            int numCardsToShow = 5;
            public bool isAdvanced = false;
            public List<CardInfo> confCards;
            public int scrollIndex = 0;

            public static SideDeckConfigurationScreen Instance;

            public override void InitializeScreen(GameObject partialScreen)
            {
                SideDeckConfigurationScreen.Instance = this;
            }

            /// <summary>
            /// Uses the same option cycling and save rewrite as OnSideDeckCardSelected, then
            /// redraws the page.
            /// </summary>
            public override void CardClicked(PixelSelectableCard card)
            {
                if (card != null && card.Info != null)
                {
                    int index = confCards.IndexOf(card.Info);
                    string conf = card.Info.GetExtendedProperty("ConfIndex");
                    confCards.RemoveAt(index);
                    int i = 0;
                    while (i <= Plugin.CurrentSideDeck.options.Count)
                    {
                        if (card.Info.name == Plugin.CurrentSideDeck.options[i])
                        {
                            if (i == Plugin.CurrentSideDeck.options.Count - 1) { card.SetInfo(CardLoader.GetCardByName(Plugin.CurrentSideDeck.options[0]).SetExtendedProperty("ConfIndex", conf)); break; }
                            else { card.SetInfo(CardLoader.GetCardByName(Plugin.CurrentSideDeck.options[i + 1]).SetExtendedProperty("ConfIndex", conf)); break; }
                        }
                        i += 1;
                    }
                    confCards.Insert(index, card.Info);
                    int cardNum = 0;
                    foreach (CardInfo currCard in confCards)
                    {
                        Plugin.SetConfCard(currCard.name, cardNum);
                        cardNum += 1;
                    }
                    ShowPage();
                }
            }
            
            public override void OnEnable()
            {
                int numConfCards = 0;
                // Counts the slots the same way GetNumConfCards does, but reads the deck straight
                // from Plugin.CurrentSideDeck.
                if (Plugin.CurrentSideDeck.csdType == "Advanced")
                {
                    // extract
                    isAdvanced = true;
                    for (int i = 1; i <= Plugin.CurrentSideDeck.cards.Count; i++)
                    {
                        if (!Plugin.CurrentSideDeck.cards[i - 1].IsNullOrWhiteSpace())
                        {
                            if (Plugin.CurrentSideDeck.cards[i - 1] == "conf" || Plugin.CurrentSideDeck.cards[i - 1] == "c")
                            {
                                numConfCards += 1;
                            }
                        }
                    }
                } else {
                    if (Plugin.CurrentSideDeck.options.Count > 0)
                    {
                        numConfCards = Plugin.CurrentSideDeck.numCards;
                    }
                }
                // With no options or no slots there is nothing to configure, so a simulated
                // continue button press skips this screen without running base.OnEnable.
                if (Plugin.CurrentSideDeck.options.Count == 0 || numConfCards == 0)
                {
                    continueButton.CursorSelectStart();
                    continueButton.CursorSelectEnd();
                } else {
                    base.OnEnable();
                    // Every slot is reset to the first option and saved on each open. For the
                    // green gem deck, that saves EmptyVessel_GreenGem to ConfCard0 through
                    // ConfCard9.
                    confCards = new List<CardInfo>();
                    if (isAdvanced) {
                        for (int i = 1; i <= numConfCards; i++)
                        {
                            confCards.Add(CardLoader.GetCardByName(Plugin.CurrentSideDeck.options[0]));
                        }
                    } else {
                        for (int i = 1; i <= Plugin.CurrentSideDeck.numCards; i++)
                        {
                            confCards.Add(CardLoader.GetCardByName(Plugin.CurrentSideDeck.options[0]));
                        }
                    }
                    int cardNum = 0;
                    foreach (CardInfo card in confCards)
                    {
                        Plugin.SetConfCard(card.name, cardNum);
                        cardNum += 1;
                    }
                    scrollIndex = 0;
                    ShowPage();
                }
            }
            
            public void ShowPage()
            {
                // With 10 slots, pages start at 0 and 5.
                ShowCards(confCards.GetRange(scrollIndex, Math.Min(confCards.Count - scrollIndex, numCardsToShow)));  
                string challengePointsString = "<color=#eef4c6>0</color> Challenge Points";
                if (Plugin.CurrentSideDeck.challengePoints != 0)
                {
                    if (Plugin.CurrentSideDeck.challengePoints > 0) { challengePointsString = "<color=#eef4c6>+" + Plugin.CurrentSideDeck.challengePoints.ToString() + "</color> Challenge Points"; }
                    else { challengePointsString = "<color=#eef4c6>" + Plugin.CurrentSideDeck.challengePoints.ToString() + "</color> Challenge Points"; }
                }
                SequentialPixelTextLines subtitlesDisplayer = base.gameObject.FindChild("Header").GetComponent<SequentialPixelTextLines>();
                subtitlesDisplayer.ShowText(0.1f, new string[] { $"CURRENT SIDE DECK: {challengePointsString}", $"Total Challenge Points: <color=#eef4c6>{AscensionSaveData.Data.GetActiveChallengePoints()}</color>" }, true);
            }
            
            public override void LeftButtonClicked(MainInputInteractable button)
            {
                if (scrollIndex > 0)
                {
                    // Steps back one page, clamped at 0.
                    scrollIndex = Math.Max(0, scrollIndex - numCardsToShow);
                    ShowPage();
                }
            }
            public override void RightButtonClicked(MainInputInteractable button)
            {
                // Moves forward only while another page starts within the slot list.
                if (scrollIndex < confCards.Count - numCardsToShow)
                {
                    scrollIndex += numCardsToShow;
                    ShowPage();
                }
            }
            
        }

    }
}
