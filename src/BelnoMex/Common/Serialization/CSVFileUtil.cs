/*
 * Reads and writes CSV files as UTF-8 text and hands the parsing and formatting to CSVUtil. A
 * missing input file is logged and gives an empty sequence; writing replaces any existing file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using IxvoNo.Common.LogHelper;

namespace BelnoMex.Common.Serialization
{
	/// <summary>
	/// This disc file support methods
	/// </summary>
	public static class CSVFileUtil
	{
		public static IEnumerable<string[]> FromCSVFile(string path, bool ignoreFirstRow, uint columnsCountExpected)
		{
			if (!File.Exists(path))
			{
				Collector.LogError(null, $"file {path} for parsing not found");
				return new List<string[]>();
			}
			var text = File.ReadAllText(path, Encoding.UTF8);
			Collector.LogInfo(null, $"load CSV file success: {path}");
			// Parsing is lazy, so rows are produced only as the returned sequence is enumerated.
			return CSVUtil.FromCSV(text, ignoreFirstRow, columnsCountExpected);
		}

		public static void ToCSVFile(string path, IEnumerable<string[]> values)
		{
			if (File.Exists(path))
				File.Delete(path);
			File.WriteAllText(path, CSVUtil.ToCSV(values), Encoding.UTF8);
			Collector.LogInfo(null, $"save CSV file success: {path}");
		}
	}
}
