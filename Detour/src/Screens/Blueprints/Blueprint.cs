/*
 * Base for a placement preview that follows a player's board focus. It holds a model flagged as a
 * blueprint with no particles and no shadows. Each Update moves the model to the focused tile,
 * turns it on the rotate input, and tints it blue or red depending on whether the subclass's
 * CanBePlaced accepts the spot. Subclasses supply the placement test and PerformInEditorPlacement.
 * For the latter, GetSymmetricLocation, SymmetryInc and RotateBySymmetryIndex map one edit to its
 * mirrored or turned copies according to the local gamer's SymmetryLevel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Screens;

namespace Detour.Screens.Blueprints
{
    public abstract class Blueprint : DetourBase
    {
        public Graphics.DetourModel TheModel;
        public Player Owner;
        public int ModelId;
        float _rotation;
        public abstract void PerformInEditorPlacement();
        public abstract bool CanBePlaced(int boardx, int boardy, float rotation);

        public float Rotation
        {
            set
            {
                // Every assignment goes through Tile.FixRotation, including the += in Update and
                // IncRotation.
                _rotation = Tile.FixRotation(value);
            }
            get
            {
                return _rotation;
            }
        }

        public bool InEditor
        {
            get
            {
                // True only on the main editor screen; NearEditor also counts the editor's option
                // screens.
                return DetourBase.Gm.CurrentScreen == GameWrapperEditor.Singelton;
            }
        }

        public bool NearEditor
        {
            get
            {
                return (DetourBase.Gm.CurrentScreen == GameWrapperEditor.Singelton ||
                        DetourBase.Gm.CurrentScreen == EditorBoardOptions.Singleton ||
                        DetourBase.Gm.CurrentScreen == EditorSaveOptions.Singelton ||
                        DetourBase.Gm.CurrentScreen == EditorTileOptions.Singelton );
            }
        }
        
        // to adjust height for small items
        public int VertOffset = 5;

        public Blueprint(Player owner, int modelId)
        {
            Owner = owner;
            ModelId = modelId;
            TheModel = Graphics.DetourModel.GetInstance(owner.scene, modelId);
            TheModel.SetParticleEmission(false);
            TheModel.IsBlueprint = true;
            TheModel.CastsShadows = false;
        }

        public virtual void Dispose()
        {
            // The model is null afterwards, so Update, DrawColor and Dispose must not run again on
            // this object.
            TheModel.Dispose();
            TheModel = null;
        }

        public bool IsCool(Player.PlayerPositionType playerPos)
        {
            return TheTile.IsCool(playerPos);
        }

        public Vector3 DrawColor()
        {
            Vector3 color;
            if (CanBePlaced())
            {
                color = (new Color(0, 0, 255)).ToVector3();
            }
            else
            {
                color = (new Color(255, 0, 0)).ToVector3();
            }

            return color;

        }

        public virtual void Update()
        {
            if (Owner.IsBlueprintRotate())
            {
                DetourBase.Gm.PlayMenuClick();
                Rotation += Tile.NINETY;
                // The small tolerance absorbs float error near 270 degrees. Stepping beyond 270
                // wraps the rotation to zero, which gives four positions.
                if (Rotation > Tile.TWOSEVENTY + .01f)
                {
                    Rotation = Tile.ZERO;
                }
            }
            // Rotating before translating makes the model spin in place. Board X and Y become
            // world X and Z scaled by tile spacing, with Z shifted by the scroll offset and the
            // height set to 400 plus VertOffset.
            TheModel.World = Matrix.CreateRotationY(Rotation) * Matrix.CreateTranslation(new Vector3(BoardX * Scenario.TileSpacing, 400 + VertOffset, BoardY * Scenario.TileSpacing + Sc.ScrollOffset));
            if (CanBePlaced())
            {
                TheModel.TeamColor = Color.Blue.ToVector3();
            }
            else
            {
                TheModel.TeamColor = Color.Red.ToVector3();
            }
        }

        public Tile GetSymmetricTile(int SymmetryMode, Tile origTile, int symmetryIndex)
        {
            Point boardPoint = GetSymmetricLocation(SymmetryMode, origTile.LocationBoard, symmetryIndex);
            return DetourBase.Sc.Board[boardPoint.Y][boardPoint.X];
        }

        /// <summary>
        /// Maps a board point to copy number symmetryIndex. Mode 2 mirrors through the centre, mode
        /// 3 flips top to bottom, mode 4 adds left-right and top-bottom flips to the centre mirror,
        /// and mode 5 uses quarter turns. Example on a 10 by 10 board with point (2,3): mode 5
        /// gives (6,2), (7,6) and (3,7) for indexes 1 to 3. Any other mode, and any index not
        /// listed for modes 2, 3 and 5, returns the point unchanged.
        /// </summary>
        public static Point GetSymmetricLocation(int SymmetryMode, Point origBoardPoint, int symmetryIndex)
        {
            if (SymmetryMode == 2)
            {
                if (symmetryIndex == 0) { return origBoardPoint; }
                if (symmetryIndex == 1) { return new Point(DetourBase.Sc.WidthInTiles - origBoardPoint.X - 1, DetourBase.Sc.HeightInTiles - origBoardPoint.Y - 1); }
            }
            else if (SymmetryMode == 3)
            {
                if (symmetryIndex == 0) { return origBoardPoint; }
                if (symmetryIndex == 1) { return new Point(origBoardPoint.X, DetourBase.Sc.HeightInTiles - origBoardPoint.Y - 1); }
            }
            else if (SymmetryMode == 4)
            {
                if (symmetryIndex == 0) { return origBoardPoint; }
                if (symmetryIndex == 1) { return new Point(DetourBase.Sc.WidthInTiles - origBoardPoint.X - 1, DetourBase.Sc.HeightInTiles - origBoardPoint.Y - 1); }
                if (symmetryIndex == 2) { return new Point(DetourBase.Sc.WidthInTiles - origBoardPoint.X - 1, origBoardPoint.Y); }
                return new Point(origBoardPoint.X, DetourBase.Sc.HeightInTiles - origBoardPoint.Y - 1);
            }
            else if (SymmetryMode == 5)
            {
                if (symmetryIndex == 0) { return origBoardPoint; }
                if (symmetryIndex == 1) { return new Point(DetourBase.Sc.HeightInTiles - origBoardPoint.Y - 1, origBoardPoint.X); }
                if (symmetryIndex == 2) { return new Point(DetourBase.Sc.WidthInTiles - origBoardPoint.X - 1, DetourBase.Sc.HeightInTiles - origBoardPoint.Y - 1); }
                return new Point(origBoardPoint.Y, DetourBase.Sc.WidthInTiles - origBoardPoint.X - 1);
            }
            return origBoardPoint;
        }

        public int SymmetryInc(ref int n)
        {
            // Returns the next copy index, or -1 once the index reaches SymmetryLevel, which ends
            // a placement loop. With level 2, 0 becomes 1 and then 1 becomes -1.
            n++;
            if (DetourBase.Gm.ALocalGamer.SymmetryLevel == n) { n = -1; }
            return n;
        }

        public void RotateBySymmetryIndex(int symmetryIndex, Tile t)
        {
            t.RotationRads = RotateBySymmetryIndex(symmetryIndex, Rotation);
        }

        public static float RotateBySymmetryIndex(int symmetryIndex, float rot)
        {
            float res = rot;
            int symmetryMode = DetourBase.Gm.ALocalGamer.SymmetryLevel;
            // Copies mirrored left to right flip only rotations on one axis, copies mirrored top
            // to bottom (mode 3's copy too) only the other axis, and the point copy always turns
            // 180 degrees. Mode 5's copies turn a further quarter each, the other way round.
            if (symmetryMode == 3)
            {
                // Mode 3's single copy is a top-to-bottom flip, so index 1 becomes 3 and reuses
                // that case.
                symmetryIndex *= 3;
            }
            if (symmetryMode == 5)
            {
                // Index 1 adds 270 degrees, index 2 adds 180, index 3 adds 90, and index 0 adds a
                // full turn.
                res = rot + (4 - symmetryIndex) * Tile.NINETY;
            }
            else if (symmetryIndex == 2 &&
                (rot == Tile.ZERO || rot == Tile.ONEEIGHTY))
            {
                res = rot + Tile.ONEEIGHTY;
            }
            else if (symmetryIndex == 3 &&
                (rot == Tile.NINETY || rot == Tile.TWOSEVENTY))
            {
                res = rot + Tile.ONEEIGHTY;
            }
            else if (symmetryIndex == 1)
            {
                res = rot + Tile.ONEEIGHTY;
            }
            return Tile.FixRotation(res);
        }

        public virtual bool CanBePlaced()
        {

            return CanBePlaced(BoardX, BoardY, Rotation);
        }

        public Tile TheTile
        {
            get
            {
                // The board is indexed by row first, so Y comes before X.
                return DetourBase.Sc.Board[BoardY][BoardX];
            }
        }

        public int BoardX
        {
            get
            {
                // The focus passes through KeepOnBoardX here, while BoardPoint returns FocusCoords
                // as is.
                return DetourBase.Sc.KeepOnBoardX(Owner.FocusCoords.X);
            }
        }

        public int BoardY
        {
            get
            {
                return DetourBase.Sc.KeepOnBoardY(Owner.FocusCoords.Y);
            }
        }

        public Point BoardPoint
        {
            get
            {
                return Owner.FocusCoords;
            }
        }

		public void IncRotation()
		{
			// Unlike Update, this plays no sound and has no explicit wrap past 270; only the
			// setter's FixRotation applies.
			Rotation += Tile.NINETY;
		}
    }
}
