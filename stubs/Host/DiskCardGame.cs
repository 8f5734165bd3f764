// Stand-in for the card game (DiskCardGame, GBC, Pixelplacement): its cards, saves, board piles,
// deck view and menu screens, with just enough state that the plug-in's code runs and its results
// can be read. The methods that the plug-in patches are kept from inlining, so that the patches hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DiskCardGame
{
    public enum Ability { None, Reach }
    public enum CardTemple { Nature, Tech }
    public enum CardMetaCategory { ChoiceNode }
    public enum AscensionChallenge { SubmergeSquirrels }
    public enum StoryEvent { TutorialRunCompleted_OrangeGem }
    public enum CursorType { Default, Inspect }
    public enum ViewLockState { Unlocked, Locked }

    public class CardModificationInfo { }

    public class CardInfo : UnityEngine.Object
    {
        public string displayedName;
        public CardTemple temple;
        public List<Ability> abilities = new List<Ability>();
        public List<CardMetaCategory> metaCategories = new List<CardMetaCategory>();
        public Sprite portraitTex;
        public Sprite pixelPortrait;
        public List<CardModificationInfo> mods = new List<CardModificationInfo>();
        // kept here for the modding API's card extensions
        internal Dictionary<string, string> extendedProperties = new Dictionary<string, string>();
        internal string modPrefix;

        public string DisplayedNameLocalized => Localization.Translate(displayedName);

        public bool HasAbility(Ability ability) => abilities.Contains(ability);

        public object Clone()
        {
            CardInfo copy = (CardInfo)MemberwiseClone();
            copy.abilities = new List<Ability>(abilities);
            copy.metaCategories = new List<CardMetaCategory>(metaCategories);
            copy.mods = new List<CardModificationInfo>(mods);
            copy.extendedProperties = new Dictionary<string, string>(extendedProperties);
            return copy;
        }
    }

    public static class CardLoader
    {
        // the game's own cards: those that the plug-in names
        internal static List<CardInfo> gameCards;

        static CardInfo Card(string name, string displayedName, CardTemple temple) => new CardInfo
        {
            name = name,
            displayedName = displayedName,
            temple = temple,
            portraitTex = new Sprite { name = name, texture = new Texture2D(114, 94) { name = name } },
        };

        // the game's state as it is at start-up
        internal static void Boot()
        {
            gameCards = new List<CardInfo>
            {
                Card("Squirrel", "Squirrel", CardTemple.Nature),
                Card("Bee", "Bee", CardTemple.Nature),
                Card("AquaSquirrel", "Aquasquirrel", CardTemple.Nature),
                Card("EmptyVessel", "Empty Vessel", CardTemple.Tech),
                Card("EmptyVessel_GreenGem", "Green Vessel", CardTemple.Tech),
                Card("EmptyVessel_OrangeGem", "Orange Vessel", CardTemple.Tech),
                Card("EmptyVessel_BlueGem", "Blue Vessel", CardTemple.Tech),
            };
            SaveManager.SaveFile = new SaveFile();
            AscensionSaveData.Data = new AscensionSaveData();
            StoryEventsData.completed.Clear();
        }

        public static CardInfo GetCardByName(string name) =>
            InscryptionAPI.Card.CardManager.AllCardsCopy.FirstOrDefault(c => c.name == name)?.Clone() as CardInfo;
    }

    public class DeckInfo
    {
        public List<CardInfo> Cards { get; } = new List<CardInfo>();
    }

    public class SaveFile
    {
        // host: the mode and the run's deck
        public bool IsAscension { get; set; }
        public bool IsPart1 { get; set; }
        public bool IsPart3 { get; set; }
        public DeckInfo CurrentDeck { get; } = new DeckInfo();
    }

    public static class SaveManager
    {
        public static SaveFile SaveFile { get; set; } = new SaveFile();
    }

    public class AscensionSaveData
    {
        public static AscensionSaveData Data { get; set; } = new AscensionSaveData();
        public List<AscensionChallenge> activeChallenges = new List<AscensionChallenge>();

        static readonly Dictionary<AscensionChallenge, int> points = new Dictionary<AscensionChallenge, int> { { AscensionChallenge.SubmergeSquirrels, 10 } };

        public bool ChallengeIsActive(AscensionChallenge challenge) => activeChallenges.Contains(challenge);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetActiveChallengePoints() => activeChallenges.Sum(c => points.TryGetValue(c, out int p) ? p : 0);
    }

    public static class StoryEventsData
    {
        internal static HashSet<StoryEvent> completed = new HashSet<StoryEvent>();

        public static bool EventCompleted(StoryEvent storyEvent) => completed.Contains(storyEvent);

        // host
        public static void SetEventCompleted(StoryEvent storyEvent) => completed.Add(storyEvent);
    }

    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        // the live component of that type; the game always has one, so it is made on first use
        public static T Instance =>
            GameObject.live.Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null) ?? new GameObject(typeof(T).Name).AddComponent<T>();
    }

    public class ViewController
    {
        public ViewLockState LockState { get; set; }
    }

    public class ViewManager : Singleton<ViewManager>
    {
        public ViewController Controller { get; } = new ViewController();
    }

    public class GameColors : Singleton<GameColors>
    {
        public Color brightNearWhite = new Color(0.93f, 0.96f, 0.78f);
    }

    public static class Localization
    {
        /// <summary>
        /// Returns the English text for any language, unlike the game, which looks the text up for
        /// the current language.
        /// </summary>
        public static string Translate(string english) => english;
    }

    public static class CustomCoroutine
    {
        /// <summary>
        /// Runs toExecute at once and ignores wait and unscaledTime, unlike the game, which runs it
        /// only after the wait.
        /// </summary>
        public static void WaitThenExecute(float wait, Action toExecute, bool unscaledTime = false) => toExecute();
    }

    public class LoadingScreenManager : MonoBehaviour
    {
        // the game's loading step: its card data is in place from the boot on
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator LoadGameData()
        {
            yield break;
        }
    }

    public class AscensionStartScreen : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ContinueGameSequence() { }
    }

    public class AscensionMenuScreens : Singleton<AscensionMenuScreens>
    {
        public enum Screen { None = 0, SelectChallenges = 1 }

        // host: the screen shown
        public Screen CurrentScreen { get; private set; }
        internal Dictionary<Screen, GameObject> screenObjects = new Dictionary<Screen, GameObject>();

        public void SwitchToScreen(Screen screen)
        {
            if (screenObjects.TryGetValue(CurrentScreen, out GameObject shown)) shown.SetActive(false);
            CurrentScreen = screen;
            if (screenObjects.TryGetValue(screen, out GameObject target)) target.SetActive(true);
        }
    }

    public class MainInputInteractable : MonoBehaviour
    {
        public Action<MainInputInteractable> CursorSelectStarted;

        // a click
        public void CursorSelectStart() => CursorSelectStarted?.Invoke(this);
        public void CursorSelectEnd() { }
        public virtual void OnCursorEnter() { }
        public virtual void OnCursorExit() { }
        public virtual bool CollisionIs2D => false;
        public void SetEnabled(bool enabled) => this.enabled = enabled;
    }

    public class AscensionMenuBackButton : MainInputInteractable
    {
        public AscensionMenuScreens.Screen screenToReturnTo;
    }

    public class GenericMainInputInteractable : MainInputInteractable
    {
        public CursorType cursorType;
        public bool is2D;
        public List<MonoBehaviour> ParentInteractables = new List<MonoBehaviour>();
        public Collider coll;
    }

    public class CardPile : MonoBehaviour
    {
        public GameObject cardbackPrefab;
        public string tapSoundEvent;
        public GameObject shadow;
        // host: the card objects the pile holds
        public List<GameObject> cards = new List<GameObject>();

        public GameObject CardBackPrefab { set => cardbackPrefab = value; }
        public bool DoingCardOperation { get; private set; }

        public IEnumerator SpawnCards(int numCards)
        {
            DoingCardOperation = true;
            for (int i = 0; i < numCards; i++) cards.Add(new GameObject("Card"));
            DoingCardOperation = false;
            yield break;
        }

        public IEnumerator DestroyCards(float tweenLength)
        {
            DestroyCardsImmediate();
            yield break;
        }

        public void DestroyCardsImmediate() => cards.Clear();
    }

    public class CardDrawPiles : Singleton<CardDrawPiles> { }

    public class Part1CardDrawPiles : CardDrawPiles
    {
        public enum SidePileFigurine { Squirrel, Bee, AquaSquirrel }

        // host: set by the story
        public SidePileFigurine sidePileFigurine;
        public CardPile Pile;
        public CardPile SidePile;

        // the board starts: the deck pile and the side pile, whose card back is a two-material mesh
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Start()
        {
            Pile = new GameObject("PlayerDeckPile").AddComponent<CardPile>();
            Pile.cardbackPrefab = new GameObject("CardBack");
            SidePile = new GameObject("SquirrelPile").AddComponent<CardPile>();
            SidePile.cardbackPrefab = new GameObject("SideCardBack");
            GameObject bendable = new GameObject("BendableCard");
            bendable.transform.SetParent(SidePile.cardbackPrefab.transform, false);
            GameObject mesh = new GameObject("Mesh");
            mesh.transform.SetParent(bendable.transform, false);
            mesh.AddComponent<SkinnedMeshRenderer>().materials = new[] { new Material(), new Material() };
        }

        public List<CardInfo> SideDeckData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Enumerable.Range(0, 10).Select(_ => CardLoader.GetCardByName("Squirrel")).ToList();
        }
    }

    public class Part3CardDrawPiles : CardDrawPiles
    {
        public List<CardInfo> SideDeckData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Enumerable.Range(0, 10).Select(_ => CardLoader.GetCardByName("EmptyVessel")).ToList();
        }

        // the vessel's upgrade
        public static void AddModsToVessel(CardInfo card) => card.mods.Add(new CardModificationInfo());
    }

    public class CardAnimationController
    {
        public void LightNegationEffect() { }
    }

    public class SelectableCard : MainInputInteractable
    {
        public CardInfo Info { get; private set; }
        public CardAnimationController Anim { get; } = new CardAnimationController();
        public void SetInfo(CardInfo info) => Info = info;
    }

    public class DeckReviewSequencer : MonoBehaviour
    {
        // host: the cards laid out
        public List<SelectableCard> laidOutCards = new List<SelectableCard>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterDeckView() => ArrayDeck(SaveManager.SaveFile.CurrentDeck.Cards);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnExitDeckView() => laidOutCards.Clear();

        public void ArrayDeck(List<CardInfo> cards, Action<SelectableCard> onSelected = null)
        {
            laidOutCards.Clear();
            foreach (CardInfo info in cards)
            {
                SelectableCard card = new GameObject(info.name).AddComponent<SelectableCard>();
                card.transform.SetParent(transform, false);
                card.SetInfo(info);
                card.CursorSelectStarted = _ => onSelected?.Invoke(card);
                laidOutCards.Add(card);
            }
        }
    }
}

namespace GBC
{
    public class PixelSelectableCard : MonoBehaviour
    {
        public DiskCardGame.CardInfo Info { get; private set; }
        public void SetInfo(DiskCardGame.CardInfo info) => Info = info;
    }

    public class SequentialPixelTextLines : MonoBehaviour
    {
        // host: the lines shown
        public string[] lines = new string[0];
        public void ShowText(float delay, string[] lines, bool instant) => this.lines = lines;
    }

    public class PixelSnapElement : MonoBehaviour { }
}

namespace Pixelplacement
{
    public static class Tween
    {
        public enum LoopType { None }
        public static AnimationCurve EaseLinear { get; } = new AnimationCurve();

        // moves at once, then calls its callbacks
        public static void Position(Transform target, Vector3 endValue, float duration, float delay, AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action startCallback = null, Action completeCallback = null, bool obeyTimescale = true)
        {
            // duration, delay, easeCurve, loop and obeyTimescale are ignored, unlike
            // Pixelplacement, whose tween moves the target over duration seconds after delay.
            target.position = endValue;
            startCallback?.Invoke();
            completeCallback?.Invoke();
        }
    }
}
