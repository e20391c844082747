/*
 * Lists the builder manager's construction jobs, earliest finish time first, and can switch to the
 * crane shop.
 */
using CIGEnums;
using System.Collections.Generic;
using UnityEngine;

public class CraneQueuePopupState : PopupBaseState
{
    public override void Enter(State oldState)
    {
        base.Enter(oldState);

        List<CIGBuilderManager.BuildInfo> buildInfos = IXBERO.Core.SingletonMonobehaviour<CIGBuilderManager>.Instance.BuildList;

        buildInfos.Sort((a, b) => a.finishTime.CompareTo(b.finishTime));

        ((CraneQueuePopupView)View).SetupView(buildInfos);
    }

    public void OpenCraneShop()
    {
        // Replaces this popup state with the shop popup, opened on the cranes shop type.
        _fsm.SwitchState<ShopItemsPopupState>().EnterShopType(ShopType.shop_cranes);
    }
}
