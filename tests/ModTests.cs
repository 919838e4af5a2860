/*
 * Drives the example host and the mod against a fixed clan and compares the printed screen text.
 * The tests check that the mod's behaviour is added only to campaign games and that its menus and
 * leader choice appear. They also check that picking a leader opens an inventory screen holding
 * the game's market data and stored in the inventory manager's private field, both read through
 * Harmony's Traverse.
 */
using GiveEquipmentToCompanionPartyLeaders;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using Xunit;

// The stand-in's state is shared, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModTests
{
    private class OtherGame : GameType { }

    // Starts the host with every kind of hero, types the lines and returns what the host shows.
    private static string Screen(params string[] lines)
    {
        // Every Screen call starts a fresh campaign with this clan. Zed and Abe lead parties of
        // their own, and Kid and Ghost lead theirs while child or dead. Main leads the main party,
        // which Guard joins; Loner has no party, and Follower joins Zed's party.
        ExampleHost.Start(new[] { "Zed gear:Axe civil:Robe item:Salt", "Main main item:Bread", "Kid child", "Ghost dead", "Loner noparty", "Guard inmain", "Follower member", "Abe" });
        foreach (string line in lines)
            ExampleHost.Handle(line);
        StringWriter output = new();
        // Output is captured only after the lines are handled, so only the final screen is
        // returned.
        Console.SetOut(output);
        ExampleHost.Show();
        return output.ToString();
    }

    [Fact]
    public void GameStartAddsTheBehaviourToCampaignsOnly()
    {
        CampaignGameStarter campaignStarter = new(), otherStarter = new();
        new SubModule().StartGame(new Game(new Campaign()), campaignStarter);
        new SubModule().StartGame(new Game(new OtherGame()), otherStarter);
        Assert.Equal("GiveLeadersEquipmentBaseBehavior", Assert.Single(campaignStarter.CampaignBehaviors).GetType().Name);
        Assert.Empty(otherStarter.CampaignBehaviors);
    }

    [Fact]
    public void SessionLaunchAddsTheOutfittersMenus()
    {
        Assert.Contains("\n  1. Look around\n  2. Remote Companion Outfitters (Give equipment to companion party leaders!)\n", Screen());
        Assert.Equal("You enter the outfitters and see many men stuffing weapons and armor into parcels.\n  1. Equip one of your companions\n  2. Leave\n", Screen("2"));
        Assert.StartsWith("You are in the back streets", Screen("2", "2"));
    }

    [Fact]
    public void ChoiceListsOnlyHeroesLeadingTheirOwnPartySortedByNameAndNonePickedOpensNoScreen()
    {
        // Of the eight heroes only Abe and Zed are listed, and Abe comes first although Zed is
        // written first.
        Assert.Equal("Party Leaders In Your Clan\nSelect a party leader to equip:\n  1. Abe\n  2. Zed\n", Screen("2", "1"));
        Assert.Equal(1, InformationManager.CurrentInquiry.MaxSelectableOptionCount);
        // An empty line confirms with nothing picked and returns to the outfitters menu.
        Assert.StartsWith("You enter the outfitters", Screen("2", "1", ""));
    }

    [Fact]
    public void PickingALeaderOpensTheInventoryAgainstTheirStash()
    {
        // Picking Zed shows his party's items on the left, and the main party with its members
        // Main and Guard on the right.
        Assert.Equal("Zed's Party: Salt\nYour party: Bread; members: Main, Guard\nZed's battle gear: 0:Axe 1:- 2:- 3:-; civilian gear: 0:Robe 1:- 2:- 3:-\n", Screen("2", "1", "2"));
        InventoryLogic logic = ((InventoryState)Game.Current.GameStateManager.ActiveState).InventoryLogic;
        Assert.Same(Traverse.Create<InventoryManager>().Method("GetCurrentMarketData").GetValue(), logic.MarketData);
        Assert.Same(logic, Traverse.Create(Campaign.Current.InventoryManager).Field("_inventoryLogic").GetValue());
    }

    [Fact]
    public void ResetBringsBackTheGearWornWhenTheScreenOpened()
        => Assert.Contains("gear: 0:Axe 1:- 2:- 3:-; civilian gear: 0:Robe", Screen("2", "1", "2", "equip battle 0 Club", "equip civilian 0 Rags", "reset"));
}
