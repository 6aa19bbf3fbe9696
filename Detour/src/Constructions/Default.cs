/*
 * A tile construction with no behaviour of its own: each constructor and override passes straight
 * to the Construction base class.
 */
namespace Detour.Constructions
{
    using Microsoft.Xna.Framework;

    class Default : Construction
    {
        public Default(Tile parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Hands the model id to the base constructor, unlike the one-argument form.
        /// </summary>
        public Default(Tile parent, int modelId)
            : base(parent, modelId)
        {
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            base.Draw(ref view, ref projection);
        }
    }
}
