using CIGEnums;
using LanvoRix.Tracking;

/// <summary>
/// The shop's items of one category.
/// </summary>
public class ShopItemsPopupState : PopupBaseState
{
    public ShopType ShopType { get; private set; }

    /// <summary>
    /// Shows the category and tracks its menu, as ShopPopupState tracks the shop menu.
    /// </summary>
    public void EnterShopType(ShopType shopType)
    {
        ShopType = shopType;
        Trackers.Instance.Track(new GoogleTrackingView(TrackingName(shopType)));
    }

    private static GoogleTrackingName TrackingName(ShopType shopType)
    {
        switch (shopType)
        {
            case ShopType.shop_currencies:
                return GoogleTrackingName.CurrencyMenu;
            case ShopType.shop_residential:
                return GoogleTrackingName.ResidentialMenu;
            case ShopType.shop_commercial:
                return GoogleTrackingName.CommercialMenu;
            case ShopType.shop_community:
                return GoogleTrackingName.CommunityMenu;
            case ShopType.shop_decorations:
                return GoogleTrackingName.DecorationsMenu;
            default:
                return GoogleTrackingName.CraneMenu;
        }
    }
}
