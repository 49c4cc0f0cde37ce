using System;
using System.Collections.Generic;

/// <summary>
/// A tree of named values read from text, one entry a line:
///
///     name = value
///
/// The name is what comes before the first '=' and the value what comes after it, both trimmed of
/// surrounding spaces, so a value may itself hold '=' and may be empty. A line indented by one tab
/// more than the entry above it is a child of that entry; unindented entries are the children of
/// the root that Parse returns, which has no name and no value. Blank lines and lines whose first
/// non-blank character is '#' are ignored. Any other line that has no '=', has an empty name, or is
/// indented more than one tab deeper than the entry above it throws a FormatException naming its
/// line number.
/// </summary>
public class UJeli
{
    private readonly List<UJeli> _children = new List<UJeli>();
    private readonly string _name;
    private readonly string _value;

    private UJeli(string name, string value)
    {
        _name = name;
        _value = value;
    }

    public string Name => _name;

    public string Value => _value;

    public IEnumerable<UJeli> Children => _children;

    public static UJeli Parse(string text)
    {
        UJeli root = new UJeli(null, null);

        // parents[n] is the entry that takes the lines indented by n tabs.
        List<UJeli> parents = new List<UJeli> { root };

        string[] lines = text.Split('\n');

        for (int i = 0; i < lines.Length; ++i)
        {
            string line = lines[i].TrimEnd('\r');
            string trimmedLine = line.Trim();

            if (trimmedLine.Length == 0 || trimmedLine.StartsWith("#"))
            {
                continue;
            }

            int depth = 0;

            while (line[depth] == '\t')
            {
                ++depth;
            }

            int equalsIndex = line.IndexOf('=');
            string name = equalsIndex < 0 ? "" : line.Substring(depth, equalsIndex - depth).Trim();

            if (depth >= parents.Count || name.Length == 0)
            {
                throw new FormatException("Line " + (i + 1) + " is not a 'name = value' entry at a valid depth: " + trimmedLine);
            }

            UJeli entry = new UJeli(name, line.Substring(equalsIndex + 1).Trim());
            parents[depth]._children.Add(entry);
            parents.RemoveRange(depth + 1, parents.Count - depth - 1);
            parents.Add(entry);
        }

        return root;
    }
}
