/*
 * Parses CSV text character by character and hands each row to a callback, either as a string
 * array or, with the first row taken as headers, as a header-to-value dictionary. A backslash
 * makes the next character literal. Double quotes switch a quoted state in which commas are kept,
 * and the quote marks themselves are dropped. CR, LF or CRLF end a row, and blank rows are
 * skipped. The file overloads fetch text through BackendManager's GetLatestVersionOfConfigFile,
 * and the Routine variants parse everything at once before yielding a single time.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

public class CSVLoader
{
	public delegate void ProcessLine(Dictionary<string, string> lineDict);

	public static readonly Regex csvRegex = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");

	public CSVLoader()
	{}

	static void DoReadCSVFromString(string data, Action<string[]> processLine)
	{
		bool escaped = false;
		bool inQuotedString = false;
		// Set when a comma ends a field and cleared at a row end, so a trailing comma on an
		// unterminated last row still yields an empty last field: "a," gives ["a", ""] rather than
		// ["a"].
		bool startAfterDelimiter = false; 
		int length = data.Length;
		List<string> elements = new List<string>();
		StringBuilder buffer = new StringBuilder();
		for (int i = 0; i < length; ++i)
		{
			char c = data[i];
			if (escaped)
			{
				if (c == '\r' || c == '\n')
				{
					throw new Exception("Unexpected escaped newline.");
				}
				buffer.Append(c);
				escaped = false;
				continue;
			}

			switch (c)
			{
				case '\\':
					escaped = true;
					break;
				case '\"':
					inQuotedString = !inQuotedString;
					break;
				case ',':
					if (inQuotedString)
					{
						buffer.Append(c);
					}
					else
					{
						// End element and start a new one.
						elements.Add(buffer.ToString());
						buffer.Length = 0;
						startAfterDelimiter = true;
					}
					break;
				case '\r':
				case '\n':
					// Windows CSV uses \r\n for newlines; since we treat
					// "\r" and "\n" equivalently, we want to "eat" any following "\n".
					if (c == '\r' && i + 1 < length && data[i + 1] == '\n')
					{
						++i;
					}
					if (inQuotedString)
					{
						// Quoted newlines are not allowed.
						throw new Exception("Unexpected newline inside quoted string.");
					}
					// Nothing is emitted when no field has been started, so blank lines and
					// doubled line endings produce no callback.
					if (elements.Count > 0 || buffer.Length > 0)
					{
						// End current element and current line.
						elements.Add(buffer.ToString());
						buffer.Length = 0;
						processLine(elements.ToArray());
						elements.Clear();
					}
					startAfterDelimiter = false;
					break;
				default:
					buffer.Append(c);
					break;
			}
		}

		if (buffer.Length > 0 || startAfterDelimiter)
		{
			elements.Add(buffer.ToString());
			buffer.Length = 0;
		}
			
		if (elements.Count > 0)
		{
			// Last line has no trailing newline.
			processLine(elements.ToArray());
			elements.Clear();
		}
	}

	static void DoReadCSVFromString(string data, ProcessLine processLine)
	{
		// One dictionary is cleared and refilled for every row, so a callback that keeps the
		// values must copy them before returning.
		var lineDict = new Dictionary<string, string>();
		string [] headers = null;
		// The lambda is typed as Action<string[]>, so this reaches the character parser above; the
		// first row is stored as headers and produces no callback.
		ReadCSVFromString(data, (string[] line) => {
			if (headers == null)
			{
				headers = line;
				return;
			}
			lineDict.Clear();
			for (int i = 0; i < line.Length; ++i)
			{
				// Add throws if two headers share a name; a row shorter than the header row leaves
				// the remaining keys absent.
				lineDict.Add(headers[i], line[i]);
			}
			processLine(lineDict);
		});
	}

	public static void ReadCSVFromFile(string filename, ProcessLine processLine)
	{
		var data = Singleton<IdleEngine.Modules.BackendManager>.instance.GetLatestVersionOfConfigFile(filename, false);
		ReadCSVFromString(data, processLine);
	}

	public static void ReadCSVFromFile(string filename, Action<string []> processLine)
	{
		var data = Singleton<IdleEngine.Modules.BackendManager>.instance.GetLatestVersionOfConfigFile(filename, false);
		ReadCSVFromString(data, processLine);
	}

	public static IEnumerator ReadCSVFromFileRoutine(string filename, ProcessLine processLine)
	{
		string data = Singleton<IdleEngine.Modules.BackendManager>.instance.GetLatestVersionOfConfigFile(filename, false);
		return ReadCSVFromStringRoutine(data, processLine);
	}

	public static IEnumerator ReadCSVFromFileRoutine(string filename, Action<string []> processLine)
	{
		string data = Singleton<IdleEngine.Modules.BackendManager>.instance.GetLatestVersionOfConfigFile(filename, false);
		return ReadCSVFromStringRoutine(data, processLine);
	}

	public static void ReadCSVFromString(string data, ProcessLine processLine)
	{
		DoReadCSVFromString(data, processLine);
	}

	public static IEnumerator ReadCSVFromStringRoutine(string data, ProcessLine processLine)
	{
		ReadCSVFromString(data, processLine);
		yield return null;
	}

	public static void ReadCSVFromString(string data, Action<string []> processLine)
	{
		DoReadCSVFromString(data, processLine);
	}

	public static IEnumerator ReadCSVFromStringRoutine(string data, Action<string []> processLine)
	{
		ReadCSVFromString(data, processLine);
		yield return null;
	}
}
