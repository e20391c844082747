using System.Linq;
using IXBERO.Promo;
using UnityEngine;

/// <summary>
/// Opens the promo popup when the scheduler says it is due, for the first listed game that is
/// not installed, with its promo image; once the popup has opened the scheduler hears it was
/// shown.
/// </summary>
public class CIGPromoPopupTrigger : MonoBehaviour
{
	public QuanoTroGames MoreGames;

	private bool _busy;

	private void Start()
	{
		QuanoTroGamesPopupScheduler.Instance.ShowPromoPopup += OnShowPromoPopup;
	}

	private void OnDestroy()
	{
		if (QuanoTroGamesPopupScheduler.IsAvailable)
		{
			QuanoTroGamesPopupScheduler.Instance.ShowPromoPopup -= OnShowPromoPopup;
		}
	}

	/// <summary>
	/// The scheduler asks every five seconds while the popup is due; one request is under way at a
	/// time.
	/// </summary>
	private void OnShowPromoPopup()
	{
		if (_busy)
		{
			return;
		}
		_busy = true;
		MoreGames.GetMoreGamesList(false, games =>
		{
			QuanoTroGame promo = games.FirstOrDefault(game => !game.IsInstalled);
			if (promo == null)
			{
				_busy = false;
				return;
			}
			MoreGames.DownloadPromoImage(promo, game =>
				PopupManager.Instance.RequestFirstPopup<PromoPopupState>(state =>
				{
					((PromoPopupState)state).SetQuanoTroGame(game);
					QuanoTroGamesPopupScheduler.Instance.DidShowPromo();
					_busy = false;
				}));
		}, false);
	}
}
