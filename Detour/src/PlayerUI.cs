/*
 * Draws one player's HUD overlays: the post-game stats table, the tutorial prompt, status icons
 * over trucks with flat tires, pullovers or EMP, and turret telltales. DrawPostGameHUD sorts a
 * copy of the players with WinComparer, then either draws the stats background and hands off to
 * one of three table methods chosen by PostGameCategory, or shows portraits and the scoreboard.
 * The three table methods read the LeftArrowTitle, CenterArrowTitle and RightArrowTitle points,
 * which DrawPostGameHUD sets just before calling them. So they must not be called on their own.
 * All text is drawn into the current batch, so callers must have a batch open.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using PalmEngine;
using Detour.GamePlay;
using Detour.ScreenComponents;
using Detour.Screens;
using Detour.Screens.Elements;
using Detour.Sfx;

namespace Detour {
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
        /// <summary>
        /// Draws the post-game stats
        /// </summary>
        public void DrawPostGameHUD()
        {
            var gpm = GameWrapperClient.Singelton;

            // The players are copied into a separate array, so sorting it leaves the order of
            // Gm.Players untouched.
            Player[] ps = new Player[Gm.Players.Count];
            for (int i = 0; i < ps.Length; i++)
                ps[i] = Gm.Players[i];
            // The table columns follow the WinComparer order: the player that sorts first gets the
            // leftmost column.
            Array.Sort<Player>(ps, new WinComparer());

            // Only the box leader draws anything here. For every other player the method does
            // nothing.
            if (IsBoxLeader)
            {
                if (ShowPostGameStats)
                {
                    // Portraits are hidden while the full-screen stats table is up, and turned
                    // back on in the other branch.
                    Gm.ShowPortraits = false;

                    Texture2D txt = Detour.PostGameLobbyBackground;
                    
                    // Moves the background's top-left corner 740 left of and 417 above the view
                    // centre, so the texture is centred on the view.
                    int x = ViewArea.AbsoluteCenterX - 740;
                    int y = ViewArea.AbsoluteCenterY - 417;
                    Sd.Draw(Gm.DrawContext, txt, new Vector2(x, y), Color.White);

                    // offy lifts all three category titles 175 pixels above the positions computed
                    // from the background's bottom edge.
                    int offy = 175;

                    // These points are stored in fields because the table methods read them. The
                    // side titles sit 40 pixels higher than the centre one: y + height - 315
                    // against y + height - 275.
                    LeftArrowTitle = new Point(x + 500, y + txt.Height - 140 - offy);
                    CenterArrowTitle = new Point(x + 690, y + txt.Height - 100 - offy);
                    RightArrowTitle = new Point(x + 880, y + txt.Height - 140 - offy);

                    // Moves the origin to the table's inner top-left corner, 48 right and 46 down
                    // from the background corner. Both the label column and the player columns are
                    // laid out from here.
                    x += 48;
                    y += 46;

                    switch (PostGameCategory)
                    {
                        case PostGameCategoryType.Trucks:
                            DrawPostGameStatsTrucks(ps, x, y);
                            break;
                        case PostGameCategoryType.Carnage:
                            DrawPostGameStatsCarnage(ps, x, y);
                            break;
                        // Any category other than Trucks or Carnage falls through to the
                        // Production table.
                        default:
                            DrawPostGameStatsProduction(ps, x, y);
                            break;
                    }
                }
                else
                {
                    Gm.ShowPortraits = true;
                    DrawScoreboardIf();
                    // The portrait background is drawn after the scoreboard at a fixed (200, 110),
                    // tinted with this player's position colour.
                    Sd.Draw(Gm.DrawContext, PortraitBackground, new Vector2(200, 110), PositionColorColor);
                }
            }
        }
        /// <summary>
        /// Trucks section in postgame
        /// </summary>
        private void DrawPostGameStatsTrucks(Player[] ps, int x, int y)
        {
            Texture2D txt = Detour.PostGameLobbyBackground;

            // h is the row spacing and xstep the width of one player column. The label rows and
            // every player's value rows step down by the same h, so they line up.
            int h = 47;
            int xstep = 310;
            int yy = y;
            // The three titles work as a carousel. The centre shows the current table and the
            // right shows the next one in the cycle Trucks, Production, Carnage. The left shows
            // the previous one, so here it is Carnage on the left and Production on the right.
            Gm.DrawStringInCurrentBatch(Gm.Font22, LeftArrowTitle.X, LeftArrowTitle.Y, Properties.Resources.postgame_carnage_title);
            Gm.DrawStringInCurrentBatch(Gm.Font22, CenterArrowTitle.X, CenterArrowTitle.Y, Properties.Resources.postgame_trucks_title);
            Gm.DrawStringInCurrentBatch(Gm.Font22, RightArrowTitle.X, RightArrowTitle.Y, Properties.Resources.postgame_production_title);

            // The label column starts with the category heading, which sits level with the
            // gamertags in the player columns. Each following label lines up with the value drawn
            // the same number of rows down.
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_trucks_title); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_trucks_won); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_trucks_launched); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_trucks_destroyed); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_trucks_lost); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_trucks_saved); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_trucks_stopped); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_trucks_upgrades); yy += h;

            // The first player column starts 195 right of the labels. Player i is drawn at x + 195
            // + 310 * i, so the third player (i = 2) starts at x + 815.
            x += 195;
            for (int i = 0; i < ps.Length; i++)
            {
                Player p = ps[i];
                yy = y;
                // The gamertag is drawn twice: first in black, offset one pixel down and right as
                // a shadow, then in the player's position colour on top.
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font22, x + 1, yy + 1, Color.Black, p.GamerTagSanitized);
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font22, x, yy, p.PositionColorColor, p.GamerTagSanitized); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.TruckWinCount.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.TrucksLaunched.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.TrucksDestroyed.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.TrucksLost.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.TrucksSaved.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.TrucksStopped.ToString()); yy += h;
                // The upgrades row shows the truck's engine level.
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.TruckEngineLevel.ToString()); yy += h;
                x += xstep;
            }
        }
        /// <summary>
        /// Draws the Carnage table in the same layout as the Trucks table: a label column, then one
        /// column per sorted player, starting at the table origin passed in.
        /// </summary>
        private void DrawPostGameStatsCarnage(Player[] ps, int x, int y)
        {
            Texture2D txt = Detour.PostGameLobbyBackground;

            int h = 47;
            int xstep = 310;
            int yy = y;
            // Carousel titles for Carnage: Production is on the left and Trucks on the right.
            Gm.DrawStringInCurrentBatch(Gm.Font22, LeftArrowTitle.X, LeftArrowTitle.Y, Properties.Resources.postgame_production_title);
            Gm.DrawStringInCurrentBatch(Gm.Font22, CenterArrowTitle.X, CenterArrowTitle.Y, Properties.Resources.postgame_carnage_title);
            Gm.DrawStringInCurrentBatch(Gm.Font22, RightArrowTitle.X, RightArrowTitle.Y, Properties.Resources.postgame_trucks_title);

            // Label column, with the heading first and then one stat label per row, spaced h
            // apart.
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_title); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_bigbombs); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_dyna); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_prot); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_police); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_nails); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_nails_swept); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_turrets); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_carnage_rival); yy += h;

            x += 195;
            for (int i = 0; i < ps.Length; i++)
            {
                Player p = ps[i];
                // yy is reset to the table top for each player, so every column starts level with
                // the heading row.
                yy = y;
                Gm.DrawStringInCurrentBatch(Gm.Font22, x + 1, yy + 1, Color.Black, p.GamerTagSanitized);
                Gm.DrawStringInCurrentBatch(Gm.Font22, x, yy, p.PositionColorColor, p.GamerTagSanitized); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.BombsLaunched.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.DynamiteUsed.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.ProtestorsUsed.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.PoliceUsed.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.NailsUsed.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.NailsSwept.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats._turretCount.ToString()); yy += h;
                x += xstep;
            }
        }
        /// <summary>
        /// Draws the Production table in the same layout as the other two, with eight stat rows
        /// under the heading.
        /// </summary>
        private void DrawPostGameStatsProduction(Player[] ps, int x, int y)
        {
            Texture2D txt = Detour.PostGameLobbyBackground;

            int h = 47;
            int xstep = 310;
            int yy = y;
            // Carousel titles for Production: Trucks is on the left and Carnage on the right.
            Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font22, LeftArrowTitle.X, LeftArrowTitle.Y, Properties.Resources.postgame_trucks_title);
            Gm.DrawStringInCurrentBatch(Gm.Font22, CenterArrowTitle.X, CenterArrowTitle.Y, Properties.Resources.postgame_production_title);
            Gm.DrawStringInCurrentBatch(Gm.Font22, RightArrowTitle.X, RightArrowTitle.Y, Properties.Resources.postgame_carnage_title);

            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_title); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_roads_built); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_bridges_built); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_gold_acq); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_gold_held); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_garages_held); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_donuts_held); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_credits); yy += h;
            Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, Properties.Resources.postgame_production_spent); yy += h;

            x += 195;
            for (int i = 0; i < ps.Length; i++)
            {
                Player p = ps[i];
                yy = y;
                Gm.DrawStringInCurrentBatch(Gm.Font22, x + 1, yy + 1, Color.Black, p.GamerTagSanitized);
                Gm.DrawStringInCurrentBatch(Gm.Font22, x, yy, p.PositionColorColor, p.GamerTagSanitized); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.RoadsBuilt.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.BridgesBuilt.ToString()); yy += h;
                // GoldminesAcquired is a collection, so this row shows how many entries it holds.
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.GoldminesAcquired.Count.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.GoldminesHeld.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.GaragesHeld.ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, p.Stats.DonutShops.ToString()); yy += h;
                // The (int) cast drops any fractional part before formatting, so 12.9 credits
                // shows as 12. The same applies to the spent row.
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, ((int)p.Stats.CreditsAcquired).ToString()); yy += h;
                Gm.DrawStringInCurrentBatch(Gm.Font18, x, yy, ((int)p.Stats.CreditsUsed).ToString()); yy += h;
                x += xstep;
            }
        }

        /// <summary>
        /// Draws the current tutorial script prompt over a mirrored button bar. A null prompt draws
        /// nothing.
        /// </summary>
        private void DrawTutorialPromptIf()
        {
            string prompt = Tutorial.Script.TutorialPrompt;
            if (prompt != null) {
                int x = 344, y = 170;

                // The button bar is drawn at its own size, flipped horizontally, starting 4 left
                // and 1 down of the text position, so it sits behind the prompt.
                Texture2D txt = ControllerMap.ButtonBar;
                Sd.Draw(Gm.DrawContext, txt, new Rectangle(x-4, y+1, txt.Width, txt.Height), new Rectangle(0, 0, txt.Width, txt.Height), Color.White, 0, Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally, 1);

                // The black copy at (x, y) is drawn first, and the white copy one pixel up and
                // left is drawn on top. The result is white text with a shadow below and to the
                // right.
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font18, x, y, Color.Black, prompt);
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font18, x - 1, y-1, Color.White, prompt);
            }
        }

        /// <summary>
        /// Does pump-up and pullover alerts
        /// </summary>
        private void DrawTruckStatusIconsIf()
        {
            // Only trucks that are not marked for removal get an icon. The if/else-if chain gives
            // each truck at most one alert per frame: flat tire first, then pullover, then EMP.
            for (int i = 0; i < Vehicles.Count; i++)
            {
                Vehicle v = Vehicles[i];
                if (v is Truck && !v.NeedsRemoval)
                {
                    Truck t = v as Truck;
                    
                    // DONUT PUMPUP: TEASER
                    if (t.FlatTirePumpCountdown > 0 && !t.IsDrivingOffBoard
                        && !t.IsExploding && !t.NeedsRemoval)
                    {
                        // The board is indexed row first, so it takes the Y coordinate first and
                        // then X.
                        Tile tl = Sc.Board[t.LocationBoard.Y][t.LocationBoard.X];
                        // The icon is anchored to a point 450 world units above the truck's tile.
                        // That point is projected to screen pixels and then converted to virtual
                        // coordinates.
                        Point yp = DrawContext.PixelsToVirtual(WorldToScreen(tl.LocationWorld + new Vector3(0, 450, 0)));
                        // The icon's top-left corner goes 23 left and 70 above the projected
                        // point.
                        Vector2 off = new Vector2(yp.X - 23, yp.Y - 70);
                        // c is the anchor for the pump prompt: 140 pixels above the screen centre,
                        // converted to virtual coordinates.
                        Vector2 c = DrawContext.PixelsToVirtual(new Vector2(ScreenCenter.X, ScreenCenter.Y - 140));
                        
                        // Only the truck in FocusedFlatTireTruck gets a steady white icon and the
                        // full pump prompt. Other flat-tire trucks get a pulsing icon with no
                        // prompt.
                        bool isdrawn = t == FocusedFlatTireTruck;
                        // brightness swings between 0.7 and 1.3 with the blink timer. Values above 1
                        // saturate to full white, so the icon holds bright for half of each cycle.
                        float brightness = 0.7f + 0.3f * (1.0f + (float)Math.Sin((Detour.Gt.TotalGameTime.TotalSeconds - ScreenComponent.blinkTimerBase) * Detour.FlashMultiplier));
                        // Inflate with negative values shrinks each side, so the screen rect loses
                        // 230 from the left and right and 180 from the top and bottom. On a
                        // 1280x720 screen this leaves an 820x360 area starting at (230, 180).
                        // Icons outside it are redrawn as edge pointers.
                        Rectangle smallSafeArea = Gm.ScreenRect;
                        smallSafeArea.Inflate(-230, -180);
                        if (smallSafeArea.Contains(yp))
                        {
                            Sd.Draw(DrawContext, TruckFlatTireIcon, off, 
                                isdrawn 
                                    ? Color.White 
                                    : new Color(brightness, brightness, brightness));
                        }
                        else
                        {
                            // This is where its on-screen location is, and where it's actually located on the
                            // game board in pixels - so there has to be a vector by which we must travel.
                            float x = off.X - DrawContext.PixelsToVirtualX(Gm.ScreenRect.Width / 2);
                            float y = off.Y - DrawContext.PixelsToVirtualY(Gm.ScreenRect.Height / 2);
                            // a is the angle from the screen centre to where the icon would be
                            // drawn. It is used both to place the pointer and to rotate it.
                            float a = (float)Math.Atan2(y, x);
                            
                            // Normalize
                            float mv = (330 + (float)Math.Cos(a)*80)/ (float)Math.Sqrt(x * x + y * y);
                            x *= mv;
                            y *= mv;
                            
                            // Get where the icon should be on-screen from the offset
                            off = new Vector2(DrawContext.PixelsToVirtualX(Gm.ScreenRect.Width / 2) + x,
                                             DrawContext.PixelsToVirtualY(Gm.ScreenRect.Height / 2) + y);

                            // The pointer is drawn at half alpha and rotated about its own centre
                            // by a minus a quarter turn, so it turns with the direction to the
                            // truck.
                            Sd.Draw(DrawContext, TruckFlatTireIcon, off, new Rectangle(0, 0, TruckFlatTireIcon.Width, TruckFlatTireIcon.Height), new Color(1, 1, 1, 0.5f), a-(float)(Math.PI/2), new Vector2(TruckFlatTireIcon.Width/2, TruckFlatTireIcon.Height/2), 1, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 1);
                        }

                        // Show the shield bar and pump prompt
                        if (isdrawn)
                        {
                            // The two bumpers pulse in turn on a 0.9 second cycle: for 0.45 s one
                            // is drawn at 1.1 scale and the other at 1. For example, at 1.0 s, 1.0
                            // % 0.9 = 0.1 is under 0.45, so the left bumper is at 1 and the right
                            // at 1.1.
                            float scl1 = (Detour.Gt.TotalGameTime.TotalSeconds % 0.9f < 0.45f ? 1 : 1.1f),
                                  scl2 = (Detour.Gt.TotalGameTime.TotalSeconds % 0.9f < 0.45f ? 1.1f : 1);
                            // iw and ih are half the scaled size. Subtracting them centres the
                            // left button on c + (-90, -20) and the right on c + (110, -20). The
                            // same variables are reused for the right button.
                            int iw = (int)((LeftBumperButtonTexture.Width/2) * scl1);
                            int ih = (int)((LeftBumperButtonTexture.Height/2) * scl1);

                            Vector2 v1off = (c + new Vector2(-90 - iw, -20 - ih));
                            iw = (int)((RightBumperButtonTexture.Width/2) * scl2);
                            ih = (int)((RightBumperButtonTexture.Height/2) * scl2);
                            Vector2 v2off = (c + new Vector2((110 - iw), -20 - ih));
                            // On non-PC builds the bumper textures are drawn, and each darkens
                            // while its button is held. On PC two text strings are drawn in their
                            // place.
                            if (!Detour.IsPC)
                            {
                                Sd.Draw(DrawContext, LeftBumperButtonTexture, new Rectangle((int)v1off.X, (int)v1off.Y, (int)(LeftBumperButtonTexture.Width * scl1), (int)(LeftBumperButtonTexture.Height * scl1)), new Rectangle(0, 0, LeftBumperButtonTexture.Width, LeftBumperButtonTexture.Height), 
                                    IsButtonHeld(Buttons.LeftShoulder) ? Color.DarkGray : Color.White, 
                                    0, 
                                Vector2.Zero, SpriteEffects.None, 0);
                                Sd.Draw(DrawContext, RightBumperButtonTexture, new Rectangle((int)v2off.X, (int)v2off.Y, (int)(RightBumperButtonTexture.Width * scl2), (int)(RightBumperButtonTexture.Height * scl2)), new Rectangle(0, 0, RightBumperButtonTexture.Width, RightBumperButtonTexture.Height),
                                    IsButtonHeld(Buttons.RightShoulder) ? Color.DarkGray : Color.White,
                                    0, 
                                    Vector2.Zero, SpriteEffects.None, 0);
                            }
                            else
                            {
                                Vector2 vo, vi;
                                vo = c + new Vector2(-90, -20);
                                vi = (c + new Vector2(80, -20));
                                // Both black shadows go down first, and the white text is drawn on
                                // top of them.
                                Sd.DrawString(DrawContext, Gm.Font24Bold, Properties.Resources.pc_flattire_pump_1, vo + new Vector2(1,1), Color.Black);
                                Sd.DrawString(DrawContext, Gm.Font24Bold, Properties.Resources.pc_flattire_pump_2, vi + new Vector2(1, 1), Color.Black);
                                Sd.DrawString(DrawContext, Gm.Font24Bold, Properties.Resources.pc_flattire_pump_1, vo, Color.White);
                                Sd.DrawString(DrawContext, Gm.Font24Bold, Properties.Resources.pc_flattire_pump_2, vi, Color.White);
                            }
                            // The bar outline is drawn rotated a quarter turn. This lays the
                            // texture's height along the screen's horizontal and its doubled width
                            // along the vertical.
                            Vector2 po = c + new Vector2(-40, -2);
                            Sd.Draw(DrawContext, ShieldBarOut, new Rectangle((int)po.X, (int)po.Y, ShieldBarOut.Width * 2, ShieldBarOut.Height), 
                                new Rectangle(0, 0, ShieldBarOut.Width, ShieldBarOut.Height), Color.White, -(float)(Math.PI * 0.5), Vector2.Zero, 
                                SpriteEffects.None, 0);
                            
                            // The fill fraction is 1 - countdown/20, which assumes the countdown
                            // starts at 20. A countdown of 20 gives an empty bar, and 5 gives 75%
                            // of the inner texture's height. The same fraction picks the thermal
                            // colour.
                            int sh = (int)(ShieldBarIn.Height * (1f-t.FlatTirePumpCountdown/20f));
                            Color cc = ColorUtil.ThermalColor(1f-t.FlatTirePumpCountdown/20f);
                            Sd.Draw(DrawContext, ShieldBarIn, new Rectangle((int)po.X + 1, (int)po.Y, ShieldBarIn.Width * 2, sh), 
                                new Rectangle(0, 0, ShieldBarIn.Width, ShieldBarIn.Height), cc, -(float)(Math.PI * 0.5), Vector2.Zero,
                                SpriteEffects.None, 0);

                            // p centres the pump text horizontally on c, nudged 4 pixels right and
                            // 4 down.
                            Vector2 xc = Detour.MeasureStringSafe(Gm.Font24Bold, Properties.Resources.flattire_pump), p = new Vector2(c.X - xc.X / 2 + 4, c.Y + 4);

                            // A 400x40 bar is drawn behind the text, starting 100 pixels left of
                            // it.
                            Sd.Draw(DrawContext, Detour.ButtonBarMiddle, new Rectangle((int)p.X - 100, (int)p.Y + 15, 400, 40), Color.White);
                            
                            Sd.DrawString(DrawContext, Gm.Font24Bold, Properties.Resources.flattire_pump, p + new Vector2(0,10), Color.Black);
                            // The red layer's alpha swings between 0.3 and 0.9 with the same blink
                            // timer used for the icon brightness. It is drawn one pixel down and
                            // right of the black layer.
                            Sd.DrawString(DrawContext, Gm.Font24Bold, Properties.Resources.flattire_pump, p + new Vector2(0, 10) + new Vector2(1,1),
                                new Color(Color.Red, 0.6f + 0.3f * (float)Math.Sin((Detour.Gt.TotalGameTime.TotalSeconds - ScreenComponent.blinkTimerBase) * Detour.FlashMultiplier)));
                        }
                    }

                    // COP PULLOVER
                    else if (t.PulloverTime > 0 && !t.IsDrivingOffBoard
                        && !t.IsExploding && !t.NeedsRemoval)
                    {
                        Tile tl = Sc.Board[t.LocationBoard.Y][t.LocationBoard.X];
                        Point yp = DrawContext.PixelsToVirtual(WorldToScreen(tl.LocationWorld + new Vector3(0, 450, 0)));
                        Vector2 off = new Vector2(yp.X - 23, yp.Y - 70);

                        // TotalSeconds * 5, truncated, changes every 0.2 s, so the two pullover
                        // icons alternate five times a second. At 0.3 s the value is 1, which is
                        // odd, so the second icon shows.
                        if ((int)(Detour.Gt.TotalGameTime.TotalSeconds * 5) % 2 == 0)
                        {
                            Sd.Draw(DrawContext, TruckPO1Icon, off, Color.White);
                        }
                        else
                        {
                            Sd.Draw(DrawContext, TruckPO2Icon, off, Color.White);
                        }
                    }
                    // EMP
                    else if (t.EMPTimer > 0 && !t.IsDrivingOffBoard
                        && !t.IsExploding && !t.NeedsRemoval)
                    {
                        // EMP uses the same anchor as the other alerts but draws a single static
                        // icon.
                        Tile tl = Sc.Board[t.LocationBoard.Y][t.LocationBoard.X];
                        Point yp = DrawContext.PixelsToVirtual(WorldToScreen(tl.LocationWorld + new Vector3(0, 450, 0)));
                        Vector2 off = new Vector2(yp.X - 23, yp.Y - 70);

                        Sd.Draw(DrawContext, TruckEmpIcon, off, Color.White);
                    }
                }
            }
        }
        /// <summary>
        /// Chooses which tiles get a turret telltale. With turret defense on and one of the items
        /// 207 to 210 selected, every qualifying tile on the board gets one. Otherwise only the
        /// focus tile is considered.
        /// </summary>
        private void DrawTurretTeltaleIf()
        {
            int viewingInventoryItemIndex = GetSelectedItemId();
            if (Gm.IsTurretDefense && (viewingInventoryItemIndex == 207 || viewingInventoryItemIndex == 208 || viewingInventoryItemIndex == 209 || viewingInventoryItemIndex == 210))
            {
                // Scans every tile row by row. A tile qualifies if it is any turret or a
                // turret-mode roadblock.
                for (int i = 0; i < Sc.HeightInTiles; i++)
                    for (int j = 0; j < Sc.WidthInTiles; j++)
                    {
                        Tile t = Sc.Board[i][j];
                        if (t.IsAnyTurret || t.IsTurretModeRoadblock)
                            DrawTurretTelltale(t);
                    }
            }
            else
            {
                // On the focus tile, a turret always shows its telltale. A turret-mode roadblock
                // shows one only when turret defense is on.
                Tile t = FocusTile;
                if (t.IsAnyTurret || (t.IsTurretModeRoadblock && Gm.IsTurretDefense))
                    DrawTurretTelltale(t);
            }
        }
    }
}
