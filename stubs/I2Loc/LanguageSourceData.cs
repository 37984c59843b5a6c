// Stand-in for I2 Localization: a language source (terms and languages), filled from an I2 CSV.
using System;
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode
	{
		None,
		Replace,
		Merge,
		AddNewTerms
	}

	public class TermData
	{
		public string Term;
		public string[] Languages;
	}

	public class LanguageSourceData
	{
		private readonly List<string> _languageNames = new List<string>();
		private readonly List<string> _languageCodes = new List<string>();
		private readonly Dictionary<string, TermData> _terms = new Dictionary<string, TermData>();

		internal List<string> languageNames
		{
			get { return _languageNames; }
		}

		public TermData AddTerm(string term)
		{
			TermData data = GetTermData(term);
			if (data == null)
			{
				data = new TermData { Term = term, Languages = new string[_languageNames.Count] };
				_terms[term] = data;
			}
			return data;
		}

		internal TermData GetTermData(string term)
		{
			TermData data;
			if (term != null && _terms.TryGetValue(term, out data))
			{
				if (data.Languages.Length < _languageNames.Count)
				{
					Array.Resize(ref data.Languages, _languageNames.Count);
				}
				return data;
			}
			return null;
		}

		internal bool TryGetTranslation(string term, string language, out string translation)
		{
			translation = null;
			int index = _languageNames.IndexOf(language);
			TermData data = GetTermData(term);
			if (index < 0 || data == null || string.IsNullOrEmpty(data.Languages[index]))
			{
				return false;
			}
			translation = data.Languages[index];
			return true;
		}

		internal string GetLanguageCode(string language)
		{
			int index = _languageNames.IndexOf(language);
			return index < 0 ? null : _languageCodes[index];
		}

		public string Import_CSV(string Category, string CSVstring, eSpreadsheetUpdateMode UpdateMode = eSpreadsheetUpdateMode.Replace, char Separator = ',')
		{
			List<string[]> rows = ReadCSV(CSVstring ?? string.Empty, Separator);
			if (rows.Count == 0 || rows[0].Length == 0 || !string.Equals(rows[0][0].Trim(), "Key", StringComparison.OrdinalIgnoreCase))
			{
				return "Bad Spreadsheet Format.\nFirst columns should be 'Key', 'Type' and 'Desc'";
			}
			if (UpdateMode == eSpreadsheetUpdateMode.None)
			{
				return string.Empty;
			}
			if (UpdateMode == eSpreadsheetUpdateMode.Replace)
			{
				_languageNames.Clear();
				_languageCodes.Clear();
				_terms.Clear();
			}

			string[] header = rows[0];
			int firstLanguageColumn = 1;
			while (firstLanguageColumn < header.Length && firstLanguageColumn <= 2 && IsInfoColumn(header[firstLanguageColumn]))
			{
				firstLanguageColumn++;
			}

			int[] columnLanguage = new int[header.Length];
			for (int column = firstLanguageColumn; column < header.Length; column++)
			{
				columnLanguage[column] = -1;
				string name;
				string code;
				SplitLanguageHeader(header[column], out name, out code);
				if (name.Length == 0)
				{
					continue;
				}
				int index = _languageNames.IndexOf(name);
				if (index < 0)
				{
					index = _languageNames.Count;
					_languageNames.Add(name);
					_languageCodes.Add(code);
				}
				else if (!string.IsNullOrEmpty(code))
				{
					_languageCodes[index] = code;
				}
				columnLanguage[column] = index;
			}

			for (int r = 1; r < rows.Count; r++)
			{
				string[] row = rows[r];
				string key = row.Length > 0 ? row[0].Trim() : string.Empty;
				if (key.Length == 0)
				{
					continue;
				}
				string term = string.IsNullOrEmpty(Category) ? key : Category + "/" + key;
				bool isNew = GetTermData(term) == null;
				if (!isNew && UpdateMode == eSpreadsheetUpdateMode.AddNewTerms)
				{
					continue;
				}
				TermData data = AddTerm(term);
				for (int column = firstLanguageColumn; column < row.Length && column < header.Length; column++)
				{
					if (columnLanguage[column] >= 0)
					{
						data.Languages[columnLanguage[column]] = row[column];
					}
				}
			}
			return string.Empty;
		}

		private static bool IsInfoColumn(string header)
		{
			string name = header.Trim();
			return string.Equals(name, "Type", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(name, "Desc", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(name, "Description", StringComparison.OrdinalIgnoreCase);
		}

		private static void SplitLanguageHeader(string header, out string name, out string code)
		{
			name = header.Trim();
			code = null;
			int open = name.LastIndexOf('[');
			if (open >= 0 && name.EndsWith("]"))
			{
				code = name.Substring(open + 1, name.Length - open - 2).Trim();
				name = name.Substring(0, open).Trim();
			}
			if (string.IsNullOrEmpty(code))
			{
				code = LanguageCodes.ForName(name);
			}
		}

		private static List<string[]> ReadCSV(string text, char separator)
		{
			List<string[]> rows = new List<string[]>();
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			bool rowHasContent = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					if (c == '"')
					{
						if (i + 1 < text.Length && text[i + 1] == '"')
						{
							field.Append('"');
							i++;
						}
						else
						{
							quoted = false;
						}
					}
					else
					{
						field.Append(c);
					}
					continue;
				}
				if (c == '"')
				{
					quoted = true;
					rowHasContent = true;
				}
				else if (c == separator)
				{
					fields.Add(field.ToString());
					field.Clear();
					rowHasContent = true;
				}
				else if (c == '\r' || c == '\n')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					{
						i++;
					}
					if (rowHasContent || field.Length > 0)
					{
						fields.Add(field.ToString());
						rows.Add(fields.ToArray());
					}
					fields.Clear();
					field.Clear();
					rowHasContent = false;
				}
				else
				{
					field.Append(c);
					rowHasContent = true;
				}
			}
			if (rowHasContent || field.Length > 0)
			{
				fields.Add(field.ToString());
				rows.Add(fields.ToArray());
			}
			return rows;
		}
	}

	internal static class LanguageCodes
	{
		private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "English", "en" },
			{ "French", "fr" },
			{ "German", "de" },
			{ "Spanish", "es" },
			{ "Italian", "it" },
			{ "Portuguese", "pt" },
			{ "Portuguese (Brazil)", "pt-BR" },
			{ "Brazilian Portuguese", "pt-BR" },
			{ "Russian", "ru" },
			{ "Japanese", "ja" },
			{ "Korean", "ko" },
			{ "Chinese", "zh" },
			{ "Chinese (Simplified)", "zh-CN" },
			{ "Chinese (Traditional)", "zh-TW" },
			{ "Turkish", "tr" },
			{ "Arabic", "ar" },
			{ "Dutch", "nl" },
			{ "Polish", "pl" },
			{ "Swedish", "sv" },
			{ "Indonesian", "id" },
			{ "Thai", "th" },
			{ "Hindi", "hi" }
		};

		internal static string ForName(string name)
		{
			string code;
			return Codes.TryGetValue(name, out code) ? code : string.Empty;
		}
	}
}
