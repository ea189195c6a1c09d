// Stand-in for the ReadWriteCsv reader the game bundles: reads comma-separated rows with quoted
// fields ("" inside quotes is one quote; quoted fields may span lines).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ReadWriteCsv
{
	public class CsvRow : List<string>
	{
		public string LineText { get; set; }
	}

	public class CsvFileReader : StreamReader
	{
		public CsvFileReader(Stream stream) : base(stream, Encoding.UTF8) { }

		public bool ReadRow(CsvRow row)
		{
			string line = ReadLine();
			if(line == null) return false;
			row.Clear();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			StringBuilder text = new StringBuilder(line);
			for(int i = 0; ; ++i)
			{
				if(i == line.Length)
				{
					if(quoted)
					{
						string next = ReadLine();
						if(next != null)
						{
							field.Append('\n');
							text.Append('\n').Append(next);
							line = next;
							i = -1;
							continue;
						}
					}
					row.Add(field.ToString());
					break;
				}
				char c = line[i];
				if(quoted)
				{
					if(c == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); ++i; }
					else if(c == '"') quoted = false;
					else field.Append(c);
				}
				else if(c == '"') quoted = true;
				else if(c == ',') { row.Add(field.ToString()); field.Length = 0; }
				else field.Append(c);
			}
			row.LineText = text.ToString();
			return true;
		}
	}
}
