/*
 * Parses comma-separated text with quoted cells into rows of strings, in ReadRows. The result is
 * then used one of two ways: song rows become Item records keyed by path, or all cells are laid
 * out as a padded two-dimensional grid.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class CSVReader
{
    public static Dictionary<string, Item> GetConfig(string text)
    {
        Dictionary<string, Item> items = new Dictionary<string, Item>();
        List<List<string>> rows = ReadRows(text, true);
        // Row 0 is a header and is skipped.
        for (int i = 1; i < rows.Count; i++)
        {
            List<string> row = rows[i];
            Item item = new Item();
            // A row is kept only if it has at least seven cells, a non-blank path, and a bpm,
            // start time, diamond count and version that all parse in the invariant culture. Any
            // other row is dropped silently, and a later row with the same trimmed path replaces
            // an earlier one.
            if (row.Count < 7 || row[0].Trim() == string.Empty
                || !float.TryParse(row[2], NumberStyles.Float, CultureInfo.InvariantCulture, out item.bpm)
                || !float.TryParse(row[3], NumberStyles.Float, CultureInfo.InvariantCulture, out item.startTime)
                || !int.TryParse(row[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out item.diamonds)
                || !int.TryParse(row[6], NumberStyles.Integer, CultureInfo.InvariantCulture, out item.version))
            {
                continue;
            }
            item.path = row[0].Trim();
            item.name = row[1].Trim();
            item.type = row[5].Trim();
            items[item.path] = item;
        }
        return items;
    }

    // One spare index in each dimension: LocalizationManager's loops stop before GetUpperBound.
    public static string[,] SplitCsvGrid(string text, bool skipEmptyLines)
    {
        List<List<string>> rows = ReadRows(text, skipEmptyLines);
        int width = 0;
        foreach (List<string> row in rows)
        {
            width = System.Math.Max(width, row.Count);
        }
        // Indexed as [column, row]. Two rows of three cells give a 4 by 3 grid, with empty strings
        // in every unfilled slot.
        string[,] grid = new string[width + 1, rows.Count + 1];
        for (int y = 0; y <= rows.Count; y++)
        {
            for (int x = 0; x <= width; x++)
            {
                grid[x, y] = y < rows.Count && x < rows[y].Count ? rows[y][x] : string.Empty;
            }
        }
        return grid;
    }

    static List<List<string>> ReadRows(string text, bool skipEmptyLines)
    {
        List<List<string>> rows = new List<List<string>>();
        if (string.IsNullOrEmpty(text))
        {
            return rows;
        }
        List<string> row = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i <= text.Length; i++)
        {
            // The loop runs one step past the end with a newline, so the last row is flushed even
            // without a trailing line break.
            char c = i < text.Length ? text[i] : '\n';
            if (quoted)
            {
                // Inside quotes, a doubled quote becomes a literal quote.
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else if (i < text.Length)
                {
                    cell.Append(c);
                }
                else
                {
                    // An unclosed quote at the end of the text is closed, and the final newline is
                    // processed again outside quotes, so the last row is still emitted.
                    quoted = false;
                    i--;
                }
            }
            else if (c == '"')
            {
                // A quote anywhere in a cell toggles quoting, so a"b,c"d is read as the single
                // cell ab,cd.
                quoted = true;
            }
            else if (c == ',')
            {
                row.Add(cell.ToString());
                cell.Length = 0;
            }
            else if (c == '\n')
            {
                row.Add(cell.ToString());
                cell.Length = 0;
                // With skipEmptyLines, a line holding one blank cell is dropped, such as the extra
                // row the final newline adds after a trailing line break.
                if (!skipEmptyLines || row.Count > 1 || row[0].Trim() != string.Empty)
                {
                    rows.Add(row);
                }
                row = new List<string>();
            }
            else if (c != '\r')
            {
                // Carriage returns outside quotes are dropped, so CRLF text parses like LF text.
                cell.Append(c);
            }
        }
        return rows;
    }
}
