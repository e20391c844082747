/*
 * Popup view that shows a game's promo image and forwards a click on it to its state to open the
 * promo in the store.
 */
using IXBERO.Promo;
using UnityEngine;

public class PromoPopupView : PopupBaseView
{
#pragma warning disable 649 // never assigned warning
	[SerializeField]
	private UITexture promoImage;
#pragma warning restore 649

	public void SetQuanoTroGame(QuanoTroGame game)
	{
		// With no game or no image, the current texture is left as it is.
		if (game != null && game.PromoImage != null)
		{
			promoImage.mainTexture = game.PromoImage;
			promoImage.MakePixelPerfect();
		}
	}

	public void OnPromoClicked()
	{
		((PromoPopupState)State).OpenPromoInStore();
	}
}
