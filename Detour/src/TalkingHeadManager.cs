/*
 * Drives the portrait-and-bubble dialog overlay. After Speak, each Update eases the portrait
 * toward its target position and scale, reveals text, cycles the face frame and handles the
 * confirm button. Draw renders the face, the bubble, the revealed text and, on the left-side
 * instance only, the spinning bullseye. TakeOut, PutAway and PutRightHeadOffScreen only set
 * targets, which Update reaches over half a second. Face textures, bubble textures and the sound
 * map are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Detour.Tutorial.Script;
using Microsoft.Xna.Framework.Graphics;
using Detour.Sfx;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Detour.Properties;

namespace Detour
{
    /// <summary>
    /// Screen element showing the portrait of the current speaker
    ///  together with the talk bubble.
    ///  
    /// Speak() turns a resource tag into text revealed char by char,
    ///  a looping talk sound picked from the tag's prefix,
    ///  and the associated face animation.
    /// </summary>
    public class TalkingHeadManager:DetourBase
    {
        /// <summary>
        /// Fills the static tables once, before first use. Dictionary.Add throws on a repeated key
        /// and content loads throw on a missing asset, so either one surfaces as a type
        /// initialization failure.
        /// </summary>
        static TalkingHeadManager()
        {
            // Keys are the resource-tag prefix before the first underscore, as Speak extracts it;
            // values are sound cue names.
            resourceLeaderToSfx.Add("crease", "menu_creasetalk");

            resourceLeaderToSfx.Add("bridgit", "menu_bridgittalk");

            resourceLeaderToSfx.Add("edison", "menu_rovertalk");

            resourceLeaderToSfx.Add("officer", "menu_officertalk");

            resourceLeaderToSfx.Add("tewlep", "menu_tewleptalk");

            resourceLeaderToSfx.Add("captain", "menu_captaintalk");

            resourceLeaderToSfx.Add("tranny", "menu_trannytalk");

            resourceLeaderToSfx.Add("rush", "menu_rushtalk");

            // All actors
            AddFaceDef("crease");
            AddFaceDef("bridget");
            AddFaceDef("captain");
            AddFaceDef("edison");
            AddFaceDef("officer");
            AddFaceDef("rush");
            AddFaceDef("tewlep");
            AddFaceDef("tranny");

            // Crease also gets four hippie frames, keyed crease_hippie_0 to crease_hippie_3, which
            // Draw uses when AsHippie is set.
            for (int i = 0; i < 4; ++i)
            {
                NameToFaceTexture.Add("crease_hippie_" + i,
                    Gm.Content.Load<Texture2D>("GUI\\faces\\crease_hippie_" + i));
            }
        }

        public static Dictionary<string, string> resourceLeaderToSfx = new Dictionary<string, string>();
        public static Texture2D TalkBubble;
        public static Texture2D TalkBubbleRight;
        public static Texture2D TutorialBullseye;
        /// <summary>
        /// Current portrait position; Update moves it toward ScreenTargetLocation.
        /// </summary>
        public Vector2 ScreenLocation = CreasesCircleSpot;
        public Vector2 ScreenTargetLocation = CreasesCircleSpot;
        public float Scale = .5f;
        public float TargetScale = .5f;
        /// <summary>
        /// The bullseye starts above the top of the screen; Update copies any new target straight
        /// into BullseyeLocation without easing.
        /// </summary>
        public Vector2 BullseyeTarget = new Vector2(250, -200);
        public Vector2 BullseyeLocation = new Vector2(250, -200);


        Tutorial.Script.Actor TheActor;
        Tutorial.Script.EmotionType TheEmotion;
        public bool IsDeployed;
        public bool RightSide;
        public bool AsHippie;
        /// <summary>
        /// Face frames per second while talking; the frame is this rate times total game seconds,
        /// modulo 4.
        /// </summary>
        public static int ANIMATION_RATE = 16;
        public enum CreaseActivity { Idle, Talking }
        public enum CreaseMood { Neutral, Angry, Happy, Hippie, Worried }
        /// <summary>
        /// Keys take the form actor_emotion_frame in lower case, e.g. crease_angry_2. Draw builds
        /// the key from the Actor and EmotionType enum names, so every pair it may show needs all
        /// four frames loaded.
        /// </summary>
        public static Dictionary<string, Texture2D> NameToFaceTexture = new Dictionary<string, Texture2D>();
        public static Vector2 CreasesCircleSpot = new Vector2(210, 120);
        /// <summary>
        /// Seconds left in the current move; at zero or below the portrait snaps to its targets.
        /// </summary>
        public float TimeToLocation;
        /* animated position attraction thingy */
        int TalkingIdx;
        /// <summary>
        /// Live handle of the talk sound; it is disposed and replaced whenever it stops while
        /// TalkingSfx is set.
        /// </summary>
        SfxItem TalkSfx;
        public float BullseyeRotationVel = 1.0f;
        public float BullseyeRotationTargetVel = .01f;
        public float BullseyeRotationAccel = .01f;
        public float BullseyeTimeToLocation;
        public float BullseyeRotation = 0;


        /* Fancy new Mad Libs Animations */
        public string SpeechText;
        /// <summary>
        /// Count of characters revealed; Speak resets it to 10, so the first ten characters appear
        /// at once.
        /// </summary>
        public int SpeechIdx = 10;
        /// <summary>
        /// Scaled time accumulated but not yet spent on revealing characters.
        /// </summary>
        public float SpeechCharTimer;
        public float SpeechTimer;
        public float OrigSpeechTimer;
        /// <summary>
        /// Seconds per revealed character at multiplier 1, about 33 characters per second.
        /// </summary>
        public float SecPerChar = 0.03f;/* nice name breh! */
        public string TalkingSfx = null;
        public float AButtonWaitTimer = 30;
        /// <summary>
        /// Multiplied by 8 on each confirm press and reset to 1 by Speak.
        /// </summary>
        public float CharSpeedMultiplier = 1f;

        /// <summary>
        /// Loads the bubble and bullseye textures into static fields, so all instances share the
        /// last load. On PC a mirrored bubble is loaded for the right side; elsewhere both fields
        /// hold the same texture.
        /// </summary>
        public TalkingHeadManager(bool rightSideOfScreen)
        {
            RightSide = rightSideOfScreen;
            
            if (Detour.IsPC)
            {
                TalkBubble = Gm.Content.Load<Texture2D>("GUI\\talkbubble_pc");
                TalkBubbleRight = Gm.Content.Load<Texture2D>("GUI\\talkbubble_pc_flipped");
            }
            else
            {
                TalkBubble = Gm.Content.Load<Texture2D>("GUI\\talkbubble");
                TalkBubbleRight = Gm.Content.Load<Texture2D>("GUI\\talkbubble");
            }
            TutorialBullseye = Gm.Content.Load<Texture2D>("GUI\\tutorial_icon");

            if (RightSide)
            {
                // Right-side heads start 400 units in from the right edge of the virtual screen.
                this.ScreenLocation = new Vector2(Gm.DrawContext.VirtualRect.Right - 400, ScreenLocation.Y);
                ScreenTargetLocation = ScreenLocation;
            }
        }

        public static void AddFaceDef(string name)
        {
            for (int i = 0; i < 4; ++i)
            {
                var idx = i;

                NameToFaceTexture.Add(name + "_default_" + idx,
                    Gm.Content.Load<Texture2D>(@"GUI\faces\" + name + "_default_" + idx));
                NameToFaceTexture.Add(name + "_angry_" + idx,
                    Gm.Content.Load<Texture2D>(@"GUI\faces\" + name + "_angry_" + idx));
                NameToFaceTexture.Add(name + "_nervous_" + idx,
                    Gm.Content.Load<Texture2D>(@"GUI\faces\" + name + "_nervous_" + idx));
            }
        }

        /// <summary>
        /// Call once per frame. Movement runs first, then text reveal, then input, so a confirm
        /// press acts on this frame's reveal state.
        /// </summary>
        public void Update()
        {
            bool doUpdateInput = false;
            // While the game is frozen and text is showing, this method polls the pads and
            // keyboard itself and stores them as last-frame state at the end.
            if (Gm.FreezeFlag && SpeechText != null)
            {
                UpdateBegin();
                doUpdateInput = true;
            }
            if (TimeToLocation > 0)
            {
                // Moving FreezeDeltaT/TimeToLocation of the remaining distance while
                // TimeToLocation shrinks by FreezeDeltaT gives a constant speed. With 0.5 s left
                // and 0.1 s steps, the fractions are 1/5, 1/4, 1/3, 1/2 and 1, landing exactly on
                // the target.
                ScreenLocation += (ScreenTargetLocation - ScreenLocation) * (FreezeDeltaT / TimeToLocation);
                Scale += (TargetScale - Scale) * (FreezeDeltaT / TimeToLocation);
                TimeToLocation -= FreezeDeltaT;
            }
            else
            {
                ScreenLocation = ScreenTargetLocation;
                Scale = TargetScale;
            }

            // Rotation grows at BullseyeRotationVel per second of frozen-clock time.
            BullseyeRotation += FreezeDeltaT * BullseyeRotationVel;

            if (BullseyeTarget != BullseyeLocation)
                BullseyeLocation = BullseyeTarget;

            if (SpeechText != null)
            {
                // do the talking thing.
                RefreshTalkingSfxIf();

                // Each SecPerChar of scaled time reveals one character. At 60 frames per second
                // and multiplier 1, a frame adds about 0.0167, so a character appears about every
                // second frame.
                SpeechCharTimer += FreezeDeltaT * CharSpeedMultiplier;
                while (SpeechCharTimer > SecPerChar)
                {
                    ++SpeechIdx;

                    // Reaching '[' skips ahead to the next ']' in the same tick, so a markup tag
                    // costs the time of one character; with no ']', the index runs to the end of
                    // the text.
                    if (SpeechText.Length > SpeechIdx
                        && SpeechText[SpeechIdx] == '[')
                    {
                        while (SpeechText.Length > SpeechIdx
                            && SpeechText[SpeechIdx] != ']')
                        {
                            ++SpeechIdx;
                        }
                    }

                    SpeechCharTimer -= SecPerChar;
                }

                // Once all text is revealed, the mouth returns to frame 0 and the talk sound
                // stops, but the text stays until it is dismissed.
                if (SpeechIdx >= SpeechText.Length)
                {
                    TalkingIdx = 0;
                    Shhh();
                }
                else { 
                    // Cycles frames 0 to 3, changing 16 times per second.
                    TalkingIdx = (int)((Detour.Gt.TotalGameTime.TotalSeconds
                        * ANIMATION_RATE)) % 4;
                }

                AButtonWaitTimer -= DeltaT;// was ticking down on paused game, that's why it was being an ass!
                // Each confirm press multiplies reveal speed by 8 (1, 8, 64 and so on). When the
                // text is already fully shown, the same press also clears it, puts the head away
                // and stops the sound.
                if (Gm.ALocalGamer.IsPressed(KeyBinding.BindingCode.MenuAction))
                {
                    Gm.PlayMenuClick();
                    Gm.ForceAllPlayersToWaitForClearControllerButtons();
                    this.CharSpeedMultiplier *= 8;

                    /* skip to end of sentence/speech part */
                    if(SpeechIdx >= SpeechText.Length)
                    {
                        SpeechTimer = 0;
                        TalkingIdx = 0;
                        SpeechText = null;
                        PutAway();
                        Shhh();
                    }
                }
                else if (AButtonWaitTimer < 0)
                {
                    AButtonWaitTimer = 30;
                }
            }

            // Pairs with UpdateBegin so that this frame's input becomes the previous state.
            if (doUpdateInput)
            {
                UpdateEnd();
            }
        }

        /// <summary>
        /// Restarts the talk sound whenever it has stopped, which keeps it looping while speech
        /// runs; does nothing when Speak found no sound for the tag.
        /// </summary>
        private void RefreshTalkingSfxIf()
        {
            // ya' know, if somebody inits without this
            if (TalkingSfx != null)
            {
                if (TalkSfx == null || !TalkSfx.IsPlaying())
                {
                    if (TalkSfx != null) { TalkSfx.Dispose(); }
                    TalkSfx = Gm.PlayGlobalSfx(TalkingSfx);
                }
            }
        }

        public void Draw()
        {
            // Draws nothing unless portraits are enabled or a tutorial is running.
            if (!Gm.ShowPortraits && !Gm.IsTutorial)
                return;

            Gm.BeginDrawDefault("The Crease");

            if (AsHippie)
            {
                Texture2D t = NameToFaceTexture["crease_hippie_" + TalkingIdx];
                Sd.Draw(Gm.DrawContext, t, ScreenLocation,
                     new Rectangle(0, 0, t.Width,
                            t.Height),
                        Color.White, 0, Vector2.Zero,
                        Scale, SpriteEffects.None, 0.0f);
            }
            else
            {
                // The key is built from the lower-cased enum names plus the frame index, matching
                // AddFaceDef's naming.
                Texture2D t = NameToFaceTexture[TheActor.ToString().ToLower() + "_" + TheEmotion.ToString().ToLower()
                    + "_" + TalkingIdx];
                Sd.Draw(Gm.DrawContext, t, ScreenLocation,
                     new Rectangle(0, 0, t.Width,
                            t.Height),
                        Color.White, 0, Vector2.Zero,
                        Scale, SpriteEffects.None, 0.0f);
            }

            if (SpeechText != null)
            {
                int iconLoc = (int)ScreenTargetLocation.X;
                int iconLocY = 120;

                if (RightSide)
                {
                    // The right-side bubble sits 700 units left of the head's target, with its
                    // text 10 units in; the left side uses +180, with text at +80.
                    iconLoc = (int)ScreenTargetLocation.X - 700;

                    Sd.Draw(Gm.DrawContext, TalkBubbleRight,
                            new Rectangle(
                            (int)iconLoc, iconLocY,
                            TalkBubble.Width, TalkBubble.Height),
                            new Rectangle(0, 0, TalkBubble.Width,
                                TalkBubble.Height),
                            Color.White, 0, Vector2.Zero,
                            SpriteEffects.None, 1.0f);

                    string visibleSpeech = SpeechText;
                    // Cuts the text at the reveal point, then drops an opening '[' that has no ']'
                    // after it, so a half-revealed tag is never drawn. For example, "Go [red]now"
                    // at index 6 gives "Go [re", which is trimmed to "Go ".
                    if (this.SpeechIdx < visibleSpeech.Length)
                    {
                        visibleSpeech = visibleSpeech.Substring(0, SpeechIdx);
                        var lastRicher = visibleSpeech.LastIndexOf("[");
                        if (lastRicher >= 0)
                        {
                            var closing = visibleSpeech.IndexOf("]", lastRicher);
                            if (closing < 0)
                            {
                                visibleSpeech = visibleSpeech.Substring(0, lastRicher);
                            }
                        }
                    }
                    // A black shadow one unit down and right, with colour markup stripped, is
                    // drawn first; then the markup-bearing text is drawn in white on top.
                    Gm.DrawStringInCurrentBatch(Gm.TheStringDrawerTalking, Gm.Font18,
                        iconLoc + 10 + 1, iconLocY + 10 + 1, Color.Black,
                        Detour.StringRemoveColorChars(visibleSpeech));

                    Gm.DrawStringInCurrentBatch(Gm.TheStringDrawerTalking, Gm.Font18,
                        iconLoc + 10, iconLocY + 10, Color.White,
                        visibleSpeech);

                    if (SpeechIdx < visibleSpeech.Length)
                    {
                        // Poof the face again
                        this.TheEmotion = EmotionChange.LastEmotion;
                    }
                }
                else
                {
                    iconLoc += 180;

                    Sd.Draw(Gm.DrawContext, TalkBubble,
                            new Vector2(iconLoc, iconLocY),
                            Color.White);
                    string visibleSpeech = SpeechText;
                    if (this.SpeechIdx < visibleSpeech.Length)
                    {
                        visibleSpeech = visibleSpeech.Substring(0, SpeechIdx);
                        var lastRicher = visibleSpeech.LastIndexOf("[");
                        if (lastRicher >= 0)
                        {
                            var closing = visibleSpeech.IndexOf("]", lastRicher);
                            if (closing < 0)
                            {
                                visibleSpeech = visibleSpeech.Substring(0, lastRicher);
                            }
                        }
                        
                    }
                    Gm.DrawStringInCurrentBatch(Gm.TheStringDrawerTalking, Gm.Font18,
                        iconLoc + 80 + 1, iconLocY + 10 + 1, Color.Black,
                        Detour.StringRemoveColorChars(visibleSpeech));

                    Gm.DrawStringInCurrentBatch(Gm.TheStringDrawerTalking, Gm.Font18,
                        iconLoc + 80, iconLocY + 10, Color.White,
                        visibleSpeech);

                    if (SpeechIdx < visibleSpeech.Length)
                    {
                        // Poof the face again
                        this.TheEmotion = EmotionChange.LastEmotion;
                    }
                }

            }

            // Only the left-side instance draws the bullseye, rotated about its own center at 80
            // percent opacity.
            if (!RightSide)
                Sd.Draw(Gm.DrawContext, TutorialBullseye, BullseyeLocation,
                    new Rectangle(0, 0, TutorialBullseye.Width,
                        TutorialBullseye.Height),
                        new Color(1, 1, 1, .8f), BullseyeRotation,
                        new Vector2(TutorialBullseye.Width / 2,
                            TutorialBullseye.Height / 2),
                        1, SpriteEffects.None, 1);

            Gm.EndDrawDefault();
        }


        /// <summary>
        /// Sets targets only, and Update animates the move over 0.5 s. It also resets the shared
        /// LastEmotion to Default.
        /// </summary>
        public void PutAway()
        {
            EmotionChange.LastEmotion = Tutorial.Script.EmotionType.Default;
            IsDeployed = false;
            if (RightSide)
            {
                ScreenTargetLocation = new Vector2
                (Gm.DrawContext.VirtualRect.Right - 300, 100);
            }
            else
            {
                ScreenTargetLocation = CreasesCircleSpot;
            }
            TargetScale = .5f;
            TimeToLocation = .5f;
        }

        /// <summary>
        /// Targets a point 900 units past the right edge of the pixel rectangle at scale 0.1;
        /// unlike PutAway, it leaves IsDeployed and LastEmotion alone.
        /// </summary>
        public void PutRightHeadOffScreen()
        {
            ScreenTargetLocation = new Vector2
                (Gm.DrawContext.PixelRect.Right+900, 140);
            TargetScale = .1f;
            TimeToLocation = .5f;
        }

        /// <summary>
        /// Enlarges the head to 0.8 at the deployed position, marks it deployed and resets the
        /// shared LastEmotion.
        /// </summary>
        public void TakeOut()
        {
            EmotionChange.LastEmotion = Tutorial.Script.EmotionType.Default;
            IsDeployed = true;
            if (RightSide)
            {
                ScreenTargetLocation = new Vector2
                (Gm.DrawContext.VirtualRect.Right - 400, 140);
            }
            else
            {
                ScreenTargetLocation = new Vector2(150 + 115, 140);
            }
            TargetScale = .8f;
            TimeToLocation = .5f;
        }

        /// <summary>
        /// Starts a new line of speech by resetting reveal speed, index and timers. The text comes
        /// from resources, falling back to "Missing resource" plus the tag when the lookup returns
        /// null.
        /// </summary>
        internal void Speak(string resourceTag, float maxTime, 
            Tutorial.Script.EmotionType emo, Tutorial.Script.Actor actor)
        {
            this.TheActor = actor;
            this.TheEmotion = emo;
            CharSpeedMultiplier = 1;
            
            var candidate = Resources.ResourceManager.GetString(resourceTag, Resources.Culture);
            SpeechText = candidate ?? ("Missing resource " + resourceTag);
            OrigSpeechTimer = SpeechTimer = maxTime;
            SpeechIdx = 10;
            SpeechCharTimer = 0;
            TalkingSfx = null;

            // Try sfx:
            int idxOnUs = resourceTag.IndexOf("_");
            // The sound key is everything before the first underscore, so a tag like crease_intro
            // maps to crease and then to menu_creasetalk. Tags without an underscore, or with an
            // unmapped prefix, stay silent.
            if (idxOnUs >= 0)
            {
                string key = resourceTag.Substring(0, idxOnUs);
                if (resourceLeaderToSfx.ContainsKey(key))
                {
                    // Both fields are set so that RefreshTalkingSfxIf can restart the same cue
                    // when it ends.
                    this.TalkSfx = Gm.PlayGlobalSfx(resourceLeaderToSfx[key]);
                    TalkingSfx = resourceLeaderToSfx[key];
                }
            }
        }

        /// <summary>
        /// Reads every pad, or a blank state when there is no gamepad, and the keyboard into Gm.
        /// When a d-pad direction is held in both the last frame and this one, the d-pad is rebuilt
        /// with only that direction pressed, checked in the order Down, Up, Left, Right.
        /// </summary>
        private void UpdateBegin()
        {
            for (int i = 0; i < Gm.PadState.Length; ++i)
            {
                // Get the state shenanigans
                if (Player.NoGamePad)
                    Gm.PadState[i] = Detour.BlankGamePadState;
                else
                    Gm.PadState[i] = GamePad.GetState((PlayerIndex)i);

                /* gamepad shenanigans */

                var controlls = Gm.PadState[i].ThumbSticks;
                var t = Gm.PadState[i].Triggers;
                var d = Gm.PadState[i].DPad;
                var b = Gm.PadState[i].Buttons;

                // GamePadDPad takes its arguments in the order up, down, left, right.
                if (Gm.PadStateLast[i].DPad.Down == ButtonState.Pressed
                    && Gm.PadState[i].DPad.Down == ButtonState.Pressed)
                {
                    d = new GamePadDPad(ButtonState.Released,
                            ButtonState.Pressed,
                            ButtonState.Released,
                            ButtonState.Released);
                }
                else if (Gm.PadStateLast[i].DPad.Up == ButtonState.Pressed
                    && Gm.PadState[i].DPad.Up == ButtonState.Pressed)
                {
                    d = new GamePadDPad(ButtonState.Pressed,
                            ButtonState.Released,
                            ButtonState.Released,
                            ButtonState.Released);
                }
                else if (Gm.PadStateLast[i].DPad.Left == ButtonState.Pressed
                    && Gm.PadState[i].DPad.Left == ButtonState.Pressed)
                {
                    d = new GamePadDPad(ButtonState.Released,
                            ButtonState.Released,
                            ButtonState.Pressed,
                            ButtonState.Released);
                }
                else if (Gm.PadStateLast[i].DPad.Right == ButtonState.Pressed
                    && Gm.PadState[i].DPad.Right == ButtonState.Pressed)
                {
                    d = new GamePadDPad(ButtonState.Released,
                            ButtonState.Released,
                            ButtonState.Released,
                            ButtonState.Pressed);
                }


                // The stored state is rebuilt from the sticks, triggers, buttons and the d-pad,
                // which may have been replaced.
                Gm.PadState[i] = new GamePadState(controlls, t, b, d);
            }/* end of gamepad state overriding, 
              * and catchup on analog sticks 
              * preventing infinite menu scrolling,
              * keeping it iron clad !*/


            Gm.CurrentKeyboardState = Keyboard.GetState();
        }


        /// <summary>
        /// Copies the current pad, keyboard and mouse states into the last-frame slots, so the next
        /// UpdateBegin compares against this frame.
        /// </summary>
        void UpdateEnd()
        {
            for (int i = 0; i < Gm.PadState.Length; ++i)
            {
                // One last thing
                Gm.PadStateLast[i] = Gm.PadState[i];
            }

            Gm.LastKeyboardState = Gm.CurrentKeyboardState;
            Gm.LastMouseState = Gm.CurrentMouseState;
        }

        /// <summary>
        /// Stops and releases the talk sound; when there is no live sound handle, TalkingSfx is
        /// left unchanged.
        /// </summary>
        public void Shhh()
        {
            if (this.TalkSfx != null)
            {
                this.TalkSfx.Dispose();
                this.TalkSfx = null;
                TalkingSfx = null;
            }
        }
    }
}
