/*
 * Draws one player's heads-up overlay and handles a few related per-player tasks.
 * DrawPlayerDirectionArrowsAndWinCounts picks a layout by game mode: turret defense, free-for-all
 * or segment, survival, or teams. Each layout places players through DrawPlayerBoxAndInfo, which
 * draws a direction arrow and the score odometers. The team layout draws only players whose
 * IsTeamRep flag was set earlier by SetupTeamRepFlagsAllPlayers. LoadResources fills the static
 * localized name tables, GetThemeTexture picks the truck skin for Theme, and MenuItemChanged
 * rebuilds TheBlueprint from the focused menu icon and then calls UpdateBlueprintIf.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

using Detour.Screens;
using Detour.Sfx;
using Detour.ScreenComponents;
using Detour.Properties;

using Space=System.Collections.Generic.List<Microsoft.Xna.Framework.Point>;
using Detour.Screens.Blueprints;

namespace Detour
{
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
        // Draw the tooltip of the focused vertical icon
        private void DrawIconMenuDecorationsInEditor()
        {
            // Both anchors are offsets from the icon column, and the text is drawn at Y - 105. For
            // example, AbsoluteY 200 gives Y = 270, so the tooltip sits at 165, which is 35 pixels
            // above the column's top.
            int X = VerticalCategoryIcons.AbsoluteX + 105;
            int Y = VerticalCategoryIcons.AbsoluteY + 70;

            // The as-cast yields null when nothing is focused or the focus is some other component
            // type, and then no tooltip is drawn.
            InGameIconButtonComponent iigbc = (VerticalCategoryIcons.FocusItem as InGameIconButtonComponent);

            if (iigbc != null && iigbc.Tooltip != null)
            {
                // A black copy one pixel right and down is drawn first so the white text on top
                // reads as having a drop shadow.
                Gm.DrawStringInCurrentBatch(this, Gm.Font18, X + 1, Y - 105 + 1, Microsoft.Xna.Framework.Graphics.Color.Black, iigbc.Tooltip);
                Gm.DrawStringInCurrentBatch(this, Gm.Font18, X, Y - 105, Microsoft.Xna.Framework.Graphics.Color.White, iigbc.Tooltip);
            }
        }


        private void DrawPlayerDirectionArrowsAndWinCounts()
        {
            // Turret defense returns here, so none of the other layouts below ever runs in that
            // mode.
            if (Gm.IsTurretDefense)
            {
                DrawPlayerScoreTurretDefense();

                DrawTurretDefenseRound();

                return;
            }
            
            // Segment mode is tested before survival and teams, so a survival or team game in
            // segment mode still takes this free-for-all path.
            if (Gm.GameType == Detour.GameTypeType.FreeForAll || Sc.IsSegmentMode)
            {
                // When the timer odometer is null this branch draws nothing at all, not even the
                // player panels; when it exists, the timer is drawn after the players.
                if (TurretDefenseTimerOdo != null)
                {
                    DrawPlayerDirectionArrowsAndWinCountsFreeForAll();
                    TurretDefenseTimerOdo.Draw();
                }
            }
            else if (Gm.IsSurvival)
            {
                DrawPlayerDirectionArrowsAndWinCountsSurvival();
            }
            else // It's a team mode
            {
                DrawPlayerDirectionArrowsAndWinCountsTeams();
            }
        }


        private void DrawPlayerScoreTurretDefense()
        {
            if (Gm.IsEditing) return;
            
            // Only the first odometer is shown in turret defense, and the editor shows none.
            Odos[0].Draw();
        }


        private void DrawTurretDefenseRound()
        {
            if (Gm.IsEditing) return;

            // Each odometer is drawn first and its label is then placed to its left, with the
            // label's right end 10 pixels short of the odometer's leftEdge. For example, leftEdge
            // 900 and a label 80 pixels wide put the label at x = 810.
            TurretDefenseRoundOdo.Draw();
            Point Size;
            Vector2 TempSizingVector;
            Size = new Point(TurretDefenseRoundOdo.leftEdge, TurretDefenseRoundOdo.ScreenLocationRightEdge.Y);
            
            TempSizingVector = new Vector2(Size.X - Detour.MeasureStringSafe(Gm.Font24Bold, Resources.round_label).X - 10, Size.Y);
            // This shadow is offset one pixel up and left, so here the white text sits down and
            // right of the black one.
            Sd.DrawString(DrawContext, Gm.Font24Bold, Resources.round_label, TempSizingVector - Vector2.One, Color.Black);
            Sd.DrawString(DrawContext, Gm.Font24Bold, Resources.round_label, TempSizingVector, Color.White);
                        
            TurretDefenseWaveOdo.Draw();
            Size = new Point(TurretDefenseWaveOdo.leftEdge, TurretDefenseWaveOdo.ScreenLocationRightEdge.Y);
            TempSizingVector = new Vector2(Size.X - Detour.MeasureStringSafe(Gm.Font24Bold, Resources.wave_label).X - 10, Size.Y);            
            Sd.DrawString(DrawContext, Gm.Font24Bold, Resources.wave_label, TempSizingVector - Vector2.One, Color.Black);
            Sd.DrawString(DrawContext, Gm.Font24Bold, Resources.wave_label, TempSizingVector, Color.White);
            
            TurretDefenseEnemiesOdo.Draw();
            Size = new Point(TurretDefenseEnemiesOdo.leftEdge, TurretDefenseEnemiesOdo.ScreenLocationRightEdge.Y);
            TempSizingVector = new Vector2(Size.X - Detour.MeasureStringSafe(Gm.Font24Bold, Resources.enemies_label).X - 10, Size.Y);            
            Sd.DrawString(DrawContext, Gm.Font24Bold, Resources.enemies_label, TempSizingVector - Vector2.One, Color.Black);
            Sd.DrawString(DrawContext, Gm.Font24Bold, Resources.enemies_label, TempSizingVector, Color.White);
            
            // The countdown and its label appear only while the timer value is positive. The label
            // is pushed a further 33 pixels left.
            if (TurretDefenseTimerOdo.Value > 0)
            {
                TurretDefenseTimerOdo.Draw();
                Size = new Point(TurretDefenseTimerOdo.leftEdge, TurretDefenseTimerOdo.ScreenLocationRightEdge.Y);
                TempSizingVector = new Vector2(Size.X - Detour.MeasureStringSafe(Gm.Font24Bold, Resources.next_round_in_label).X - 10 - 33, Size.Y);
                Sd.DrawString(DrawContext, Gm.Font24Bold, Resources.next_round_in_label, TempSizingVector - Vector2.One, Color.Black);
                Sd.DrawString(DrawContext, Gm.Font24Bold, Resources.next_round_in_label, TempSizingVector, Color.White);
            }
        }


        private void DrawPlayerDirectionArrowsAndWinCountsFreeForAll()
        {
            int x, y;

            // These starting values are overwritten by DrawPlayerBoxAndInfo outside the editor, so
            // they only matter when editing.
            x = Gm.CurrentScreen.Rect.X + Gm.ScreenRect.Width - 340;
            y = Gm.CurrentScreen.Rect.Y + 120;
            // maxy keeps the lowest panel position, so the message below clears every player's
            // panel regardless of list order.
            int maxy = 0;

            // Just handle the arrows for all players seperately (sorry teams :)
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                DrawPlayerBoxAndInfo(ref x, ref y, p);

                // In the editor y never changes, so maxy ends up at the starting y.
                if (y > maxy)
                    maxy = y;
            }           

            if (Sc.IsSegmentMode)
            {
                // The speed-up notice lasts four seconds. The blend factor is the elapsed seconds
                // divided by 2: 0 at the speed-up, 0.5 after one second, 1 after two, and nearly 2
                // just before the cutoff.
                if (Sc.secondsSinceLastSpeedup < 4.0f)
                {
                    // The black copy goes at the base point and the white copy one pixel up and
                    // left, so the shadow falls down and right.
                    Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 200, maxy + 140, ColorUtil.Blend(Color.Black, Color.Gray, Sc.secondsSinceLastSpeedup / 2), Resources.survival_faster);
                    Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 200 - 1, maxy + 140 - 1, ColorUtil.Blend(Color.White, Color.Gray, Sc.secondsSinceLastSpeedup / 2), Resources.survival_faster);
                }
            }
            else if (Sc.TrucksToWin > 1)
            {
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 200, maxy + 140, Color.Black, Resources.trucks_to_win_and_count,
                    Sc.TrucksToWin.ToString());
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 200 - 1, maxy + 140 - 1, Color.White, Resources.trucks_to_win_and_count,
                    Sc.TrucksToWin.ToString());
            }
        }


        private void DrawPlayerDirectionArrowsAndWinCountsSurvival()
        {
            int x, y;

            // Unlike the free-for-all layout, x here ignores the screen's Rect.X offset.
            x = Gm.CurrentScreen.Rect.Width - 340;
            y = Gm.CurrentScreen.Rect.Y + 120;

            // Just handle the arrows for all players seperately (sorry teams :)
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                // y is not tracked as a maximum here, so the message below is placed from the last
                // player's y.
                DrawPlayerBoxAndInfo(ref x, ref y, p);
            }

            if (Sc.IsSegmentMode)
            {
                if (Sc.secondsSinceLastSpeedup < 4.0f)
                {
                    Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 200, y + 140, ColorUtil.Blend(Color.Black, Color.Gray, Sc.secondsSinceLastSpeedup / 2), Resources.survival_faster);
                    Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 200 - 1, y + 140 - 1, ColorUtil.Blend(Color.White, Color.Gray, Sc.secondsSinceLastSpeedup / 2), Resources.survival_faster);
                }
            }
            else if (Sc.TrucksToWin > 1)
            {
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 200, y + 140, Color.Black, Resources.trucks_to_win_and_count,
                    Sc.TrucksToWin.ToString());
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 200 - 1, y + 140 - 1, Color.White, Resources.trucks_to_win_and_count,
                    Sc.TrucksToWin.ToString());
            }
        }


        public static void SetupTeamRepFlagsAllPlayers()
        {
            // The red, green and blue flags belong to TeamOne, TeamThree and TeamTwo respectively,
            // as the branches below pair them.
            bool hadRedTeamRep = false;
            bool hadBlueTeamRep = false;
            bool hadGreenTeamRep = false;

            //reset IsTeamRep Flag
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                // All flags are cleared first so a player picked on an earlier call cannot remain
                // a second representative for a team.
                Player p = Gm.Players[i];

                p.IsTeamRep = false;
            }

            // Run through non-AI players first...
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];

                // Humans are scanned in a full pass before any AI, so a human always wins the slot
                // if the team has one. Within a pass, list order decides.
                if (p.IsAI) continue;
                
                if (p.PlayerTeam == PlayerPositionType.TeamOne && !hadRedTeamRep)
                {
                    hadRedTeamRep = true;
                    p.IsTeamRep = true;
                }
                else if (p.PlayerTeam == PlayerPositionType.TeamTwo && !hadGreenTeamRep)
                {
                    hadGreenTeamRep = true;
                    p.IsTeamRep = true;
                }
                else if (p.PlayerTeam == PlayerPositionType.TeamThree && !hadBlueTeamRep)
                {
                    hadBlueTeamRep = true;
                    p.IsTeamRep = true;
                }
           }


            // The AI pass only fills teams still without a representative. For example, [AI
            // TeamOne, human TeamOne, AI TeamTwo] makes the human TeamOne's rep and the AI
            // TeamTwo's rep. Players on any other team value are never chosen.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                
                if (!p.IsAI) continue;

                if (p.PlayerTeam == PlayerPositionType.TeamOne && !hadRedTeamRep)
                {
                    hadRedTeamRep = true;
                    p.IsTeamRep = true;
                }
                else if (p.PlayerTeam == PlayerPositionType.TeamTwo && !hadGreenTeamRep)
                {
                    hadGreenTeamRep = true;
                    p.IsTeamRep = true;
                }
                else if (p.PlayerTeam == PlayerPositionType.TeamThree && !hadBlueTeamRep)
                {
                    hadBlueTeamRep = true;
                    p.IsTeamRep = true;
                }
            }
        }


        private void DrawPlayerDirectionArrowsAndWinCountsTeams()
        {
            int x, y;

            // This start point is overwritten by DrawPlayerBoxAndInfo outside the editor, and text
            // placement below uses 150 rather than 200.
            x = Gm.ScreenRect.X + Gm.ScreenRect.Width - 200;
            y = Gm.ScreenRect.Y + 120;

            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                // Only representatives are drawn, so a team gets one panel however many players it
                // has; this depends on SetupTeamRepFlagsAllPlayers having run.
                if (p.IsTeamRep)
                {
                    // If this is the team rep (for that team), draw them in the main spot
                    DrawPlayerBoxAndInfo(ref x, ref y, p);
                }
            }

            if (Sc.IsSegmentMode)
            {
                if (Sc.secondsSinceLastSpeedup < 4.0f)
                {
                    // TrucksToWin is passed as a format argument here as well; it is the same call
                    // pattern as the count message.
                    Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 150, y + 140, 
                        ColorUtil.Blend(Color.Black, Color.Gray, Sc.secondsSinceLastSpeedup / 2.0f), Resources.survival_faster,
                        Sc.TrucksToWin.ToString());
                    Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 150 - 1, y + 140 - 1, 
                        ColorUtil.Blend(Color.White, Color.Gray, Sc.secondsSinceLastSpeedup / 2.0f), Resources.survival_faster,
                        Sc.TrucksToWin.ToString());
                }
            }
            else if (Sc.TrucksToWin > 1)
            {
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 150, y + 140, Color.Black, Resources.trucks_to_win_and_count,
                    Sc.TrucksToWin.ToString());
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font24Bold, x - 150 - 1, y + 140 - 1, Color.White, Resources.trucks_to_win_and_count,
                    Sc.TrucksToWin.ToString());
            }
        }


        /// <summary>
        /// x is passed by ref but never changed here.
        /// </summary>
        private void DrawTeamBoxAndInfo(ref int x, int y, PlayerPositionType team, Color teamColor)
        {
            int countCoordinatesInTeam;

            // Get # of players on this team, skip if 0
            countCoordinatesInTeam = Gm.FindCountOfPlayersOnTeam(team);
            // The early return guarantees that player is assigned before the win count is read,
            // provided the team count agrees with the loop's PlayerTeam test.
            if (countCoordinatesInTeam == 0)
                return;

            int xtishiftvalue = 0;
            int iconxoffset = 30;
            int iconyoffset = 19;
            int arrowwidth = 60;
            int teamShift = 0;
            Player player = null;

            // Draw all the arrows for this team...
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                if (p.PlayerTeam == team)
                {
                    player = p;

                    // Members' arrows are spaced 60 pixels apart, starting 30 pixels right of x.
                    // For example, x = 1000 with three members puts arrows at 1030, 1090 and 1150.
                    xtishiftvalue = x + iconxoffset + (arrowwidth * teamShift);

                    DrawDirectionArrowForPlayer(y + iconyoffset, p, xtishiftvalue);

                    teamShift++;
                }
            }
            
            // The win count is drawn under the last member's arrow and uses that last matched
            // player's TruckWinCount.
            if (Sc.TrucksToWin > 1)
            {
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font22, xtishiftvalue, y + 90, Color.Black, player.Stats.TruckWinCount.ToString());
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font22, xtishiftvalue - 1, y + 90 - 1, Color.White, player.Stats.TruckWinCount.ToString());
            }
        }



        private void DrawPlayerBoxAndInfo(ref int x, ref int y, Player p)
        {
            // In the editor this returns without touching x or y, which is why callers' starting
            // values survive only there.
            if (Gm.IsEditing) return;

            // The passed-in position is replaced by this player's layout position for p, so
            // callers see p's slot in x and y afterwards.
            y = this.PlayerScoreLineY(p);
            x = this.PlayerScoreLineX(p);

            // The arrow is drawn 20 pixels right of the slot's x.
            DrawDirectionArrowForPlayer(y, p, x + 20);

            // Draw the Odo's for the player's score...
            for (int i = 0; i < Odos.Length; i++)
            {
                // Empty odometer slots are skipped, so the array may be partly filled.
                if (Odos[i] != null)
                    Odos[i].Draw();
            }
            // The scenario timer is hidden in tutorials, survival and turret defense, and when it
            // is absent.
            if (ScenarioTimerOdo != null && !Gm.IsTutorial && !Gm.IsSurvival && Gm.GameType != Detour.GameTypeType.TurretDefense)
                ScenarioTimerOdo.Draw();
        }


        private void DrawDirectionArrowForPlayer(int y, Player p, int xx)
        {
            // The glow marks the local player in free-for-all. In team games it marks every player
            // who shares this player's team.
            if (!Gm.IsTeam && p == this)
            {
                Sd.Draw(DrawContext, DirectionArrowGlow, new Rectangle(xx, y, DirectionArrowGlow.Width, DirectionArrowGlow.Height),
                    p.PositionColorColor);
            }
            else if (Gm.IsTeam && p.PlayerTeam == PlayerTeam)
            {
                // The team glow is shifted 32 pixels up and left, which centres the larger glow
                // texture on the marker.
                int adjustment = 32;

                Sd.Draw(DrawContext, TeamMarkerGlow, new Rectangle(xx - adjustment, y - adjustment, TeamMarkerGlow.Width, TeamMarkerGlow.Height),
                    p.PositionColorColor);
            }

            if (!Gm.IsTeam)
            {
                // The arrow is rotated around its own centre: the origin is half the texture size
                // and the position adds the same half, so before rotation its top-left lands at
                // (xx, y).
                float rot = GetArrowRotation(p.PlayerTarget);
                Sd.Draw(DrawContext, DirectionArrowTexture, new Vector2(xx + DirectionArrowTexture.Width / 2, y + DirectionArrowTexture.Height / 2),
                    new Rectangle(0, 0, DirectionArrowTexture.Width, DirectionArrowTexture.Height), p.PositionColorColor, rot,
                    new Vector2(DirectionArrowTexture.Width / 2, DirectionArrowTexture.Height / 2), 1.0f, SpriteEffects.None, 0);
            }
            else
            {
                // Team markers use the same centring but a rotation of zero, so they never point
                // at a target.
                Sd.Draw(DrawContext, TeamMarkerTexture, new Vector2(xx + TeamMarkerTexture.Width / 2, y + TeamMarkerTexture.Height / 2),
                    new Rectangle(0, 0, TeamMarkerTexture.Width, TeamMarkerTexture.Height), p.PositionColorColor, 0,
                    new Vector2(TeamMarkerTexture.Width / 2, TeamMarkerTexture.Height / 2), 1.0f, SpriteEffects.None, 0);
            }
        }

        public float GetArrowRotation(BoardSideType side)
        {
            // The side's rotation is advanced by Tile.NINETY, normalized by Tile.FixRotation, and
            // then negated to give the sprite rotation.
            return -Tile.FixRotation(PlayerTargetProcessor.RotationToSide(side) + Tile.NINETY);
        }


        public void UpdateCurrentPathToWin()
        {
            Point start = this.FocusCoords;

            // The board is indexed row first: Y picks the row and X the column. The two length
            // checks reject focus coordinates past the last row or column before the lookup.
            if (Gm.CurrentScreen == GameWrapperEditor.Singelton && Sc.Board.Length > FocusCoords.Y &&
                Sc.Board[FocusCoords.Y].Length > FocusCoords.X)
            {
                PlayerPositionType s = Sc.Board[FocusCoords.Y][FocusCoords.X].Owner;
            }
        }



        /// <summary>
        /// Each table is indexed by its enum cast to int, so this must run before any of these
        /// tables is read.
        /// </summary>
        public static void LoadResources()
        {
            // Create text equivalents of colors from resx file
            PlayerColorTeamNames[(int)PlayerColor.Red] = Resources.red_title;
            PlayerColorTeamNames[(int)PlayerColor.Blue] = Resources.blue_title;
            PlayerColorTeamNames[(int)PlayerColor.Green] = Resources.green_title;
            PlayerColorTeamNames[(int)PlayerColor.Yellow] = Resources.yellow_title;
            PlayerColorTeamNames[(int)PlayerColor.Purple] = Resources.purple_title;
            PlayerColorTeamNames[(int)PlayerColor.Pink] = Resources.pink_title;
            PlayerColorTeamNames[(int)PlayerColor.Orange] = Resources.orange_title;
            PlayerColorTeamNames[(int)PlayerColor.Cyan] = Resources.cyan_title;
            PlayerColorTeamNames[(int)PlayerColor.None] = Resources.none_title;

            PlayerColorNames[(int)PlayerColor.Red] = Resources.red;
            PlayerColorNames[(int)PlayerColor.Blue] = Resources.blue;
            PlayerColorNames[(int)PlayerColor.Green] = Resources.green;
            PlayerColorNames[(int)PlayerColor.Yellow] = Resources.yellow;
            PlayerColorNames[(int)PlayerColor.Purple] = Resources.purple;
            PlayerColorNames[(int)PlayerColor.Pink] = Resources.pink;
            PlayerColorNames[(int)PlayerColor.Orange] = Resources.orange;
            PlayerColorNames[(int)PlayerColor.Cyan] = Resources.cyan;
            PlayerColorNames[(int)PlayerColor.None] = Resources.no_color;

            PlayerColorTeamDescriptions[(int)PlayerColor.Red] = Resources.red_desc;
            PlayerColorTeamDescriptions[(int)PlayerColor.Blue] = Resources.blue_desc;
            PlayerColorTeamDescriptions[(int)PlayerColor.Green] = Resources.green_desc;
            PlayerColorTeamDescriptions[(int)PlayerColor.Yellow] = Resources.yellow_desc;
            PlayerColorTeamDescriptions[(int)PlayerColor.Purple] = Resources.purple_desc;
            PlayerColorTeamDescriptions[(int)PlayerColor.Pink] = Resources.pink_desc;
            PlayerColorTeamDescriptions[(int)PlayerColor.Orange] = Resources.orange_desc;
            PlayerColorTeamDescriptions[(int)PlayerColor.Cyan] = Resources.cyan_desc;
            PlayerColorTeamDescriptions[(int)PlayerColor.None] = Resources.none_desc;


            TeamDescriptions[(int)PlayerTeamType.Red] = Resources.redteam_desc;
            TeamDescriptions[(int)PlayerTeamType.Blue] = Resources.blueteam_desc;
            TeamDescriptions[(int)PlayerTeamType.Green] = Resources.greenteam_desc;
            TeamDescriptions[(int)PlayerTeamType.None] = Resources.noneteam_desc;

            // PlayerThemeType is bit flags; the table lists Default first, then the themes in bit order.
            Func<PlayerThemeType, int> themeIndex = t => t == PlayerThemeType.Default ? 0 : (int)Math.Round(Math.Log((int)t, 2)) + 1;
            ThemeDescriptions[themeIndex(PlayerThemeType.Default)] = Resources.theme_default_desc;            
            ThemeDescriptions[themeIndex(PlayerThemeType.Evil)] = Resources.theme_evil_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Medieval)] = Resources.theme_medieval_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.HotRod)] = Resources.theme_hotrod_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Camo)] = Resources.theme_camo_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Brick)] = Resources.theme_brick_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Toxic)] = Resources.theme_toxic_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Carnival)] = Resources.theme_carnival_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.DETOUR)] = Resources.theme_detour_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Holy)] = Resources.theme_holy_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Hippy)] = Resources.theme_hippy_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Girly)] = Resources.theme_girly_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Aquarium)] = Resources.theme_aquarium_desc;
            ThemeDescriptions[themeIndex(PlayerThemeType.Skeleton)] = Resources.theme_skeleton_desc;
        }

        public Texture2D GetThemeTexture
        {
            get
            {
                // Each theme value maps to one content path. Any value not listed, including a
                // combination of flags, loads the default skin.
                if (Theme == PlayerThemeType.Default)
                    return Content.Load<Texture2D>("GUI\\truckskin_default");
                else if (Theme == PlayerThemeType.HotRod)
                    return Content.Load<Texture2D>("GUI\\truckskin_hotrod");
                else if (Theme == PlayerThemeType.Medieval)
                    return Content.Load<Texture2D>("GUI\\truckskin_medieval");                
                else if (Theme == PlayerThemeType.Evil)
                    return Content.Load<Texture2D>("GUI\\truckskin_evil");
                else if (Theme == PlayerThemeType.Camo)
                    return Content.Load<Texture2D>("GUI\\truckskin_camo");
                else if (Theme == PlayerThemeType.Brick)
                    return Content.Load<Texture2D>("GUI\\truckskin_brick");
                else if (Theme == PlayerThemeType.Toxic)
                    return Content.Load<Texture2D>("GUI\\truckskin_toxic");
                else if (Theme == PlayerThemeType.Carnival)
                    return Content.Load<Texture2D>("GUI\\truckskin_carnival");
                else if (Theme == PlayerThemeType.DETOUR)
                    return Content.Load<Texture2D>("GUI\\truckskin_detour");
                else if (Theme == PlayerThemeType.Holy)
                    return Content.Load<Texture2D>("GUI\\truckskin_holy");
                else if (Theme == PlayerThemeType.Hippy)
                    return Content.Load<Texture2D>("GUI\\truckskin_hippy");
                else if (Theme == PlayerThemeType.Girly)
                    return Content.Load<Texture2D>("GUI\\truckskin_girly");
                else if (Theme == PlayerThemeType.Aquarium)
                    return Content.Load<Texture2D>("GUI\\truckskin_aquarium");
                else if (Theme == PlayerThemeType.Skeleton)
                    return Content.Load<Texture2D>("GUI\\truckskin_skeleton");
                else if(Theme == PlayerThemeType.Valentine)
                    return Content.Load<Texture2D>("GUI\\truckskin_valentine");
                else
                    // Fallback to default theme
                    return Content.Load<Texture2D>("GUI\\truckskin_default");
            }
        }

             

        #region MenuItemChange
        public void MenuItemChanged(System.Object sender, EventArgs e)
        {
            // The blueprint is cleared first, so a menu item with no matching branch leaves the
            // player with none.
            TheBlueprint = null;

            InGameIconButtonComponent c = (VerticalCategoryIcons.FocusItem as InGameIconButtonComponent);

            // This return skips UpdateBlueprintIf, leaving TheBlueprint null without the update
            // call.
            if (c == null) return;

            // The button's ClientInt is read as the menu item id, and the dictionary lookup below
            // takes precedence over every explicit branch.
            Player.MenuItemId m = (Player.MenuItemId)c.ClientInt;

            if (Player.MenuItemIdToSimpleTileBlueprintModelId.ContainsKey(m))
            {
                // A leading "-" means the rest is a model id built with the flag pair true, false.
                // For example, "-12" gives model 12. int.Parse throws if the rest is not a number.
                if (MenuItemIdToSimpleTileBlueprintModelId[m].StartsWith("-"))
                {
                    TheBlueprint = new SimpleTileBlueprint(this, int.Parse(Player.MenuItemIdToSimpleTileBlueprintModelId[m].Substring(1)), true, false);
                }
                else if (MenuItemIdToSimpleTileBlueprintModelId[m].StartsWith("*"))
                {
                    // A leading "*" builds the same model with both flags true.
                    TheBlueprint = new SimpleTileBlueprint(this, int.Parse(Player.MenuItemIdToSimpleTileBlueprintModelId[m].Substring(1)), true, true);
                }
                else
                {
                    // An unprefixed entry is parsed whole and its blueprint is marked to be placed
                    // as road.
                    TheBlueprint = new SimpleTileBlueprint(this, int.Parse(Player.MenuItemIdToSimpleTileBlueprintModelId[m]));
                    ((TheBlueprint as SimpleTileBlueprint)).PlaceAsRoad = true;
                }
            }

            else if (m == MenuItemId.BuildRoad)
            {
                SetupBuildRoadBlueprint();
            }
            else if (m == MenuItemId.BuildBridge)
            {
                TheBlueprint = new BridgeBlueprint(this);
            }
            else if (m == MenuItemId.EditorBuildDamagedBridge)
            {
                TheBlueprint = new BridgeBlueprint(this, true);
            }
            else if (m == MenuItemId.BuildGroundTurret)
            {
                TheBlueprint = new GroundTurretBlueprint(this);
            }
            else if (m == MenuItemId.BuildAirTurret)
            {
                TheBlueprint = new AirTurretBlueprint(this);
            }
            else if (m == MenuItemId.Nails)
            {
                TheBlueprint = new NailsBlueprint(this);
            }
            else if (m == MenuItemId.SmallBomb)
            {
                TheBlueprint = new DynamiteBlueprint(this);
            }
            else if (m == MenuItemId.BuildDonutShop)
            {
                TheBlueprint = new DonutShopBlueprint(this);
            }
            else if (m == MenuItemId.BuildScannerTower)
            {
                TheBlueprint = new ScannerTowerBlueprint(this);
            }
            else if (m == MenuItemId.EditorFactory)
            {
                TheBlueprint = new FactoryBlueprint(this);
            }
            else if (m == MenuItemId.BuildTunnel)
            {
                TheBlueprint = new TunnelBlueprint(this);
            }

            // This runs on every path that got past the focus check, including when no branch
            // matched and TheBlueprint is null.
            UpdateBlueprintIf();
        }



        #endregion

    }
}
