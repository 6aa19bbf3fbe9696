/*
 * Shows an audio options screen with two sliders, one for music volume and one for sound-effect
 * volume, and a button back to the help-and-options screen. SetupMenuItems builds the panel and
 * starts each slider from the current volume in Gm. Moving a slider calls its callback, which
 * writes the new volume back to Gm and saves both the gamer preferences and the local settings.
 * Update keeps the music track matched to whether a game is being played, being edited or neither.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using PalmEngine;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework.GamerServices;

namespace Detour.Screens
{
    public class Audio : ScreenBase
    {
        /// <summary>
        /// Shared instance, built with no parent component when the type is first used.
        /// </summary>
        public static Audio Singelton = new Audio(null);

        public SliderComponent MusicSlider;
        public SliderComponent SfxSlider;

        public TextButtonComponent LeaveButton;

        public Audio(ScreenComponent parent)
            : base(parent, "Audio")
        {
            SetBackground();

            SetBackground("", Properties.Resources.howtoplay_background_texture, null);
            TheMenuBackgroundElement.Position = new Microsoft.Xna.Framework.Vector2(960, 590);

        }

        public override void OnEnter()
        {
            base.OnEnter();

            Gm.ALocalGamer.ForceIdleUntillAllMouseReleased = true;
            Gm.ALocalGamer.ForceIdleUntillAllButtonsReleased = true;

        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            TheMenuTitleElement = null;

            MainMenuBackground = new TextureComponent(this, Properties.Resources.howtoplay_background_texture, 908, 536);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;

            MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
            MainMenuButtonsList.OwnerPlayer = Gm.ALocalGamer;
            MainMenuButtonsList.LocationMethod = LocationMethodEnum.Centered;
            MainMenuButtonsList.Width = MainMenuBackground.Width - MainMenuButtonsList.X;
            MainMenuButtonsList.Height = MainMenuBackground.Height - MainMenuButtonsList.Y;
            MainMenuButtonsList.Y = 130;
            MainMenuButtonsList.LeftMargine = 250;

            MainMenuTitle = new LabelComponent(MainMenuBackground, "audiomenutitle");
            MainMenuTitle.LocationMethod = LocationMethodEnum.UpperCenter;
            MainMenuTitle.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
            MainMenuTitle.Y = 40;
            MainMenuTitle.TheFont = Gm.Font24Bold;


            UseUpDownAutoRepeat = true;
            
            // Both sliders share the same eleven steps, 0 to 10, and each step's label is its
            // number as text. Step n stands for a volume of n / 5, so the sliders cover volumes
            // from 0.0 to 2.0.
            List<float> TempList = new List<float>();
            List<string> TempStringList = new List<string>();

            for (int i = 0; i <= 10; i++)
            {
                TempList.Add(i);
                TempStringList.Add(i.ToString());
            }

            MusicSlider = new SliderComponent(MainMenuButtonsList, "audio_musicvolume", 
                TempList, TempStringList, true, MusicVolumeChangeCallback);
            // The stored volume is multiplied by 5 and truncated to pick a step. A volume of 1.0
            // gives step 5, and 0.97 gives 4.85, which truncates to step 4.
            MusicSlider.CurrentValue = (int)(Gm.MusicVol * 5f);
            MusicSlider.SetToolTip("audio_musicvolume_tooltip");
            
            SfxSlider = new SliderComponent(MainMenuButtonsList, "audio_soundfxvolume", 
                TempList, TempStringList, true, SfxVolumeChangeCallback);
            SfxSlider.CurrentValue = (int)(Gm.SfxVol * 5f);
            SfxSlider.SetToolTip("audio_soundfxvolume_tooltip");

            BOrBackButtonTarget = HelpAndOptions.Singelton;



            // The leave button is given the same target as BOrBackButtonTarget, so clicking it
            // switches to the help-and-options screen through SwitchScreenButtonCallback.
            LeaveButton = new TextButtonComponent
                (MainMenuBackground, "back_to_previous_menu_short", true, SwitchScreenButtonCallback, BOrBackButtonTarget);
            LeaveButton.SetMinWidth(200);
            LeaveButton.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
            LeaveButton.InvertTextColor = true;
            LeaveButton.LocationMethod = LocationMethodEnum.LowerLeft;
            LeaveButton.SetupDefaultFocusTexture();
            LeaveButton.X = 10;
            LeaveButton.Y = 70;
            LeaveButton.Id = "LeaveButton";
            LeaveButton.IsVisible = true;

            // Focus is cleared and then set on the music slider, so the panel opens with that
            // slider selected. Layout then places everything built above.
            MusicSlider.ClearFocus();
            MusicSlider.HasFocus = true;

            Layout();
        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);

            if (VerifySignedIn()) return;
        }

        public override void Update(bool idle)
        {
            

            // Requests the music for the current mode before the base update runs: "bgm" while
            // playing, "editor" while editing, and otherwise "menu" or "splash".
            if (Gm.IsPlaying)
                Gm.IfExpectedMusicPlay("bgm");
            else if (Gm.IsEditing)
                Gm.IfExpectedMusicPlay("editor");
            else
                Gm.IfExpectedMusicPlay("menu", "splash");


            base.Update(idle);

        }

        /// <summary>
        /// Turns the slider step back into a volume by dividing by 5, so step 7 gives 1.4, and
        /// applies it. It then saves the acting player's preferences and the local settings, so
        /// every change is stored at once.
        /// </summary>
        private void MusicVolumeChangeCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.SetMusicVolume(MusicSlider.CurrentValue / 5.0f);
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
        }

        /// <summary>
        /// Works like the music callback but for sound effects, so step 3 gives 0.6, followed by
        /// the same two saves.
        /// </summary>
        private void SfxVolumeChangeCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.SetSfxVolume(SfxSlider.CurrentValue / 5.0f);
            p.StoreGamerPrefs();
            Detour.StoreBoxLocalSettings();
       }
    }
}
