/*
 * Builds the left and right stimulus files for one item-list row by checking the row, deriving
 * file names and sending command strings through STIM.Matlab. CreateStimulus first calls GetData,
 * which checks the HRTF, angle, sound and map fields, roves the amplitude, and fills the corner
 * array and channel count that both methods share by reference. Experiment types 0 to 2, and the
 * "ref" map of types 3 and 4, render both ears with one VSP command. Other maps of types 3 and 4
 * fetch HRTFs, load or generate a vocoder parameter file named by FileNameGPT, then channelize the
 * left ear before the right. Each ear pair is skipped when both files already exist, and errors
 * come back as text, with an empty string meaning success.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Windows.Forms;

namespace ExpSuite
{
    /// <summary>
    /// Holds no state of its own. Every setting comes from INISettings, Config, FWintern and the
    /// item list, and every engine variable lives in the engine workspace between calls.
    /// </summary>
    internal static class Create
    {
        /// <summary>
        /// lRow is not used in the name. Azimuth and elevation are used in full, so angle lists
        /// that differ anywhere map to different file names.
        /// </summary>
        public static string FileName(ref int lRow, ref string szAzi, ref string szEle, string szHRTF, string szSound)
        {
            // When the HRTF field contains "?", the name is only the experiment ID and the sound,
            // kept as given. Angles and HRTF are left out, and backslashes and the extension stay
            // in, e.g. ID "X" with sound "a\b.wav" gives "X_a\b.wav".
            if ((Strings.InStr(1, szHRTF, "?", CompareMethod.Binary) > 0))
            {
                return INISettings.gszExpID + "_" + szSound;
            }
            else
            {
                // Backslashes become '#' so that sound and HRTF paths in subfolders turn into a
                // flat file name, and the extensions are removed.
                szSound = Strings.Replace(szSound, @"\", "#", 1, -1, CompareMethod.Binary);
                // The Binary compare makes this case-sensitive, so ".WAV" stays in the name, and
                // ".wav" is removed wherever it occurs, not only at the end.
                szSound = Strings.Replace(szSound, ".wav", "", 1, -1, CompareMethod.Binary);
                szHRTF = Strings.Replace(szHRTF, @"\", "#", 1, -1, CompareMethod.Binary);
                szHRTF = Strings.Replace(szHRTF, ".mat", "", 1, -1, CompareMethod.Binary);
                // Trace: ID "X", sound "sub\noise.wav", azimuth "30", elevation "0" and HRTF
                // "set.mat" give "X_sub#noisea30e0_set". Angle lists keep their spaces, so azimuth
                // "30 60" puts "a30 60" into the name.
                return INISettings.gszExpID + "_" + szSound + "a" + szAzi + "e" + szEle + "_" + szHRTF;
            }
        }


        /// <summary>
        /// As in FileName, azimuth and elevation are used here in full.
        /// </summary>
        public static string FileNameCH(ref int lRow, ref string szAzi, ref string szEle, string szHRTF, string szSound, ref int lNChannels, ref int[] lCorners,
            ref int lFLower, ref int lFUpper)
        {
            // Builds the same prefix as FileName, then adds the frequency range and either the
            // corner list or the channel count.
            string szFileName;
            // This branch gives the same short name as in FileName and skips the frequency part
            // entirely.
            if ((Strings.InStr(1, szHRTF, "?", CompareMethod.Binary) > 0))
            {
                szFileName = INISettings.gszExpID + "_" + szSound;
            }
            else
            {
                szSound = Strings.Replace(szSound, @"\", "#", 1, -1, CompareMethod.Binary);
                szSound = Strings.Replace(szSound, ".wav", "", 1, -1, CompareMethod.Binary);
                szHRTF = Strings.Replace(szHRTF, @"\", "#", 1, -1, CompareMethod.Binary);
                szHRTF = Strings.Replace(szHRTF, ".mat", "", 1, -1, CompareMethod.Binary);
                if (lNChannels < 10)
                {
                    // The range comes from the lFLower and lFUpper arguments, which CreateStimulus
                    // copies from Config, not from the first and last corners.
                    szFileName = INISettings.gszExpID + "_" + szSound + "a" + szAzi + "e" + szEle + "_" + szHRTF + "_FLow_" + Proc.TStr(lFLower) + "_FUp_" + Proc.TStr(lFUpper) + "_Cnrs";
                    // Corner frequencies are appended only for fewer than 10 channels; larger
                    // channel counts use the count instead, keeping names short. The loop runs to
                    // lNChannels inclusive, so N channels add N+1 corners, e.g. log3 gives
                    // "_Cnrs_300_1129_4251_16000".
                    for (int lChannel = 0; lChannel <= lNChannels; lChannel++)
                    {
                        // Reads lCorners[0] through lCorners[lNChannels], so the array must hold
                        // at least lNChannels + 1 entries.
                        szFileName += "_" + Proc.TStr(lCorners[lChannel]);
                    }
                }
                else
                {
                    // With 24 channels the name ends in "_FLow_", the lower limit, "_FUp_", the
                    // upper limit, then "_24channels", so two maps with the same count and range
                    // get the same name.
                    szFileName = INISettings.gszExpID + "_" + szSound + "a" + szAzi + "e" + szEle + "_" + szHRTF + "_FLow_" + Proc.TStr(lFLower) + "_FUp_" + Proc.TStr(lFUpper) + "_" + Proc.TStr(lNChannels) + "channels";
                }
            }
            return szFileName;
        }

        /// <summary>
        /// The name holds only channel count, Gauss rate, alpha and frequency range, not the
        /// corners, sound or HRTF. Maps with the same count, alpha and range therefore share one
        /// parameter file, while log12 and log12er stay apart through their alpha.
        /// </summary>
        public static string FileNameGPT(ref int lNumChan, ref int lGaussRate, ref double sAlpha, ref int lFLower, ref int lFUpper)
        {
            // Alpha is scaled by 100 for the name, e.g. 0.25 gives "_A25"; log12er sets alpha to
            // -1, which gives "_A-100". The frequency range is part of the name, so a new range
            // gets a parameter file of its own.
            return "N" + Proc.TStr(lNumChan) + "_GR" + Proc.TStr(lGaussRate) + "_A" + Proc.TStr(100.0 * sAlpha) +
                "_FLow" + Proc.TStr(lFLower) + "_FUp" + Proc.TStr(lFUpper) + ".mat";
        }

        /// <summary>
        /// Inside a single-quoted engine string literal, a quote is written twice, e.g. "it's.wav"
        /// becomes "it''s.wav".
        /// </summary>
        private static string MatlabString(string szText)
        {
            return Strings.Replace(szText, "'", "''", 1, -1, CompareMethod.Binary);
        }

        /// <summary>
        /// lRow is the 0-based row; status messages show lRow + 1. szOutputfn0 and szOutputfn1
        /// receive the left and right file names, sAmp receives the roved amplitude, and szErr
        /// receives the raw message. For an experiment type outside 0 to 4 nothing is rendered, the
        /// names stay as passed in and "" is returned.
        /// </summary>
        public static string CreateStimulus(int lRow, ref string szOutputfn0, ref string szOutputfn1, ref double sAmp, ref string szErr)
        {
            // Stays 0 when the map is "ref", because GetData then leaves it untouched.
            int lNChannels = default;
            int[] lCorners;
            string szAzi = "";
            string szEle = "";
            string szHRTF = "";
            string szSound = "";

            // 41 slots leave room for user maps with up to 40 channels; the built-in maps fill at
            // most indices 0..24.
            lCorners = new int[41];

            // GetData must run first: it supplies the angles, HRTF, sound and amplitude, and for
            // types above 2 the corners and channel count.
            szErr = Create.GetData(ref lRow, ref szAzi, ref szEle, ref szHRTF, ref szSound, ref sAmp, ref lNChannels, ref lCorners);
            if (Strings.Len(szErr) > 0)
            {
                // An invalid row stops here, before any name is built or the engine is called.
                return "Experiment Error: " + szErr;
            }
            // GetData skips the azimuth and elevation checks when the HRTF field holds "?", so
            // such rows are refused before any file names or engine calls are built from empty
            // angles.
            if (Strings.InStr(szHRTF, "?", CompareMethod.Binary) != 0)
            {
                szErr = "channel extraction not supported";
                return "Experiment Error: " + szErr;
            }
            // Assigned only in the vocoder path, where the work folder is checked for an existing
            // parameter file.
            string szWorkDir;
            // Types 0 to 2 always render plain spatial stimuli. Types 3 and 4 choose by the row's
            // Map Index.
            switch (INISettings.glExpType)
            {
                case 0:
                case 1:
                case 2:
                    // FileName is called twice with the same inputs. Because szHRTF and szSound
                    // are passed by value, the stripping inside FileName does not change these
                    // locals, so both calls give the same base.
                    szOutputfn0 = Create.FileName(ref lRow, ref szAzi, ref szEle, szHRTF, szSound) + "_L";
                    // The ear suffix is added before the extension, so names end in "_L" or "_R"
                    // followed by the extension.
                    szOutputfn0 = STIM.AppendExtension(szOutputfn0);
                    szOutputfn1 = Create.FileName(ref lRow, ref szAzi, ref szEle, szHRTF, szSound) + "_R";
                    szOutputfn1 = STIM.AppendExtension(szOutputfn1);
                    // Both checks are always evaluated because '&' does not short-circuit. A
                    // stimulus is skipped only when both ear files already exist; if either is
                    // missing, both are rendered again.
                    if (STIM.CheckStimulationFile(ref szOutputfn0) & STIM.CheckStimulationFile(ref szOutputfn1))
                    {
                        // Nothing is rendered for this row, yet szOutputfn0 and szOutputfn1 still
                        // carry the names, so the caller gets the existing files.
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulus item " + Proc.TStr(lRow + 1) + " already exists.");
                    }
                    else
                    {
                        // MatlabString doubles single quotes so that path strings stay inside
                        // their quoted engine literals. Azimuth and elevation go in unquoted
                        // inside brackets, which is why GetData requires every space-separated
                        // part to be numeric.
                        szErr = STIM.Matlab("out=VSP('" + FWintern.DataDirectory.Path(0) + @"\" + MatlabString(szSound) + "','" + FWintern.DataDirectory.Path(1) + @"\" + MatlabString(szHRTF) + "'," +
                            "[" + szAzi + "],[" + szEle + "]," + Proc.TStr(Config.glWinS) + ",'" + STIM.WorkDir + @"\" + MatlabString(szOutputfn0) + "'" +
                            ",'" + STIM.WorkDir + @"\" + MatlabString(szOutputfn1) + "','',"
                            + Proc.TStr(lRow) + ",stimPar," + Proc.TStr(Config.gsScaling) + ");");

                        // Here any non-empty engine output counts as failure, not only text
                        // containing "???".
                        if (Strings.Len(szErr) > 0)
                        {
                            // The engine text is prefixed so the caller can tell engine failures
                            // from row-check failures, which carry no prefix.
                            szErr = "Matlab cannot proceed:\r\n" + szErr;
                            return "Experiment Error: " + szErr;
                        }
                        // Lets the form repaint and handle events between engine calls during a
                        // long batch.
                        Application.DoEvents();
                        // Reached only after the engine reported nothing, so "created" is never
                        // shown after an engine failure.
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulus item " + Proc.TStr(lRow + 1) + " created.");
                    }
                    break;

                case 3:
                case 4:
                    // Copied into locals because FileNameCH and FileNameGPT take these by
                    // reference.
                    int lLowerFreq = Config.glLowerFreq;
                    int lUpperFreq = Config.glUpperFreq;
                    double sAlpha;
                    // Only the log12er map uses an alpha of -1; every other map takes the
                    // configured alpha.
                    if (Operators.CompareString(
                            Strings.LCase(Strings.Trim(FWintern.ItemList.Item(lRow, "Map Index"))), "log12er", false) == 0)
                    {
                        // The same trimmed, lowercased comparison is used in GetData, so " LOG12ER
                        // " also counts as log12er here.
                        sAlpha = -1.0;
                    }
                    else
                    {
                        // This value appears in both the parameter file name and the GETVocoder
                        // call, so a new configured alpha means a new parameter file.
                        sAlpha = Config.gsAlpha;
                    }
                    // The Gauss rate also appears in the parameter file name, so each rate has its
                    // own file.
                    int lGaussRate = Config.glGaussRate;
                    // Matched after trimming and lowercasing, so " REF " selects this branch.
                    // GetData then left lCorners and lNChannels unset.
                    if (Operators.CompareString(
                            Strings.LCase(Strings.Trim(FWintern.ItemList.Item(lRow, "Map Index"))), "ref", false) == 0)
                    {
                        // These names match the ones types 0 to 2 use, so a "ref" row and a type 0
                        // to 2 row with the same sound, HRTF and angles share files.
                        szOutputfn0 = Create.FileName(ref lRow, ref szAzi, ref szEle, szHRTF, szSound) + "_L";
                        szOutputfn0 = STIM.AppendExtension(szOutputfn0);
                        szOutputfn1 = Create.FileName(ref lRow, ref szAzi, ref szEle, szHRTF, szSound) + "_R";
                        szOutputfn1 = STIM.AppendExtension(szOutputfn1);
                        if (STIM.CheckStimulationFile(ref szOutputfn0) & STIM.CheckStimulationFile(ref szOutputfn1))
                        {
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulus item " + Proc.TStr(lRow + 1) + " already exists.");
                        }
                        else
                        {
                            // The same VSP command as types 0 to 2, built from the same inputs.
                            szErr = STIM.Matlab(
                                "out=VSP('" + FWintern.DataDirectory.Path(0) + @"\" + MatlabString(szSound) + "','" + FWintern.DataDirectory.Path(1) + @"\" + MatlabString(szHRTF) + "'," +
                               "[" + szAzi + "],[" + szEle + "]," + Proc.TStr(Config.glWinS) + ",'" + STIM.WorkDir + @"\" + MatlabString(szOutputfn0) + "'" +
                               ",'" + STIM.WorkDir + @"\" + MatlabString(szOutputfn1) + "','',"
                               + Proc.TStr(lRow) + ",stimPar," + Proc.TStr(Config.gsScaling) + ");");
                            if (Strings.Len(szErr) > 0)
                            {
                                szErr = "Matlab cannot proceed:\r\n" + szErr;
                                return "Experiment Error: " + szErr;
                            }
                            Application.DoEvents();
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulus item " + Proc.TStr(lRow + 1) + " created.");
                            // Unlike the other branches, this returns right after creating the
                            // file instead of falling through to the shared return at the end.
                            return "";
                        }
                    }
                    else
                    {
                        // Both names are built from the same inputs, so they differ only in the
                        // "_L" and "_R" suffix; the skip check below depends on that pairing.
                        szOutputfn0 = Create.FileNameCH(ref lRow, ref szAzi, ref szEle, szHRTF, szSound, ref lNChannels, ref lCorners, ref lLowerFreq, ref lUpperFreq) + "_L";
                        szOutputfn1 = Create.FileNameCH(ref lRow, ref szAzi, ref szEle, szHRTF, szSound, ref lNChannels, ref lCorners, ref lLowerFreq, ref lUpperFreq) + "_R";

                        // The extension is added only after the ear suffix, as in the plain
                        // branch.
                        szOutputfn0 = STIM.AppendExtension(szOutputfn0);
                        szOutputfn1 = STIM.AppendExtension(szOutputfn1);
                        // The skip check looks only at the two final stimulus files, not at the
                        // parameter file.
                        if (STIM.CheckStimulationFile(ref szOutputfn0) & STIM.CheckStimulationFile(ref szOutputfn1))
                        {
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulus item " + Proc.TStr(lRow + 1) + " already exists.");
                        }
                        else
                        {
                            // Loca_getHRTFs defines h, in, noise and h0 in the engine workspace.
                            // GETVocoder reads in, and channelize reads in, h and h0, so this call
                            // must come first.
                            szErr = STIM.Matlab("[h,in,noise,h0]=Loca_getHRTFs('" + FWintern.DataDirectory.Path(0) + @"\" + MatlabString(szSound) + "','" + FWintern.DataDirectory.Path(1) + @"\" + MatlabString(szHRTF) + "'," +
                                "[" + szAzi + "],[" + szEle + "]," + Proc.TStr(lNChannels) +
                                ",stimPar);");
                            // As with VSP, any non-empty output from this call stops the run.
                            if (Strings.Len(szErr) > 0)
                            {
                                szErr = "Loca_getHRTFs:\r\n" + szErr;
                                return "Experiment Error: " + szErr;
                            }

                            // For log3 the loop builds "[ 300 1129 4251 16000]", with a space
                            // before each value.
                            string szCornerVector = "[";
                            // Zero entries are skipped, so the trailing zeros left in lCorners by
                            // a shorter map never reach the engine. A zero corner in a user map is
                            // dropped the same way.
                            for (int lChannel = 0; lChannel <= lNChannels; lChannel++)
                            {
                                if (lCorners[lChannel] > 0)
                                {
                                    szCornerVector = szCornerVector + " " + Proc.TStr(lCorners[lChannel]);
                                }
                            }

                            // In the channelize commands a "'" follows this vector, which
                            // transposes it into a column.
                            szCornerVector += "]";

                            // Only the existence check below and the load command use this copy;
                            // the other commands read STIM.WorkDir directly.
                            szWorkDir = STIM.WorkDir;
                            // Both the existence check and GETVocoder use this name, so GETVocoder
                            // receives the path that a later row will find.
                            string szGPTFileName = Create.FileNameGPT(ref lNChannels, ref lGaussRate, ref sAlpha, ref lLowerFreq, ref lUpperFreq);

                            // A parameter file that already exists in the work folder is loaded
                            // from there instead of regenerated.
                            if (Strings.Len(FileSystem.Dir(szWorkDir + @"\" + szGPTFileName, Microsoft.VisualBasic.FileAttribute.Normal)) > 0)
                            {
                                // Either branch must leave syncrnfreq and GETtrain in the
                                // workspace, because both channelize commands pass them on.
                                szErr = STIM.Matlab("load('" + szWorkDir + @"\" + szGPTFileName + "');");
                            }
                            else
                            {
                                // Passes in, set by Loca_getHRTFs, with the channel count, range,
                                // alpha and Gauss rate that also form the file name.
                                szErr = STIM.Matlab("[syncrnfreq,GETtrain]=GETVocoder('" + STIM.WorkDir + @"\" + szGPTFileName + "',in," + Proc.TStr(lNChannels) + "," + Proc.TStr(lLowerFreq) +
                                   "," + Proc.TStr(lUpperFreq) + "," + Proc.TStr(sAlpha) + "," + Proc.TStr(lGaussRate) + ",stimPar);");
                            }

                            // This one check covers whichever of load or GETVocoder ran, so the
                            // message names both.
                            if (Strings.InStr(1, szErr, "???", CompareMethod.Binary) > 0)
                            {
                                szErr = "GETVocoder/load cannot proceed:\r\n" + szErr;
                                return "Experiment Error: " + szErr;
                            }

                            // The left ear is rendered first and creates outch; the right ear then
                            // writes row 2 of the same outch, so this order must be kept.
                            szErr = STIM.Matlab("outch=channelize('" + STIM.WorkDir + @"\" + MatlabString(szOutputfn0) + "',h(:,1),h0(:,1),in," + Proc.TStr(lNChannels) + "," + szCornerVector + "'," +
                                 "syncrnfreq,GETtrain,stimPar," + Proc.TStr(Config.gsScaling) + "," +
                                 Proc.TStr(Math.Round(INISettings.gsFadeIn * INISettings.glSamplingRate / 1000.0)) + "," + Proc.TStr(Math.Round(INISettings.gsFadeOut * INISettings.glSamplingRate / 1000.0)) + ");");

                            // Only output containing "???" counts as a failure of the vocoder calls,
                            // unlike the Len check after the engine calls above, so other output
                            // from GETVocoder and channelize does not stop the run.
                            if (Strings.InStr(1, szErr, "???", CompareMethod.Binary) > 0)
                            {
                                szErr = "Channelize/left cannot proceed:\r\n" + szErr;
                                return "Experiment Error: " + szErr;
                            }

                            // The right ear uses column 2 of h and h0 and the right-ear file. Fade
                            // lengths are converted by multiplying by the sampling rate and
                            // dividing by 1000, e.g. 10 at 48000 gives 480. Math.Round rounds
                            // halves to even, so 2.5 gives 2.
                            szErr = STIM.Matlab("outch(2,:)=channelize('" + STIM.WorkDir + @"\" + MatlabString(szOutputfn1) + "',h(:,2),h0(:,2),in," + Proc.TStr(lNChannels) + "," + szCornerVector + "'," +
                                 "syncrnfreq,GETtrain,stimPar," + Proc.TStr(Config.gsScaling) + "," +
                                 Proc.TStr(Math.Round(INISettings.gsFadeIn * INISettings.glSamplingRate / 1000.0)) + "," + Proc.TStr(Math.Round(INISettings.gsFadeOut * INISettings.glSamplingRate / 1000.0)) + ");");

                            // Output is checked only for "???", as with the left ear.
                            if (Strings.InStr(1, szErr, "???", CompareMethod.Binary) > 0)
                            {
                                szErr = "Channelize/right cannot proceed:\r\n" + szErr;
                                return "Experiment Error: " + szErr;
                            }
                            // Reached only when none of the four engine steps reported "???".
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulus item " + Proc.TStr(lRow + 1) + " created.");
                        }
                    }

                    // Falls through to the shared empty return below.
                    break;
            }
            // Returned for success, for skipped existing files and for unknown experiment types
            // alike.
            return "";
        }

        /// <summary>
        /// Returns "" when the row is usable, otherwise a message for the user. It writes the roved
        /// amplitude into the row's DESCRIPTION on every call, before any check. When the HRTF
        /// field contains "?", szAzimuth and szEle are left as passed in. For types above 2 it
        /// fills lCorners and lNChannels from a named map or a user map in Config.gMap.
        /// </summary>
        public static string GetData(ref int lRow, ref string szAzimuth, ref string szEle, ref string szHRTF, ref string szSound, ref double sAmp, ref int lNChannels, ref int[] lCorners)
        {
            string szMapIndex;
            string[] v;
            string szMsg = "";
            clsItemList itm;
            // Each field read and the DESCRIPTION write below go through this item list, at row
            // lRow.
            itm = FWintern.ItemList;
            // The amplitude is roved by a uniform random offset within ±gsRovingLevel/2, e.g. AMP
            // 60 with a roving of 10 gives a value between 55 and 65. The value used is written
            // back into DESCRIPTION, rounded to 3 decimals.
            sAmp = Conversion.Val(itm.Item(lRow, "AMP")) + (VBMath.Rnd() - 0.5) * Config.gsRovingLevel;
            // Because the write comes before validation, a row that later fails still has its
            // DESCRIPTION changed.
            itm.Item(lRow, "DESCRIPTION", Proc.TStr(Math.Round(sAmp, 3)));
            // Trimmed so that a field of only spaces counts as empty.
            szHRTF = Strings.Trim(itm.Item(lRow, "HRTF SET"));
            if (Strings.Len(szHRTF) == 0)
            {
                // No early return here; the message reaches the caller through the last return of
                // the method.
                szMsg = "File name of the HRTF set required. Please insert a valid file name.";
            }
            else
            {
                // Angles are read and checked only when the HRTF field has no "?".
                if ((Strings.InStr(szHRTF, "?", CompareMethod.Binary) == 0))
                {
                    // Several azimuths go in one field, separated by single spaces, e.g. "0 90"
                    // gives two values.
                    szAzimuth = itm.Item(lRow, "TARGET A");
                    if ((Strings.Len(szAzimuth) == 0))
                    {
                        szMsg = "No Azimuth defined.";
                        return szMsg;
                    }
                    v = Strings.Split(szAzimuth, " ");
                    // Splitting on single spaces turns a double space into an empty part, which
                    // fails the numeric check.
                    for (int j = 0; j <= Proc.GetUbound(v); j++)
                    {
                        if ((Information.IsNumeric(v[j]) == false))
                        {
                            // The method returns at the first bad value, so the message lists only
                            // one. It reports the item list's ItemIndex and the 1-based position
                            // of the value, e.g. "30 x" fails on value 2.
                            szMsg += "Azimuth Index " + Proc.TStr(FWintern.ItemList.ItemIndex) + ", value " + Proc.TStr(j + 1) +
                                        " must be a valid numeric.\r\n";
                            return szMsg;
                        }
                    }
                    // Elevation is checked the same way as azimuth, and only once azimuth has
                    // passed.
                    szEle = itm.Item(lRow, "TARGET E");
                    if ((Strings.Len(szEle) == 0))
                    {
                        szMsg = "No Elevation defined.";
                        return szMsg;
                    }
                    v = Strings.Split(szEle, " ");
                    for (int j = 0; j <= Proc.GetUbound(v); j++)
                    {
                        if ((Information.IsNumeric(v[j]) == false))
                        {
                            szMsg += "Elevation Index " + Proc.TStr(FWintern.ItemList.ItemIndex) + ", value " + Proc.TStr(j + 1) +
                                        " must be a valid numeric.\r\n";
                            return szMsg;
                        }
                    }
                }
                // Read only when the HRTF field is non-empty; an empty HRTF field ends with its
                // own message and leaves szSound unset.
                szSound = itm.Item(lRow, "SOUND");
                if ((Strings.Len(szSound) == 0))
                {
                    // As with an empty HRTF, this message is returned by the last return.
                    szMsg = "Sound file is required.";
                }
                else
                {
                    // Map handling runs for every type above 2. Types 0 to 2 leave lCorners and
                    // lNChannels as passed in.
                    if (INISettings.glExpType > 2)
                    {
                        string szMap;
                        // Lowercased and trimmed so that names such as "Log6" and " log6 " match.
                        szMapIndex = Strings.LCase(Strings.Trim(itm.Item(lRow, "Map Index")));
                        // "ref" leaves lCorners and lNChannels unchanged; CreateStimulus renders
                        // without channels in that case.
                        if ((Operators.CompareString(szMapIndex, "ref", false) == 0))
                        {
                        }
                        else if ((Operators.CompareString(szMapIndex, "log3", false) == 0))
                        {
                            // Each named map fills indices 0..24 and zeroes the slots it does not
                            // use, so nothing stays from an earlier map. lNChannels is the band
                            // count, one less than the number of corners.
                            lCorners[0] = 300;
                            lCorners[1] = 1129;
                            lCorners[2] = 4251;
                            lCorners[3] = 16000;
                            lCorners[4] = 0;
                            lCorners[5] = 0;
                            lCorners[6] = 0;
                            lCorners[7] = 0;
                            lCorners[8] = 0;
                            lCorners[9] = 0;
                            lCorners[10] = 0;
                            lCorners[11] = 0;
                            lCorners[12] = 0;
                            lCorners[13] = 0;
                            lCorners[14] = 0;
                            lCorners[15] = 0;
                            lCorners[16] = 0;
                            lCorners[17] = 0;
                            lCorners[18] = 0;
                            lCorners[19] = 0;
                            lCorners[20] = 0;
                            lCorners[21] = 0;
                            lCorners[22] = 0;
                            lCorners[23] = 0;
                            lCorners[24] = 0;
                            // Three bands need four corners, indices 0 to 3.
                            lNChannels = 3;
                        }
                        else if ((Operators.CompareString(szMapIndex, "log6", false) == 0))
                        {
                            lCorners[0] = 300;
                            lCorners[1] = 582;
                            lCorners[2] = 1129;
                            lCorners[3] = 2191;
                            lCorners[4] = 4251;
                            lCorners[5] = 8247;
                            lCorners[6] = 16000;
                            lCorners[7] = 0;
                            lCorners[8] = 0;
                            lCorners[9] = 0;
                            lCorners[10] = 0;
                            lCorners[11] = 0;
                            lCorners[12] = 0;
                            lCorners[13] = 0;
                            lCorners[14] = 0;
                            lCorners[15] = 0;
                            lCorners[16] = 0;
                            lCorners[17] = 0;
                            lCorners[18] = 0;
                            lCorners[19] = 0;
                            lCorners[20] = 0;
                            lCorners[21] = 0;
                            lCorners[22] = 0;
                            lCorners[23] = 0;
                            lCorners[24] = 0;
                            // Six bands, seven corners, with 300 and 16000 at the ends as in every
                            // named map.
                            lNChannels = 6;
                        }
                        else if ((Operators.CompareString(szMapIndex, "log9", false) == 0))
                        {
                            lCorners[0] = 300;
                            lCorners[1] = 467;
                            lCorners[2] = 726;
                            lCorners[3] = 1129;
                            lCorners[4] = 1757;
                            lCorners[5] = 2733;
                            lCorners[6] = 4251;
                            lCorners[7] = 6612;
                            lCorners[8] = 10286;
                            lCorners[9] = 16000;
                            lCorners[10] = 0;
                            lCorners[11] = 0;
                            lCorners[12] = 0;
                            lCorners[13] = 0;
                            lCorners[14] = 0;
                            lCorners[15] = 0;
                            lCorners[16] = 0;
                            lCorners[17] = 0;
                            lCorners[18] = 0;
                            lCorners[19] = 0;
                            lCorners[20] = 0;
                            lCorners[21] = 0;
                            lCorners[22] = 0;
                            lCorners[23] = 0;
                            lCorners[24] = 0;
                            // Nine bands over ten corners.
                            lNChannels = 9;
                        }
                        else if ((Operators.CompareString(szMapIndex, "log12", false) == 0))
                        {
                            lCorners[0] = 300;
                            lCorners[1] = 418;
                            lCorners[2] = 582;
                            lCorners[3] = 811;
                            lCorners[4] = 1129;
                            lCorners[5] = 1573;
                            lCorners[6] = 2191;
                            lCorners[7] = 3052;
                            lCorners[8] = 4251;
                            lCorners[9] = 5921;
                            lCorners[10] = 8247;
                            lCorners[11] = 11487;
                            lCorners[12] = 16000;
                            lCorners[13] = 0;
                            lCorners[14] = 0;
                            lCorners[15] = 0;
                            lCorners[16] = 0;
                            lCorners[17] = 0;
                            lCorners[18] = 0;
                            lCorners[19] = 0;
                            lCorners[20] = 0;
                            lCorners[21] = 0;
                            lCorners[22] = 0;
                            lCorners[23] = 0;
                            lCorners[24] = 0;
                            // Twelve bands over thirteen corners.
                            lNChannels = 12;
                        }
                        else if ((Operators.CompareString(szMapIndex, "log18", false) == 0))
                        {
                            lCorners[0] = 300;
                            lCorners[1] = 374;
                            lCorners[2] = 467;
                            lCorners[3] = 582;
                            lCorners[4] = 726;
                            lCorners[5] = 905;
                            lCorners[6] = 1129;
                            lCorners[7] = 1408;
                            lCorners[8] = 1757;
                            lCorners[9] = 2191;
                            lCorners[10] = 2733;
                            lCorners[11] = 3408;
                            lCorners[12] = 4251;
                            lCorners[13] = 5302;
                            lCorners[14] = 6612;
                            lCorners[15] = 8247;
                            lCorners[16] = 10286;
                            lCorners[17] = 12828;
                            lCorners[18] = 16000;
                            lCorners[19] = 0;
                            lCorners[20] = 0;
                            lCorners[21] = 0;
                            lCorners[22] = 0;
                            lCorners[23] = 0;
                            lCorners[24] = 0;
                            // Eighteen bands over nineteen corners.
                            lNChannels = 18;
                        }
                        else if ((Operators.CompareString(szMapIndex, "log24", false) == 0))
                        {
                            lCorners[0] = 300;
                            lCorners[1] = 354;
                            lCorners[2] = 418;
                            lCorners[3] = 493;
                            lCorners[4] = 582;
                            lCorners[5] = 687;
                            lCorners[6] = 811;
                            lCorners[7] = 957;
                            lCorners[8] = 1129;
                            lCorners[9] = 1333;
                            lCorners[10] = 1573;
                            lCorners[11] = 1856;
                            lCorners[12] = 2191;
                            lCorners[13] = 2586;
                            lCorners[14] = 3052;
                            lCorners[15] = 3602;
                            lCorners[16] = 4251;
                            lCorners[17] = 5017;
                            lCorners[18] = 5921;
                            lCorners[19] = 6988;
                            lCorners[20] = 8247;
                            lCorners[21] = 9733;
                            lCorners[22] = 11487;
                            lCorners[23] = 13557;
                            lCorners[24] = 16000;
                            // This map uses all 25 slots, indices 0 to 24, so no zeroing is
                            // needed.
                            lNChannels = 24;
                        }
                        else if ((Operators.CompareString(szMapIndex, "log12er", false) == 0))
                        {
                            lCorners[0] = 300;
                            lCorners[1] = 396;
                            lCorners[2] = 524;
                            lCorners[3] = 692;
                            lCorners[4] = 915;
                            lCorners[5] = 1209;
                            lCorners[6] = 1597;
                            lCorners[7] = 2110;
                            lCorners[8] = 2788;
                            lCorners[9] = 4200;
                            lCorners[10] = 6400;
                            lCorners[11] = 10000;
                            lCorners[12] = 16000;
                            lCorners[13] = 0;
                            lCorners[14] = 0;
                            lCorners[15] = 0;
                            lCorners[16] = 0;
                            lCorners[17] = 0;
                            lCorners[18] = 0;
                            lCorners[19] = 0;
                            lCorners[20] = 0;
                            lCorners[21] = 0;
                            lCorners[22] = 0;
                            lCorners[23] = 0;
                            lCorners[24] = 0;
                            // Same channel count as log12 but with different corners, and
                            // CreateStimulus pairs it with an alpha of -1.
                            lNChannels = 12;
                        }
                        else
                        {

                            // Re-read without lowercasing or trimming, since only the numeric
                            // value matters from here on.
                            szMapIndex = itm.Item(lRow, "Map Index");
                            int lMapIndex;
                            if (Information.IsNumeric(szMapIndex))
                            {
                                // Val returns a double, and subtracting 1 makes it 0-based before
                                // rounding. Math.Round rounds halves to even, so "2.6" gives
                                // gMap[2] and "1.5" gives gMap[0].
                                lMapIndex = (int)Math.Round(Conversion.Val(szMapIndex) - 1.0);
                                // The map index is 1-based in the item list and 0-based in gMap,
                                // e.g. "1" selects gMap[0].
                                if (lMapIndex > Config.gMap.Length - 1 | lMapIndex < 0)
                                {
                                    // Both a value above the number of maps and a value of 0 or
                                    // less end here.
                                    szMsg = "Map index out of bounds.";
                                    return szMsg;
                                }
                            }
                            else
                            {
                                szMsg = "Map index must be numeric.";
                                return szMsg;
                            }
                            // Trimmed first, so leading and trailing spaces add no empty part to
                            // the split.
                            szMap = Strings.Trim(Config.gMap[lMapIndex]);
                            // Repeated double spaces are collapsed until none remain, so the split
                            // below gives exactly one part per corner.
                            while (Operators.CompareString(szMap, Strings.Replace(szMap, "  ", " ", 1, -1, CompareMethod.Binary), false) != 0)
                            {
                                szMap = Strings.Replace(szMap, "  ", " ", 1, -1, CompareMethod.Binary);
                            }
                            string[] szCorners = Strings.Split(szMap, " ");
                            // GetUbound returns the last index, so N+1 corners give N channels; a
                            // map with a single value gives zero channels.
                            lNChannels = Proc.GetUbound(szCorners);
                            // lCorners is allocated fresh for each CreateStimulus call, so slots
                            // past lNChannels are still zero and need no clearing.
                            for (int j = 0; j <= lNChannels; j++)
                            {
                                if ((Information.IsNumeric(szCorners[j]) == true))
                                {
                                    // Fractional corners are rounded, e.g. "1129.6" gives 1130.
                                    lCorners[j] = (int)Math.Round(Conversion.Val(szCorners[j]));
                                }
                                else
                                {
                                    szMsg = "Please enter corner frequencies as numeric value.";
                                    return szMsg;
                                }
                            }
                            // Equal neighbouring corners are refused as well as a decrease.
                            for (int j = 0; j <= lNChannels - 1; j++)
                            {
                                // E.g. "300 1000 1000" fails at j = 1 because the second and third
                                // corners are equal.
                                if ((lCorners[j + 1] <= lCorners[j]))
                                {
                                    szMsg = "Please enter corner frequencies in increasing order.";
                                    return szMsg;
                                }
                            }
                        }
                    }
                    // This return skips the final return of szMsg, so any success path returns "".
                    return "";
                }
            }
            // Reached only when the HRTF field or the sound field was empty, and returns the
            // message set for that case.
            return szMsg;
        }
    }
}
