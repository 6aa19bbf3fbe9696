/*
 * Wraps one XACT sound cue played for an SfxSource and keeps each live item in a static list that
 * UpdateAll walks every frame. The constructor registers the item, applies the definition's
 * MinInterval rate limit, picks a sound bank by group name and starts the cue; any failure only
 * marks the item for removal. Update places the cue in 3D relative to the nearest local human
 * player and replays or disposes the cue once it stops. UpdateAll drops flagged items, tells their
 * owner, then calls SfxDefinition.UpdateAllCues; the pause, resume and cancel helpers each end
 * with UpdateAll.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace Detour.Sfx
{
    public class SfxItem : DetourBase
    {
        SfxSource Owner;
        public SfxDefinition Definition;
        Cue TheCue;
        public bool NeedsRemoval;

        // --------------------- GLOBAL SOUND EFFECTS ITEMS OPERATIONS ---------------------
        static public List<SfxItem> globalSfxItemsList = new List<SfxItem>();

        static public void UpdateAll()
        {
            // An index loop is used because items are removed mid-walk; the i-- keeps the item
            // that slides into slot i from being skipped. An exception from one item skips only
            // that item for this pass.
            for (int i = 0; i < globalSfxItemsList.Count; i++)
                try
                {
                    SfxItem s = globalSfxItemsList[i];
                    s.Update(true);
                    if (s.NeedsRemoval)
                    {
                        if (s.Owner != null)
                            s.Owner.SfxSourceDisposing(s);
                        globalSfxItemsList.RemoveAt(i);
                        i--;
                    }
                }
                catch { }

            SfxDefinition.UpdateAllCues();
        }

        static public void CancelAllSfx()
        {
            // Dispose only sets NeedsRemoval, so the list is not changed inside this foreach; the
            // UpdateAll call at the end does the removal.
            foreach (SfxItem s in globalSfxItemsList)
                try
                {
                    s.Owner.SfxSourceDisposing(s);
                    s.Dispose();
                }
                catch {}

            UpdateAll();
        }

        static public void PauseAllSfx()
        {
            foreach (SfxItem s in globalSfxItemsList)
                try
                {
                    if (s.TheCue != null && !s.TheCue.IsPaused)
                        s.TheCue.Pause();
                }
                catch { }

            UpdateAll();
        }

        static public void UnPauseAllSfx()
        {
            foreach (SfxItem s in globalSfxItemsList)
                if (s.TheCue != null)
                    try
                    {
                        s.TheCue.Resume();
                    }
                    catch { }

            UpdateAll();
        }

        // --------------------- CONSTRUCTOR, UPDATE AND DISPOSE ---------------------

        public SfxItem(SfxSource owner, string defName)
        {
            // Items with no owner, or created while sound is off, are never added to the global
            // list and only report NeedsRemoval.
            if (owner == null || Detour.NoSfx)
            {
                NeedsRemoval = true;
                return;
            }

            try
            {
                Owner = owner;

                // The item is listed before the definition lookup, so one that fails below is
                // still removed by the next UpdateAll pass.
                globalSfxItemsList.Add(this);
                Definition = SfxDefinition.AllCues[defName];

                // While the definition's interval timer is still above zero, a new request is
                // dropped; otherwise the timer is restarted at MinInterval.
                if (Definition.MinInterval > 0 && Definition.intervalTimer > 0)
                {
                    NeedsRemoval = true;
                    return;
                }

                Definition.intervalTimer = Definition.MinInterval;

                SoundBank sb = SelectSoundBank(Definition.Group);

                TheCue = sb.GetCue(Definition.CueName);
                Update(false);

                TheCue.Play();
            }
            catch
            {
                NeedsRemoval = true;
            }
        }

        static public void SetSfxVolume(float vol)
        {
            try
            {
                // The same "Global" variable is set on all three engines; any failure is ignored.
                Gm.SfxGui.TheAudioEngine.SetGlobalVariable("Global",vol);
                Gm.SfxActions.TheAudioEngine.SetGlobalVariable("Global", vol);
                Gm.SfxAmbient.TheAudioEngine.SetGlobalVariable("Global", vol);
            }catch{}

        }
                
        /// <summary>
        /// Any group other than "actions" or "ambient", null included, falls back to the GUI bank.
        /// </summary>
        static private SoundBank SelectSoundBank(string group)
        {
            SoundBank sb = Gm.SfxGui.TheSoundBank;

            if (group == "actions")
                sb = Gm.SfxActions.TheSoundBank;
            else
                if (group == "ambient")
                    sb = Gm.SfxAmbient.TheSoundBank;

            return sb;
        }

        public void Update(bool disposeIfStopped)
        {
            if (NeedsRemoval || TheCue == null)
                return;

            // is positional?
            if (Owner.SfxSourceIsPositional())
            {
                // Only local non-AI players count as listeners, and a source 1000000 or more from
                // all of them gets no 3D update this call.
                float closestDis=1000000;
                SfxListener closest=null;
                for (int i = 0; i < Gm.Players.Count; i++)
                {
                    Player p = Gm.Players[i];
                    if (!p.IsAI && p.IsLocal)
                    {
                        float dis = (p.LookAtPoint - Owner.SfxSourcePosition(this)).Length();
                        if (dis < closestDis)
                        {
                            closestDis = dis;
                            closest = p;
                        }
                    }
                }

                if (closest != null)
                {
                    AudioEmitter emitter = new AudioEmitter();
                    emitter.Position = Owner.SfxSourcePosition(this);

                    AudioListener listener = new AudioListener();
                    listener.Position = closest.SfxListenerPosition();
                    // Forward points from the source toward the listener; a zero vector is left as
                    // is because normalizing it would give NaN components.
                    Vector3 forward = closest.SfxListenerPosition() - Owner.SfxSourcePosition(this);
                    if (forward != Vector3.Zero)
                        forward.Normalize();
                    listener.Forward = forward;
                    listener.Up = Vector3.Up;

                    TheCue.Apply3D(listener, emitter);

                }

            }

            // With false, a stopped cue is played again, so it is UpdateAll's true that lets a
            // finished cue end.
            if (TheCue.IsStopped)
            {
                if (disposeIfStopped)
                    Dispose();
                else
                    TheCue.Play();

                return;
            }
            
        }

        /// <summary>
        /// Stops a playing cue as authored and frees it, but leaves taking the item off the list to
        /// UpdateAll.
        /// </summary>
        public void Dispose()
        {
            NeedsRemoval = true;
            if (TheCue != null)
            {
                if (TheCue.IsPlaying)
                    TheCue.Stop(AudioStopOptions.AsAuthored);
                TheCue.Dispose();
            }
        }

        public bool IsPlaying()
        {
            return TheCue != null && TheCue.IsPlaying;
        }
        
    }
}
