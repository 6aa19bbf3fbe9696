/*
 * Blueprint for a ground turret. In the editor, placing one stamps a ground turret onto the chosen
 * tile and each of its symmetric partners. Any partner that already holds this model is skipped,
 * and when a partner is a bridge, the bridge's far end is reset to grass first.
 */
using Microsoft.Xna.Framework;

using Detour.Graphics;

namespace Detour.Screens.Blueprints
{
	public class GroundTurretBlueprint : TowerBlueprint
	{
		public GroundTurretBlueprint(Player owner) :
			base(owner, DetourModel.TurretGroundModel.ModelId)
		{
		}

		public override void Update()
		{
			base.Update();
		}

		public override void PerformInEditorPlacement()
		{
			Tile t = TheTile;
			int symmetricPart = 0;
			// Symmetry levels up to 3 give two copies, the tile and one mirror; higher levels give
			// four.
			int count = (DetourBase.Gm.ALocalGamer.SymmetryLevel <= 3 ? 2 : 4);
			for (int i = 0; i < count; ++i)
			{
				Tile partner = GetSymmetricTile(DetourBase.Gm.ALocalGamer.SymmetryLevel, t, symmetricPart);

				if (partner.GroundModelId != this.ModelId)
				{
					if (partner.IsBridge)
					{
						Tile otherEnd = partner.OtherEndOfBridge;
						if (otherEnd != null)
							DetourBase.Sc.ClearTileToGrass(null, otherEnd.BoardX, otherEnd.BoardY);
					}
					DetourBase.Sc.AddGroundTurret(Owner.GamerTag, partner.BoardX, partner.BoardY);
				}

				// SymmetryInc moves to the next symmetric part and returns -1 when none remain,
				// which ends placement before the loop count runs out.
				if (SymmetryInc(ref symmetricPart) == -1)
					return;
			}
		}
	}
}
