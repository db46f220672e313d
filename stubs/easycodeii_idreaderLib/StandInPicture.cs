// Stand-in for a picture of the reader's camera: a text file listing what the camera sees, one entry a line,
// fields separated by ';' ('#' starts a comment line):
//   Labware;<labware identification settings>;<LeftToRight|RightToLeft>   the rack type shown and its turn
//   <group>;<position>;<code>;<code type>                                  a code seen at a group's position
// Positions count from 1 as seen by the camera; an empty code is a label that cannot be read.
using System;
using System.Collections.Generic;
using System.IO;

namespace easycodeii_idreaderLib
{
    class StandInPicture
    {
        public const string Extension = ".txt";

        public string Text { get; private set; }
        public string Labware { get; private set; } = "";
        public string LabwareDirection { get; private set; } = "";
        public List<SeenCode> Codes { get; } = new List<SeenCode>();

        public class SeenCode
        {
            public string Group;
            public int Position;
            public string Code;
            public string CodeType;
        }

        /// <summary>
        /// Returns 0, or 21 when the file cannot be read or a line is not in the picture format.
        /// </summary>
        public static int Load(string filePath, out StandInPicture picture)
        {
            picture = null;
            string text;
            try
            {
                text = File.ReadAllText(filePath);
            }
            catch (Exception)
            {
                return 21;
            }
            var result = new StandInPicture { Text = text };
            foreach (var rawLine in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var fields = line.Split(';');
                int position;
                if (fields[0] == "Labware" && fields.Length >= 2)
                {
                    result.Labware = fields[1].Trim();
                    result.LabwareDirection = fields.Length > 2 ? fields[2].Trim() : "";
                }
                else if (fields.Length >= 3 && int.TryParse(fields[1], out position))
                {
                    result.Codes.Add(new SeenCode
                    {
                        Group = fields[0].Trim(),
                        Position = position,
                        Code = fields[2].Trim(),
                        CodeType = fields.Length > 3 ? fields[3].Trim() : "",
                    });
                }
                else
                {
                    return 21;
                }
            }
            picture = result;
            return 0;
        }

        /// <summary>
        /// Returns 0, or 21 when the file cannot be written.
        /// </summary>
        public int Save(string filePath)
        {
            try
            {
                File.WriteAllText(filePath, Text);
                return 0;
            }
            catch (Exception)
            {
                return 21;
            }
        }
    }
}
