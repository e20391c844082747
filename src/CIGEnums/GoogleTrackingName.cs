/*
 * Defines named tracking labels for menus, prompts for more gold or cash, purchase outcomes and a
 * cheater flag.
 */
namespace CIGEnums
{
    /// <summary>
    /// Members get implicit values from zero in declaration order, so inserting or reordering
    /// members renumbers every later one.
    /// </summary>
    public enum GoogleTrackingName
    {
        CurrencyMenu,
        ShopMenu,
        ResidentialMenu,
        CommercialMenu,
        CommunityMenu,
        CraneMenu,
        RewardsMenu,
        DecorationsMenu,
        LevelUp,
        CityAdvisor,
        SaleOffer,
        ActiveCranes,
        LeaderBoard,
        NeedMoreGold,
        NeedMoreCash,
        PurchaseCompleted,
        PurchaseFailed,
        IsCheater,
    }
}
