// Example host: plays the game's part, which is not here. It sets up a clan from a clan file, starts a
// campaign through the mod's SubModule and drives it from stdin.
using GiveEquipmentToCompanionPartyLeaders;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

// Builds a player clan from the clan file named by the first argument, starts a campaign through
// the mod's SubModule, then turns each stdin line into an action. What a line means depends on
// what is open: an open inquiry comes first, then an inventory screen on top of the game state
// stack, then the current menu. Show and Handle check in that same order, so the numbers a user
// types match what was last printed. All state sits in the static Game, Campaign and
// InformationManager members.
ExampleHost.Start(File.ReadAllLines(args[0]));
ExampleHost.Show();
// Show is the loop's step, so the screen is printed again after every line, understood or not. End
// of input ends the program.
for (string line; (line = Console.ReadLine()) != null; ExampleHost.Show())
{
    // Bad numbers and bad slot indexes surface as the three caught exceptions and only cost a
    // message; any other exception ends the program.
    try
    {
        ExampleHost.Handle(line.Trim());
    }
    catch (Exception exception) when (exception is FormatException or ArgumentOutOfRangeException or IndexOutOfRangeException)
    {
        Console.WriteLine("Not understood: " + line);
    }
}

public static class ExampleHost
{
    public static void Start(IEnumerable<string> clanLines)
    {
        Campaign campaign = new();
        new Game(campaign);
        MobileParty lastParty = null;
        // Lines are split on spaces and blank lines are skipped; the first word is the hero's
        // name.
        foreach (string[] words in clanLines.Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(words => words.Length > 0))
        {
            Hero hero = new(words[0]) { IsChild = words.Contains("child"), IsDead = words.Contains("dead") };
            campaign.PlayerClan.Heroes.Add(hero);
            // The first of these keywords on the line decides where the hero goes; a line with
            // none makes the hero lead a new party.
            string kind = words.FirstOrDefault(word => word is "main" or "inmain" or "member" or "noparty") ?? "leader";
            // A member joins the party of the most recent leader line (main lines don't count), or
            // no party if no leader came before. In the tests' clan, Follower lands in Zed's party
            // this way.
            MobileParty party = hero.PartyBelongedTo = kind switch { "main" or "inmain" => campaign.MainParty, "member" => lastParty, "noparty" => null, _ => lastParty = new MobileParty() };
            // An inmain hero joins the main party without leading it, so only main and leader
            // lines set a leader and a party name.
            if (kind is "main" or "leader")
                (party.LeaderHero, party.Party.Name) = (hero, new TextObject(hero.Name + "'s Party"));
            party?.Party.MemberRoster.Add(hero.CharacterObject);
            // gear: and civil: words fill slots from 0 in the order written; items of a hero with
            // no party are dropped.
            int battleSlot = 0, civilianSlot = 0;
            foreach (string word in words)
            {
                if (word.StartsWith("item:"))
                    party?.Party.ItemRoster.Add(word[5..]);
                if (word.StartsWith("gear:"))
                    hero.BattleEquipment[battleSlot++] = word[5..];
                if (word.StartsWith("civil:"))
                    hero.CivilianEquipment[civilianSlot++] = word[6..];
            }
        }
        CampaignGameStarter starter = new();
        new SubModule().StartGame(Game.Current, starter);
        // The game's own back-street menu.
        starter.AddGameMenu("town_backstreet", "You are in the back streets of the town.", null, GameOverlays.MenuOverlayType.SettlementWithBoth);
        foreach (string option in new[] { "Look around", "Wait here" })
            starter.AddGameMenuOption("town_backstreet", option, option, args => true, null, false, -1, false);
        starter.LaunchSession();
        GameMenu.SwitchToMenu("town_backstreet");
    }

    public static void Show()
    {
        MultiSelectionInquiryData inquiry = InformationManager.CurrentInquiry;
        // Menu options are listed only when visible, numbered from 1, with any tooltip in
        // parentheses; the inventory view shows the left stash, the player's party and the shown
        // hero's gear.
        InventoryLogic logic = Logic();
        Hero hero = logic?.ShownCharacter.HeroObject;
        Console.WriteLine(inquiry != null ? inquiry.TitleText + "\n" + inquiry.DescriptionText + Numbered(inquiry.InquiryElements.Select(element => element.Title))
            : logic == null ? Campaign.Current.CurrentMenu.MenuText + Numbered(Options().Select(option => option.Text + (option.Args.Tooltip == null ? "" : $" ({option.Args.Tooltip})")))
            : $"{logic.LeftRosterName}: {string.Join(", ", logic.LeftItemRoster)}\nYour party: {string.Join(", ", logic.RightItemRoster)}; members: {string.Join(", ", logic.RightMemberRoster.Select(member => member.HeroObject.Name))}\n{hero.Name}'s battle gear: {hero.BattleEquipment}; civilian gear: {hero.CivilianEquipment}");
    }

    public static void Handle(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        MultiSelectionInquiryData inquiry = InformationManager.CurrentInquiry;
        InventoryLogic logic = Logic();
        if (inquiry != null)
        {
            // Each word is a 1-based element number. Picks past the inquiry's limit are dropped,
            // and an empty line picks nothing. ToList parses every word before the inquiry is
            // hidden, so a bad number leaves it open.
            List<InquiryElement> picked = words.Select(word => inquiry.InquiryElements[int.Parse(word) - 1]).Take(inquiry.MaxSelectableOptionCount).ToList();
            // Hiding comes before the action, so an inquiry that the action opens is not cleared.
            InformationManager.HideInquiry();
            inquiry.AffirmativeAction(picked);
        }
        else if (logic == null)
        {
            // The whole line is one number counting only visible options, as Show listed them; 0
            // or a number past the end throws and is reported.
            GameMenuOption option = Options()[int.Parse(line) - 1];
            option.OnConsequence?.Invoke(option.Args);
        }
        else if (line == "reset")
            logic.Reset();
        else if (line == "done")
            Game.Current.GameStateManager.PopState();
        else if (words.Length > 3 && words[0] == "equip")
        {
            Hero hero = logic.ShownCharacter.HeroObject;
            (words[1] == "battle" ? hero.BattleEquipment : words[1] == "civilian" ? hero.CivilianEquipment : throw new FormatException())[int.Parse(words[2])] = string.Join(" ", words.Skip(3));
        }
        else
            throw new FormatException();
    }

    /// <summary>
    /// Null unless the top game state is an inventory screen.
    /// </summary>
    private static InventoryLogic Logic() => (Game.Current.GameStateManager.ActiveState as InventoryState)?.InventoryLogic;

    private static List<GameMenuOption> Options() => Campaign.Current.CurrentMenu.Options.Where(option => option.OnCondition(option.Args)).ToList();

    /// <summary>
    /// Each item goes on its own indented line, numbered from 1.
    /// </summary>
    private static string Numbered(IEnumerable<object> items) => string.Concat(items.Select((item, index) => $"\n  {index + 1}. {item}"));
}
