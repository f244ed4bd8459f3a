// Stand-in for the MATLAB engine ("Matlab.Application"), which can't be had on this machine.
// It renders no audio: it checks that the files and variables a call uses exist, keeps the
// variables that calls define, and writes the files that the calls name, copies of the sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ExpSuite.Stubs
{
    [ProgId("Matlab.Application")]
    public class MatlabEngine
    {
        // The workspace: each variable with the sound file it stems from ("" when none).
        private readonly Dictionary<string, string> mVariables = new Dictionary<string, string>();

        // Runs "[outputs]=name(arguments);" or "name(arguments);" and returns what the engine
        // prints: "" on success, "??? " and the fault otherwise.
        public string Execute(string szCommand)
        {
            try
            {
                return Run(szCommand);
            }
            catch (Exception ex)
            {
                return "??? " + ex.Message;
            }
        }

        private string Run(string szCommand)
        {
            string s = szCommand.Trim().TrimEnd(';');
            int lEquals = TopLevel(s, '=');
            List<string> outputs = lEquals < 0 ? new List<string>() : Split(s.Substring(0, lEquals).Trim().TrimStart('[').TrimEnd(']'));
            string szCall = s.Substring(lEquals + 1).Trim();
            int lOpen = szCall.IndexOf('(');
            if (lOpen < 0 || !szCall.EndsWith(")"))
                return "??? Cannot read the command: " + szCommand;
            string szName = szCall.Substring(0, lOpen).Trim();
            List<string> args = Split(szCall.Substring(lOpen + 1, szCall.Length - lOpen - 2));
            string szSource = "";
            foreach (string szArg in args)
            {
                Match m = Regex.Match(szArg, @"^[A-Za-z]\w*");
                if (m.Success && !mVariables.ContainsKey(m.Value))
                    return "??? Undefined function or variable '" + m.Value + "'.";
            }
            switch (szName)
            {
                case "struct":
                    break;
                case "VSP":
                    if (!Exists(args, 0) || !Exists(args, 1))
                        return Missing(args);
                    File.Copy(Text(args[0]), Text(args[5]), true);
                    File.Copy(Text(args[0]), Text(args[6]), true);
                    break;
                case "Loca_getHRTFs":
                    if (!Exists(args, 0) || !Exists(args, 1))
                        return Missing(args);
                    szSource = Text(args[0]);
                    break;
                case "GETVocoder":
                    File.WriteAllText(Text(args[0]), string.Join(" ", outputs));
                    break;
                case "load":
                    if (!Exists(args, 0))
                        return Missing(args);
                    string szSaved = File.ReadAllText(Text(args[0]));
                    if (szSaved.Length == 0)
                        return "??? Unable to read file '" + Text(args[0]) + "': not a MAT-file.";
                    foreach (string szVariable in szSaved.Split(' '))
                        mVariables[szVariable] = "";
                    break;
                case "channelize":
                    File.Copy(mVariables[args[3]], Text(args[0]), true);
                    break;
                default:
                    return "??? Undefined function or variable '" + szName + "'.";
            }
            foreach (string szOutput in outputs)
                mVariables[Regex.Match(szOutput, @"^\w+").Value] = szSource;
            return "";
        }

        private static bool Exists(List<string> args, int i)
        {
            return File.Exists(Text(args[i]));
        }

        private static string Missing(List<string> args)
        {
            string szFile = Exists(args, 0) ? Text(args[1]) : Text(args[0]);
            return "??? File not found: " + szFile;
        }

        // A quoted argument as its text, with "\" in paths taken as "/".
        private static string Text(string szArg)
        {
            return szArg.Substring(1, szArg.Length - 2).Replace("''", "'").Replace('\\', '/');
        }

        // A quote opens a text after "(", ",", "[", "=" or at the start; elsewhere it transposes.
        private static bool OpensText(string s, int i)
        {
            string szBefore = s.Substring(0, i).TrimEnd();
            return szBefore.Length == 0 || "(,[=".IndexOf(szBefore[szBefore.Length - 1]) >= 0;
        }

        // The first position of c outside quotes and brackets, -1 when none.
        private static int TopLevel(string s, char c)
        {
            int lDepth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\'' && OpensText(s, i))
                {
                    int lEnd = s.IndexOf('\'', i + 1);
                    while (lEnd >= 0 && lEnd + 1 < s.Length && s[lEnd + 1] == '\'')
                        lEnd = s.IndexOf('\'', lEnd + 2);
                    if (lEnd < 0)
                        return -1;
                    i = lEnd;
                }
                else if (s[i] == '(' || s[i] == '[')
                    lDepth++;
                else if (s[i] == ')' || s[i] == ']')
                    lDepth--;
                else if (s[i] == c && lDepth == 0)
                    return i;
            }
            return -1;
        }

        private static List<string> Split(string s)
        {
            var parts = new List<string>();
            for (int i = TopLevel(s, ','); i >= 0; i = TopLevel(s, ','))
            {
                parts.Add(s.Substring(0, i).Trim());
                s = s.Substring(i + 1);
            }
            parts.Add(s.Trim());
            return parts;
        }
    }
}
