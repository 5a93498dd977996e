/*
 * Collects a grid of string cells row by row and renders it either as separator-delimited text or
 * as a rectangular 2D array. AppendValue and AppendLine build rows in order, while SetValue writes
 * any cell directly. All of them go through GetLine, which grows the row list with null
 * placeholders. Rows may be ragged or null, so ToString and ToArray first measure the widest row
 * and pad every other row to that width.
 */
using System.Collections.Generic;
using System.Text;

namespace SYDENOR.CSV
{
	public class CSVBuilder
	{
		private readonly char _charSeparator;
		private readonly string _strSeparator;
		/// <summary>
		/// Rows of cells. A row can stay null until GetLine first touches it, and rows can have
		/// different lengths.
		/// </summary>
		private List<List<string>> _data;


		public CSVBuilder(char separator = '\t')
		{
			_charSeparator = separator;
			_strSeparator = separator.ToString();
			_data = new List<List<string>>();
		}


		/// <summary>
		/// Append a value in the current line.
		/// </summary>
		public CSVBuilder AppendValue(string value)
		{
			if (_data.Count == 0)
				_data.Add(new List<string>());

			// Writes to the last row, so the value lands after whatever AppendLine most recently
			// opened.
			GetLine(_data.Count - 1).Add(value);
			return this;
		}

		/// <summary>
		/// Set a value to specified column / line.
		/// </summary>
		public void SetValue(int lineIndex, int columnIndex, string value)
		{
			var line = GetLine(lineIndex);
			if (columnIndex >= line.Count)
			{
				line.Capacity = columnIndex + 1;
				// Pads with null cells. For example, a row holding 1 cell with columnIndex 3 gets
				// 3 nulls added, and index 3 is then overwritten.
				int nbToAdd = columnIndex - line.Count + 1;
				for (int i = 0; i < nbToAdd; i++)
					line.Add(null);
			}
			line[columnIndex] = value;
		}

		/// <summary>
		/// Also fill empty lines if needed.
		/// </summary>
		private List<string> GetLine(int lineIndex)
		{
			if (lineIndex >= _data.Count)
			{
				_data.Capacity = lineIndex + 1;
				int nbToAdd = lineIndex - _data.Count + 1;
				for (int i = 0; i < nbToAdd; i++)
					_data.Add(null);
			}

			var line = _data[lineIndex];
			// Rows added as null padding, here or by an earlier call, are replaced on first
			// access, so callers always receive a list.
			if (line == null)
			{
				line = new List<string>();
				_data[lineIndex] = line;
			}

			return line;
		}

		/// <summary>
		/// Begin a new line
		/// </summary>
		public CSVBuilder AppendLine()
		{
			_data.Add(new List<string>());
			return this;
		}

		public override string ToString()
		{
			int width = GetSheetWidth();

			var builder = new StringBuilder();
			foreach (var line in _data)
			{
				int nbAdded = 0;
				if (line != null)
				{
					for (int i = 0; i < line.Count; i++)
					{
						// Every cell is followed by a separator, so a row of n cells ends with a
						// trailing separator.
						builder.Append(MakeCellCsvFriendly(line[i])).Append(_charSeparator);
						nbAdded++;
					}
				}

				// Fill empty because all lines must have the same length for Excel
				for (int i = nbAdded; i < width; i++)
					builder.Append(_charSeparator);

				builder.AppendLine();
			}
			return builder.ToString();
		}

		private string MakeCellCsvFriendly(string value) =>
			MakeCellCsvFriendly(value, _strSeparator);

		public static string MakeCellCsvFriendly(string value, string separator)
		{
			if (value == null)
				return string.Empty;

			value = value.Replace("\r", "");

			// Carriage returns are already gone at this point and null has become empty. For
			// example, He said "hi" becomes "He said ""hi""".
			if (value.Contains(separator) || value.Contains("\"") || value.Contains("\n"))
				return "\"" + value.Replace("\"", "\"\"") + "\"";
			return value;
		}

		public string[,] ToArray()
		{
			int width = GetSheetWidth();

			// Cells past a row's length, and every cell of a null row, stay null.
			string[,] result = new string[_data.Count, width];
			for (int i = 0; i < _data.Count; i++)
			{
				var line = _data[i];
				if (line == null)
					continue;
				for (int j = 0; j < line.Count; j++)
					result[i, j] = line[j];
			}
			return result;
		}


		private int GetSheetWidth()
		{
			int width = 0;
			foreach (var line in _data)
			{
				if (line != null && line.Count > width)
					width = line.Count;
			}
			return width;
		}
	}
}
