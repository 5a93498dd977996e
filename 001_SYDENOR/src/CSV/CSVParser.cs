using System.Collections.Generic;
using System.Text;

namespace SYDENOR.CSV
{
	/// <summary>
	/// Reads CSV text into lines of cells, the reverse of CSVBuilder: quoted cells may hold the
	/// separator, line breaks and doubled quotes.
	/// </summary>
	public static class CSVParser
	{
		/// <summary>
		/// Splits the text into lines and each line into cells. Empty lines are skipped; "\r\n" and
		/// "\n" both end a line.
		/// </summary>
		public static string[][] Parse(string text, char separator = ',')
		{
			var lines = new List<string[]>();
			if (string.IsNullOrEmpty(text))
				return lines.ToArray();

			var cells = new List<string>();
			var cell = new StringBuilder();
			bool inQuotes = false;
			bool lineHasContent = false;

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (inQuotes)
				{
					if (c == '"')
					{
						// A doubled quote inside a quoted cell stands for one quote.
						if (i + 1 < text.Length && text[i + 1] == '"')
						{
							cell.Append('"');
							i++;
						}
						else
						{
							inQuotes = false;
						}
					}
					else
					{
						cell.Append(c);
					}
				}
				else if (c == '"')
				{
					inQuotes = true;
					lineHasContent = true;
				}
				else if (c == separator)
				{
					cells.Add(cell.ToString());
					cell.Clear();
					lineHasContent = true;
				}
				else if (c == '\r' || c == '\n')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					EndLine(lines, cells, cell, lineHasContent);
					lineHasContent = false;
				}
				else
				{
					cell.Append(c);
					lineHasContent = true;
				}
			}
			EndLine(lines, cells, cell, lineHasContent);

			return lines.ToArray();
		}

		private static void EndLine(List<string[]> lines, List<string> cells, StringBuilder cell, bool lineHasContent)
		{
			if (lineHasContent)
			{
				cells.Add(cell.ToString());
				lines.Add(cells.ToArray());
			}
			cells.Clear();
			cell.Clear();
		}
	}
}
