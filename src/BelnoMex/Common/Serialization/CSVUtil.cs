/*
 * Converts between CSV text and rows of strings. FromCSV reads lazily, line by line, and skips
 * blank lines, lines starting with a double slash and an optional header row. It splits each
 * remaining line at commas outside double quotes. ToCSV quotes every cell, doubles inner quotes
 * and writes line breaks as backslash sequences. A comment row is written as its first cell alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxvoNo.Common.LogHelper;

namespace BelnoMex.Common.Serialization
{
	/// <summary>
	/// This plugin support methods
	/// </summary>
	public static class CSVUtil
	{
		private static char[] trimCharacters = new char[] { ' ' };
		private static List<int> commaIndices = new List<int>();

		public static IEnumerable<string[]> FromCSV(string csvContent, bool ignoreFirstRow, uint columnsCountExpected)
		{
			var sr = new StringReader(csvContent);
			int totalRows = 0, totalDataRows = 0;
			while (true)
			{
				var line = sr.ReadLine();
				if (line == null)
				{
					Collector.LogInfo(null, $"parse CSV file success, {totalRows}/{totalDataRows} total/data rows found");
					yield break;
				}

				// totalRows counts every physical line, skipped ones included, so line numbers in
				// error messages match the text; lineId 1 is the header.
				int lineId = ++totalRows;

				if (lineId == 1 && ignoreFirstRow)
					continue;

				var row = UnwrapRowValues(columnsCountExpected, totalRows, line);
				if (row != null)
				{
					++totalDataRows;
					yield return row;
				}

			}
		}

		public static string ToCSV(IEnumerable<string[]> values)
		{
			int totalRows = 0;
			string finalResult = string.Empty;
			foreach (var row in values)
			{
				// Every row ends with Environment.NewLine, so the output ends with one too.
				finalResult += WrapRowValues(row) + Environment.NewLine;
				++totalRows;
			}
			Collector.LogInfo(null, $"convert to CSV file success, {totalRows} rows, {finalResult.Length} bytes");
			return finalResult;
		}

		private static string[] cells;

		private static string WrapRowValues(string[] row)
		{
			string line = "";
			// A comment row is written raw, without quotes, so it reads back as a comment line.
			if (IsCommentLine(row))
			{
				line += row[0];
			}
			else
			{
				bool first = true;
				foreach (var cell in row)
				{
					if (first)
						first = false;
					else
						line += ",";
					line += WrapCellValue(cell);
				}
			}
			return line;
		}

		/// <summary>
		/// Returns null for blank lines, comment lines and lines with fewer fields than expected.
		/// Fields beyond columnsCountExpected are dropped. Example with 2 expected and the line
		/// a,b,c: commas sit at 1 and 3, giving 3 fields, and the cells are a (0..1) and b (2..3).
		/// </summary>
		private static string[] UnwrapRowValues(uint columnsCountExpected, int lineNumber, string line)
		{
			if (string.IsNullOrEmpty(line))
				return default;
			if (IsCommentLine(line))
				return default;
			FindCommaIndices(line);
			int actualColumns = commaIndices.Count + 1;
			if (columnsCountExpected > actualColumns)
			{
				Collector.LogError(null, $"line {lineNumber} has {actualColumns} fields, but {columnsCountExpected} expected, ignoring" + Environment.NewLine + line);
				return default;
			}


			cells = new string[columnsCountExpected];

			for (int columnIndex = 0; columnIndex < columnsCountExpected; columnIndex++)
			{
				var startPos = columnIndex == 0 ? 0 : (commaIndices[columnIndex - 1] + 1);
				// A column with no comma after it runs to the end of the line.
				var nextValueLen = (columnIndex >= commaIndices.Count ? line.Length : commaIndices[columnIndex]) - startPos;
				cells[columnIndex] = UnwrapCellValue(line.Substring(startPos, nextValueLen));
			}
			return cells;
		}

		private static void FindCommaIndices(string line)
		{
			commaIndices.Clear();
			// Each quote flips the state. A doubled quote flips it twice and leaves it unchanged,
			// so commas inside a quoted cell stay protected.
			bool isText = false;
			for (int cp = 0; cp < line.Length; cp++)
			{
				switch (line[cp])
				{
					case '"':
						isText = !isText;
						break;

					case ',':
						if (isText)
							break;
						commaIndices.Add(cp);
						break;
				}
			}

		}

		private static string WrapCellValue(string cell)
		{
			if (string.IsNullOrEmpty(cell))
				return "\"\"";
			// Example: a"b becomes "a""b". A newline becomes the two characters backslash and n,
			// so each row stays on one physical line.
			return '\"' + cell.Replace("\"", "\"\"").Replace("\n", @"\n").Replace("\r", @"\r") + '\"';
		}

		private static string UnwrapCellValue(string rawValue)
		{
			// Only spaces are trimmed. Escapes are undone before the outer quotes are removed, so
			// "a""b" becomes a"b.
			rawValue = rawValue.Trim(trimCharacters);
			// This is checked first because unescaping would shrink the text to a single quote,
			// and removing the outer quotes from one character would fail.
			if (rawValue == "\"\"")
			{
				return "";
			}
			else
			{
				rawValue = rawValue.Replace(@"\n", "\n").Replace(@"\r", "\r").Replace("\"\"", "\"");
				if (rawValue.EndsWith("\"") && rawValue.StartsWith("\""))
					rawValue = rawValue.Substring(1, rawValue.Length - 2);
				return rawValue;
			}
		}

		/// <summary>
		/// A row counts as a comment only when its first cell is non-empty, all other cells are
		/// empty, and the first cell starts with a double slash. {"// x", ""} qualifies; {"// x",
		/// "y"} does not.
		/// </summary>
		private static bool IsCommentLine(string[] row)
		{
			if (row.Length == 0)
				return false;
			for (int cp = 0; cp < row.Length; ++cp)
			{
				if (string.IsNullOrEmpty(row[cp]) == (cp == 0))
					return false;
			}
			return row[0].StartsWith("//");
		}

		private static bool IsCommentLine(string line)
		{
			// Lines are tested untrimmed, so leading spaces stop a line from counting as a
			// comment.
			return line.StartsWith("//");
		}


	}
}
