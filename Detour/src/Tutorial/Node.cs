using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace Detour.Tutorial
{
    /// <summary>
    /// One step of a tutorial script: OnEnter runs on arrival, Predicate is polled until true, then
    /// OnExit runs.
    /// </summary>
    public abstract class Node : DetourBase
    {
        public string Name;

        public abstract void OnEnter();
        public abstract bool Predicate();
        public abstract void OnExit();
        /// <summary>
        /// convenience getter that gives a script node access to the local gamer
        /// </summary>
        public global::Detour.Player p
        {
            get { return Gm.ALocalGamer; }
        }

        /// <summary>
        /// Assumes the computer opponent is always at index 1 in the player list.
        /// </summary>
        public global::Detour.Player ai { get { return DetourBase.Gm.Players[1]; } }

        /// <summary>
        /// set to >0f to backup script after a few seconds
        /// </summary>
        public float BackupTimer = -1f;
        /// <summary>
        /// can be changed by hand to be like 2f after a node initialiation so that it waits
        /// 2f seconds before backup
        /// </summary>
        public float BackupTime = -1f;
        /// <summary>
        /// The number of steps to back up
        /// </summary>
        public int NSteps = 1;

        public virtual void Update()
        {
            // -1 is the sentinel for "no backup"; other values count down in frozen-time seconds.
            if (BackupTimer != -1f)
            {
                BackupTimer -= FreezeDeltaT;
                if (BackupTimer <= 0f)
                {
                    // Backup is called on every frame while the timer is at or below zero, until
                    // Reset restores it.
                    Sc.TheScript.Backup(NSteps);
                }
            }
        }

        public virtual void Draw()
        {
        }


        public virtual void Reset()
        {
            // With the default BackupTime of -1, resetting disables the backup countdown.
            BackupTimer = BackupTime;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
