// Stand-in for Gibbed's Mass Effect save library (Gibbed.MassEffect3.FileFormats). It does not read real saves:
// SaveFile.Read reads a small text file of its own holding just the values TXT World's barber uses, and throws
// (FormatException) on anything else. The format, one item a line:
//
//   GIBBED-STANDIN-SAVE 1          first line, exactly
//   FirstName <name>
//   Vector <name> <r> <g> <b>      a morph-head vector parameter, e.g. "Vector SkinTone 0.8 0.6 0.5"
//   Plot <index> ...               the plot bools that are true (all others are false)
//
// Blank lines and lines starting with '#' are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Gibbed.MassEffect3.FileFormats
{
    public class SaveFile
    {
        public const string Magic = "GIBBED-STANDIN-SAVE 1";
        public Save.Player Player = new Save.Player();
        public Save.PlotTable Plot = new Save.PlotTable();

        public static SaveFile Read(Stream input)
        {
            string[] lines = new StreamReader(input).ReadToEnd().Replace("\r", "").Split('\n');
            if (lines.Length == 0 || lines[0].Trim() != Magic)
                throw new FormatException("not a save file");
            var save = new SaveFile();
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (w[0])
                {
                    case "FirstName":
                        save.Player.FirstName = line.Substring(w[0].Length).Trim();
                        break;
                    case "Vector":
                        if (w.Length != 5) throw new FormatException("line " + (i + 1) + ": Vector <name> <r> <g> <b>");
                        save.Player.Appearance.MorphHead.VectorParameters.Add(new Save.MorphHead.VectorParameter
                        {
                            Name = w[1],
                            Value = new Save.LinearColor { R = Number(w[2], i), G = Number(w[3], i), B = Number(w[4], i) },
                        });
                        break;
                    case "Plot":
                        for (int j = 1; j < w.Length; j++)
                        {
                            if (!int.TryParse(w[j], out int index) || index < 0) throw new FormatException("line " + (i + 1) + ": bad plot index");
                            save.Plot.BoolVariables[index] = true;
                        }
                        break;
                    default:
                        throw new FormatException("line " + (i + 1) + ": unknown item " + w[0]);
                }
            }
            return save;
        }

        static float Number(string s, int line)
        {
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                throw new FormatException("line " + (line + 1) + ": bad number " + s);
            return f;
        }
    }
}

namespace Gibbed.MassEffect3.FileFormats.Save
{
    public class Player
    {
        public string FirstName = "";
        public Appearance Appearance = new Appearance();
    }

    public class Appearance
    {
        public MorphHead MorphHead = new MorphHead();
    }

    public class MorphHead
    {
        public List<VectorParameter> VectorParameters = new List<VectorParameter>();

        public class VectorParameter
        {
            public string Name;
            public LinearColor Value;
        }
    }

    public struct LinearColor
    {
        public float R, G, B;
    }

    public class PlotTable
    {
        public BoolList BoolVariables = new BoolList();
    }

    // The plot's bools by index; an index never set reads false.
    public class BoolList
    {
        readonly HashSet<int> set = new HashSet<int>();
        public bool this[int index]
        {
            get { return set.Contains(index); }
            set { if (value) set.Add(index); else set.Remove(index); }
        }
    }
}
