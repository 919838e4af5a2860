/*
 * Registers the outfitters behavior when a game starts, but only for campaign games; other game
 * types return before the starter is cast to CampaignGameStarter.
 */
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;

namespace GiveEquipmentToCompanionPartyLeaders
{
    public class SubModule: MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            if (!(game.GameType is Campaign))
                return;
            CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
            campaignGameStarter.AddBehavior(new GiveLeadersEquipmentBaseBehavior());
        }
    }
}
