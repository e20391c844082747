/*
 * Init shows a promoted game's name and icon and stores the game; OnDownloadButtonClick then opens
 * that game's store page, so Init must run first.
 */
using UnityEngine;

public class OtherGameItem : MonoBehaviour
{
    [SerializeField] private UITexture icon;
    [SerializeField] private UILabel titleLabel;

    private IXBERO.Promo.QuanoTroGame game;
    
    public void OnDownloadButtonClick()
    {
        game.OpenInAppStore();
    }

    public void Init(IXBERO.Promo.QuanoTroGame item)
    {
        game = item;
        titleLabel.text = item.DisplayName;
        icon.mainTexture = item.AppIcon;
    }
}
