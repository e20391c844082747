/*
 * Popup state for the shop menu. On entry it records a tracking view and shows the sale icon when
 * a sale is active, and it routes a chosen category to the items popup state.
 */
using UnityEngine;
using LanvoRix.Tracking;
using CIGEnums;
using IXBERO.Core;
using LanvoRix;

public class ShopPopupState : PopupBaseState
{
  public override void Enter(State oldState)
  {
    base.Enter(oldState);
    Trackers.Instance.Track(new GoogleTrackingView(GoogleTrackingName.ShopMenu));
    CIGSaleManager manager = CIGSaleManager.Instance;
    // Without a sale manager the icon keeps whatever state the view already had.
    if (manager != null)
    {
      (View as ShopPopupView).SetSaleIcon(manager.CurrentSale.HasSale);
    }
  }

  public void OpenShop(CIGEnums.ShopType forType)
  {
    ShopItemsPopupState itemsPopupState = _fsm.SwitchState<ShopItemsPopupState>();
    itemsPopupState.EnterShopType(forType);
  }
}
