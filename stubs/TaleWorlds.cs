// Stand-in for the game's TaleWorlds.* assemblies, which are not to be had here: what the mod calls and
// the example host drives. Its state belongs to the current game and campaign.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    public interface IGameStarter { }
    public abstract class GameType { }
    public class GameState { }
    public record BasicCharacterObject;
    public record ImageIdentifier(CharacterCode CharacterCode);

    // No renderer here, so no portraits.
    public class CharacterCode
    {
        public static CharacterCode CreateFrom(BasicCharacterObject character) => new();
    }

    public class Game
    {
        public static Game Current;
        public readonly GameType GameType;
        public readonly GameStateManager GameStateManager = new();

        public Game(GameType gameType)
        {
            (GameType, Current) = (gameType, this);
            TaleWorlds.Library.InformationManager.HideInquiry();
        }
    }

    public class GameStateManager
    {
        private readonly Stack<GameState> states = new();
        public GameState ActiveState => states.Count > 0 ? states.Peek() : null;
        public T CreateState<T>() where T : GameState, new() => new();
        public void PushState(GameState gameState, int level) => states.Push(gameState);
        public void PopState() => states.Pop();
    }

    // Four item slots holding item names; the flags change nothing here.
    public class Equipment
    {
        private string[] items = new string[4];
        public string this[int slot] { get => items[slot]; set => items[slot] = value; }
        public Equipment Clone(bool flag) => new() { items = (string[])items.Clone() };
        public void FillFrom(Equipment source, bool flag) => source.items.CopyTo(items, 0);
        public override string ToString() => string.Join(" ", items.Select((item, slot) => $"{slot}:{item ?? "-"}"));
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject(string value, Dictionary<string, object> attributes = null)
    {
        // No translations here: a leading {=id} is dropped.
        public override string ToString() => value.StartsWith("{=") ? value.Substring(value.IndexOf('}') + 1) : value;
    }
}

namespace TaleWorlds.Library
{
    public record InquiryElement(object Identifier, string Title, ImageIdentifier ImageIdentifier);
    public record MultiSelectionInquiryData(string TitleText, string DescriptionText, List<InquiryElement> InquiryElements, bool IsExitShown, int MaxSelectableOptionCount, string AffirmativeText, string NegativeText, Action<List<InquiryElement>> AffirmativeAction, Action<List<InquiryElement>> NegativeAction, string SoundEventPath);

    public record InformationMessage(string Information);
    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
        public static MultiSelectionInquiryData CurrentInquiry;
        /// <summary>
        /// The inquiry is only stored here for the host to read, and the pause flag is ignored; the
        /// game opens a selection popup.
        /// </summary>
        public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data, bool pauseGameActiveState) => CurrentInquiry = data;
        public static void HideInquiry() => CurrentInquiry = null;
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
        public void StartGame(Game game, IGameStarter gameStarterObject) => OnGameStart(game, gameStarterObject);
    }
}

namespace TaleWorlds.CampaignSystem.Overlay
{
    public static class GameOverlays
    {
        public enum MenuOverlayType { SettlementWithBoth }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public delegate void OnInitDelegate(MenuCallbackArgs args);

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;
        public TextObject Tooltip;
        public bool IsEnabled;
    }

    public record GameMenu(TextObject MenuText, OnInitDelegate InitDelegate)
    {
        public readonly List<GameMenuOption> Options = new();
        public static void SwitchToMenu(string menuId) => (Campaign.Current.CurrentMenu = Campaign.Current.Menus[menuId]).InitDelegate?.Invoke(new MenuCallbackArgs());
    }

    public record GameMenuOption(TextObject Text, GameMenuOption.OnConditionDelegate OnCondition, GameMenuOption.OnConsequenceDelegate OnConsequence)
    {
        public enum LeaveType { Submenu, Leave }
        public readonly MenuCallbackArgs Args = new();
        public delegate bool OnConditionDelegate(MenuCallbackArgs args);
        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);
    }
}

namespace TaleWorlds.CampaignSystem
{
    public interface IDataStore { }
    public interface IMarketData { }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    public class Campaign : GameType
    {
        public static Campaign Current;
        public readonly InventoryManager InventoryManager = new();
        public readonly Dictionary<string, GameMenu> Menus = new();
        public GameMenu CurrentMenu;
        public readonly MobileParty MainParty = new();
        public readonly Clan PlayerClan = new();
        internal readonly CampaignEvent<CampaignGameStarter> SessionLaunched = new();
        public Campaign() => Current = this;
    }

    public class CampaignEvent<T>
    {
        internal Action<T> Listeners;
        /// <summary>
        /// The owner is dropped here, unlike the game, which keeps it so that an owner's listeners
        /// can be cleared.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action<T> action) => Listeners += action;
    }

    public static class CampaignEvents
    {
        public static CampaignEvent<CampaignGameStarter> OnSessionLaunchedEvent => Campaign.Current.SessionLaunched;
    }

    public class CampaignGameStarter : IGameStarter
    {
        public readonly List<CampaignBehaviorBase> CampaignBehaviors = new();
        public void AddBehavior(CampaignBehaviorBase campaignBehavior) => CampaignBehaviors.Add(campaignBehavior);

        public void AddGameMenu(string menuId, string menuText, OnInitDelegate initDelegate, GameOverlays.MenuOverlayType overlay)
            => Campaign.Current.Menus[menuId] = new GameMenu(new TextObject(menuText), initDelegate);

        // The option keeps the index given; -1 appends it.
        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave, int index, bool isRepeatable)
        {
            // The option id, leave flag and repeat flag are not kept here, unlike the game's menu
            // options, which store them.
            List<GameMenuOption> options = Campaign.Current.Menus[menuId].Options;
            options.Insert(index < 0 || index > options.Count ? options.Count : index, new GameMenuOption(new TextObject(optionText), condition, consequence));
        }

        public void LaunchSession()
        {
            CampaignBehaviors.ForEach(behavior => behavior.RegisterEvents());
            CampaignEvents.OnSessionLaunchedEvent.Listeners?.Invoke(this);
        }
    }

    public class Hero
    {
        public static Hero MainHero => Campaign.Current.MainParty.LeaderHero;
        public readonly TextObject Name;
        public readonly CharacterObject CharacterObject;
        public readonly Equipment BattleEquipment = new(), CivilianEquipment = new();
        public bool IsChild, IsDead;
        public MobileParty PartyBelongedTo;

        public Hero(string name) => (Name, CharacterObject) = (new TextObject(name), new CharacterObject(this));
    }

    public record CharacterObject(Hero HeroObject) : BasicCharacterObject;

    public class Clan
    {
        public static Clan PlayerClan => Campaign.Current.PlayerClan;
        public readonly List<Hero> Heroes = new();
    }

    public class MobileParty
    {
        public static MobileParty MainParty => Campaign.Current.MainParty;
        public Hero LeaderHero;
        public readonly PartyBase Party = new();
    }

    public class PartyBase
    {
        public TextObject Name;
        public readonly ItemRoster ItemRoster = new();
        public readonly TroopRoster MemberRoster = new();
    }

    public class ItemRoster : List<string> { }
    public class TroopRoster : List<CharacterObject> { }

    public class InventoryManager
    {
        public enum InventoryCategoryType { None }
        private static readonly IMarketData currentMarketData = new MarketData();
        private InventoryLogic _inventoryLogic; // The mod sets it through Harmony's Traverse.
        private static IMarketData GetCurrentMarketData() => currentMarketData;
        private class MarketData : IMarketData { }
    }

    public class InventoryLogic(Campaign campaign, PartyBase leftParty)
    {
        public delegate void AfterResetDelegate(InventoryLogic inventoryLogic);
        public event AfterResetDelegate AfterReset;
        public ItemRoster LeftItemRoster, RightItemRoster;
        public TroopRoster RightMemberRoster;
        public CharacterObject ShownCharacter;
        public IMarketData MarketData;
        public TextObject LeftRosterName;

        /// <summary>
        /// Only the rosters, shown character, market data and roster name are kept; the trading,
        /// special-action, category and base-price arguments are ignored here, though the game's
        /// logic uses them.
        /// </summary>
        public void Initialize(ItemRoster leftItemRoster, ItemRoster rightItemRoster, TroopRoster rightMemberRoster, bool isTrading, bool isSpecialActionsPermitted, CharacterObject shownCharacter, InventoryManager.InventoryCategoryType merchantItemType, IMarketData marketData, bool useBasePrices, TextObject leftRosterName)
            => (LeftItemRoster, RightItemRoster, RightMemberRoster, ShownCharacter, MarketData, LeftRosterName) = (leftItemRoster, rightItemRoster, rightMemberRoster, shownCharacter, marketData, leftRosterName);

        /// <summary>
        /// Reset here only raises AfterReset; the game's Reset also undoes the item transfers made
        /// since the screen opened.
        /// </summary>
        public void Reset() => AfterReset?.Invoke(this);
    }

    public class InventoryState : GameState
    {
        public InventoryLogic InventoryLogic;
        public void InitializeLogic(InventoryLogic inventoryLogic) => InventoryLogic = inventoryLogic;
    }
}
