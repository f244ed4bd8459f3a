/*
 * Moves experiment settings between the shared INISettings tables, the Config globals and the
 * settings UI. OnLoad hides the fitting tabs on the default settings form and sets both offset
 * text boxes to the off state. OnSet copies variables 0–5 and constants 0–9 into Config by fixed
 * index and makes sure the item list has the column layout for the current experiment type.
 * OnExpTypeChange rewrites the definitions of constants 6–9 and variable 5, so these entries are
 * editable only for experiment types 3 and up.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace ExpSuite
{
	internal static class EventsSettings
	{
		private static int mlExpType;
		
		/// <summary>
		/// Define structure and user-interface of external variables here.
		/// </summary>
		private static string[,] varTempConst = new string[8, 4];

		/// <summary>
		/// Works on the project-wide default frmSettings instance, so a later call sees the same
		/// hidden tabs and text-box state.
		/// </summary>
		public static void OnLoad()
		{
			frmSettings defaultInstance = ExpSuite.My.MyProject.Forms.frmSettings;
			defaultInstance.tabFittingLeft.Visible = false;
			defaultInstance.tabFittingRight.Visible = false;
			Proc.TextBoxState(defaultInstance.txtOffsetL, false);
			Proc.TextBoxState(defaultInstance.txtOffsetR, false);
		}
		
		public static void OnSet()
		{
			// The gvarExp slots are fixed by position: 0 elevation, 1 azimuth, 2 sound, 3 amp, 4
			// HRTF, 5 map. Each value goes through Proc.CopyArray before it is stored in Config.
			Config.gElevation = Proc.CopyArray(INISettings.gvarExp[0].varValue);
			Config.gAzimuth = Proc.CopyArray(INISettings.gvarExp[1].varValue);
			Config.gSound = Proc.CopyArray(INISettings.gvarExp[2].varValue);
			Config.gAmp = Proc.CopyArray(INISettings.gvarExp[3].varValue);
			Config.gHRTF = Proc.CopyArray(INISettings.gvarExp[4].varValue);
			Config.gMap = Proc.CopyArray(INISettings.gvarExp[5].varValue);
			// Conversion.Val reads only the leading numeric part of the string and gives 0 when
			// there is none. Math.Round rounds halves to even, so "512.5" becomes 512. The checked
			// cast throws OverflowException when the value is outside the int range.
			Config.glWinS = checked((int) System.Math.Round(Conversion.Val(INISettings.gconstExp[0].varValue)));
			Config.gsScaling = Conversion.Val(INISettings.gconstExp[1].varValue);
			// Conversions.ToBoolean accepts "True"/"False" or numeric strings and throws
			// InvalidCastException for any other text.
			Config.gblnHandMethod = Conversions.ToBoolean(INISettings.gconstExp[2].varValue);
			Config.gsLateralRange = Conversion.Val(INISettings.gconstExp[3].varValue);
			Config.gblnShowTarget = Conversions.ToBoolean(INISettings.gconstExp[4].varValue);
			Config.gsRovingLevel = Conversion.Val(INISettings.gconstExp[5].varValue);
			// Constants 6–9 are read here for every experiment type, even when OnExpTypeChange has
			// marked them vfDisabled for types below 3.
			Config.glLowerFreq = checked((int) System.Math.Round(Conversion.Val(INISettings.gconstExp[6].varValue)));
			Config.glUpperFreq = checked((int) System.Math.Round(Conversion.Val(INISettings.gconstExp[7].varValue)));
			Config.gsAlpha = Conversion.Val(INISettings.gconstExp[8].varValue);
			Config.glGaussRate = checked((int) System.Math.Round(Conversion.Val(INISettings.gconstExp[9].varValue)));

			// OnSet always resets this ID to 0.
			INISettings.glExpHUIID = 0;
			// Types 3 and up use ten columns with "Map Index" at column 3, between HRTF Set and
			// Amp. Lower types use nine columns with Amp at column 3. The caption of column 3
			// tells which layout is present, so Reset runs only when the layout has to switch.
			if(INISettings.glExpType >= 3)
			{
				if(ExpSuite.FWintern.ItemList.get_ColCaption(3) != "Map Index")
				{
					ExpSuite.FWintern.ItemList.Reset();
					ExpSuite.FWintern.ItemList.AddCol("Index", clsItemList.ItemListFlags.ifIndex, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Sound", clsItemList.ItemListFlags.ifNumeric | clsItemList.ItemListFlags.ifLinked, "*.wav", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("HRTF Set", clsItemList.ItemListFlags.ifString | clsItemList.ItemListFlags.ifLinked, "*.mat", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Map Index", clsItemList.ItemListFlags.ifString, "", 0, 0);
					// The last two arguments, -100 and 100, are this column's limits. The flags
					// make it a signed, editable numeric column shown in dB.
					ExpSuite.FWintern.ItemList.AddCol("Amp", clsItemList.ItemListFlags.ifNumeric | clsItemList.ItemListFlags.ifUnit | clsItemList.ItemListFlags.ifEditable | clsItemList.ItemListFlags.ifNegative, "dB", -100, 100);
					ExpSuite.FWintern.ItemList.AddCol("Target A", clsItemList.ItemListFlags.ifString, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Target E", clsItemList.ItemListFlags.ifString, "", 0, 0);
					// Only the two response columns combine ifSum with ifEditable. The target
					// columns are plain strings.
					ExpSuite.FWintern.ItemList.AddCol("Response A", clsItemList.ItemListFlags.ifSum | clsItemList.ItemListFlags.ifEditable, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Response E", clsItemList.ItemListFlags.ifSum | clsItemList.ItemListFlags.ifEditable, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Description", clsItemList.ItemListFlags.ifString, "", 0, 0);
					// Column widths are recomputed only after a rebuild. An existing layout with
					// the right caption keeps its widths.
					ExpSuite.FWintern.ItemList.SetOptimalColWidth();
				}
			}
			else
			{
				if(ExpSuite.FWintern.ItemList.get_ColCaption(3) != "Amp")
				{
					ExpSuite.FWintern.ItemList.Reset();
					ExpSuite.FWintern.ItemList.AddCol("Index", clsItemList.ItemListFlags.ifIndex, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Sound", clsItemList.ItemListFlags.ifNumeric | clsItemList.ItemListFlags.ifLinked, "*.wav", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("HRTF Set", clsItemList.ItemListFlags.ifString | clsItemList.ItemListFlags.ifLinked, "*.mat", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Amp", clsItemList.ItemListFlags.ifNumeric | clsItemList.ItemListFlags.ifUnit | clsItemList.ItemListFlags.ifEditable | clsItemList.ItemListFlags.ifNegative, "dB", -100, 100);
					ExpSuite.FWintern.ItemList.AddCol("Target A", clsItemList.ItemListFlags.ifString, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Target E", clsItemList.ItemListFlags.ifString, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Response A", clsItemList.ItemListFlags.ifSum | clsItemList.ItemListFlags.ifEditable, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Response E", clsItemList.ItemListFlags.ifSum | clsItemList.ItemListFlags.ifEditable, "", 0, 0);
					ExpSuite.FWintern.ItemList.AddCol("Description", clsItemList.ItemListFlags.ifString, "", 0, 0);
					ExpSuite.FWintern.ItemList.SetOptimalColWidth();
				}
			}
		}
		
		public static void OnChange(int lExpType)
		{
		}
		
		/// <summary>
		/// lOld and lNew are compared only for equality and against 3. The two branches below cover
		/// every value and never both run, so each call rewrites the same five entries.
		/// </summary>
		public static void OnExpTypeChange(int lOld, int lNew)
		{
			// If the type is unchanged, nothing is rewritten, and the entries keep their current
			// flags and defaults.
			if(lOld == lNew)
			{
				return;
			}
			int i;
			// Switching from type 1 to type 4 takes this branch. Constants 6–9 get plain vfNumeric
			// flags, which makes them editable, and the defaults alpha 0.33 and pulse rate 1000.
			if(lNew >= 3)
			{
				i = 6;
				INISettings.gconstExp[i].szName = "Lower Frequency Boundary";
				INISettings.gconstExp[i].szDescription = "Lower-frequency boundary for output band calculation. This is defines the range that the signal is mapped to.";
				INISettings.gconstExp[i].szUnit = "Hz";
				INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric;
				INISettings.gconstExp[i].varDefault = "300";
				
				i = 7;
				INISettings.gconstExp[i].szName = "Upper Frequency Boundary";
				INISettings.gconstExp[i].szDescription = "Upper-frequency boundary for output band calculation. This is defines the range that the signal is mapped to.";
				INISettings.gconstExp[i].szUnit = "Hz";
				INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric;
				INISettings.gconstExp[i].varDefault = "8500";
				
				i = 8;
				// Only alpha among these constants has no szUnit assignment, so it keeps whatever
				// unit the entry already had.
				INISettings.gconstExp[i].szName = "alpha";
				INISettings.gconstExp[i].szDescription = "Determines the shape factor of Gaussian pulses.";
				INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric;
				INISettings.gconstExp[i].varDefault = "0.33";
				
				i = 9;
				INISettings.gconstExp[i].szName = "Pulse rate";
				INISettings.gconstExp[i].szDescription = "Rate of Gaussian pulses for vocoding.";
				INISettings.gconstExp[i].szUnit = "pps";
				INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric;
				INISettings.gconstExp[i].varDefault = "1000";
				
				i = 5;
				INISettings.gvarExp[i].szName = "Mapping";
				INISettings.gvarExp[i].szDescription = "Define corners in vector with spaces. Or use custom maps: Ref, Log3, Log6, Log9, Log12, Log18, Log24, Log12ER. Non-integer values will be rounded.";
				INISettings.gvarExp[i].szUnit = "";
				// When enabled, the mapping variable is a string entry with default "Ref;Log12"
				// and dMin 0.
				INISettings.gvarExp[i].Flags = FWintern.VariableFlags.vfString;
				INISettings.gvarExp[i].dMin = 0;
				INISettings.gvarExp[i].szDefault = "Ref;Log12";
			}
			// Switching to a type below 3 keeps the same names and frequency defaults but adds
			// vfDisabled. It also lowers the alpha default to 0.28 and the pulse-rate default to
			// 100.
			if(lNew < 3)
			{
				i = 6;
				INISettings.gconstExp[i].szName = "Lower Frequency Boundary";
				INISettings.gconstExp[i].szDescription = "Lower-frequency boundary for output band calculation. This is defines the range that the signal is mapped to.";
				INISettings.gconstExp[i].szUnit = "Hz";
				INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfDisabled;
				INISettings.gconstExp[i].varDefault = "300";
				
				i = 7;
				INISettings.gconstExp[i].szName = "Upper Frequency Boundary";
				INISettings.gconstExp[i].szDescription = "Upper-frequency boundary for output band calculation. This is defines the range that the signal is mapped to.";
				INISettings.gconstExp[i].szUnit = "Hz";
				INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfDisabled;
				INISettings.gconstExp[i].varDefault = "8500";
				
				i = 8;
				INISettings.gconstExp[i].szName = "alpha";
				INISettings.gconstExp[i].szDescription = "Determines the shape factor of Gaussian pulses.";
				INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfDisabled;
				INISettings.gconstExp[i].varDefault = "0.28";
				
				i = 9;
				INISettings.gconstExp[i].szName = "Pulse rate";
				INISettings.gconstExp[i].szDescription = "Rate of Gaussian pulses for vocoding.";
				INISettings.gconstExp[i].szUnit = "pps";
				INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfDisabled;
				INISettings.gconstExp[i].varDefault = "100";
				
				i = 5;
				INISettings.gvarExp[i].szName = "Mapping";
				INISettings.gvarExp[i].szDescription = "Define corners in vector with spaces. Or use custom maps: Ref, Log3, Log6, Log9, Log12, Log18, Log24, Log12ER. Non-integer values will be rounded.";
				INISettings.gvarExp[i].szUnit = "";
				// Here Flags becomes vfDisabled alone. vfString is not kept, unlike the numeric
				// constants above, which keep vfNumeric alongside vfDisabled.
				INISettings.gvarExp[i].Flags = FWintern.VariableFlags.vfDisabled;
				INISettings.gvarExp[i].dMin = 0;
				INISettings.gvarExp[i].szDefault = "Ref;Log12";
			}
		}
	}
}
