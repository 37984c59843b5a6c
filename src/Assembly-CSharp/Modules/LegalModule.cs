/*
 * Fetches region-specific help and legal links, keeping built-in defaults until a download
 * replaces them. LoadDataSync takes the player's country code from the cached profile, or, if
 * logged in without one, from a PlayFab GetPlayerProfile call it waits on. SubmitRequest then
 * downloads a JSON array for that region. If no usable array arrives, it retries with "us".
 * Matching entries overwrite the link fields that the public properties read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Modules;
using PlayFab.ClientModels;
using PlayFab.Json;

public class LegalModule : Singleton<LegalModule> {
	/// <summary>
	/// The "{[REGION]}" placeholder is replaced with a lowercase country code in SubmitRequest.
	/// </summary>
	private const string LEGAL_URL = "https://social.publisher.example/wp-admin/admin-ajax.php?action=legals&t={[REGION]}&game=tap-mania";

	/// <summary>
	/// Reset at the start of each load and set only when a response parses to a non-empty array,
	/// which decides whether the "us" fallback runs.
	/// </summary>
	private bool success = false;

	private string faqLink = "https://help.publisher.example/hc/en-us/categories/100000000000-Tap-Mania";
	private string otherLink = "https://social.publisher.example/legals/other-legal-notices/";
	private string privacyLink = "http://www.publisher.example/mprivacy";
	private string termsLink = "http://www.publisher.example/terms";
	public string FAQLink { get { return faqLink; } }
	public string PrivacyLink { get { return privacyLink; } }
	public string TermsLink {  get { return termsLink; } }
	public string OtherLegalLink {  get { return otherLink; } }

	public void LoadData() {
		StartCoroutine(LoadDataSync());
	}

	public IEnumerator LoadDataSync() {
		success = false;
		string regionCode = null;

		if(BackendManager.instance.playerProfile != null) {
			regionCode = GetRegionCode(BackendManager.instance.playerProfile);
		} else if(BackendManager.instance.loggedIn) {
			// The PlayFab callbacks set this on both success and error, and the coroutine polls it
			// each frame, so a failed lookup still lets loading continue with a null region.
			bool requestComplete = false;

			PlayFab.PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest {
				PlayFabId = BackendManager.instance.playfabID,
				ProfileConstraints = new PlayerProfileViewConstraints() {
				ShowLocations = true
				}
			}, result => {
				regionCode = GetRegionCode(result.PlayerProfile);
				EditorLog.Log("PlayerProfile not found in intial login, loaded in second call. Country code: " + regionCode);

				requestComplete = true;
			},
			error => {
				EditorLog.Log("ERROR getting player profile:");
				EditorLog.Log(error.ErrorMessage);

				requestComplete = true;
			}, null, null);

			//Wait for the http request to complete
			while(!requestComplete) yield return null;
		}

		// With no region (no profile, not logged in, lookup error or no country on record), this
		// skips straight to the fallback.
		if(!string.IsNullOrEmpty(regionCode)) {
			yield return SubmitRequest(regionCode);
		}

		// This also runs after a regional response that failed or was empty. If "us" fails too,
		// the default links stay in place.
		if(!success) {
			//Whatever the reasoning, the fall back should be America.
			Debug.Log("LEGAL failed to download for region " + regionCode);
			yield return SubmitRequest("us");
		}
	}

	private IEnumerator SubmitRequest(string region) {
		string regionRequestURL = LEGAL_URL.Replace("{[REGION]}", region);

		WWW www = new WWW(regionRequestURL);
		yield return www;

		object responseJson = null;

		if(www.error != null) {
			Debug.Log("ERROR while download legal: " + www.error);
		} else if(!string.IsNullOrEmpty(www.text) && PlayFabSimpleJson.TryDeserializeObject(www.text, out responseJson)) {
			JsonArray legaldata = responseJson as JsonArray;

			// Any non-empty array counts as success, even if no entry matches a known title.
			if(legaldata != null && legaldata.Count > 0) {
				success = true;

					for(int i = 0; i < legaldata.Count; ++i) {
						JsonObject value = legaldata[i] as JsonObject;
						if(value == null) continue;

						object title;
						object link;

						if(!value.TryGetValue("title", out title) || !value.TryGetValue("link", out link)) continue;

						string titleString = title as string;
						string linkString = link as string;

						if(titleString == null || linkString == null) continue;

						// Titles are matched by substring in the order FAQ, Privacy, Terms, Other
						// Legal, so "Privacy Policy" sets privacyLink. A title containing both
						// "FAQ" and "Terms" sets only faqLink, and a later entry with the same
						// keyword overwrites an earlier one.
						if(titleString.Contains("FAQ")) {
							faqLink = linkString;
						} else if(titleString.Contains("Privacy")) {
							privacyLink = linkString;
						} else if(titleString.Contains("Terms")) {
							termsLink = linkString;
						} else if(titleString.Contains("Other Legal")) {
							otherLink = linkString;
						}
					}
			}
		}
	}

	/// <summary>
	/// Returns the first location with a non-null CountryCode, lowercased from its ToString(), so
	/// "US" becomes "us". It returns null when there is no profile or no locations.
	/// </summary>
	private string GetRegionCode(PlayerProfileModel playerProfile) {
		if(playerProfile == null || playerProfile.Locations == null || playerProfile.Locations.Count == 0) return null;

		List<LocationModel> locations = playerProfile.Locations;
		for(int i = 0; i < locations.Count; ++i) {
			if(locations[i].CountryCode != null) {
				return locations[i].CountryCode.ToString().ToLower();
			}
		}

		return null;
	}
}
