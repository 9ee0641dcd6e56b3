// Stand-in for the DocsPin sheet plug-in: a sheet is a tab-separated text asset under Resources/DocsPin/.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DocsPin
{
	public static class DocsRoot
	{
		// The first row names the columns, the first column holds each row's key. Null when there is no such sheet.
		public static DocsData findData(string name)
		{
			TextAsset asset = Resources.Load("DocsPin/" + name) as TextAsset;
			if (asset == null) return null;
			DocsData data = new DocsData();
			string[] columns = null;
			foreach (string line in asset.text.Split('\n'))
			{
				string[] cells = line.TrimEnd('\r').Split('\t');
				if (cells.Length == 1 && cells[0].Length == 0) continue;
				if (columns == null) { columns = cells; continue; }
				Dictionary<string, string> row = new Dictionary<string, string>();
				for (int i = 1; i < cells.Length && i < columns.Length; i++) row[columns[i]] = cells[i];
				data.mRows[cells[0]] = row;
			}
			return data;
		}
	}

	public class DocsData
	{
		internal readonly Dictionary<string, Dictionary<string, string>> mRows = new Dictionary<string, Dictionary<string, string>>();

		// The cell converted to T; default(T) when the row, the column or the conversion is missing.
		public T get<T>(string key, string column)
		{
			Dictionary<string, string> row;
			string cell;
			if (key == null || column == null || !mRows.TryGetValue(key, out row) || !row.TryGetValue(column, out cell)) return default(T);
			try { return (T)Convert.ChangeType(cell, typeof(T), CultureInfo.InvariantCulture); }
			catch (Exception) { return default(T); }
		}
	}
}
