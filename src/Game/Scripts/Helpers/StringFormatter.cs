using System;
using System.Globalization;
using System.Text;
using I2.Loc;

namespace IdleEngine.Helpers
{
	public static class StringFormatter
	{
		private const string PluralTermSuffix = "_2";
		private const double ShortFormThreshold = 1000.0;
		private const double LongFormThreshold = 1000000.0;

		private static readonly string[] NamedSuffixes = { "", "K", "M", "B", "T" };

		private static CultureInfo _culture;

		public static CultureInfo GetCultureInfo(bool refresh = false)
		{
			if (_culture == null || refresh)
			{
				_culture = CultureInfo.InvariantCulture;
				string code = LocalizationManager.CurrentLanguageCode;
				if (!string.IsNullOrEmpty(code))
				{
					try
					{
						_culture = CultureInfo.GetCultureInfo(code);
					}
					catch (CultureNotFoundException)
					{
					}
				}
			}
			return _culture;
		}

		public static string FormatValueString(double value)
		{
			if (Math.Abs(value) < LongFormThreshold)
			{
				return value.ToString("#,0.#", GetCultureInfo());
			}
			return FormatValueStringShort(value);
		}

		public static string FormatValueStringShort(double value)
		{
			double magnitude = Math.Abs(value);
			if (magnitude < ShortFormThreshold || double.IsInfinity(value) || double.IsNaN(value))
			{
				return value.ToString("0.#", GetCultureInfo());
			}

			int group = (int)Math.Floor(Math.Log10(magnitude) / 3.0);
			double scaled = value / Math.Pow(1000.0, group);
			if (Math.Abs(Math.Round(scaled, 2)) >= 1000.0)
			{
				group++;
				scaled /= 1000.0;
			}

			string digits;
			double scaledMagnitude = Math.Abs(scaled);
			if (scaledMagnitude >= 100.0)
			{
				digits = scaled.ToString("0", GetCultureInfo());
			}
			else if (scaledMagnitude >= 10.0)
			{
				digits = scaled.ToString("0.#", GetCultureInfo());
			}
			else
			{
				digits = scaled.ToString("0.##", GetCultureInfo());
			}
			return digits + SuffixForGroup(group);
		}

		private static string SuffixForGroup(int group)
		{
			if (group < NamedSuffixes.Length)
			{
				return NamedSuffixes[group];
			}
			int index = group - NamedSuffixes.Length;
			StringBuilder suffix = new StringBuilder();
			suffix.Append((char)('a' + (index / 26) % 26));
			suffix.Append((char)('a' + index % 26));
			return suffix.ToString();
		}

		public static string TimeStringForSeconds(int seconds, bool showDays = false)
		{
			if (seconds < 0)
			{
				seconds = 0;
			}
			int days = seconds / 86400;
			int hours = (seconds % 86400) / 3600;
			int minutes = (seconds % 3600) / 60;
			int secs = seconds % 60;

			if (showDays && days > 0)
			{
				return string.Format(GetCultureInfo(), "{0}d {1}h", days, hours);
			}

			hours += days * 24;
			if (hours > 0)
			{
				return string.Format(GetCultureInfo(), "{0}:{1:00}:{2:00}", hours, minutes, secs);
			}
			return string.Format(GetCultureInfo(), "{0}:{1:00}", minutes, secs);
		}

		public static string LongTimeString(TimeSpan time)
		{
			StringBuilder sb = new StringBuilder();
			int days = (int)time.TotalDays;
			if (days > 0)
			{
				sb.AppendFormat(GetCultureInfo(), "{0}d ", days);
			}
			if (days > 0 || time.Hours > 0)
			{
				sb.AppendFormat(GetCultureInfo(), "{0}h ", time.Hours);
			}
			sb.AppendFormat(GetCultureInfo(), "{0}m", time.Minutes);
			return sb.ToString();
		}

		public static string GetTermForPlural(string term, double count)
		{
			if (count == 1.0)
			{
				return term;
			}
			string pluralTerm = term + PluralTermSuffix;
			return LocalizationManager.GetTermData(pluralTerm) != null ? pluralTerm : term;
		}
	}
}
