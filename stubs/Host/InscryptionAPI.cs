// Stand-in for the game's modding API (InscryptionAPI): a small working replacement of the parts the
// plug-in calls: card extensions and added cards, modded saves, enum values for mods, textures, object
// helpers and run-setup screens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DiskCardGame;
using GBC;
using StbImageSharp;
using UnityEngine;

namespace InscryptionAPI.Card
{
    public static class CardExtensions
    {
        public static CardInfo SetExtendedProperty(this CardInfo card, string propertyName, object value)
        {
            card.extendedProperties[propertyName] = value?.ToString();
            return card;
        }

        public static string GetExtendedProperty(this CardInfo card, string propertyName) =>
            card.extendedProperties.TryGetValue(propertyName, out string value) ? value : null;

        public static bool? GetExtendedPropertyAsBool(this CardInfo card, string propertyName) =>
            bool.TryParse(card.GetExtendedProperty(propertyName), out bool value) ? value : (bool?)null;

        public static int? GetExtendedPropertyAsInt(this CardInfo card, string propertyName) =>
            int.TryParse(card.GetExtendedProperty(propertyName), out int value) ? value : (int?)null;

        public static CardInfo SetPixelPortrait(this CardInfo card, Sprite portrait)
        {
            card.pixelPortrait = portrait;
            return card;
        }

        public static CardInfo SetDisplayedName(this CardInfo card, string displayedName)
        {
            card.displayedName = displayedName;
            return card;
        }

        public static CardInfo AddAbilities(this CardInfo card, params Ability[] abilities)
        {
            card.abilities.AddRange(abilities);
            return card;
        }

        public static bool HasCardMetaCategory(this CardInfo card, CardMetaCategory category) => card.metaCategories.Contains(category);

        public static string GetModPrefix(this CardInfo card) => card.modPrefix;
    }

    public static class CardManager
    {
        internal static List<CardInfo> added = new List<CardInfo>();

        internal static void Boot()
        {
            added.Clear();
            Saves.ModdedSaveManager.SaveData = new Saves.ModdedSaveData();
            Ascension.AscensionScreenManager.screens.Clear();
        }

        // the game's and the added card objects themselves, in a new list
        public static List<CardInfo> AllCardsCopy => CardLoader.gameCards.Concat(added).ToList();

        // host: how other mods add cards
        public static void Add(string modPrefix, CardInfo newCard)
        {
            newCard.modPrefix = modPrefix;
            added.Add(newCard);
        }
    }
}

namespace InscryptionAPI.Saves
{
    public class ModdedSaveData
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetValue(string guid, string key) => values.TryGetValue(guid + "/" + key, out string value) ? value : null;
        public void SetValue(string guid, string key, object value) => values[guid + "/" + key] = value?.ToString();
    }

    public static class ModdedSaveManager
    {
        public static ModdedSaveData SaveData { get; set; } = new ModdedSaveData();
    }
}

namespace InscryptionAPI.Guid
{
    public static class GuidManager
    {
        static readonly Dictionary<string, int> values = new Dictionary<string, int>();

        // one value for each (guid, name), above the enum's own values
        public static T GetEnumValue<T>(string guid, string value) where T : Enum
        {
            string key = typeof(T).FullName + "/" + guid + "/" + value;
            if (!values.TryGetValue(key, out int number)) values[key] = number = 10000 + values.Count;
            return (T)Enum.ToObject(typeof(T), number);
        }
    }
}

namespace InscryptionAPI.Helpers
{
    public static class TextureHelper
    {
        public enum SpriteType { CardPortrait, PixelPortrait }

        // a file path loads that PNG; a bare file name, the calling plug-in's embedded resource
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Texture2D GetImageAsTexture(string pathCardArt) => Load(pathCardArt, Assembly.GetCallingAssembly());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Sprite GetImageAsSprite(string pathCardArt, SpriteType spriteType, FilterMode filterMode)
        {
            Texture2D texture = Load(pathCardArt, Assembly.GetCallingAssembly());
            return new Sprite { name = texture.name, texture = texture };
        }

        static Texture2D Load(string pathCardArt, Assembly caller)
        {
            Stream stream = File.Exists(pathCardArt) ? File.OpenRead(pathCardArt) : caller.GetManifestResourceStream(pathCardArt);
            ImageResult image;
            using (stream) image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new Texture2D(image.Width, image.Height) { name = Path.GetFileNameWithoutExtension(pathCardArt) };
            // PNG rows run top first; the engine keeps the bottom row first
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    texture.pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            return texture;
        }
    }

    public static class GameObjectExtensions
    {
        public static Component GetComponentByName(this GameObject gameObject, string typeName) =>
            gameObject.components.FirstOrDefault(c => c.GetType().Name == typeName);
    }
}

namespace InscryptionAPI.Helpers.Extensions
{
    public static class Extensions
    {
        public static GameObject FindChild(this GameObject parent, string name)
        {
            foreach (Transform child in parent.transform.children)
            {
                GameObject found = child.gameObject.name == name ? child.gameObject : child.gameObject.FindChild(name);
                if (found != null) return found;
            }
            return null;
        }

        public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);
    }
}

namespace InscryptionAPI.Ascension
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AscensionScreenSort : Attribute
    {
        public enum Direction { NoPreference, Left, Right }
        /// <summary>
        /// preferredDirection is ignored and the screens keep their registration order, unlike the
        /// API, which uses this attribute to place a screen to the left or right of the others.
        /// </summary>
        public AscensionScreenSort(Direction preferredDirection = Direction.NoPreference) { }
    }

    public abstract class AscensionRunSetupScreenBase : MonoBehaviour
    {
        public abstract string headerText { get; }
        public abstract bool showCardDisplayer { get; }
        public abstract bool showCardPanel { get; }

        // host: this screen's value
        public AscensionMenuScreens.Screen screen;
        public List<PixelSelectableCard> cards = new List<PixelSelectableCard>();
        public AscensionMenuBackButton backButton;
        public MainInputInteractable continueButton;
        // host: the card displayer's text
        public string message;

        public virtual void InitializeScreen(GameObject partialScreen) { }
        public virtual void OnEnable() { }
        // host: a click calls these
        public virtual void CardClicked(PixelSelectableCard card) { }
        public virtual void LeftButtonClicked(MainInputInteractable button) { }
        public virtual void RightButtonClicked(MainInputInteractable button) { }

        public void ShowCards(List<CardInfo> cardsToShow)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i].enabled = i < cardsToShow.Count;
                cards[i].SetInfo(cards[i].enabled ? cardsToShow[i] : null);
            }
        }

        public void DisplayCardInfo(CardInfo info, string nameOverride, string textOverride, bool immediate) => message = nameOverride + "\n" + textOverride;
        public void ClearMessage() => message = null;
    }

    public static class AscensionScreenManager
    {
        // host: the screens in the order they were registered, which is the order they follow in
        public static List<AscensionRunSetupScreenBase> screens = new List<AscensionRunSetupScreenBase>();

        public static void RegisterScreen<T>() where T : AscensionRunSetupScreenBase
        {
            GameObject screenObject = new GameObject(typeof(T).Name);
            screenObject.SetActive(false);
            T screen = screenObject.AddComponent<T>();
            screen.screen = Guid.GuidManager.GetEnumValue<AscensionMenuScreens.Screen>("InscryptionAPI", typeof(T).FullName);
            Child(screenObject, "Header").AddComponent<SequentialPixelTextLines>();
            for (int i = 0; i < 7; i++)
            {
                GameObject slot = Child(screenObject, "Card" + i);
                Child(Child(slot, "Base"), "PixelSnap");
                screen.cards.Add(slot.AddComponent<PixelSelectableCard>());
            }
            screen.backButton = Child(screenObject, "BackButton").AddComponent<AscensionMenuBackButton>();
            screen.backButton.screenToReturnTo = screens.Count == 0 ? AscensionMenuScreens.Screen.SelectChallenges : screens.Last().screen;
            screen.backButton.CursorSelectStarted = b => AscensionMenuScreens.Instance.SwitchToScreen(screen.backButton.screenToReturnTo);
            screen.continueButton = Child(screenObject, "ContinueButton").AddComponent<MainInputInteractable>();
            // after the last screen the run starts: no screen is shown
            screen.continueButton.CursorSelectStarted = b =>
                AscensionMenuScreens.Instance.SwitchToScreen(screens.SkipWhile(s => s != screen).Skip(1).FirstOrDefault()?.screen ?? AscensionMenuScreens.Screen.None);
            screens.Add(screen);
            AscensionMenuScreens.Instance.screenObjects[screen.screen] = screenObject;
            screen.InitializeScreen(screenObject);
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
