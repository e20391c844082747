// Stands in for NGUI's Localization: texts by key from the game's "Localization" CSV resource (KEY, then one column per language).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    private static string[] languages;
    private static Dictionary<string, string[]> texts;

    public static string[] knownLanguages
    {
        get { Load(); return languages; }
    }

    /// <summary>The chosen language, kept in PlayerPrefs; the system's language or the first column when none was chosen.</summary>
    public static string language
    {
        get
        {
            Load();
            return languages.Length == 0 ? "" : languages[Current];
        }
        set
        {
            Load();
            if (System.Array.IndexOf(languages, value) < 0)
            {
                Debug.LogWarning("Localization has no language " + value);
                return;
            }
            PlayerPrefs.SetString("Language", value);
        }
    }

    private static int Current
    {
        get { return System.Math.Max(0, System.Array.IndexOf(languages, PlayerPrefs.GetString("Language", Application.systemLanguage.ToString()))); }
    }

    public static string Get(string key)
    {
        return Get(key, true);
    }

    /// <summary>The text of the key in the current language; a missing key gives the key back.</summary>
    public static string Get(string key, bool warnIfMissing)
    {
        string lang = language;
        string[] row;
        if (key != null && texts.TryGetValue(key, out row) && Current < row.Length)
        {
            return row[Current];
        }
        if (warnIfMissing)
        {
            Debug.LogWarning("Localization key not found: " + key + " for " + lang);
        }
        return key;
    }

    private static void Load()
    {
        if (texts != null)
        {
            return;
        }
        texts = new Dictionary<string, string[]>();
        languages = new string[0];
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset == null)
        {
            Debug.LogError("Localization: no Localization resource");
            return;
        }
        // The text is cut at each newline before cells are split, so in this stub a quoted cell
        // that runs over several lines is broken into separate rows, unlike NGUI's CSV reader,
        // which keeps reading lines until the quote closes.
        foreach (string line in asset.text.Split('\n'))
        {
            List<string> cells = SplitCsv(line.TrimEnd('\r'));
            if (cells.Count < 2)
            {
                continue;
            }
            string key = cells[0];
            cells.RemoveAt(0);
            if (languages.Length == 0)
            {
                languages = cells.ToArray();
            }
            else
            {
                texts[key] = cells.ToArray();
            }
        }
    }

    private static List<string> SplitCsv(string line)
    {
        var cells = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
            {
                cell.Append('"');
                i++;
            }
            else if (c == '"')
            {
                quoted = !quoted;
            }
            else if (c == ',' && !quoted)
            {
                cells.Add(cell.ToString());
                cell.Clear();
            }
            else
            {
                cell.Append(c);
            }
        }
        cells.Add(cell.ToString());
        return cells;
    }
}
