/*
 * Mirrors the player's signature move name into a Text and, when one is present, an InputField,
 * refreshing through the signature-move event. Edits go through ChangeName, which stores valid
 * names through PlayerManager and otherwise restores the stored name. The input length limit
 * reuses the config's maximum player name length.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SignatureMoveName : MonoBehaviour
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
		PlayerManager.instance.OnPlayerSignatureMoveChanged += OnSignatureMoveChanged;

		OnSignatureMoveChanged(PlayerManager.instance.Player.SignatureMoveName);

		if (inputField != null) {
			inputField.characterLimit = ConfigManager.instance.MaxPlayerNameLength;
		}
    }
	
	void OnDestroy()
	{
		PlayerManager.instance.OnPlayerSignatureMoveChanged -= OnSignatureMoveChanged;
	}

	public void OnSignatureMoveChanged(string name)
	{
		text.text = name;

		if (inputField != null) {
			inputField.text = name;
		}
	}

	public void ChangeName(string newName)
	{
		// Empty or profane names, including one generated by RandomSignatureMove, are undone by
		// rewriting the fields with the stored name.
		if (string.IsNullOrEmpty(newName) || ProfanityManager.instance.ContainsProfanity(newName)) {
			OnSignatureMoveChanged(PlayerManager.instance.Player.SignatureMoveName);
		}
		else {
			PlayerManager.instance.SetSignatureMoveName(newName);
		}
	}

	public void RandomSignatureMove()
	{
		ChangeName(RandomNameGenerator.instance.GetRandomSigMoveName());
	}
}
