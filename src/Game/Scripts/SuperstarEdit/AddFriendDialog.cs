/*
 * Lets the player enter a friend code and submit it to the friend manager, with the submit button
 * enabled only while the field is non-empty.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

public class AddFriendDialog : MonoBehaviour
{
	[SerializeField] private InputField _input;
	[SerializeField] private Button _submitButton;

	void OnEnable()
	{
		// Each time the dialog opens, the field is cleared and submit disabled.
		_input.text = string.Empty;
		_submitButton.interactable = false;
	}

	public void OnTextChanged(string text)
	{
		_submitButton.interactable = !string.IsNullOrEmpty(text);
	}

	public void OnClickSubmit()
	{
		FriendManager.instance.AddFriendByFriendCode(_input.text, OnError);
	}

	public void OnError(string error)
	{
		// Null or empty error strings are ignored; only real errors are logged.
		if (!string.IsNullOrEmpty(error)) {
			Debug.LogWarning("Error adding friend: " + error);
		}
	}
}
