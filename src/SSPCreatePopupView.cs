/*
 * Account creation popup view whose create button is enabled only while input is valid, the terms
 * box is ticked and the service is not busy.
 */
using UnityEngine;

public class SSPCreatePopupView : PopupBaseView
{
	public UIInput PlayerNameInputbox;
	public UIInput PasswordInputbox;
	public UIButton CreateButton;
	public GameObject TOSTick;
	public UIWidget panelBackground;

	/// <summary>
	/// The flags start false, so after Open the button stays disabled until valid input is entered
	/// and the terms are ticked.
	/// </summary>
	private bool _TOSAccepted;
	private bool _hasValidInput;
	private bool _quanotroIsBusy;

	public override void Open()
	{
		base.Open();
		UpdateCreateButton();
	}

	public void OnTickClicked()
	{
		_TOSAccepted = !_TOSAccepted;
		TOSTick.SetActive(_TOSAccepted);
		UpdateCreateButton();
	}

	public void OnTOSClicked()
	{
		Application.OpenURL("https://www.obnevex.net/terms-of-service/");
	}

	public void OnInputChanged()
	{
		// The state validates both fields on every edit, and the result is cached for
		// UpdateCreateButton.
		_hasValidInput = ((SSPCreatePopupState)State).ValidDataInput(PlayerNameInputbox.value, PasswordInputbox.value);
		UpdateCreateButton();
	}

	public void QuanoTroIsBusy(bool state)
	{
		_quanotroIsBusy = state;
		UpdateCreateButton();
	}

	public void OnCreateClicked()
	{
		((SSPCreatePopupState)State).TryCreate(PlayerNameInputbox.value, PasswordInputbox.value);
	}

	public void UpdateCreateButton()
	{
		CreateButton.isEnabled = _hasValidInput && !_quanotroIsBusy && _TOSAccepted;
	}
}
