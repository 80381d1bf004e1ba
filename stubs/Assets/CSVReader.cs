// Stand-in for the CSVReader helper script: splits a `|`-separated UTF-8 text grid (fields may be "quoted") into grid[row, field].
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static partial class CSVReader
{
    // grid[row, field]: a row per line, so LocalizedText's grid[textId, language + 1] reads line textId's field
    // language + 1 (field 0 names the text). Missing fields are empty strings.
    public static string[,] SplitCsvGrid(string csvText)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        string s = csvText ?? "";
        if (s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
        for (int i = 0; i < s.Length; i++)
        {
            char ch = s[i];
            if (quoted)
            {
                if (ch != '"') field.Append(ch);
                else if (i + 1 < s.Length && s[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = false;
            }
            else if (ch == '"' && field.Length == 0) quoted = true;
            else if (ch == '|') { row.Add(field.ToString()); field.Clear(); }
            else if (ch == '\r' || ch == '\n')
            {
                if (ch == '\r' && i + 1 < s.Length && s[i + 1] == '\n') i++;
                row.Add(field.ToString()); field.Clear();
                rows.Add(row); row = new List<string>();
            }
            else field.Append(ch);
        }
        if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }

        int width = 0;
        foreach (var r in rows) width = Mathf.Max(width, r.Count);
        var grid = new string[rows.Count, width];
        for (int y = 0; y < rows.Count; y++)
            for (int x = 0; x < width; x++)
                grid[y, x] = x < rows[y].Count ? rows[y][x] : "";
        return grid;
    }

    // Logs the grid, a line per row with its fields joined by `|`.
    public static void DebugOutputGrid(string[,] grid)
    {
        var sb = new StringBuilder();
        for (int y = 0; y < grid.GetLength(0); y++)
        {
            for (int x = 0; x < grid.GetLength(1); x++) { if (x > 0) sb.Append('|'); sb.Append(grid[y, x]); }
            sb.Append('\n');
        }
        Debug.Log(sb.ToString());
    }
}
