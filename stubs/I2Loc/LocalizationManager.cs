// Stand-in for I2 Localization: LocalizationManager (sources, current language, term lookup, re-localizing).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		private const string LanguagePrefsKey = "I2 Language";

		private static string _currentLanguage;

		public delegate void OnLocalizeCallback();

		public static event OnLocalizeCallback OnLocalizeEvent;

		public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();

		public static string CurrentLanguage
		{
			get
			{
				if (string.IsNullOrEmpty(_currentLanguage))
				{
					SelectStartupLanguage();
				}
				return _currentLanguage ?? string.Empty;
			}
			set
			{
				if (string.IsNullOrEmpty(value) || value == _currentLanguage || !GetAllLanguages().Contains(value))
				{
					return;
				}
				_currentLanguage = value;
				PlayerPrefs.SetString(LanguagePrefsKey, value);
				LocalizeAll(true);
			}
		}

		public static string CurrentLanguageCode
		{
			get
			{
				string language = CurrentLanguage;
				foreach (LanguageSourceData source in Sources)
				{
					string code = source.GetLanguageCode(language);
					if (code != null)
					{
						return code;
					}
				}
				return LanguageCodes.ForName(language);
			}
		}

		public static void UpdateSources()
		{
			if (Sources.Count == 0)
			{
				Sources.Add(new LanguageSourceData());
			}
		}

		public static List<string> GetAllLanguages()
		{
			List<string> languages = new List<string>();
			foreach (LanguageSourceData source in Sources)
			{
				foreach (string language in source.languageNames)
				{
					if (!languages.Contains(language))
					{
						languages.Add(language);
					}
				}
			}
			return languages;
		}

		public static string GetTermTranslation(string Term, string overrideLanguage = null, bool FixForRTL = true)
		{
			string translation;
			TryGetTermTranslation(Term, out translation, overrideLanguage);
			return translation;
		}

		public static bool TryGetTermTranslation(string Term, out string Translation, string overrideLanguage = null)
		{
			Translation = null;
			if (string.IsNullOrEmpty(Term))
			{
				return false;
			}
			string language = string.IsNullOrEmpty(overrideLanguage) ? CurrentLanguage : overrideLanguage;
			foreach (LanguageSourceData source in Sources)
			{
				if (source.TryGetTranslation(Term, language, out Translation))
				{
					return true;
				}
			}
			return false;
		}

		public static TermData GetTermData(string term)
		{
			foreach (LanguageSourceData source in Sources)
			{
				TermData data = source.GetTermData(term);
				if (data != null)
				{
					return data;
				}
			}
			return null;
		}

		public static void LocalizeAll(bool Force = false)
		{
			foreach (Localize localize in Object.FindObjectsOfType<Localize>())
			{
				localize.OnLocalize(Force);
			}
			if (OnLocalizeEvent != null)
			{
				OnLocalizeEvent();
			}
		}

		internal static string ApplyLocalizationParams(string translation, GameObject root)
		{
			if (translation == null || root == null || translation.IndexOf("{[") < 0)
			{
				return translation;
			}
			LocalizationParamsManager[] managers = root.GetComponents<LocalizationParamsManager>();
			StringBuilder result = new StringBuilder();
			int position = 0;
			while (position < translation.Length)
			{
				int open = translation.IndexOf("{[", position);
				int close = open < 0 ? -1 : translation.IndexOf("]}", open + 2);
				if (close < 0)
				{
					result.Append(translation, position, translation.Length - position);
					break;
				}
				string name = translation.Substring(open + 2, close - open - 2);
				string value = null;
				for (int i = 0; i < managers.Length && value == null; i++)
				{
					value = managers[i].GetParameterValue(name);
				}
				result.Append(translation, position, open - position);
				result.Append(value ?? translation.Substring(open, close + 2 - open));
				position = close + 2;
			}
			return result.ToString();
		}

		private static void SelectStartupLanguage()
		{
			List<string> languages = GetAllLanguages();
			if (languages.Count == 0)
			{
				return;
			}
			string saved = PlayerPrefs.GetString(LanguagePrefsKey, string.Empty);
			if (languages.Contains(saved))
			{
				_currentLanguage = saved;
				return;
			}
			string system = Application.systemLanguage.ToString();
			foreach (string language in languages)
			{
				if (language == system || language.StartsWith(system + " "))
				{
					_currentLanguage = language;
					return;
				}
			}
			_currentLanguage = languages[0];
		}
	}
}
