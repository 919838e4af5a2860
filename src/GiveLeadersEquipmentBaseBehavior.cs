/*
 * Adds a "Remote Companion Outfitters" option to the town backstreet menu, which opens a submenu
 * where the player picks one clan party leader and trades items with that leader's party in the
 * inventory screen. Session launch registers the menus. The execute option builds a filtered,
 * name-sorted hero list and shows a picker. The chosen hero is passed to TradeInventoryWithHero,
 * which snapshots that hero's battle and civilian equipment into fields, pushes an inventory state
 * and hooks its AfterReset event so ResetHeroEquipment can restore those snapshots. The fields are
 * overwritten on every trade, and SyncData stores nothing, so none of this is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using System.IO;
using HarmonyLib;
using TaleWorlds.Localization;
using TaleWorlds.Library;

namespace GiveEquipmentToCompanionPartyLeaders
{
    class GiveLeadersEquipmentBaseBehavior: CampaignBehaviorBase
    {
        /// <summary>
        /// Hero whose equipment ResetHeroEquipment restores; only the most recent trade is tracked.
        /// </summary>
        private Hero reset_trade_hero;
        /// <summary>
        /// Copy of the hero's battle equipment, taken before the inventory screen opens.
        /// </summary>
        private Equipment battle_equipment_clone;
        private Equipment civilian_equipment_clone;
        public override void RegisterEvents()
        {
            // The listener is non-serialized, so it is added again each time a session launches
            // rather than being saved.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, this.AddEquipCompanionsMenuItems);
        }

        private void AddEquipCompanionsMenuItems(CampaignGameStarter campaignGameStarter)
        {
            // The condition always returns true, so the option is always shown and enabled;
            // choosing it switches to the submenu registered below.
            campaignGameStarter.AddGameMenuOption("town_backstreet", "equip_companion_start", "{=equip_companion_start}Remote Companion Outfitters", (GameMenuOption.OnConditionDelegate) (args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
                args.Tooltip = new TextObject("Give equipment to companion party leaders!", null);
                args.IsEnabled = true;
                return true;
            }), (GameMenuOption.OnConsequenceDelegate) (args => GameMenu.SwitchToMenu("equip_companion_menu")), false, 1, false);
            // The menu ID must match the string passed to SwitchToMenu above.
            campaignGameStarter.AddGameMenu("equip_companion_menu", "{=equip_companion_menu}You enter the outfitters and see many men stuffing weapons and armor into parcels.", (OnInitDelegate) (args => this.TakeMenuAction()), GameOverlays.MenuOverlayType.SettlementWithBoth);
            campaignGameStarter.AddGameMenuOption("equip_companion_menu", "equip_companion_execute", "{=equip_companion_execute}Equip one of your companions", (GameMenuOption.OnConditionDelegate) (args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
                return true;
            }), (GameMenuOption.OnConsequenceDelegate) (args =>
            {
                // Opens the hero picker over the current menu.
                this.SelectHeroToequip();
            }), false, -1, false);
            campaignGameStarter.AddGameMenuOption("equip_companion_menu", "equip_companion_leave", "{=equip_companion_leave}Leave", (GameMenuOption.OnConditionDelegate) (args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }), (GameMenuOption.OnConsequenceDelegate) (args => GameMenu.SwitchToMenu("town_backstreet")), false, -1, false);
        }

        /// <summary>
        /// Lists clan heroes who lead a party of their own, excluding the player, children, the
        /// dead, heroes without a party and anyone in the main party. It sorts them by displayed
        /// name and shows them in a one-pick inquiry.
        /// </summary>
        private void SelectHeroToequip()
        {
            List<Hero> list_of_heroes = new List<Hero>();
            foreach (Hero hero in Clan.PlayerClan.Heroes)
            {
                if (hero == Hero.MainHero)
                {
                    continue;
                }
                if (hero.IsChild)
                {
                    continue;
                }
                if (hero.IsDead)
                {
                    continue;
                }
                if (hero.PartyBelongedTo == null)
                {
                    continue;
                }
                if (hero.PartyBelongedTo == MobileParty.MainParty)
                {
                    continue;
                }
                // Members of another hero's party are skipped, so every listed hero is that
                // party's leader.
                if (hero.PartyBelongedTo.LeaderHero != hero)
                {
                    continue;
                }
                list_of_heroes.Add(hero);
            }
            // Sorting on the name string puts the popup entries in alphabetical order.
            List<Hero> list_of_heroes_ordered = list_of_heroes.OrderBy(o => o.Name.ToString()).ToList();
            List<InquiryElement> inquiryElementList = new List<InquiryElement>();
            // Each element's identifier is the hero object itself, which the callback casts back
            // to Hero.
            foreach (Hero hero in list_of_heroes_ordered)
                inquiryElementList.Add(new InquiryElement(hero.CharacterObject.HeroObject, hero.Name.ToString(), new ImageIdentifier(CharacterCode.CreateFrom(hero.CharacterObject))));
            // At most one hero can be selected, and the Continue action receives that selection.
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData("Party Leaders In Your Clan", "Select a party leader to equip:", (List<InquiryElement>)inquiryElementList, true, 1, "Continue", (string)null, (Action<List<InquiryElement>>)(selectedHeroElements =>
            {
                if (selectedHeroElements != null)
                {
                    // An empty selection returns without hiding the inquiry or opening the
                    // inventory.
                    if (!selectedHeroElements.Any())
                        return;
                }
                InformationManager.HideInquiry();
                InquiryElement inquiryElement = selectedHeroElements.First<InquiryElement>();
                Hero hero_to_equip = (Hero)inquiryElement.Identifier;
                this.TradeInventoryWithHero(hero_to_equip);
            }), (Action<List<InquiryElement>>)null, ""), false);
        }

        /// <summary>
        /// Opens an inventory screen between the chosen hero's party and the player's party, with
        /// that hero as the initial character.
        /// </summary>
        private void TradeInventoryWithHero(Hero tradehero)
        {
            try
            {
                PartyBase playerParty = Hero.MainHero.PartyBelongedTo.Party;
                PartyBase partyBase = tradehero.PartyBelongedTo.Party;
                if (partyBase == null || playerParty == null) { return; }
                // clone current equipment to re-equip selected hero after inventory logic reset. This is here because saving equipment sets
                // may not be honored in the inventory.
                this.reset_trade_hero = tradehero;
                battle_equipment_clone = tradehero.BattleEquipment.Clone(false);
                civilian_equipment_clone = tradehero.CivilianEquipment.Clone(false);
                // Harmony's Traverse calls InventoryManager's GetCurrentMarketData by name through
                // reflection, with no arguments.
                IMarketData current_market_data = Traverse.Create<InventoryManager>().Method("GetCurrentMarketData", Array.Empty<object>()).GetValue<IMarketData>();
                InventoryLogic inventoryLogic = new InventoryLogic(Campaign.Current, partyBase);
                // The hero's party item roster is one side; the player's item and member rosters
                // are the other.
                inventoryLogic.Initialize(partyBase.ItemRoster, playerParty.ItemRoster, playerParty.MemberRoster, false, true, tradehero.CharacterObject, InventoryManager.InventoryCategoryType.None, current_market_data, true, partyBase.Name);
                // Subscribed before the state is pushed, so any reset in the screen triggers the
                // equipment restore.
                inventoryLogic.AfterReset += this.ResetHeroEquipment;
                InventoryState state = Game.Current.GameStateManager.CreateState<InventoryState>();
                state.InitializeLogic(inventoryLogic);
                Game.Current.GameStateManager.PushState(state, 0);
                // Sets the campaign InventoryManager's private logic field through reflection, so
                // the manager holds this logic as its current one.
                Traverse.Create(Campaign.Current.InventoryManager).Field("_inventoryLogic").SetValue(inventoryLogic);
            }
            catch (Exception exception)
            {
                // Any exception in these steps is shown as an in-game message instead of
                // propagating.
                InformationManager.DisplayMessage(new InformationMessage(exception.Message));
            }
        }

        /// <summary>
        /// Copies the snapshots back into the hero's existing equipment objects with FillFrom. Each
        /// null check skips a set that has no snapshot.
        /// </summary>
        private void ResetHeroEquipment(InventoryLogic inventoryLogic)
        {
            if (this.battle_equipment_clone != null)
                reset_trade_hero.BattleEquipment.FillFrom(battle_equipment_clone, true);
            if (this.civilian_equipment_clone != null)
                reset_trade_hero.CivilianEquipment.FillFrom(civilian_equipment_clone, true);
        }

        private void TakeMenuAction()
        {
        }

        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
