/*
 * Mirrors the player's name into a Text and, when one is present, an InputField on the same
 * object, refreshing through the name-changed event. Edits go through ChangeName, which either
 * stores the new name through PlayerManager, whose event then updates the display, or restores the
 * stored name.
 */
using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PlayerName : MonoBehaviour
{
	private Text text;
	private InputField inputField;
	
	void Awake()
	{
		text = GetComponent<Text>();
		inputField = GetComponent<InputField>();
	}

	void Start()
	{
		PlayerManager.instance.OnPlayerNameChanged += OnPlayerNameChanged;

		OnPlayerNameChanged(PlayerManager.instance.Player.Name);

		if (inputField != null) {
			inputField.characterLimit = ConfigManager.instance.MaxPlayerNameLength;
		}
    }
	
	void OnDestroy()
	{
		PlayerManager.instance.OnPlayerNameChanged -= OnPlayerNameChanged;
	}

	public void OnPlayerNameChanged(string name)
	{
		text.text = name;

		if (inputField != null) {
			inputField.text = name;
		}
	}

	public void ChangeName(string newName)
	{
		// Empty or profane input is rejected by rewriting both fields with the current stored
		// name, which undoes the user's edit.
		if (string.IsNullOrEmpty(newName) || ProfanityManager.instance.ContainsProfanity(newName)) {
			OnPlayerNameChanged(PlayerManager.instance.Player.Name);
		}
		else {
			PlayerManager.instance.SetPlayerName(newName);
		}
	}

	public void RandomName()
	{
		// The first generator argument is true unless a skin attire is selected whose identifier
		// contains "female"; with no skin selected it stays true. The generated name then passes
		// through the same checks in ChangeName.
		Attire attire = AttireManager.instance.GetSelectedAttire(Attire.Category.Skin);
		
		// male names
		ChangeName(RandomNameGenerator.instance.GetRandomName(attire == null || !attire.identifier.Contains("female"), false, false));
	}
}
