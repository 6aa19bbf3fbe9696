/*
 * Shared base for tower blueprints. Each tower uses the turret base as its main model and adds two
 * extra blueprint models, an upper part chosen by the subclass and a scanner circle. Every update
 * snaps both extras to the base model's transform. CanBePlaced applies the tower placement rules
 * for the editor, turret defense and normal play.
 */
using Microsoft.Xna.Framework;

using Detour.Graphics;

namespace Detour.Screens.Blueprints
{
	public abstract class TowerBlueprint : Blueprint
	{
		public bool RotationWasSpecified;
		public DetourModel UpperTurretPart;
		public DetourModel ScannerCircle;

		/// <summary>
		/// UpperPartModelId selects the model drawn on top of the shared turret base, such as the
		/// ground turret model.
		/// </summary>
		public TowerBlueprint(Player owner, int UpperPartModelId) :
			base(owner, DetourModel.TurretBaseModel.ModelId)
		{
			UpperTurretPart = DetourModel.GetInstance(owner.scene, UpperPartModelId);
			UpperTurretPart.IsBlueprint = true;
			UpperTurretPart.CastsShadows = false;

			ScannerCircle = DetourModel.GetInstance(owner.scene, DetourModel.TurretCircleModel.ModelId);
			ScannerCircle.CastsShadows = false;
		}

		/// <summary>
		/// The base blueprint is released first, then both extra models, whose references are
		/// cleared after disposal.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			UpperTurretPart.Dispose();
			UpperTurretPart = null;
			ScannerCircle.Dispose();
			ScannerCircle = null;
		}

		public override void Update()
		{
			base.Update();
			// The upper part follows the base's world transform and is lifted 159 units up the Y
			// axis so it sits on top of the base.
			UpperTurretPart.World = TheModel.World * Matrix.CreateTranslation(0, 159, 0);
			UpperTurretPart.TeamColor = TheModel.TeamColor;
			ScannerCircle.World = TheModel.World;
		}

		/// <summary>
		/// The editor accepts any tile. Turret defense needs a qualifying owner position and a
		/// grass or roadway tile. Normal play adds further checks: the turret cap (which scanner
		/// towers ignore), an allowed terrain, roadway adjacency, distance from enemy factories, no
		/// bridge, and an unowned tile.
		/// </summary>
		public override bool CanBePlaced(int boardx, int boardy, float rotation)
		{
			if (InEditor)
				return true;
			Tile t = DetourBase.Sc.Board[boardy][boardx];
			if (DetourBase.Gm.IsTurretDefense)
			{
				return IsCool(Owner.PlayerPosition) && (t.IsGrass || t.IsRoadway);
			}
			else
			{
				if (IsCool(Owner.PlayerPosition)
					&& (Owner.Stats._turretCount < Player.MAX_TURRETS || DetourBase.Gm.IsTurretDefense || this is ScannerTowerBlueprint)
					&& (t.IsGrass || t.IsTrees || t.IsFarm || (t.IsWetlands && DetourBase.Sc.CharityTime <= 0))
					)
				{
					// The tile must touch a roadway owned by the player's virtual position and be
					// at least 5 away from enemy factories. Even after passing all of that, it is
					// rejected if anyone already owns it.
					if (DetourBase.Sc.IsAdjacentToRoadwayAndOwnedBy(new Point(boardx, boardy), Owner.VirtualPosition) && DetourBase.Sc.IsDistanceFromEnemyFactories(Owner, 5) && !DetourBase.Sc.IsBridged(boardx, boardy))
						return (t.Owner == Player.PlayerPositionType.None);
				}
			}

			return false;
		}
	}
}
