/*
 * Runs one player's truck on the board each frame. Update is a chain of early exits: explosion,
 * off-road loss, tower mode, collision waits, flat-tire pumping, pull-over halts and brakes each
 * end the frame before base movement runs. After movement it updates the cab drag state, then the
 * trailer drag state, then checks nails, win timers and nearby friendly donut shops, and finally
 * rebuilds the cab and trailer model matrices. Timers shared by Update, CheckWinTimer, Repath and
 * the flat-tire methods decide which branch runs. A separate set of per-viewer bubble models,
 * guarded by a lock on their list, draws spawn protection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

//-----
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

//-----
using PalmEngine;

//----
using Detour.Achievements;
using Detour.Communicators;
using Detour.Graphics;
using Detour.Screens;
using Detour.Tutorial;

//----
using xna = Microsoft.Xna.Framework;

namespace Detour.GamePlay
  {
  //--------------------------------------------------
  public class Truck : WaypointVehicle
    {
    //----------------------------
    public static EventHandler TruckRemovalCallback = null;

    /// <summary>
    /// Scales both the truck models and the drag-state lengths: the trailer length is 92 * 0.75 =
    /// 69 and the cab length is 70 * 0.75 = 52.5.
    /// </summary>
    private static float TruckScale = 0.75f;

    //----------------------------
    public float FlatTirePumpCountdown;
    /// <summary>
    /// Counts seconds while the tire is flat. A right-trigger press resets it to 0. In leader-box
    /// games base movement still runs while it is under 0.25, and Repath is skipped once it passes
    /// 0.3.
    /// </summary>
    public float FlatTireTimer;
    /// <summary>
    /// While positive, Update decrements it, keeps the truck still and shifts the model toward the
    /// right side.
    /// </summary>
    public float PulloverTime;
    /// <summary>
    /// Vertical offset of the exploding parts, integrated from vy each explosion frame.
    /// </summary>
    public float dy;
    public float dzc;
    public float dzt;
    /// <summary>
    /// Sideways spin velocity of the cab during the explosion, drawn from -200 to 200 when the
    /// explosion starts. vzt does the same for the trailer.
    /// </summary>
    public float vzc;
    public float vzt;
    /// <summary>
    /// Incremented by MakeFlat. When the truck wins, it is added to the owner's flat-tire win total
    /// for achievements.
    /// </summary>
    public int FlatTireCount;
    /// <summary>
    /// Set by UpdateTurretThreat and never cleared here. On a leader-box win it marks the owner's
    /// stats.
    /// </summary>
    public bool HasBeenInRangeOfEnemyTurret;
    /// <summary>
    /// Set once any non-AI player on another side sees fog on this truck's tile, and never cleared
    /// here.
    /// </summary>
    public bool HasBeenHiddenFromEnemy;
    /// <summary>
    /// Makes sure the owner's fully-upgraded donut-shop counter rises at most once per truck.
    /// </summary>
    public bool HasDrivenByShopWhileFullyUpgraded;
    public GameTime LaunchGameTime;
    public static string debugSetString;
    /// <summary>
    /// Counts down each frame. It is set to 4 only when the brakes are pressed while it is already
    /// at or below zero, and it is zeroed on release.
    /// </summary>
    private float BreakSoundTime;
    public bool WasMissedInAnEnemyScan;
    /// <summary>
    /// Started when the truck reaches its target edge, with a length chosen by engine level.
    /// CheckWinTimer counts it down and, at zero, decides between Winner and SubWinner.
    /// </summary>
    public float WinTimer;
    /// <summary>
    /// Gives AI or sub-winner trucks time to finish. When it runs out in the SubWinner state, the
    /// truck is sent off the board.
    /// </summary>
    public float SubWinTimer;
    /// <summary>
    /// With vy at 250 and accel at -550, exploding parts rise for 250/550 ≈ 0.45 s to a peak dy of
    /// 250² / (2 * 550) ≈ 56.8 before falling.
    /// </summary>
    public float vy = 250f;
    public float accel = -550f;
    /// <summary>
    /// Starts as LeftTirePump, so the first press that counts after a flat must be the right
    /// trigger.
    /// </summary>
    private KeyBinding.BindingCode lastShoulderPressForFlatTire = KeyBinding.BindingCode.LeftTirePump;
    /// <summary>
    /// Holds one bubble model per local human viewer, and each model's ClientData is that viewer.
    /// The list also serves as the lock object for every bubble method.
    /// </summary>
    private List<DetourModel> ProtectiveBubbleModel = new List<DetourModel>();
    /// <summary>
    /// The trailer's drag state. It is updated from the cab's back wheel, so the trailer trails the
    /// cab.
    /// </summary>
    public DragState TrailerDragState = new DragState( 92f * TruckScale, Vector3.Zero );

    //----------------------------
    public Truck( Player owner, Vector3 location, Player.BoardSideType faceThisSide, int modelId )
      : base( owner, location, modelId, owner == null ? Color.White : owner.PositionColorColor )
      {
      // All four constructors run the same body. They differ only in how the world location (given
      // directly, or converted from a board cell) and the model id (fixed, or chosen by theme) are
      // picked. A null owner gets a white color, no stats change and no facing setup.
      if ( owner != null )
        owner.Stats.TrucksLaunched++;

      // A very large removal delay, so the truck is not removed by time in normal play.
      this.TimeToRemoval = 100000.0f;
      EngineSoundCueName = "object_truck";

      // The cab drag state must exist before InitFacing writes its back wheel location.
      CabDragState = new DragState( 70 * TruckScale, Vector3.Zero );

      this.InitFacing( faceThisSide );

      // Records the shared game time at launch.
      this.LaunchGameTime = Detour.Gt;
      }

    /// <summary>
    /// Same body as the first constructor, but the skin model comes from the owner's theme.
    /// </summary>
    public Truck( Player owner, Vector3 location, Player.BoardSideType faceThisSide, Player.PlayerThemeType theme )
      : base( owner, location, Truck.ThemeToModelId( theme ), owner == null ? Color.White : owner.PositionColorColor )
      {
      if ( owner != null )
        owner.Stats.TrucksLaunched++;

      this.TimeToRemoval = 100000.0f;
      EngineSoundCueName = "object_truck";

      CabDragState = new DragState( 70 * TruckScale, Vector3.Zero );

      this.InitFacing( faceThisSide );

      this.LaunchGameTime = Detour.Gt;
      }

    /// <summary>
    /// Converts a board cell to a world position and uses the default truck model.
    /// </summary>
    public Truck( Player owner, Point boardLocation, Player.BoardSideType faceThisSide )
      : base( owner, DetourBase.BoardToWorld( boardLocation.X, boardLocation.Y ),
             DetourModel.TruckModel.ModelId, owner == null ? Color.White : owner.PositionColorColor )
      {
      if ( owner != null )
        owner.Stats.TrucksLaunched++;

      this.TimeToRemoval = 100000.0f;
      EngineSoundCueName = "object_truck";

      CabDragState = new DragState( 70 * TruckScale, Vector3.Zero );

      this.InitFacing( faceThisSide );

      this.LaunchGameTime = Detour.Gt;
      }

    /// <summary>
    /// Board-cell constructor that takes its skin from the theme.
    /// </summary>
    public Truck( Player owner, Point boardLocation, Player.BoardSideType faceThisSide, Player.PlayerThemeType theme )
      : base( owner, DetourBase.BoardToWorld( boardLocation.X, boardLocation.Y ),
             Truck.ThemeToModelId( theme ), owner == null ? Color.White : owner.PositionColorColor )
      {
      if ( owner != null )
        owner.Stats.TrucksLaunched++;

      this.TimeToRemoval = 100000.0f;
      EngineSoundCueName = "object_truck";

      CabDragState = new DragState( 70 * TruckScale, Vector3.Zero );

      this.InitFacing( faceThisSide );

      this.LaunchGameTime = Detour.Gt;
      }
    //-------------------------------
    static int ThemeToModelId( Player.PlayerThemeType theme ) //as player Theme Type
      {
      // Maps each theme to its skin model. Any theme not listed falls back to the default truck
      // model.
      switch ( theme )
        {
        case Player.PlayerThemeType.Default:
          return DetourModel.TruckModel.ModelId;

        case Player.PlayerThemeType.Brick:
          return DetourModel.TruckModelBrickSkin.ModelId;

        case Player.PlayerThemeType.HotRod:
          return DetourModel.TruckModelHotrodSkin.ModelId;

        case Player.PlayerThemeType.Evil:
          return DetourModel.TruckModelEvilSkin.ModelId;

        case Player.PlayerThemeType.Medieval:
          return DetourModel.TruckModelMedievalSkin.ModelId;

        case Player.PlayerThemeType.Camo:
          return DetourModel.TruckModelCamoSkin.ModelId;

        case Player.PlayerThemeType.Aquarium:
          return DetourModel.TruckModelAquariumSkin.ModelId;

        case Player.PlayerThemeType.Carnival:
          return DetourModel.TruckModelCarnivalSkin.ModelId;
          
        case Player.PlayerThemeType.DETOUR:
          return DetourModel.TruckModelDetourSkin.ModelId;

        case Player.PlayerThemeType.Girly:
          return DetourModel.TruckModelGirlySkin.ModelId;

       case Player.PlayerThemeType.Hippy:
         return DetourModel.TruckModelHippySkin.ModelId;

       case Player.PlayerThemeType.Holy:
         return DetourModel.TruckModelHolySkin.ModelId;

       case Player.PlayerThemeType.Skeleton:
         return DetourModel.TruckModelSkeletonSkin.ModelId;

       case Player.PlayerThemeType.Valentine:
         return DetourModel.TruckModelValentineSkin.ModelId;
         
       case Player.PlayerThemeType.Toxic:
         return DetourModel.TruckModelToxicSkin.ModelId;

        default:
          return DetourModel.TruckModel.ModelId;
        }
      }

    //-------------------------------
    void InitFacing( Player.BoardSideType faceThisSide )
      {
      // Both back wheels are placed straight behind the truck along the owner's forward vector,
      // the cab's 500 units back and the trailer's 590 units back, so the rig starts stretched out
      // in line rather than folded.
      if ( Owner == null )
        return;

      //--cab and camera settings
      this.CabDragState.BackWheelLocation = this.LocationWorld - Owner.PlayerTargetProcessor.ForewardVector() * 500;
      this.TrailerDragState.BackWheelLocation = this.LocationWorld - Owner.PlayerTargetProcessor.ForewardVector() * 590;
      }

    //---------
    public override string ToString()
      {
      // Shows the vehicle id and board cell, for example "Truck: 12[4, 7]".
      return "Truck: " + base.Id + "[" + this.BoardX + ", " + this.BoardY + "]";
      }

    //---------
    public void BubbleTurnOn()
      {
      // Only reconciles the list with the current viewers. World matrices are set by UpdateBubble.
      lock ( ProtectiveBubbleModel )
        {
        //---
        UpdateBubbleModelList();
        }
      }

    public void BubbleTurnOff()
      {
      // Disposes every bubble model and empties the list, for example when protection ends or the
      // truck is removed.
      lock (ProtectiveBubbleModel)
        {
        //---
        foreach (DetourModel model in ProtectiveBubbleModel)
          model.Dispose();
        ProtectiveBubbleModel.Clear();
        }
      }

    /// <summary>
    /// Works in two passes under the lock. The first drops stale entries, and the second adds a
    /// model for each local human who can see the truck and lacks one.
    /// </summary>
    void UpdateBubbleModelList()
      {
      lock (ProtectiveBubbleModel)
        {
        //---
        for (int i = 0; i < ProtectiveBubbleModel.Count; i++)
          {
          // An entry is dropped once protection has expired or its viewer can no longer see the
          // truck. The i-- keeps the loop from skipping the element that shifts into slot i.
          if (this.ProtectTruckSeconds <= 0 ||
              !IsVisibleToViewer(ProtectiveBubbleModel[i].ClientData as Player) )
            {
            ProtectiveBubbleModel.RemoveAt(i);
            i--;
            }
          }

        //--- Add any LOCAL HUMAN PLAYER in range of seeing this truck
        if (this.ProtectTruckSeconds > 0)
          {
          // New models are added only while protection time remains.
          for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
            Player checkedPlayer = DetourBase.Gm.Players[i];
            if (checkedPlayer.IsLocal && !checkedPlayer.IsAI && IsVisibleToViewer(checkedPlayer))
              {
              // Check if they already have a bubble model for this truck
              bool found = false;
              for (int k = 0; k < ProtectiveBubbleModel.Count; k++)
                {
                if (ProtectiveBubbleModel[k].ClientData as Player == checkedPlayer)
                  {
                  found = true;
                  break;
                  }
                }

              if (!found)
                {
                // Each bubble is created in the viewing player's own scene, so every local view
                // draws its own copy.
                DetourModel model = DetourModel.GetInstance(checkedPlayer.scene, DetourModel.TruckBubbleModel);
                // Copies the truck's team color component by component.
                model.TeamColor = new Vector3(this.TeamColor.X, this.TeamColor.Y, this.TeamColor.Z);
                model.ClientData = checkedPlayer;
                ProtectiveBubbleModel.Add(model);
                }
              }
            }
          }
        }
      }
    //-------
    public override void Update()
      {
      //--leftover from being a WinnerTruck - Don't do anything else
      if (DetourBase.Gm.HasWinner)
        return;

      // Challenge-style loss: in leader-box games that are not segment or turret-defense mode, a
      // truck on a tile that is none of the listed road-like kinds and not on a bridge is reported
      // destroyed, and nothing else runs this frame.
      if (!this.IsExploding && this.BoardTile != null)
        {
        Tile tile = this.BoardTile;
        //----------------------
        //--- HOST ONLY
        //Lost Leader Box in Challenge Mode
        if (DetourBase.Gm.IsLeaderBox &&
             !DetourBase.Sc.IsSegmentMode &&
             !DetourBase.Gm.IsTurretDefense &&
             !tile.IsRoadway &&
             !tile.IsTunnel &&
             !tile.IsAddonMine &&
             !tile.IsAddonGarage &&
             !tile.IsBridge &&
             !tile.IsFactory &&
             !this.IsOnBridge())
          {
          // The broadcast goes out with the owner's tag. Explosion and owner-state transfer follow
          // from handling that message.
          Communicator.Communicators[(int)VehicleDestroyed.Id].Broadcast(Owner, this.Id, Owner.GamerTag, true); //(host/local/all) - resulting in BombVehicle Explode and transfering of Owner state
          return;
          }
        }
      //---------------
      //--- EXPLOSION ANIMATION
      if (this.IsExploding)
        {
        // While exploding, only the tumble animation runs, with no movement or input.
        this.UpdateExplodingAnimation();
        return;
        }

      //--- Tick down all temp timer.
      if (this.TemporaryHaltTime > 0)
        this.TemporaryHaltTime -= DetourBase.DeltaT;

      // Turret-defense trucks use their own short update. TemporaryHaltTime has already been
      // ticked above.
      if (DetourBase.Gm.IsTurretDefense)
        {
        this.UpdateTowerMode();
        return;
        }

      UpdateHasBeenHidden();
      UpdateTurretThreat();

      //---------------------------
      UpdateBubble();

      UpdateModelsList();

      //---------------------------
      //---------------------------
      //--- Enforce the break sound to be repeatable
      if (this.BreakSoundTime > 0)
        {
        // Decrements the brake sound timer. It can go negative and is compared against zero when
        // set again.
        this.BreakSoundTime -= DetourBase.DeltaT;
        }
      //-------
      //AIs become removable on level up  to not block crossing of the truck path
      if (this.TheState == VehicleState.SubWinner && this.SubWinTimer <= 0)
        {
        // Sub-winners whose extra time has run out keep being sent off the board.
        this.MakeDriveOffBoard();
        return;
        }
      //--- Allow AIs to WIN/LOSE even if they have no more Waypoints
      if (this.SubWinTimer > 0)
        this.SubWinTimer -= DetourBase.DeltaT;
      //-------
      if (this.AvoidCollisions())
        return;

      //-------
      if (this.FlatTirePumpCountdown > 0)
        {
        // Accumulates flat time every frame, whether an AI or a human owns the truck.
        this.FlatTireTimer += DetourBase.DeltaT;

        //HOST - AI pumps in  Time rather than alternating Triggers
        if (this.Owner.IsLocal && this.Owner.IsAI)
          {
          // AI trucks pump by time instead of by triggers, at 2 + skill per second. With a skill
          // value of 1, a countdown of 20 drains in 20 / 3 ≈ 6.7 s.
          this.FlatTirePumpCountdown -= DetourBase.DeltaT * (2 + (int)this.Owner.AISkillLevel);
          return; //The AI's truck should do nothing else.
          }

        //HOST - Player still needs to Pump
        if (this.Owner.IsLocal && this.Owner.FocusedFlatTireTruck == this && DetourBase.Gm.CurrentScreen == GameWrapperClient.Singelton)
          {
          // A trigger press counts only when it differs from the last counted one, so the player
          // must alternate left and right to drain the countdown.
          if (Owner.IsPressed(KeyBinding.BindingCode.LeftTirePump) &&
              lastShoulderPressForFlatTire != KeyBinding.BindingCode.LeftTirePump)
            {
            lastShoulderPressForFlatTire = KeyBinding.BindingCode.LeftTirePump;
            this.FlatTirePumpCountdown--;
            }

          else if (Owner.IsPressed(KeyBinding.BindingCode.RightTirePump) &&
                   lastShoulderPressForFlatTire != KeyBinding.BindingCode.RightTirePump)
            {
            lastShoulderPressForFlatTire = KeyBinding.BindingCode.RightTirePump;
            this.FlatTirePumpCountdown--;
            // Only right presses reset the flat timer.
            this.FlatTireTimer = 0; //reset to make sure they won't UnFlate right away
            }


          //--- Host Final Message: flate tire fixed.
          if (this.FlatTirePumpCountdown == 1 &&
              !Owner.IsPressed(KeyBinding.BindingCode.LeftTirePump) &&
              !Owner.IsPressed(KeyBinding.BindingCode.RightTirePump))
            {
            // When the countdown reaches exactly 1 and both triggers are released, the flat is
            // finished locally and the host is told. Starting from 20, that takes 19 alternating
            // presses. Shoulder input is also paused for 2 s.
            this.FlatTirePumpCountdown = 0;
            this.FlatTireTimer = 0;
            Owner.LeftRightShoulderSuspendTimer = 2f;
            Communicator.Communicators[(int)TruckUnFlatTire.Id].TellHost(Owner, this.Id);
            }
          }
        // Every flat truck ends its frame here, including trucks the player is not focused on.
        return;
        }
      //--- Level Up / Zoom Up offscreen
      if (this.PulloverTime > 0 || this.TemporaryHaltTime > 0)
        {
        // A pull-over or temporary halt ends only when both timers are at or below zero. Then both
        // are zeroed and the truck goes back to Moving.
        if (this.PulloverTime > 0)
          this.PulloverTime -= DetourBase.DeltaT;

        if (this.PulloverTime <= 0 && this.TemporaryHaltTime <= 0)
          {
          this.PulloverTime = 0;
          this.TemporaryHaltTime = 0;
          this.TheState = VehicleState.Moving;
          }
        //-----------
        //--should not move.
        UpdateTruckMatricies();
        return;
        }


      //--- Can't do anything, because I'm not RESPAWNED
      if (this.Owner.PlayerTarget == Player.BoardSideType.None)
        return;

      //-----
      //  PLAYER PROCESSING
      //-----
      if (!this.Owner.IsAI && this.TheState != VehicleState.Winner)
        {
        //--- Check for changes to the break state
        if (this.Owner.IsLocal)
          {
          // Local humans send a brake request to the host only when the brake flag is not already
          // set and the brake delay has elapsed. Releasing the brakes sends the opposite request.
          // Neither is sent with the keyboard off or in Survival.
          if (!DetourBase.Gm.IsKeyboardOff && !DetourBase.Gm.IsSurvival && this.Owner.IsHeld(KeyBinding.BindingCode.Brakes) &&
              !this.Owner.TruckBreaksFlag && this.Owner.TruckBreaksDelayCountdown <= 0)
            {
            if (this.BreakSoundTime <= 0)
              {
              this.BreakSoundTime = 4;
              }
            Communicator.Communicators[(int)TruckBreaks.Id].TellHost(this.Owner, true);
            }
          else if (!DetourBase.Gm.IsKeyboardOff && !DetourBase.Gm.IsSurvival && !this.Owner.IsHeld(KeyBinding.BindingCode.Brakes) && this.Owner.TruckBreaksFlag)
            {
            this.BreakSoundTime = 0;
            Communicator.Communicators[(int)TruckBreaks.Id].TellHost(this.Owner, false);
            }
          }

        // Human trucks stand still while the brakes are in effect or after the owner has lost a
        // challenge.
        if ((this.Owner.TruckBreaksFlag && this.Owner.TruckBreaksDelayCountdown <= 0) || Owner.isLostChallenge)
          return;
        }

      //-----
      if (!DetourBase.Gm.IsLeaderBox || ((this.FlatTirePumpCountdown <= 0 || this.FlatTireTimer < 0.25f) && this.PulloverTime <= 0))
        {
        // Outside leader-box games, base movement always runs. Inside them, it runs only when the
        // truck is not flat (or has been flat for under 0.25 s) and is not pulling over.
        base.Update();
        }

      // Base movement may have retargeted or removed the truck, so the check is repeated here.
      if (this.Owner.PlayerTarget == Player.BoardSideType.None || this.NeedsRemoval)
        return;

      //----
      if (DetourBase.Gm.IsLeaderBox && DetourBase.Sc.IsSegmentMode && ((this.LocationBoard.Y >= DetourBase.Sc.HeightInTiles - 2 && DetourBase.Sc.ScrollOffset > 20) || this.NeedsRemoval))
        {
        // In segment mode, a truck within 2 rows of the bottom edge after the board has scrolled
        // more than 20 is removed and leaves a cloud.
        this.SuggestRemoval();
        DetourBase.Sc.PlaceCloud( Owner, this.LocationWorld );
        }

      //-----
      CabDragState.Update(Interps.XYZ);
      this.Rotation = CabDragState.Angles;

      TrailerDragState.Update(CabDragState.BackWheelLocation);
      
      // In leader-box games, nails on this tile flatten the truck through a broadcast, get
      // cleared, and credit the nail owner. The frame then ends before the win checks and matrix
      // update.
      NailsOnRoad checkNails = NailsOnRoad.IsNailedTile(BoardX, BoardY, this.IsOnBridge());
      //----
      //display and Set Flat tire.
      if (checkNails != null && DetourBase.Gm.IsLeaderBox)
        {
        Communicator.Communicators[(int)TruckFlatTire.Id].Broadcast(Owner, this.Id);
        NailsOnRoad.RemoveTileNails(BoardX, BoardY, false); //removes on bridges as well

        checkNails.Owner.Stats.TrucksStopped++;

        return;
        }

      //--------------
      //--------------
      //--------------
      //  WINNER TRUCK ONLY YOU ARE ONE OF THE FIRST
      //--------------
      this.CheckWinTimer();

      //-------
      if (SubWinTimer == 0 && this.TheState == VehicleState.SubWinner && Owner.PlayerTargetProcessor.IsOnTargetEdge(this.BoardX, this.BoardY))
        {
        // The sub-win run-off lasts 14 s at engine level 1 or any unlisted level, and 12 s at
        // levels 2 and 3. The exact-zero check stops it from restarting while it counts.
        SubWinTimer = 14;

        switch (Owner.Stats.TruckEngineLevel)
          {
          case 1:
            SubWinTimer = 14;
            break;

          case 2:
            SubWinTimer = 12;
            break;

          case 3:
            SubWinTimer = 12;
            break;
          }

        this.MakeDriveOffBoard();
        }

      //------------
      if (!DetourBase.Sc.IsSegmentMode && this.WinTimer == 0 && this.TheState != VehicleState.Winner && this.TheState != VehicleState.SubWinner && Owner.PlayerTargetProcessor.IsOnTargetEdge(this.BoardX, this.BoardY))
        {
        // Reaching the target edge starts the win countdown: 1.7, 1.3 or 1 s at engine levels 1, 2
        // or 3, and 2.2 s otherwise. It starts only outside segment mode and only for trucks not
        // already marked Winner or SubWinner.
        this.WinTimer = 2.2f;

        switch (Owner.Stats.TruckEngineLevel)
          {
          case 1:
            this.WinTimer = 1.7f;
            break;

          case 2:
            this.WinTimer = 1.3f;
            break;

          case 3:
            this.WinTimer = 1f;
            break;
          }

        this.MakeDriveOffBoard();
        }

      //-------
      //Discover Shops for Drag effect.
      this.TimeFactor = 1f;
      // Scans the 5×5 block around the truck. The first tile that is a donut shop with this
      // owner's virtual position sets TimeFactor to 2, and both loops stop.
      for (int i = -2; i <= 2; i++)
        {
        for (int j = -2; j <= 2; j++)
          {
          Point location = new Point(this.BoardX + j, this.BoardY + i);
          if (DetourBase.Sc.IsOnBoard(ref location))
            {
            Tile tile = DetourBase.Sc.Board[location.Y][location.X];
            //--- Friendly only
            if (tile.IsDonutShop && tile.VirtualOwner == this.Owner.VirtualPosition)
              {
              this.TimeFactor = 2;
              //---ACHIEVEMENT
              if (Owner.Stats.TruckEngineLevel == 3 && !this.HasDrivenByShopWhileFullyUpgraded)
                {
                this.HasDrivenByShopWhileFullyUpgraded = true;
                Owner.CountOfTrucksThatDroveByDonutShopsWhileFullyUpgraded++;
                }
              break;
              }
            }
          }
        // The outer loop ends as soon as the inner loop has found a shop.
        if (this.TimeFactor != 1f)
          break;
        }
      //------------------
      this.UpdateTruckMatricies();
      }
    //--------------
    //  Other Side as Me
    void UpdateHasBeenHidden()
      {
      // Any non-AI player on a different virtual position who sees fog on this tile marks the
      // truck as hidden. The tracker is indexed row first, as [BoardY][BoardX].
      for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
        {
        Player otherP = DetourBase.Gm.Players[i];
        if (otherP.IsAI || otherP.VirtualPosition == Owner.VirtualPosition)
          continue;

        if (otherP.TileTrackers[BoardY][BoardX].IsFoggy)
          {
          HasBeenHiddenFromEnemy = true;
          break;
          }
        }
      }

    //--------------
    void UpdateTurretThreat() //turret certification
      {
      // Scans the 5×5 block for a ground turret owned by another side. The break leaves only the
      // inner loop, and the flag stays set once set.
      for (int i = -2; i <= 2; i++)
        {
        for (int j = -2; j <= 2; j++)
          {
          if (DetourBase.Sc.IsOnBoard(BoardX + j, BoardY + i))
            {
            Tile tile = DetourBase.Sc.Board[BoardY + i][BoardX + j];
            if (tile.IsGroundTurret && tile.IsOwnedByVirtualOther(Owner.PlayerPosition))
              {
              HasBeenInRangeOfEnemyTurret = true;
              break;
              }
            }
          }
        }
      }
    //-------
    public override bool NeedsRemoval
      {
      // Returns the stored flag. The setter below holds the logic.
      get
        {
        return this._needsRemoval;
        }
      set
        {
        // Only real changes are processed, so repeated assignments do nothing.
        if (this._needsRemoval != value)
          {
          //--- Check for Exploding animation BEFORE I finish off the REMOVAL process Overriding its
          if (this.ExplodingTimer < this.ExplosionTime)
            {
            if (value)
              {
              this.IsExploding = true;
              // Random sideways velocities in [-200, 200) make the cab and trailer drift apart
              // differently each explosion.
              this.vzc = (float)(Detour.Rand.NextDouble() * 400.0 - 200.0);
              this.vzt = (float)(Detour.Rand.NextDouble() * 400.0 - 200.0);

              // The first removal request before the explosion has finished starts the explosion
              // and keeps the flag false. Removal is completed later, once ExplodingTimer reaches
              // ExplosionTime.
              this._needsRemoval = false;
              return;
              }
            }

          //--- Ok, just finish off the REMOVAL
          this._needsRemoval = value;
          // The static callback is raised only when the flag actually becomes true.
          if (value && Truck.TruckRemovalCallback != null)
            Truck.TruckRemovalCallback(this, null);
          }
        }
      }

    /// <summary>
    /// Advances the explosion clock. When it finishes, the truck asks for removal; otherwise it
    /// rebuilds tumbling cab and trailer matrices.
    /// </summary>
    void UpdateExplodingAnimation()
      {

      this.ExplodingTimer += DetourBase.DeltaT;
      if (this.ExplodingTimer >= this.ExplosionTime)
        {
        this.SuggestRemoval();

        //---CH Challenge truck is lost. set variables - but prevent this to be announced twice. 
        if (DetourBase.Gm.IsLeaderBox && DetourBase.Sc.IsSegmentMode && !Vehicle.HasAnnouncedChallengeWinLoose)
            {
            //---CH broadcast just once
            Vehicle.HasAnnouncedChallengeWinLoose = true;
            Communicator.Communicators[(int)ChallengeTruckLost.Id].Broadcast(Owner, this.Id, false);
            }

        return;
        }

      // Uses the same cab and trailer offsets as UpdateTruckMatricies, so the explosion starts
      // from the drawn pose.
      float cabX = -60;
      float tlrX = 10;
      this.vy += this.accel * DetourBase.DeltaT;
      this.dy += this.vy * DetourBase.DeltaT;
      this.dzc += this.vzc * DetourBase.DeltaT;
      this.dzt += this.vzt * DetourBase.DeltaT;

      // The cab spins one way and moves +150 units per second along X, while the trailer spins the
      // other way and moves -150. Both rise and fall by dy, and each slides sideways by its own z
      // offset.
      Matrix mO2WCab =
        Matrix.CreateRotationZ( -this.ExplodingTimer * 0.5f ) *
        Matrix.CreateRotationX( -this.ExplodingTimer * 3.8f ) *
        Matrix.CreateTranslation( this.ExplodingTimer * 150, this.dy, 0.0f ) *
        Matrix.CreateTranslation( cabX, -12f, this.dzc ) *
        Matrix.CreateScale( TruckScale );

      // Turret-defense trucks are placed at their world location, turned half a turn about Y,
      // instead of using the cab drag matrix.
      if ( DetourBase.Gm.GameType == Detour.GameTypeType.TurretDefense)
        {
        mO2WCab *= 
          Matrix.CreateRotationY( 3.14159f ) *  Matrix.CreateTranslation( this.LocationWorld ) *
          Matrix.CreateTranslation( 0, 0, DetourBase.Sc.ScrollOffset );
        }
      else
        {
        mO2WCab *=  this.CabDragState.Mat *  Matrix.CreateTranslation( 0, 0, DetourBase.Sc.ScrollOffset ); 
        }
      //-------------------------
      Matrix mO2WTrailer =
        Matrix.CreateRotationZ( this.ExplodingTimer * 0.7f ) *
        Matrix.CreateRotationX( this.ExplodingTimer * 3.0f ) *
        Matrix.CreateTranslation( -this.ExplodingTimer * 150, this.dy, this.dzt ) *
        Matrix.CreateTranslation( tlrX, -12f, 0.0f ) *
        Matrix.CreateScale( TruckScale );

      if ( DetourBase.Gm.GameType == Detour.GameTypeType.TurretDefense)
        {
        mO2WTrailer *=
          Matrix.CreateRotationY( 3.14159f ) * Matrix.CreateTranslation( this.LocationWorld ) * 
          Matrix.CreateTranslation( 0, 0, DetourBase.Sc.ScrollOffset );
        }
      else
        {
        mO2WTrailer *= this.CabDragState.Mat * Matrix.CreateTranslation( 0, 0, DetourBase.Sc.ScrollOffset );
        }


      foreach ( DetourAnimatedModel am in this.TheModel )
        {
        am.World = Matrix.Identity;
        // Parts 2 and 1 follow the cab and part 0 follows the trailer, as in SetMatrixDefault.
        am.SetPartMatrix( 2, ref mO2WCab );
        am.SetPartMatrix( 1, ref mO2WCab );
        am.SetPartMatrix( 0, ref mO2WTrailer );

        // The model stays opaque until the last 0.25 s, then fades linearly. With 0.1 s left,
        // alpha is 0.4; once time has run out, it is 0.
        float alpha = ( ExplosionTime - ExplodingTimer ) * 4f;
        if ( alpha > 1f ) alpha = 1f;
        if ( alpha < 0f ) alpha = 0f;
        am.Alpha = alpha;
        }
      }

    //---------------
    private void UpdateTruckMatricies()
      {
      // Each part is offset in model space, scaled, placed by its own drag state, then shifted by
      // the board scroll. XNA row-vector matrices apply left to right.
      float cabX = -60;
      float tlrX = 10;

      //---
      Matrix MCab = 
        Matrix.CreateTranslation( cabX, -12f, 0.0f ) * 
        Matrix.CreateScale( TruckScale ) * 
        this.CabDragState.Mat * 
        Matrix.CreateTranslation( 0, 0, DetourBase.Sc.ScrollOffset );

      Matrix MTrailer = 
        Matrix.CreateTranslation( tlrX, -12f, 0.0f ) * 
        Matrix.CreateScale( TruckScale ) * 
        this.TrailerDragState.Mat * 
        Matrix.CreateTranslation( 0, 0, DetourBase.Sc.ScrollOffset );


      //--------------
      foreach ( DetourAnimatedModel am in this.TheModel )
        {
        am.World = Matrix.Identity;

        // An exception while posing one model is swallowed, so the remaining models are still
        // posed.
        try
          {
          // Picks a posing method by skin. Every branch uses the default part layout except the
          // DETOUR skin.
          if (this.ModelId == DetourModel.TruckModelAquariumSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }


          else
          if (this.ModelId == DetourModel.TruckModelBrickSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelCamoSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelCarnivalSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelDetourSkin.ModelId)
            {
            SetMatrixDetour( ref MCab, ref MTrailer, am );
            }


          else
          if (this.ModelId == DetourModel.TruckModelEvilSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelGirlySkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

         else
          if (this.ModelId == DetourModel.TruckModelHippySkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelHolySkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelHotrodSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelMedievalSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelSkeletonSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelToxicSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
          if (this.ModelId == DetourModel.TruckModelValentineSkin.ModelId)
            {
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }

          else
            {
            //--fallback on default
            SetMatrixDefault( ref MCab, ref MTrailer, am );
            }


          //--- In games with LEVEL UP, Pull Over to Side and Hide between levels
          // Offset the custom builded trailer&cabin matricies towards right side. 
          //
          if (this.PulloverTime > 0)
            {
            // Applied after the parts are set, so the side offset moves the already-posed cab and
            // trailer.
            am.OffsetTowardRightSide();
            }

          }
        catch
          {
          }
        }

      }

    /// <summary>
    /// Same part layout as the default: parts 2 and 1 follow the cab, part 0 follows the trailer.
    /// </summary>
    void SetMatrixToxic( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR Toxic bones
      //"Cab window", "Cab painted", "Trailer" 
      //[0, 1, 2]
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 0, ref MTrailer );
      }

    /// <summary>
    /// Parts 0, 2 and 3 follow the cab, and only part 1 follows the trailer.
    /// </summary>
    void SetMatrixSkeleton( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR skeleton bones
      //"Cab glass", "Cab plates", "Trailer top plate", "Trailer Bottom plate" 
      //[0, 1, 2, 3]
      am.SetPartMatrix( 3, ref MCab );
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 1, ref MTrailer );
      am.SetPartMatrix( 0, ref MCab );
      }

    /// <summary>
    /// Six parts: 0 and 1 follow the trailer, 2 through 5 follow the cab.
    /// </summary>
    void SetMatrixMedieval( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR Medieval bones
      am.SetPartMatrix( 0, ref MTrailer );
      am.SetPartMatrix( 1, ref MTrailer );
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 3, ref MCab );
      am.SetPartMatrix( 4, ref MCab );
      am.SetPartMatrix( 5, ref MCab );
      }

    /// <summary>
    /// Parts 0 and 3 follow the trailer, and 1 and 2 follow the cab.
    /// </summary>
    void SetMatrixHotrod( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR HOTROD bones
      //"Canopy/Windshield", "Trailer bottom dome", "Trailer", "Steamer Dome top"
      //[0, 1, 2, 3]
      am.SetPartMatrix( 0, ref MTrailer );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 3, ref MTrailer );
      }

    /// <summary>
    /// Only part 1 follows the trailer; the other four follow the cab.
    /// </summary>
    void SetMatrixHoly( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR HOLY bones
      //"Cab plate", "Trailer Bottom plate", "Trailer Top plate", "Cab window", "Bind bumper plate"
      //[0, 1, 2, 3, 4]
      am.SetPartMatrix( 0, ref MCab );
      am.SetPartMatrix( 1, ref MTrailer );
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 3, ref MCab );
      am.SetPartMatrix( 4, ref MCab );
      }

    /// <summary>
    /// Parts 0 and 3 follow the trailer, and 1 and 2 follow the cab.
    /// </summary>
    void SetMatrixHippy( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR HIPPY bones
      //"PanelTop", "Cab plate upper", "Cab plate lower", "PanelBottomTwo" 
      //[0, 1, 2, 3]
      am.SetPartMatrix( 0, ref MTrailer );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 3, ref MTrailer );
      }

    /// <summary>
    /// Only part 4 follows the trailer; parts 0 through 3 follow the cab.
    /// </summary>
    void SetMatrixGirly( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR GIRLY bones
      //"TrailerBottumPlate", "Cab plate", "Right Wing", "Clear Glass", "Trailer Top plate" 
      //[ 0,                1,          2,            3,              4]
      am.SetPartMatrix( 0, ref MCab );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 3, ref MCab );
      am.SetPartMatrix( 4, ref MTrailer );
      }

    /// <summary>
    /// Parts 2 and 4 follow the trailer, and 0, 1 and 3 follow the cab.
    /// </summary>
    void SetMatrixEvil( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR EVIL bones
      //"Cab plate", "Clear glass", "Trailer bottom plate", "Cab plates", "Trailer top plate" 
      //[0, 1, 2, 3, 4]
      am.SetPartMatrix( 0, ref MCab );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 2, ref MTrailer );
      am.SetPartMatrix( 3, ref MCab );
      am.SetPartMatrix( 4, ref MTrailer );
      }

    /// <summary>
    /// Parts 0 and 2 follow the cab and part 1 follows the trailer. This is the only skin-specific
    /// layout UpdateTruckMatricies selects.
    /// </summary>
    void SetMatrixDetour( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR DETOUR bones
      //"Atached for Cab", "Black box Trailer", "Cab Plate" 
      //[0, 1, 2]
      am.SetPartMatrix( 0, ref MCab );
      am.SetPartMatrix( 1, ref MTrailer );
      am.SetPartMatrix( 2, ref MCab );
      }

    /// <summary>
    /// Same layout as the default.
    /// </summary>
    void SetMatrixCarnival( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR CARNIVAL bones
      //"Cab window", "Cab painted", "Trailer" 
      //[0, 1, 2]
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 0, ref MTrailer );
      }

    /// <summary>
    /// Same layout as the default.
    /// </summary>
    void SetMatrixCamo( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR Camo bones
      //"Cab window", "Cab painted", "Trailer" 
      //[0, 1, 2]
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 0, ref MTrailer );
      }
    /// <summary>
    /// Same layout as the default.
    /// </summary>
    void SetMatrixBrick( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR Brick bones
      //"Cab window", "Cab painted", "Trailer" 
      //[0, 1, 2]
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 0, ref MTrailer );
      }
    /// <summary>
    /// Parts 0 and 1 follow the cab and part 2 follows the trailer.
    /// </summary>
    void SetMatrixAquarium( ref Matrix MCab, ref Matrix MTrailer, DetourAnimatedModel am )
      {
      //(SET THE ORDER OF THE SUB PARTS) FOR Aquarium bones
      //"Trailer glass", "Cab glass", "Containers frame" 
      //[0, 1, 2]
      am.SetPartMatrix( 0, ref MCab );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 2, ref MTrailer );
      }

    /// <summary>
    /// The three-part layout used for most skins and as the fallback.
    /// </summary>
    static void SetMatrixDefault( ref Microsoft.Xna.Framework.Matrix MCab, ref Microsoft.Xna.Framework.Matrix MTrailer, DetourAnimatedModel am )
      {
      am.SetPartMatrix( 2, ref MCab );
      am.SetPartMatrix( 1, ref MCab );
      am.SetPartMatrix( 0, ref MTrailer );
      }

    /// <summary>
    /// Runs base movement, then counts down the freeze time and tints the truck light blue while it
    /// lasts.
    /// </summary>
    void UpdateTowerMode()
      {
      base.Update();

      if (this.FreezeyTime > 0f)
        {
        this.FreezeyTime -= DetourBase.DeltaT;
        this.OwnerTint = Color.LightBlue;
        }
      else
        {
        this.OwnerTint = Color.White;
        }
      }
    //-------
    public override void Scroll()
      {
      // Keeps the trailer drag state shifted along with the vehicle's own scroll handling.
      base.Scroll();
      TrailerDragState.Scroll();       
      }
    //------------
    //  Bubbles
    public void UpdateBubble()
      {
      // While protected, the bubble has full size until the last 0.25 s, then shrinks, since scale
      // = seconds * 4 capped at 1. With 0.1 s left, it is 0.4 of its 300 × 200 × 200 base size.
      // Each axis wobbles ±15% at its own frequency, the bubble turns about X at 1 rad/s, and it
      // sits 20 units back from the trailer.
      lock (this.ProtectiveBubbleModel)
        {
        //---
        if (this.ProtectTruckSeconds > 0 && !this.NeedsRemoval)
          {
          float scale = this.ProtectTruckSeconds * 4f;
          if (scale > 1f)
            {
            scale = 1f;
            }

          Matrix mat = Matrix.CreateRotationX((float)Detour.Gt.TotalGameTime.TotalSeconds) *
                        Matrix.CreateScale(scale * 300f * (1f + 0.15f * (float)Math.Sin(Detour.Gt.TotalGameTime.TotalSeconds * 4.141)), scale * 200f * (1f + 0.15f * (float)Math.Sin(Detour.Gt.TotalGameTime.TotalSeconds * 6.71)), scale * 200f * (1f + 0.15f * (float)Math.Sin(Detour.Gt.TotalGameTime.TotalSeconds * 7.1))) *
                        Matrix.CreateTranslation(-20f, 0f, 0f) * this.TrailerDragState.Mat * 
                        Matrix.CreateTranslation(0, 0, DetourBase.Sc.ScrollOffset);

          float alpha = 0.04f;
          // BubbleTurnOn takes the same lock again. Monitor locks are re-entrant, so this does not
          // block.
          this.BubbleTurnOn();
          foreach (DetourModel model in ProtectiveBubbleModel)
            {
            model.World = mat;
            model.Alpha = alpha;
            }
          }
        else
          {
          // Outside protection, or once removal is pending, all bubble models are disposed.
          this.BubbleTurnOff();
          }
        }
      // Runs after the lock is released. Models added here first get their world matrix on the
      // next frame.
      this.UpdateBubbleModelList();
      }
    //-------
    ///  [Winner Timer Start, Truck Wins on Time is up
    private void CheckWinTimer()
      {
      // Counts the win timer down. On expiry it settles the win state, updates stats and, in
      // leader-box games, announces the win.
      if (this.WinTimer > 0)
        {
        this.WinTimer -= DetourBase.DeltaT;

        //--- The win timer that prolong the number of wpoints to make you be in a win state.
        //Host HOST trucks and has reached the End of time.
        if (this.WinTimer <= 0)
          {
          this.WinTimer = 0;

          //---ACHIEVEMENT
          if (global::Detour.Achievements.AchievementMgr.Enabled && DetourBase.AMgr.IsFourHumanPlayers && DetourBase.AMgr.IsNoAIPlayers && Owner.IsLocal)
            {
            // Achievements count only in four-human, no-AI games on the owner's machine.
            if (this.FlatTireCount >= 1)
              {
              Owner.TotalTruckFlatTireWinsThisGame += this.FlatTireCount;
              DetourBase.AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_5");
              }

            if (Owner.TotalTruckFlatTireWinsThisGame >= 3)
              DetourBase.AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_6");
            }
          
          //--- correct truck win states
          if (DetourBase.Sc.TrucksToWin == -1 || DetourBase.Sc.TrucksToWin > 1 && this.Owner.Stats.TruckWinCount < DetourBase.Sc.TrucksToWin - 1)
            this.TheState = VehicleState.SubWinner;
          else
            this.TheState = VehicleState.Winner; //-> Explosion
          //----- Announce this to everyone!!!
          this.Owner.Stats.TruckWinCount++;

          if (DetourBase.Gm.IsLeaderBox)
            {
            // In team games, every player on the owner's team, the owner included, gets the same
            // win count and score. In free-for-all games, only the owner's score is set.
            if (DetourBase.Gm.GameType != Detour.GameTypeType.FreeForAll || DetourBase.Gm.IsTutorialTeamGame)
              {
              //--- Set the teammates win count.
              for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                if (this.Owner.PlayerTeam == DetourBase.Gm.Players[i].PlayerTeam)
                  {
                  DetourBase.Gm.Players[i].Stats.TruckWinCount = this.Owner.Stats.TruckWinCount;
                  DetourBase.Gm.Players[i].Stats.Score = this.Owner.Stats.TruckWinCount;
                  }
                }
              }
            else
              {
              this.Owner.Stats.Score = this.Owner.Stats.TruckWinCount;
              }

            // Records the turret-threat flag on the owner's stats when the truck wins.
            if (this.HasBeenInRangeOfEnemyTurret)
              {
              this.Owner.Stats.ScoredWithTurretThreatenedTruck = true;
              }
            //---- I have to drive off the board here
            Communicator.Communicators[(int)TruckWinCount.Id].Broadcast(this.Owner, this.Id);

            //I don't receive my own truck win
            this.MakeDriveOffBoard();
            }
          }
        }
      }
    //-------
    public override void PreRemoval()
      {
      // Bubble models are disposed before the base removal runs.
      this.BubbleTurnOff();

      base.PreRemoval();
      }
    //------
    private bool AvoidCollisions()
      {
      // Only leader-box trucks that are not leaving the board wait for others. Only vehicles
      // earlier than this one in the owner's list are checked, so the first truck in the list
      // never waits.
      if (!DetourBase.Gm.IsLeaderBox || IsDrivingOffBoard)
        return false;

      for (int i = 0; i < Owner.Vehicles.Count; i++)
        {
        Vehicle checkedVehicle = Owner.Vehicles[i];
        if (checkedVehicle == this)
          {
          //--- If I'm the first vehicle in the list and collisions have to be checked - Return right away;
          return false;
          }

        if (checkedVehicle is Truck)
          {
          //--- Check for vehicle too close
          float metersCutOff = 500f;
          // Another truck counts as close within 500 + 50 = 550 units, unless it is already
          // driving off.
          if ((LocationWorld - checkedVehicle.LocationWorld).Length() < metersCutOff + 50f && !(checkedVehicle as Truck).IsDrivingOffBoard)
            {
            //--OK I have to make the calculation for path distance fom the board Object I guess
            if (checkedVehicle.BoardTile != null && this.BoardTile != null)
              {
              // The truck nearer the edge by path cost goes first; on equal cost, the lower Id
              // goes first. For example, with both at cost 7 and ids 3 and 5, truck 5 halts for 1
              // s and skips the rest of its frame.
              int comparisonDist = checkedVehicle.BoardTile.PathCostToEdgeForOwner(Owner, true);

              if (comparisonDist == this.BoardTile.PathCostToEdgeForOwner(Owner, true) && checkedVehicle.Id < this.Id)
                {
                this.TemporaryHaltTime = 1f;
                return true;
                }
              else if (comparisonDist < this.BoardTile.PathCostToEdgeForOwner(Owner, true))
                {
                this.TemporaryHaltTime = 1f;
                return true;
                }
              }
            }
          }
        }
      return false;
      }
    //---
    public void MakeFlat()
      {
      //--- In Survival I want a quicker repathing.
      if (DetourBase.Gm.IsSurvival)
        {
        // Survival needs a single counted press, because 2 drops to 1 and the release then fixes
        // it. Other modes need 19.
        this.FlatTirePumpCountdown = 2;
        }
      else
        {
        this.FlatTirePumpCountdown = 20;            //Very little amount of time - gets decreased down in update.
        }

      this.FlatTireCount++;

      // Plays the stop sound, stops the truck and clears the nails on its tile, passing the bridge
      // state.
      DetourBase.Gm.PlayGlobalSfx("object_truck_stopped");
      this.TheState = VehicleState.Stopped;
      NailsOnRoad.RemoveTileNails(BoardX, BoardY, this.IsOnBridge());

      //--- Tutorial Hook for AI got stopped by nails.
      if (Owner.IsAI)
        {
        // The tutorial trigger fires only for AI owners.
        Script.FireTrigger(Script.TriggerId.AITruckStoppedByNails);
        }
      }
    //---
    public void MakeUnFlat()
      {
      // Clears the countdown and restarts the truck with the launch sound. It fires the same
      // tutorial trigger as MakeFlat.
      this.FlatTirePumpCountdown = 0;

      DetourBase.Gm.PlayGlobalSfx("action_launchtruck");
      this.TheState = VehicleState.Moving;
      NailsOnRoad.RemoveTileNails(BoardX, BoardY, this.IsOnBridge());

      //--- Tutorial Hook for AI got stopped by nails.
      if (Owner.IsAI)
        {
        Script.FireTrigger(Script.TriggerId.AITruckStoppedByNails);
        }
      }

    //------
    public override void Repath()
      {
      // A truck that has been flat for more than 0.3 s does not repath.
      if (FlatTirePumpCountdown > 0 && this.FlatTireTimer > 0.3f)
        return;

      // A sub-winner whose win timer has ended is sent off the board instead of repathing.
      if (this.TheState == VehicleState.SubWinner && this.WinTimer <= 0f)
        {
        this.MakeDriveOffBoard();
        return;
        }

      // Only leader-box games compute a new path here.
      if (!DetourBase.Gm.IsLeaderBox)
        return;

      //----- Find Path to the current target
      DetourBase.Sc.FindBestPathActual( Owner.PlayerPosition, this.BoardX, this.BoardY, 3, this.WayPoints );
      //=====
      //====
      this.CalcMoveTimePerTile();
      // The per-tile time is computed before the waypoint duration is set.
      this.SetWaypointDuration();

      //Just slightly longer than min time, so I won't repath freauently for small changes.
      this.TimeToNextRepathMinimum = this.MoveTimePerTile + 0.01f;

      // Movement resumes along the fresh waypoints right away.
      this.WaypointMove();


      //----- Resume moving if the truck was stopped
      if (this.TheState == VehicleState.Stopped)
        this.TheState = VehicleState.Moving;
      }

    /// <summary>
    /// Seconds per tile is 1 / (0.5 + 0.4 × engine level): level 0 gives 2 s, level 1 about 1.11 s,
    /// level 2 about 0.77 s and level 3 about 0.59 s.
    /// </summary>
    public void CalcMoveTimePerTile()
      {
      //---- Calc the seconds per tile they are supposed to take
      this.MoveTimePerTile =
               (1f / (0.5f + 0.4f * Owner.Stats.TruckEngineLevel));

      Tile tile = this.BoardTile;
      // On grass, the per-tile time is divided by 4, so level 1 drops to about 0.28 s.
      if (tile != null && tile.IsGrass)
        this.MoveTimePerTile /= 4f;
      }

    }
  }
