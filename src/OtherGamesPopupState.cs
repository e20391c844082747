/*
 * Entering asks MoreGames for the games list; its callback, FillList, replaces the view's scroll
 * view children with one activated, initialised ItemPrefab copy per game.
 */
using IXBERO.Promo;
using UnityEngine;

/// <summary>
/// Lists the other games, one OtherGameItem each under the view's scroll view.
/// </summary>
public class OtherGamesPopupState : PopupBaseState
{
	public QuanoTroGames MoreGames;
	public OtherGameItem ItemPrefab;

	public override void Enter(State oldState)
	{
		base.Enter(oldState);
		MoreGames.GetMoreGamesList(false, FillList, true);
	}

	private void FillList(QuanoTroGame[] games)
	{
		Transform list = ((OtherGamesPopupView)View).Scrollview.transform;
		// Old items are destroyed first, so entering again does not add a second copy of each
		// game.
		foreach (Transform item in list)
		{
			Destroy(item.gameObject);
		}
		foreach (QuanoTroGame game in games)
		{
			OtherGameItem item = Instantiate(ItemPrefab, list);
			item.name = game.DisplayName;
			item.gameObject.SetActive(true);
			item.Init(game);
		}
	}
}
