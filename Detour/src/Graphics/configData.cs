/*
 * Holds display and accessibility settings, stores them as a text file of key, tab and quoted
 * value, and builds the list of distinct resolutions the default adapter supports for a resolution
 * menu. On PC the constructor fills the resolution lists. ReadFile loads the file, then checks
 * that the saved size exists among those modes and prompts to overwrite or exit if it does not.
 * SetInitialAAType applies the multisample setting to the device. WriteUpdatesToFile and
 * WriteDefaultFile emit the same six keys that ReadFile expects, and UpdateDeviceCaps rebuilds the
 * lists with the current size as the default entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Windows.Forms;
using System.Drawing;

namespace Detour.Graphics
{
    public class ConfigData
    {
        /// <summary>
        /// Directory of the config file; the constructor gives fileName a leading slash so that
        /// filePath + fileName forms the full path.
        /// </summary>
        private String filePath;
        private String fileName;

        /// <summary>
        /// Kept when the file has no size entry, and restored when the user declines to fix an
        /// unsupported size.
        /// </summary>
        public int ScreenWidth = 800;
        public int ScreenHeight = 600;
        
        public bool IsFullScreen;
        
        /// <summary>
        /// These lists are for the Full Screen Resolution Menu
        /// </summary>
        public List<Vector2> screenResList;
        /// <summary>
        /// These lists run parallel to screenResList: label i reads like "1024 X 768" and choice
        /// value i is just i, so a menu choice maps back to a list index.
        /// </summary>
        public List<String> screenResLabels;
        public List<float> screenResChoiceValue;

        /// <summary>
        /// Default resolution index in the screenResList
        /// </summary>
        public int defaultResIndex = -1;

        /// <summary>
        /// The users prefered Anti-Aliasing hardware support level.
        /// </summary>
        public MultiSampleType AntiAliasType;

        /// <summary>
        /// Accessibility settings.
        /// </summary>
        public bool ShowToolTips = true;
        public bool ShowHints = true;
        public bool ShowPortraits = true;

        /// <summary>
        /// Datamember constructor - Fills the resolution lists of the ConfigData object.
        /// </summary>
        public ConfigData(String configPath, String configFileName)
        {
            filePath = configPath;
            fileName = "/" + configFileName;

            screenResList = new List<Vector2>();

            if (Detour.IsPC)
            {
                // Set when a mode's width and height are already listed, so modes that differ only
                // in other properties produce a single entry.
                bool shouldSkipResolution = false;

                DisplayModeCollection modes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;

                foreach (DisplayMode mode in modes)
                {
                    foreach (Vector2 vec in screenResList)
                    {
                        if (vec.X == mode.Width && vec.Y == mode.Height)
                        {
                            shouldSkipResolution = true;
                            break;
                        }
                        else
                        {
                            shouldSkipResolution = false;
                        }
                    }

                    if (!shouldSkipResolution)
                    {
                        // The entry matching the primary monitor size becomes the default; the
                        // index is recorded before the Add, so Count equals the new entry's index.
                        if (mode.Width == System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width)
                        {
                            if (mode.Height == System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height)
                            {
                                defaultResIndex = screenResList.Count;
                            }
                        }                        

                        screenResList.Add(new Vector2(mode.Width, mode.Height));
                    }
                }

                // No mode matched the monitor size, so the first entry serves as the default.
                if (defaultResIndex == -1)
                {
                    defaultResIndex = 0;
                }
                
                screenResLabels = new List<String>();
                screenResChoiceValue = new List<float>();

                for (int i = 0; i < screenResList.Count; ++i)
                {
                    screenResChoiceValue.Add(i);
                    screenResLabels.Add(screenResList[i].X.ToString() + " X " + screenResList[i].Y.ToString());
                }
            }
        }

        public void ReadFile()
        {
            // Each line splits into a key (text up to the first space or tab) and a value (text
            // inside the quotes), and unknown keys are ignored. A missing file makes the
            // StreamReader constructor throw.
            TextReader tr = new StreamReader(filePath + fileName);

            String strLine = null;

            while ((strLine = tr.ReadLine()) != null)
            {
                if (ParseType(strLine) == "SCREEN_RESOULUTION")
                {
                    String strVals = ParseValues(strLine);
                    String temp = "";
                    // Spaces and tabs are dropped and an x or X ends the width: for "1024x768" the
                    // width becomes 1024 at the x, and the remaining "768" becomes the height. A
                    // value with no x leaves the width unchanged and parses the whole string as
                    // the height; non-digit characters make int.Parse throw.
                    for (int i = 0; i < strVals.Length; ++i)
                    {
                        if (strVals[i] == ' ' || strVals[i] == '\t')
                        {   //If char is whitespace, ignore it.  
                            continue;
                        }
                        else if ( (strVals[i] == 'x') || (strVals[i] == 'X') )
                        {
                            ScreenWidth = int.Parse(temp);
                            temp = "";
                        }
                        else
                        {
                            temp += strVals[i];
                        }
                    }                    

                    ScreenHeight = int.Parse(temp);
                    // Rebuilds the resolution lists so the default index points at the size just
                    // read.
                    UpdateDeviceCaps();
                }
                else if (ParseType(strLine) == "ENABLE_FULL_SCREEN")
                {
                    IsFullScreen = bool.Parse(ParseValues(strLine));
                }
                else if (ParseType(strLine) == "ANTI_ALIASING_LVL")
                {
                    AntiAliasType = (MultiSampleType)int.Parse(ParseValues(strLine));
                    // Anti-aliasing is always forced off.
                    AntiAliasType = MultiSampleType.None;
                }
                else if (ParseType(strLine) == "ENABLE_TOOL_TIPS")
                {
                    ShowToolTips = bool.Parse(ParseValues(strLine));
                }
                else if (ParseType(strLine) == "ENABLE_HINTS")
                {
                    ShowHints = bool.Parse(ParseValues(strLine));
                }
                else if (ParseType(strLine) == "ENABLE_PORTRAITS")
                {
                    ShowPortraits = bool.Parse(ParseValues(strLine));
                }
            }
            tr.Close();

            // The size passes only when some supported mode matches both the width and the height
            // exactly.
            bool screenWidthFound = false;
            bool screenHeightFound = false;

            foreach (Vector2 vert in screenResList)
            {
                if ((int)vert.X == ScreenWidth && (int)vert.Y == ScreenHeight)
                {
                    screenWidthFound = true;
                }

                if ((int)vert.Y == ScreenHeight)
                {
                    screenHeightFound = true;
                } 
            }

            if (!screenWidthFound || !screenHeightFound)
            {
                // OK replaces the size with the primary monitor size, saves all settings and
                // rebuilds the lists. Cancel resets the size to 800x600 and asks the game to exit,
                // leaving the file for the user to edit.
                if (DialogResult.OK == MessageBox.Show("The Screen Resoulution: " + ScreenWidth + "x" + ScreenHeight + " is not supported on the current monitor. To overwrite your configuration file with a default one that will run on this machine press \"OK\". If you would like to change the file yourself press \"Cancel\".", "Configuration Error", MessageBoxButtons.OKCancel))
                {
                    ScreenWidth = SystemInformation.PrimaryMonitorSize.Width; 
                    ScreenHeight = SystemInformation.PrimaryMonitorSize.Height;

                    WriteUpdatesToFile();

                    UpdateDeviceCaps();
                }
                else
                {
                    ScreenWidth = 800;
                    ScreenHeight = 600;
                    Detour.Gm.Exit();
                }
            }
        }

        public void SetInitialAAType()
        {
            bool aaSupported = false;

            // The current multisample type counts as supported only if its integer value appears
            // in Detour.AntiAliasingList.
            foreach (int element in Detour.AntiAliasingList)
            {
                if (element == (int)AntiAliasType)
                {
                    aaSupported = true;
                    break;
                }
            }

            if (!aaSupported)
            {
                // Either answer ends with None; OK also rewrites the file, while Cancel exits the
                // game instead.
                if (DialogResult.OK == MessageBox.Show("The Multisample type: \"" + AntiAliasType.ToString() + "\" is not supported on your system. To overwrite your configuration file with a default one press \"OK\". To change the file yourself press \"Cancel\".", "Configuration Error", MessageBoxButtons.OKCancel))
                {
                    AntiAliasType = MultiSampleType.None;
                    WriteUpdatesToFile();
                }
                else
                {
                    AntiAliasType = MultiSampleType.None;
                    Detour.Gm.Exit();
                }
            }

            // Force AA to be off
            AntiAliasType = MultiSampleType.None;

            // The preference flag, the render state and the presentation parameters are all set
            // from the same type, so they agree before the reset.
            if (AntiAliasType == MultiSampleType.None)
            {
                Detour.Gm.Graphics.PreferMultiSampling = false;
                Detour.Gm.GraphicsDevice.RenderState.MultiSampleAntiAlias = false;
                Detour.Gm.GraphicsDevice.PresentationParameters.MultiSampleType = AntiAliasType;
            }
            else
            {
                Detour.Gm.Graphics.PreferMultiSampling = true;
                Detour.Gm.GraphicsDevice.RenderState.MultiSampleAntiAlias = true;
                Detour.Gm.GraphicsDevice.PresentationParameters.MultiSampleType = AntiAliasType;
            }

            // Resetting the device applies the changed presentation parameters.
            Detour.Gm.GraphicsDevice.Reset(Detour.Gm.GraphicsDevice.PresentationParameters);
        }

		/// <summary>
		/// Writes the settings in the format ReadFile parses, one per line: key, tab, then the
		/// value in double quotes, with the size written as WIDTHxHEIGHT. The existing file is
		/// overwritten.
		/// </summary>
		public void WriteUpdatesToFile()
        {
            TextWriter tw = new StreamWriter(filePath + fileName);
            tw.WriteLine("SCREEN_RESOULUTION\t\"" + ScreenWidth.ToString() + "x" + ScreenHeight.ToString() +"\"");
            tw.WriteLine("ENABLE_FULL_SCREEN\t\"" + IsFullScreen.ToString() + "\"");
            // Stored as the enum's integer value, which ReadFile casts back to the enum.
            tw.WriteLine("ANTI_ALIASING_LVL\t\"" + ((int)AntiAliasType).ToString() + "\"");
            tw.WriteLine("ENABLE_TOOL_TIPS\t\"" + ShowToolTips.ToString() + "\"");
            tw.WriteLine("ENABLE_HINTS\t\t\"" + ShowHints.ToString() + "\"");
            tw.WriteLine("ENABLE_PORTRAITS\t\"" + ShowPortraits.ToString() + "\"");
            UpdateDeviceCaps();
            tw.Close();
        }

        /// <summary>
        /// Writes a default configuration file.
        /// </summary>
        public void WriteDefaultFile()
        {
            // The directory is created first because StreamWriter does not create missing folders.
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            TextWriter tw = new StreamWriter(filePath + fileName);

            //Detect the monitor settings for default config file
            ScreenWidth = SystemInformation.PrimaryMonitorSize.Width; 
            ScreenHeight = SystemInformation.PrimaryMonitorSize.Height;
            // The defaults are the primary monitor size in full screen; anti-aliasing and the
            // accessibility flags keep their current values.
            IsFullScreen = true;

            tw.WriteLine("SCREEN_RESOULUTION\t\"" + ScreenWidth.ToString() + "x" + ScreenHeight.ToString() +"\"");
            tw.WriteLine("ENABLE_FULL_SCREEN\t\"" + IsFullScreen.ToString() + "\"");
            tw.WriteLine("ANTI_ALIASING_LVL\t\"" + ((int)AntiAliasType).ToString() + "\"");
            tw.WriteLine("ENABLE_TOOL_TIPS\t\"" + ShowToolTips.ToString() + "\"");
            tw.WriteLine("ENABLE_HINTS\t\t\"" + ShowHints.ToString() + "\"");
            tw.WriteLine("ENABLE_PORTRAITS\t\"" + ShowPortraits.ToString() + "\"");
            tw.Close();
            UpdateDeviceCaps();
        }

        /// <summary>
        /// Fills the resolution lists of the ConfigData object from the modes the display adapter supports.
        /// </summary>
        public void UpdateDeviceCaps()
        {
            // Clearing first lets repeated calls rebuild from scratch. Here the default entry is
            // the mode matching the current ScreenWidth and ScreenHeight rather than the monitor
            // size.
            screenResList.Clear();

            bool shouldSkipResolution = false;

            DisplayModeCollection modes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
            foreach (DisplayMode mode in modes)
            {
                foreach (Vector2 vec in screenResList)
                {
                    if (vec.X == mode.Width && vec.Y == mode.Height)
                    {
                        shouldSkipResolution = true;
                        break;
                    }
                    else
                    {
                        shouldSkipResolution = false;
                    }
                }

                if (!shouldSkipResolution)
                {
                    if (mode.Width == ScreenWidth)
                    {
                        if (mode.Height == ScreenHeight)
                        {
                            defaultResIndex = screenResList.Count;
                        }
                    }

                    screenResList.Add(new Vector2(mode.Width, mode.Height));
                }
            }

            if (defaultResIndex == -1)
            {
                defaultResIndex = 0;
            }

            // New label and choice lists replace the old ones, so references held to the old lists
            // do not see the rebuilt entries.
            screenResLabels = new List<String>();
            screenResChoiceValue = new List<float>();

            for (int i = 0; i < screenResList.Count; ++i)
            {
                screenResChoiceValue.Add(i);
                screenResLabels.Add(screenResList[i].X.ToString() + " X " + screenResList[i].Y.ToString());
            }
        }


        /// <summary>
        /// Returns the characters before the first space or tab: a line starting with ENABLE_HINTS
        /// followed by tabs yields "ENABLE_HINTS", and an empty line yields an empty string.
        /// </summary>
        private String ParseType(String strLine)
        {
            String ret = "";

            for (int i = 0; i < strLine.Length; ++i)
            {
                if (strLine[i] == ' ' || strLine[i] == '\t')
                {
                    break;
                }
                ret += strLine[i];
            }

            return ret;
        }

        /// <summary>
        /// Toggles on each double quote and keeps the characters between an opening and a closing
        /// quote, so a line ending in "True" returns True. After an unmatched quote, the rest of
        /// the line is kept. A line without quotes yields an empty string, which bool.Parse and
        /// int.Parse reject.
        /// </summary>
        private String ParseValues(String strLine)
        {
            String ret = "";

            bool canParse = false;

            for (int i = 0; i < strLine.Length; ++i)
            {
                if (strLine[i] == '\"') canParse = !canParse;
                if (canParse && strLine[i] != '\"') ret += strLine[i];
            }

            return ret;
        }
        
    }
}
