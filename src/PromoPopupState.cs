/*
 * Stores the promoted game, passes it to its view, opens its store page.
 */
using IXBERO.Promo;

public class PromoPopupState : PopupBaseState
{
	private QuanoTroGame _game;

	public void SetQuanoTroGame(QuanoTroGame game)
	{
		_game = game;
		((PromoPopupView)View).SetQuanoTroGame(game);
	}

	public void OpenPromoInStore()
	{
		_game.OpenInAppStore();
	}
}
