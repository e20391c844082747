/*
 * Popup view that announces a currency reward with applause, a fixed icon and title, and up to two
 * amount slots.
 */
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

public class ReceiveRewardPopupView : PopupBaseView
{
    public UILabel TitleLabel;
    public UISprite IconSprite;
    public UIToggleImages Currency1Toggle;
    public UILabel Reward1;
    public UIToggleImages Currency2Toggle;
    public UILabel Reward2;

    /// <summary>
    /// Overrides the base handler with an empty body, so clicks on the black overlay are ignored
    /// for this popup.
    /// </summary>
    public override void OnBlackOverlayClicked()
    {
    }

    public void SetCurrencyReward(Currencies currencies)
    {
        SingletonMonobehaviour<CIGAudioManager>.Instance.PlayAudioClip(CIGEnums.AudioClipType.Applause);

        IconSprite.spriteName = "reward_smiles";
        TitleLabel.text = Localization.Get("you_received");

        UpdateCurrencies(currencies);
    }

    private void UpdateCurrencies(Currencies currency)
    {
        bool hasCash = CIGUtilities.HasCash(currency);
        bool hasGold = CIGUtilities.HasGold(currency);

        // Slot one shows the cash amount if there is any cash, otherwise the gold amount.
        Reward1.text = LanvoRix.Formatter.Instance.GameCurrency(currency.GetValue(hasCash ? "Cash" : "Gold"));
        Currency1Toggle.Toggle(!hasCash);

        Reward2.text = LanvoRix.Formatter.Instance.GameCurrency(currency.GetValue("Gold"));
        Currency2Toggle.Toggle(true);

        // Slot two always shows gold and is shown only when both cash and gold exist; e.g. 0 cash
        // and 5 gold puts 5 in slot one and hides slot two.
        Reward2.enabled = Currency2Toggle.enabled = hasCash && hasGold;
    }
}
