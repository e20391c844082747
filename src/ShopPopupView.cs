/*
 * Shop menu view whose button handlers each forward one fixed shop category to the owning
 * ShopPopupState, which switches to the items popup. The state in turn toggles this view's sale
 * icon.
 */
using UnityEngine;

public class ShopPopupView : PopupBaseView
{
  public UISprite SaleIcon;

  /// <summary>
  /// Toggles only the sprite component's enabled flag and leaves its GameObject active.
  /// </summary>
  public void SetSaleIcon(bool state)
  {
    SaleIcon.enabled = state;
  }

  /// <summary>
  /// Relies on State being a ShopPopupState; any other state makes the as-cast null and the call
  /// throws.
  /// </summary>
  public void OnCurrenciesClicked()
  {
    (State as ShopPopupState).OpenShop(CIGEnums.ShopType.shop_currencies);
  }

  public void OnResidentialClicked()
  {
    (State as ShopPopupState).OpenShop(CIGEnums.ShopType.shop_residential);
  }

  public void OnCommercialClicked()
  {
    (State as ShopPopupState).OpenShop(CIGEnums.ShopType.shop_commercial);
  }

  public void OnCommunityClicked()
  {
    (State as ShopPopupState).OpenShop(CIGEnums.ShopType.shop_community);
  }

  public void OnDecorationsClicked()
  {
    (State as ShopPopupState).OpenShop(CIGEnums.ShopType.shop_decorations);
  }

  public void OnCraneClicked()
  {
    (State as ShopPopupState).OpenShop(CIGEnums.ShopType.shop_cranes);
  }
}
