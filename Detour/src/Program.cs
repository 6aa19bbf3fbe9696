/*
 * Starts the game. It hooks a handler that reports terminating unhandled exceptions in a message
 * box, keeps the raw arguments, and turns each recognised switch into a static flag on Detour or
 * Screens.GameWrapper. It then builds the game, loads player resources and runs the loop. All
 * switches are applied before the game object is constructed, so anything that reads them during
 * construction or the run sees them set. Any exception escaping this path lands in the catch,
 * which reports it in several message boxes.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Detour
{
    /// <summary>
    /// Holds only the entry point and the stored argument array; nothing here needs an instance.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Assigned before the switch loop runs, so it keeps every argument in its original order,
        /// including ones the loop does not recognise.
        /// </summary>
        public static string[] GlobalArgs;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Only exceptions that end the process are shown in a message box with their stack
            // trace.
            AppDomain.CurrentDomain.UnhandledException += delegate (object sender, UnhandledExceptionEventArgs e)
            {
                // Exceptions thrown on the main thread inside the try below are caught there and
                // never reach this handler. It therefore reports exceptions that escape elsewhere
                // and would end the process.
                if (!e.IsTerminating)
                    return;
                Exception ex = (Exception)e.ExceptionObject;
                // Message and stack trace share one box, split by a line break, unlike the catch
                // below, which spreads them over separate boxes.
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
            };

            // Covers argument parsing, game construction, resource loading and the whole run loop,
            // so a failure at any of these stages is reported the same way.
            try
            {
                // strArgs is built but not used after this loop.
                string strArgs = "";
                for (int i = 0; i < args.Length; i++)
                {
                    strArgs += args[i] + " | ";
                }

                GlobalArgs = args;

                // Each argument is matched exactly and case-sensitively; unknown switches are
                // ignored and repeated ones just set the same flag again.
                for (int i = 0; i < args.Length; i++)
                {                   
                    if (args[i] == "-k")
                    {
                        // Splash reads this flag to show the press-enter prompt instead of the
                        // press-start one.
                        Detour.UseKeyboard = true;
                    }
                    else
                        if (args[i] == "-f")
                        {
                            Detour.ForcePlayerOne = true;
                        }
                        else
                            if (args[i] == "-fullscreen")
                            {
                                Detour.FullScreenFlag = true;
                            }
                            else
                                if (args[i] == "-autoplay")
                                {
                                    Detour.AutoPlayFlag = true;
                                }
                                else
                                    if (args[i] == "-police")
                                    {
                                        Detour.TestPolice = true;
                                    }
                                    else
                                        if (args[i] == "-80")
                                        {
                                            Detour.EightyPercentFlag = true;
                                        }
                                        else
                                            if (args[i] == "-comp")
                                            {
                                                Detour.ShowComponentOutlines = true;
                                            }
                                            else
                                                if (args[i] == "-a")
                                                {
                                                    Detour.AntiAliasingFlag = true;
                                                }
                                                else
                                                    if (args[i] == "-m")
                                                    {
                                                        Detour.NoMusic = true;
                                                    }
                                                    else
                                                        if (args[i] == "-x")
                                                        {
                                                            Detour.NoSfx = true;
                                                        }
                                                        else
                                                            if (args[i] == "-log")
                                                            {
                                                                Detour.DoLogging = true;
                                                            }
                                                            else
                                                                if (args[i] == "-s")
                                                                {
                                                                    Detour.MelterixStaffMode = true;                                                                   
                                                                }
                                                                else
                                                                    if (args[i] == "-sp")
                                                                    {
                                                                        Detour.AllSinglePlayer = true;
                                                                    }
                                                                    else
                                                                        if (args[i] == "-g")
                                                                        {
                                                                            Detour.DrawGrass = true;
                                                                        }
                                                                        else
                                                                            if (args[i] == "-photo")
                                                                            {
                                                                                Detour.PhotoMode = true;
                                                                            }
                                                                            else
                                                                                if (args[i] == "-h1")
                                                                                {
                                                                                    // Every half or quarter switch also sets
                                                                                    // ForceSubScreenRect; several can be given together
                                                                                    // and all their flags stay set.
                                                                                    Screens.GameWrapper.ForceSubScreenRect = true;
                                                                                    Screens.GameWrapper.ForceHalf1 = true;
                                                                                }
                                                                                else
                                                                                    if (args[i] == "-h2")
                                                                                    {
                                                                                        Screens.GameWrapper.ForceSubScreenRect = true;
                                                                                        Screens.GameWrapper.ForceHalf2 = true;
                                                                                    }
                                                                                    else
                                                                                        if (args[i] == "-q1")
                                                                                        {
                                                                                            Screens.GameWrapper.ForceSubScreenRect = true;
                                                                                            Screens.GameWrapper.ForceQuarter1 = true;
                                                                                        }
                                                                                        else
                                                                                            if (args[i] == "-q2")
                                                                                            {
                                                                                                Screens.GameWrapper.ForceSubScreenRect = true;
                                                                                                Screens.GameWrapper.ForceQuarter2 = true;
                                                                                            }
                                                                                            else
                                                                                                if (args[i] == "-q3")
                                                                                                {
                                                                                                    Screens.GameWrapper.ForceSubScreenRect = true;
                                                                                                    Screens.GameWrapper.ForceQuarter3 = true;
                                                                                                }
                                                                                                else
                                                                                                    if (args[i] == "-q4")
                                                                                                    {
                                                                                                        Screens.GameWrapper.ForceSubScreenRect = true;
                                                                                                        Screens.GameWrapper.ForceQuarter4 = true;
                                                                                                    }
                                                                                                    else
                                                                                                        if (args[i] == "-fps")
                                                                                                        {
                                                                                                            Detour.ShowFPS = true;
                                                                                                        }
                }
                
                // Player resources are loaded after the game object exists but before Run starts
                // the loop.
                using (Detour game = new Detour())
                {
                    Player.LoadResources();

                    // Run blocks until the game exits. The using block then disposes the game,
                    // also when Run throws, before control reaches the catch.
                    game.Run();
                }
            }
            catch (Exception ex)
            {
                // Shows the build date, worked out from the assembly version as on the splash
                // screen, so a crash report names the build.
                DateTime buildDate = new DateTime(2000, 1, 1)
                    .AddDays(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build)
                    .AddSeconds(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Revision * 2);

                // Each part gets its own message box, shown one after another: first the build
                // date with the message, then the stack trace.
                MessageBox.Show(buildDate.ToShortDateString() + " " + buildDate.ToShortTimeString() + " Exception - " + ex.Message);
                MessageBox.Show("Exception " + ex.StackTrace);

                // Only one level of inner exception is reported.
                if (ex.InnerException != null)
                {
                    MessageBox.Show("Exception " + ex.InnerException.Message);
                    MessageBox.Show("Exception " + ex.InnerException.StackTrace);
                }
            }
        }
    }
}
