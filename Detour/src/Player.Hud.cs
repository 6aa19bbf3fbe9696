/*
 * Draws one player's in-game heads-up display: fill bars and upgrade marks over turret, tunnel,
 * garage and gold-mine tiles, health bars over trucks, rotating hints under the camera cone, a
 * centred minimap, an item-info popup, the end-of-game win/lose popup, and the cost and coin
 * odometers beside the vertical category icon menu. World positions are turned into screen pixels
 * by WorldToScreen, usually passed through DrawContext.PixelsToVirtual, and then drawn through
 * DetourBase.Sd. Most methods draw into a batch that is already open, while DrawTruckTeltales
 * opens and closes its own. Shared state carries across frames: WinLoseTexture is picked once and
 * kept, WinLosePopupTimer grows each frame, and Gm.ShowHintsIdx moves to the next hint at each
 * hint window. UpdateVerticalCategoryIconOdos places and updates the odometers, and
 * DrawIconMenuDecorations calls it before drawing them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.GamePlay;
using Detour.Communicators;
using Detour.Sfx;
using Detour.Screens;
using Detour.ScreenComponents;
using Detour.Properties;

namespace Detour
{
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
        /// <summary>
        /// Draws a tile's fill bar and, in turret defense with a menu item focused, one row per
        /// upgrade: an icon tinted by affordability plus a level label. The focus tile shows every
        /// row, and other tiles show only the row for the upgrade selected in the menu.
        /// </summary>
        private void DrawTurretTelltale(Tile t)
        {
            // Projects a point 450 world units above the tile along Y, so the marks float over the
            // model and not on the ground.
            Point v = DrawContext.PixelsToVirtual(WorldToScreen(t.LocationWorld + new Vector3(0, 450f, 0)));
            Vector2 drawLoc = new Vector2((float)v.X, (float)(v.Y - 100));
            bool isFocusTile = FocusTile == t;
            
            // When tile trackers exist and the current focus tile is fogged, nothing is drawn,
            // whichever tile t is.
            if (TileTrackers != null)
            {
                if (IsFoggy(FocusTile)) return;
            }
            
            // The outline frame is drawn first and the coloured fill goes over it, offset by the
            // same (-18, 15).
            DetourBase.Sd.Draw(DrawContext, ShieldBarOut, drawLoc + new Vector2(-18, 15), Color.White);
            
            // ShieldValue is scaled out of 100. With a 64 px bar and a shield of 25, height is 16.
            // The fill rectangle starts at Height - height, so it rises from the bottom edge, and
            // ThermalColor gets the same 0.25 fraction.
            int height = (int)(ShieldBarIn.Height * t.ShieldValue / 100f);
            float heatIndex = t.ShieldValue / 100f;
            DetourBase.Sd.Draw(DrawContext, ShieldBarIn,
                new Rectangle((int)drawLoc.X - 18, (int)drawLoc.Y + ShieldBarIn.Height - height + 15, ShieldBarIn.Width, height),
                ColorUtil.ThermalColor(heatIndex));
                
            // Upgrade rows appear only in turret defense, and only while the vertical menu has a
            // focused item whose id can be read as a MenuItemId.
            if (Gm.IsTurretDefense && VerticalCategoryIcons.FocusItem != null)
            {
                
                Color markColor = Color.Chartreuse;
                int menuId = GetSelectedItemId();
                float upgCost = UpgradeTurrets.TurretUpgradeCost(t.BoardX, t.BoardY, ((MenuItemId)menuId));
                
                // Yellow means the upgrade cannot be applied here, red means it can but costs more
                // than Coins, and chartreuse means it is affordable. GetTurretTeltaleColor applies
                // the same order to each row.
                if (!UpgradeTurrets.CanUpgrade(t.BoardX, t.BoardY, (MenuItemId)menuId))
                {
                    markColor = Color.Yellow;
                }
                else
                {
                    upgCost = UpgradeTurrets.TurretUpgradeCost(t.BoardX, t.BoardY, (MenuItemId)menuId);
                    if (upgCost > this.Coins)
                    {
                        markColor = Color.Red;
                    }
                }
                
                // Level labels sit 32 px to the right of each row's icon.
                Vector2 levelLoc = drawLoc + new Vector2(32, 0);
                
                // Armor is the first row and is shown for any tile kind. The damage, range and
                // rate-of-fire rows below need t.IsAnyTurret.
                if (isFocusTile || menuId == (int)MenuItemId.UpgradeTurretArmor)
                {
                    markColor = GetTurretTeltaleColor(t, MenuItemId.UpgradeTurretArmor);
                    DetourBase.Sd.Draw(DrawContext, UpgradeTurretArmorTexture, drawLoc, markColor);
                    DrawTurretTeltaleSingleLabel(t, levelLoc, markColor, Properties.Resources.upgrade_turret_armor_label, t.TurretUpgradeLevelArmor);
                }
                
                if (t.IsAnyTurret)
                {
                    // The 25 px step comes before each check, so a hidden row still takes up its
                    // slot and every upgrade keeps a fixed vertical position.
                    drawLoc = drawLoc + new Vector2(0f, 25f);
                    levelLoc = levelLoc + new Vector2(0f, 25f);
                    
                    if (isFocusTile || menuId == (int)MenuItemId.UpgradeTurretDamage)
                    {
                        markColor = GetTurretTeltaleColor(t, MenuItemId.UpgradeTurretDamage);
                        DetourBase.Sd.Draw(DrawContext, UpgradeTurretDamageTexture, drawLoc, markColor);
                        DrawTurretTeltaleSingleLabel(t, levelLoc, markColor, Properties.Resources.upgrade_turret_damage_label, t.TurretUpgradeLevelDamage);
                    }
                    
                    drawLoc = drawLoc + new Vector2(0f, 25f);
                    levelLoc = levelLoc + new Vector2(0f, 25f);
                    
                    if (isFocusTile || menuId == (int)MenuItemId.UpgradeTurretRange)
                    {
                        markColor = GetTurretTeltaleColor(t, MenuItemId.UpgradeTurretRange);
                        DetourBase.Sd.Draw(DrawContext, UpgradeTurretRangeTexture, drawLoc, markColor);
                        DrawTurretTeltaleSingleLabel(t, levelLoc, markColor, Properties.Resources.upgrade_turret_range_label, t.TurretUpgradeLevelRange);
                    }
                    
                    drawLoc = drawLoc + new Vector2(0f, 25f);
                    levelLoc = levelLoc + new Vector2(0f, 25f);
                    
                    if (isFocusTile || menuId == (int)MenuItemId.UpgradeTurretRateOfFire)
                    {
                        markColor = GetTurretTeltaleColor(t, MenuItemId.UpgradeTurretRateOfFire);
                        DetourBase.Sd.Draw(DrawContext, UpgradeTurretRateOfFireTexture, drawLoc, markColor);
                        DrawTurretTeltaleSingleLabel(t, levelLoc, markColor, Properties.Resources.upgrade_turret_rate_of_fire_label, t.TurretUpgradeLevelRateOfFire);
                    }
                }
            }
        }

        /// <summary>
        /// Draws only the fill bar for a tunnel tile, 25 px further left than the turret bar, using
        /// the same shield-out-of-100 scaling.
        /// </summary>
        private void DrawTunnelTelltale(Tile t)
        {
            Point v = DrawContext.PixelsToVirtual(WorldToScreen(t.LocationWorld + new Vector3(0, 450f, 0)));
            Vector2 drawLoc = new Vector2((float)(v.X - 25), (float)(v.Y - 100));
            Tile currFocusTile = FocusTile;
            
            DetourBase.Sd.Draw(DrawContext, ShieldBarOut, drawLoc + new Vector2(-18, 15), Color.White);
            
            float heatIndex = t.ShieldValue / 100f;
            int height = (int)(ShieldBarIn.Height * t.ShieldValue / 100f);
            
            DetourBase.Sd.Draw(DrawContext, ShieldBarIn,
                new Rectangle((int)drawLoc.X - 18, (int)drawLoc.Y + ShieldBarIn.Height - height + 15, ShieldBarIn.Width, height),
                ColorUtil.ThermalColor(heatIndex));
        }

        /// <summary>
        /// Draws a garage bar that fills as the garage cooldown runs down.
        /// </summary>
        private void DrawGarageTelltale(Tile t)
        {
            Point v = DrawContext.PixelsToVirtual(WorldToScreen(t.LocationWorld + new Vector3(0, 450f, 0)));
            Vector2 drawLoc = new Vector2((float)(v.X - 25), (float)(v.Y - 100));
            Tile currFocusTile = FocusTile;
            
            DetourBase.Sd.Draw(DrawContext, ShieldBarOut, drawLoc + new Vector2(-18, 15), Color.White);
            
            // If CalcCooldown(5) returned 4, the divisor would be 4 * 2 + 2 = 10. A cooldown of 10
            // then gives 0 (empty bar), 5 gives 0.5, and 0 gives a full bar.
            float heatIndex = 1.0f - (t.GarageCooldown / (CalcCooldown(5) * 2f + 2f));
            int height = (int)(ShieldBarIn.Height * heatIndex);
            
            DetourBase.Sd.Draw(DrawContext, ShieldBarIn,
                new Rectangle((int)drawLoc.X - 18, (int)drawLoc.Y + ShieldBarIn.Height - height + 15, ShieldBarIn.Width, height),
                ColorUtil.ThermalColor(heatIndex));
        }
        
        /// <summary>
        /// Draws a gold-mine bar showing the share of capacity still left, so it shrinks as the
        /// mine is worked.
        /// </summary>
        private void DrawGoldmineTelltale(Tile t)
        {
            Point v = DrawContext.PixelsToVirtual(WorldToScreen(t.LocationWorld + new Vector3(0, 450f, 0)));
            Vector2 drawLoc = new Vector2((float)(v.X - 25), (float)(v.Y - 100));
            Tile currFocusTile = FocusTile;
            
            DetourBase.Sd.Draw(DrawContext, ShieldBarOut, drawLoc + new Vector2(-18, 15), Color.White);
            
            // The fraction is capacity left over total capacity. The same value sets both the bar
            // height and the thermal colour.
            float heatIndex = t.GoldMineCapacityLeft / t.GoldMineCapacity;
            int height = (int)(ShieldBarIn.Height * heatIndex);
            
            DetourBase.Sd.Draw(DrawContext, ShieldBarIn,
                new Rectangle((int)drawLoc.X - 18, (int)drawLoc.Y + ShieldBarIn.Height - height + 15, ShieldBarIn.Width, height),
                ColorUtil.ThermalColor(heatIndex));
        }
        
        /// <summary>
        /// Formats label with val as its argument and draws it three times. The black copies one
        /// pixel up-left and one pixel down-right give an outline so the coloured text stays
        /// readable over the 3D scene.
        /// </summary>
        private void DrawTurretTeltaleSingleLabel(Tile t, Vector2 pos, Color c, string label, int val)
        {
            string text = String.Format(label, val);
            DetourBase.Sd.DrawString(DrawContext, DetourBase.Gm.Font22, text, pos + new Vector2(-1, -1), Color.Black);
            DetourBase.Sd.DrawString(DrawContext, DetourBase.Gm.Font22, text, pos + new Vector2(1, 1), Color.Black);
            DetourBase.Sd.DrawString(DrawContext, DetourBase.Gm.Font22, text, pos, c);
        }
        
        /// <summary>
        /// Checks in order: an upgrade that cannot be applied is yellow whatever it costs, an
        /// unaffordable one is red, and anything else is chartreuse.
        /// </summary>
        private Color GetTurretTeltaleColor(Tile t, MenuItemId id)
        {
            if (!UpgradeTurrets.CanUpgrade(t.BoardX, t.BoardY, id)) return Color.Yellow;
            if (UpgradeTurrets.TurretUpgradeCost(t.BoardX, t.BoardY, id) > this.Coins) return Color.Red;
            return Color.Chartreuse;
        }
        
        /// <summary>
        /// Draws a health bar beside each truck that is not exploding, inside its own begin/end
        /// batch pair.
        /// </summary>
        public void DrawTruckTeltales()
        {
            Gm.BeginDrawDefault("DrawTruckTeltales");
            
            foreach (Truck t in Gm.TowerAI.Trucks)
            {
                if (!t.IsExploding)
                {
                    Point screenPos = DrawContext.PixelsToVirtual(WorldToScreen(t.LocationWorld));
                    // The bar sits 60 px right of and 60 px above the truck's projected position.
                    screenPos.X = screenPos.X + 60;
                    screenPos.Y = screenPos.Y - 60;
                    
                    DetourBase.Sd.Draw(DrawContext, ShieldBarOut,
                        new Vector2(screenPos.X, screenPos.Y), Color.White);
                        
                    // HitPoints is multiplied straight by the frame height, so it is read as a 0
                    // to 1 fraction. For example, 0.5 on a 64 px frame gives a 32 px fill rising
                    // from the bottom, tinted with PlayerColorValues[1].
                    int height = (int)(t.HitPoints * ShieldBarOut.Height);
                    DetourBase.Sd.Draw(DrawContext, ShieldBarIn,
                        new Rectangle(screenPos.X, screenPos.Y + ShieldBarIn.Height - height, ShieldBarIn.Width, height),
                        PlayerColorValues[1]);
                }
            }
            
            Gm.EndDrawDefault();
        }
        
        /// <summary>
        /// Draws one hint line under the camera cone. A hint about the focus tile comes first, and
        /// otherwise a hint from a rotating list is shown during periodic windows.
        /// </summary>
        public void DrawConeHintsIf()
        {
            // No hints are drawn when hints are off, during the startup countdown, while a talking
            // head is deployed, or in turret defense or survival modes.
            if (!Gm.ShowHints || Gm.IsInStartupCountdown || Sc.IsAnyTalkingHeadDeployed || Gm.IsTurretDefense || Gm.IsSurvival)
            {
                return;
            }
            
            // Game time is cut into 15-second slots, and every fourth slot is a hint window, so
            // hints show for 15 s of each minute. At 62 s, 62 / 15 gives 4 and 4 % 4 is 0, so
            // hints show. At 37 s the slot is 2, so they do not.
            bool showHints = (((int)(Detour.Gt.TotalGameTime.TotalSeconds / 15.0) % 4) == 0);
            
            // The tracker only changes on a window edge, so ShowHintsIdx grows once as each window
            // opens, and each window shows the next hint in the list.
            if (Gm.ShowGeneralHintsTracker != showHints)
            {
                Gm.ShowGeneralHintsTracker = showHints;
                if (showHints) Gm.ShowHintsIdx = Gm.ShowHintsIdx + 1;
            }
            
            Tile ft = FocusTile;
            string hintString = null;
            
            // Tile-specific hints need the focus tile to be unfogged. They come first and stop the
            // rotating hints from showing.
            if (Gm.IsPlaying && !IsFoggy(FocusTile))
            {
                if (ft.IsRocky)
                {
                    hintString = XResource("conehint_bulldoze", "pc_conehint_bulldoze");
                }
                else if (ft.IsCity)
                {
                    hintString = XResource("conehint_city", "pc_conehint_city");
                }
                else if (ft.IsTrees)
                {
                    hintString = XResource("conehint_tree", "pc_conehint_tree");
                }
            }
            else if (Gm.IsEditing && !IsFoggy(FocusTile))
            {
                if (ft.IsFactory)
                {
                    hintString = Properties.Resources.conehint_editor_factory;
                }
            }
            
            // Rotating hints fill in only when no tile hint applies and a hint window is open.
            if (hintString == null)
            {
                if (showHints && Gm.IsPlaying)
                {
                    // Play mode cycles through 15 hints, so ShowHintsIdx 16 gives index 1.
                    int hintIdx = Gm.ShowHintsIdx % 15;
                    
                    if (hintIdx == 0)
                        hintString = Properties.Resources.conehint_buildroads;
                    else if (hintIdx == 1)
                        hintString = Properties.Resources.conehint_quick;
                    else if (hintIdx == 2)
                        hintString = Properties.Resources.conehint_speed;
                    else if (hintIdx == 3)
                        hintString = Properties.Resources.conehint_stopenemy;
                    else if (hintIdx == 4)
                        hintString = Properties.Resources.conehint_blockenemy;
                    else if (hintIdx == 5)
                        hintString = Properties.Resources.pc_conehint_minimap;
                    else if (hintIdx == 6)
                        hintString = Properties.Resources.pc_conehint_fast;
                    else if (hintIdx == 7)
                        hintString = Properties.Resources.pc_conehint_zoom;
                    else if (hintIdx == 8)
                        hintString = Properties.Resources.pc_conehint_tips;
                    else if (hintIdx == 9)
                        hintString = Properties.Resources.pc_conehint_options;
                    else if (hintIdx == 10)
                        hintString = Properties.Resources.pc_conehint_surplus;
                    else if (hintIdx == 11)
                        hintString = Properties.Resources.pc_conehint_goldmines;
                    else if (hintIdx == 12)
                        hintString = Properties.Resources.pc_conehint_sneak;
                    else if (hintIdx == 13)
                        hintString = Properties.Resources.pc_conehint_nails;
                    else if (hintIdx == 14)
                        hintString = Properties.Resources.pc_conehint_donutshop;
                }
                else if (showHints && Gm.IsEditing)
                {
                    // Editor mode cycles through three hints with the same index.
                    int hintIdx = Gm.ShowHintsIdx % 3;
                    
                    if (hintIdx == 0)
                        hintString = XResource("conehint_editor_factory", "pc_conehint_editor_factory");
                    else if (hintIdx == 1)
                        hintString = XResource("conehint_editor_hold", "pc_conehint_editor_hold");
                    else if (hintIdx == 2)
                        hintString = XResource("conehint_editor_symmetry", "pc_conehint_editor_symmetry");
                }
            }
            
            if (hintString != null)
            {
                // The hint is placed 10 px below the projected look-at point. That point goes
                // straight to the batch as raw screen pixels, without PixelsToVirtual.
                Point coneTop = WorldToScreen(LookAtPoint + new Vector3(0f, 0f, 0f));
                Point hintPos = new Point(coneTop.X, coneTop.Y + 10);
                
                // The background bar starts 40 px left of the text and is 90 px wider than the
                // measured string, with a fixed height of 30.
                Vector2 size = Detour.MeasureStringSafe(Gm.Font18, hintString);
                DetourBase.Sd.Draw(DrawContext, Detour.ButtonBarMiddle,
                new Rectangle(hintPos.X - 40, hintPos.Y, ((int)size.X + 90), 30), Color.White);
                Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font18, hintPos.X, hintPos.Y, hintString);
            }
        }
        
        /// <summary>
        /// Projects a world point through the camera's projection and view with an identity world
        /// matrix. Depth is dropped and X and Y are cut down to whole viewport pixels.
        /// </summary>
        public Point WorldToScreen(Vector3 worldCoords)
        {
            Matrix matrix = Matrix.Identity;
            Vector3 v = Gm.GraphicsDevice.Viewport.Project(worldCoords, camera.Projection, camera.View, matrix);
            return new Point((int)v.X, (int)v.Y);
        }
        
        /// <summary>
        /// Draws the minimap over a frame texture, both centred on Gm.ScreenRect, while the minimap
        /// toggle is on and post-game stats are not shown.
        /// </summary>
        public void DrawMinimapIf()
        {
            if (ShowMinimap && !ShowPostGameStats)
            {
                Texture2D t = Gm.Content.Load<Texture2D>("GUI\\Factoryselect");
                
                DetourBase.Sd.Draw(DrawContext, t,
                    new Rectangle(Gm.ScreenRect.X + Gm.ScreenRect.Width / 2 - t.Width / 2,
                              Gm.ScreenRect.Y + Gm.ScreenRect.Height / 2 - t.Height / 2,
                              t.Width,
                              t.Height),
                    new Rectangle(0, 0, t.Width, t.Height),
                    Color.White);
                    
                // MINIMAP_SIZE / 2 is taken from the screen centre so the map's square lines up
                // with the centred frame.
                Sc.DrawMinimap(Gm.ScreenRect.X + Gm.ScreenRect.Width / 2 - Scenario.MINIMAP_SIZE / 2,
                           Gm.ScreenRect.Y + Gm.ScreenRect.Height / 2 - Scenario.MINIMAP_SIZE / 2,
                           this, true);
            }
        }
        
        /// <summary>
        /// Shows an item-info popup for the given menu icon while the ItemInfo binding is held. It
        /// is skipped with no icon, after a winner is set, outside editing and play, and while the
        /// chat input screen is current.
        /// </summary>
        private void DrawHelpTextPopupIf(InGameIconButtonComponent icon)
        {
            if (icon == null || Gm.HasWinner) return;
            
            if (Gm.IsEditing || Gm.IsPlaying)
            {
                if (Gm.CurrentScreen != ChatInput.Singelton && IsHeld(KeyBinding.BindingCode.ItemInfo))
                {
                    // The popup frame is centred in this player's view area. The item box and icon
                    // sit at offset (210, 40), and the description text at (64, 119).
                    int x = this.ViewArea.AbsoluteCenterX - FactorySel.Width / 2;
                    int y = this.ViewArea.AbsoluteCenterY - FactorySel.Height / 2;
                    
                    DetourBase.Sd.Draw(DrawContext, FactorySel, new Vector2((float)x, (float)y), Color.White);
                    DetourBase.Sd.Draw(DrawContext, ItemBox, new Vector2((float)(x + 210), (float)(y + 40)), Color.White);
                    
                    // A 3D button renders its model between its own end/begin pair. The final
                    // Begin reopens a batch so the caller's later draws and its own EndDrawDefault
                    // still pair up.
                    if (icon is InGame3DButtonComponent i3d)
                    {
                        Gm.EndDrawDefault();
                        Gm.BeginDrawDefault("help popup 3d model");
                        i3d.DrawRotationModelIcon(x + 210, y + 40, Color.White);
                        Gm.EndDrawDefault();
                        Gm.BeginDrawDefault("help popup 3d model");
                    }
                    else
                    {
                        DetourBase.Sd.Draw(DrawContext, icon.TextureNormal, new Vector2((float)(x + 210), (float)(y + 40)), Color.White);
                    }
                    
                    Gm.DrawStringInCurrentBatch(DrawContext, Gm.TheStringDrawerFactorySelect, Gm.Font18, x + 64, y + 119, Color.White, icon.Description);
                }
            }
        }
        
        /// <summary>
        /// Common HUD elements are drawn only by the box leader, and only until a winner is set.
        /// </summary>
        private void DrawCommonHudIf()
        {
            if (this.IsBoxLeader && !Gm.HasWinner)
            {
                DrawCommonHUDElements();
            }
        }
        
        /// <summary>
        /// Draws the end-of-game popup on the game wrapper screen once a winner tag is set: a win
        /// or lose picture, a result message, and after 6 s an exit or retry prompt.
        /// </summary>
        private void DrawWinLosePopupIf()
        {
            if (Screens.GameWrapperClient.Singelton == Gm.CurrentScreen && Gm.WinnerGamertag != null)
            {
                EnsureWinLoseTexture();
                
                float texScale = 1f;
                SpriteFont font = Gm.Font24Bold;
                
                // With more than one local player sharing the screen, the picture is drawn at half
                // size with a smaller font.
                if (Gm.LocalRealPlayersCount > 1)
                {
                    texScale = 0.5f;
                    font = Gm.Font18;
                }
                
                // The timer grows by the frame delta. While a dialog is showing it is held at
                // 5.25, which is under the 5.5 picture cutoff and the 6 prompt threshold, so the
                // picture stays and the prompt stays hidden.
                if (!Scenario.IsDialogShowing)
                {
                    WinLosePopupTimer += DetourBase.DeltaT;
                }
                else
                {
                    WinLosePopupTimer = 5.25f;
                }
                
                // Centres the scaled picture in the view area and lifts it 30 px to leave room for
                // the message below.
                Point texPos = new Point(this.ViewArea.AbsoluteCenterX - (int)(WinLoseTexture.Width * texScale / 2f),
                                         this.ViewArea.AbsoluteCenterY - (int)(WinLoseTexture.Height * texScale / 2f) - 30);
                                         
                // The picture is shown for the first 5.5 s, after which only the text lines
                // remain.
                if (WinLosePopupTimer < 5.5f)
                {
                    DetourBase.Sd.Draw(DrawContext, WinLoseTexture,
                        new Rectangle(texPos.X, texPos.Y, (int)(WinLoseTexture.Width * texScale), (int)(WinLoseTexture.Height * texScale)),
                        Color.White);
                }
                
                string winMsg = null;
                
                // The "TimeOut" winner tag means the game ended with no winner.
                if (Gm.WinnerGamertag == "TimeOut")
                {
                    winMsg = Properties.Resources.no_winner_announcement;
                }
                else if (Gm.IsSurvival)
                {
                    // A lone player gets a score-only message; with more players the highest score
                    // among all players is shown with its holder's tag.
                    if (Gm.Players.Count == 1)
                    {
                        winMsg = String.Format(Properties.Resources.game_over_single_player_turret_defense, Gm.ALocalGamer.Stats.Score.ToString());
                    }
                    else
                    {
                        // The search starts at score 0 with the local gamer's tag. Because the
                        // test is strict, a tie keeps the earlier player, and if no score is above
                        // 0 the local tag is shown with 0.
                        int highScore = 0;
                        string name = Gm.ALocalGamer.GamerTag;
                        for (int i = 0; i < Gm.Players.Count; i++)
                        {
                            if (highScore < Gm.Players[i].Stats.Score)
                            {
                                highScore = Gm.Players[i].Stats.Score;
                                name = Gm.Players[i].GamerTag;
                            }
                        }
                        winMsg = String.Format(Properties.Resources.game_over_multi_player_turret_defense, name, highScore.ToString());
                    }
                }
                else if (Gm.GameType == Detour.GameTypeType.FreeForAll || Gm.IsTurretDefense)
                {
                    Player p = Gm.FindPlayerByGamerTag(Gm.WinnerGamertag);
                    AnnouncementItem ann = null;
                    
                    // Turret defense reports the local gamer's score. Otherwise the winner's
                    // cleaned tag is shown, tinted by the winner's position colour, or by
                    // PlayerColorValues[8] when no player has that tag.
                    if (Gm.IsTurretDefense)
                    {
                        ann = new AnnouncementItem("game_over_turret_defense", null, Gm.ALocalGamer.Stats.Score.ToString(), ref PlayerColorValues[8]);
                    }
                    else if (p == null)
                    {
                        ann = new AnnouncementItem("game_over_winner", null, Detour.SanitizeGamerTag(Gm.WinnerGamertag), ref PlayerColorValues[8]);
                    }
                    else
                    {
                        ann = new AnnouncementItem("game_over_winner", null, Detour.SanitizeGamerTag(Gm.WinnerGamertag), ref PlayerColorValues[(int)p.PositionColor]);
                    }
                    
                    winMsg = ann.FormatText(Color.White.ToVector4(), 1.0f, false);
                    string colorFix = ann.FormatText(Color.White.ToVector4(), 1.0f, false);
                }
                else
                {
                    Player p = Gm.FindPlayerByGamerTag(Gm.WinnerGamertag);
                    
                    // Team games show the winning team's message, and a winner tag with no
                    // matching player falls back to the team one message.
                    if (p == null) winMsg = Properties.Resources.team1_wins;
                    else if (p.PlayerTeam == PlayerPositionType.TeamOne) winMsg = Properties.Resources.team1_wins;
                    else if (p.PlayerTeam == PlayerPositionType.TeamTwo) winMsg = Properties.Resources.team2_wins;
                    else if (p.PlayerTeam == PlayerPositionType.TeamThree) winMsg = Properties.Resources.team3_wins;
                }
                
                // Control sequences are stripped before measuring, so centring uses the visible
                // width of the message.
                Vector2 strSize = Detour.MeasureStringSafe(font, StringDraw.RemoveControlSequencesButPad(winMsg));
                Point strPos = new Point(this.ViewArea.AbsoluteCenterX - (int)(strSize.X / 2f), texPos.Y + WinLoseTexture.Height + 5);
                
                Gm.DrawStringInCurrentBatchWithBlackBar(DrawContext, font, strPos.X, strPos.Y, Color.White, winMsg);
                
                // From 6 s a prompt goes 40 lines below the message. It is a retry prompt instead
                // when a tutorial was not won by this player, and it has PC-specific wording when
                // running on PC.
                if (WinLosePopupTimer >= 6f)
                {
                    string exitPrompt = Properties.Resources.b_to_exit_prompt;
                    if (Detour.IsPC) exitPrompt = Properties.Resources.pc_b_to_exit_prompt;
                    
                    if (Gm.IsTutorial && Gm.WinnerGamertag != this.GamerTag)
                    {
                        exitPrompt = Properties.Resources.x_to_retry_prompt;
                        if (Detour.IsPC) exitPrompt = Properties.Resources.pc_x_to_retry_prompt;
                    }
                    
                    strPos.Y += 40;
                    Gm.DrawStringInCurrentBatchWithBlackBar(DrawContext, Gm.Font24Bold, strPos.X - 40 + 1, strPos.Y + 2 + 1, Color.White, exitPrompt);
                }
            }
        }
        
        /// <summary>
        /// Picks the popup picture once. Later calls return early, so the same random picture stays
        /// for the whole popup.
        /// </summary>
        private void EnsureWinLoseTexture()
        {
            if (WinLoseTexture != null) return;
            
            if (Gm.WinnerGamertag == this.GamerTag || IsMyTeamWinner())
            {
                PickRandomWinTexture();
            }
            else
            {
                PickRandomLoseTexture();
            }
        }
        
        /// <summary>
        /// In free-for-all no team can win. Otherwise this player's team won when the winner's
        /// VirtualPosition equals this player's.
        /// </summary>
        private bool IsMyTeamWinner()
        {
            if (Gm.GameType == Detour.GameTypeType.FreeForAll) return false;
            
            Player p = Gm.FindPlayerByGamerTag(Gm.WinnerGamertag);
            if (p == null) return false;
            
            return p.VirtualPosition == this.VirtualPosition;
        }
        
        private void PickRandomLoseTexture()
        {
            // The upper bound of Random.Next is exclusive, so this gives 1 to 5, one value per
            // lose picture.
            int num = Detour.Rand.Next(1, 6);
            
            switch (num)
            {
                case 1: WinLoseTexture = YouLose1; break;
                case 2: WinLoseTexture = YouLose2; break;
                case 3: WinLoseTexture = YouLose3; break;
                case 4: WinLoseTexture = YouLose4; break;
                case 5: WinLoseTexture = YouLose5; break;
            }
        }
        
        private void PickRandomWinTexture()
        {
            // Random.Next(1, 4) gives 1, 2 or 3.
            int num = Detour.Rand.Next(1, 4);
            
            switch (num)
            {
                case 1: WinLoseTexture = YouWin1; break;
                case 2: WinLoseTexture = YouWin2; break;
                case 3: WinLoseTexture = YouWin3; break;
                case 4: WinLoseTexture = YouWin4; break;
                case 5: WinLoseTexture = YouWin5; break;
            }
        }
        
        private static void DrawCommonHUDElements()
        {
        }
        
        /// <summary>
        /// Returns the focused menu item's cost, or 0 when there is no focused icon or no cost
        /// delegate. It also draws the item tooltip 105 px above with a one-pixel black shadow. It
        /// anchors the cost odometer at (AbsoluteX + 245, AbsoluteY + 70) and the coin odometer 33
        /// px lower, then updates both.
        /// </summary>
        public int UpdateVerticalCategoryIconOdos()
        {
            int x = this.VerticalCategoryIcons.AbsoluteX + 245;
            int y = this.VerticalCategoryIcons.AbsoluteY + 70;
            int cost = 0;
            
            if (this.VerticalCategoryIcons.FocusItem is InGameIconButtonComponent context)
            {
                if (context.MoneyNeededDelegate != null)
                {
                    cost = (int)context.MoneyNeededDelegate(this);
                }
                
                if (context.Tooltip != null)
                {
                    Gm.DrawStringInCurrentBatch(this, Gm.Font18, x + 1, y - 105 + 1, Color.Black, context.Tooltip);
                    Gm.DrawStringInCurrentBatch(this, Gm.Font18, x, y - 105, Color.White, context.Tooltip);
                }
            }
            
            this.ItemCostOdo.ScreenLocationRightEdge = new Point(x, y);
            // Value is written only when it differs, then Update runs every frame. Coins is cut to
            // an int before it is compared.
            if (this.ItemCostOdo.Value != cost)
            {
                this.ItemCostOdo.Value = cost;
            }
            this.ItemCostOdo.Update();
            
            this.MyCoinsOdo.ScreenLocationRightEdge = new Point(x, y + 33);
            if (this.MyCoinsOdo.Value != (int)Coins)
            {
                this.MyCoinsOdo.Value = (int)Coins;
            }
            this.MyCoinsOdo.Update();
            
            return cost;
        }
        
        /// <summary>
        /// Draws the odometers and their labels to the right of the vertical category icons. Cost
        /// text turns red when it is above Coins. Mine and garage counters are drawn below when the
        /// scenario or mode has them.
        /// </summary>
        private void DrawIconMenuDecorations()
        {
            int x = this.VerticalCategoryIcons.AbsoluteX + 105;
            int y = this.VerticalCategoryIcons.AbsoluteY + 70;
            
            // Must run before the odometers are drawn so they have this frame's position and
            // values, and its return value sets the cost label.
            int cost = UpdateVerticalCategoryIconOdos();
            
            this.ItemCostOdo.Draw();
            Gm.DrawStringInCurrentBatch(this, Gm.Font18, x + 1, y + 1, Color.Black, Resources.ingame_cost, cost);
            Gm.DrawStringInCurrentBatch(this, Gm.Font18, x, y, cost <= this.Coins ? Color.White : Color.Red, Resources.ingame_cost, cost);
            
            this.MyCoinsOdo.Draw();
            Gm.DrawStringInCurrentBatch(this, Gm.Font18, x + 1, y + 30 + 1, Color.Black, Resources.ingame_credits, (int)this.Coins);
            Gm.DrawStringInCurrentBatch(this, Gm.Font18, x, y + 30, Color.White, Resources.ingame_credits, (int)this.Coins);
            
            int acquired = 0;
            // In survival and turret defense, acquired counts this player's recorded gold-mine
            // acquisitions. Other modes use MineCount.
            if (Gm.IsSurvival || Gm.IsTurretDefense)
            {
                acquired = this.Stats.GoldminesAcquired.Count;
            }
            else if (Gm.IsTurretDefense)
            {
                acquired = Gm.TowerAI.GoldMineCount;
            }
            else
            {
                acquired = this.MineCount();
            }
            
            // The mine counter shows while playing when the scenario has mines, or in survival or
            // turret defense even without any.
            if (Sc.MineCount > 0 || Gm.IsSurvival || Gm.IsTurretDefense)
            {
                if (Gm.IsPlaying)
                {
                    DetourBase.Sd.Draw(DrawContext, Tile.MineCountIcon, new Rectangle(x - 1, y - 1 + 70, 64, 64), Color.Black);
                    DetourBase.Sd.Draw(DrawContext, Tile.MineCountIcon, new Rectangle(x, y + 70, 64, 64), Color.White);
                    
                    Gm.DrawStringInCurrentBatch(this, Gm.Font22, x + 25, y + 110, Color.Black, acquired.ToString());
                    Gm.DrawStringInCurrentBatch(this, Gm.Font22, x + 25 - 1, y + 110 - 1, Color.White, acquired.ToString());
                }
            }
            
            int garage = GarageCount();
            // The garage counter sits 70 px right of the mine counter and needs both scenario
            // garages and play mode.
            if (Sc.GarageCount > 0 && Gm.IsPlaying)
            {
                DetourBase.Sd.Draw(DrawContext, Tile.GarageCountIcon, new Rectangle(x - 1 + 70, y - 1 + 70, 64, 64), Color.Black);
                DetourBase.Sd.Draw(DrawContext, Tile.GarageCountIcon, new Rectangle(x + 70, y + 70, 64, 64), Color.White);
                
                Gm.DrawStringInCurrentBatch(this, Gm.Font22, x + 98, y + 110, Color.Black, garage.ToString());
                Gm.DrawStringInCurrentBatch(this, Gm.Font22, x + 98 - 1, y + 110 - 1, Color.White, garage.ToString());
            }
        }
        
        /// <summary>
        /// Returns a point 255 px right of and 100 px below the icon menu's origin, in line with
        /// the coins label row drawn 30 px under the cost row.
        /// </summary>
        public Point CoinsOdoLocation()
        {
            int x = this.VerticalCategoryIcons.AbsoluteX + 105;
            int y = this.VerticalCategoryIcons.AbsoluteY + 70;
            int odoX = x + 150;
            
            return new Point(odoX, y + 30);
        }
    }
}
