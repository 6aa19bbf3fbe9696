/*
 * Shows a frame-rate readout, with optional caller text, at the top-left of the title-safe area.
 * Draw counts frames and renders the latest figures as white text over a black shadow. Update
 * accumulates game time and, once a second has built up, turns the frame count into FPS,
 * milliseconds per frame and a running average. LoadContent must run before Draw, since it creates
 * the sprite batch and the font.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PalmEngine
{
    public class DebugInfoComponent : DrawableGameComponent
    {
        Vector2 position;
        SpriteBatch sb;
        SpriteFont font;

        public DebugInfoComponent(Game game)
            : base(game)
        {
            this.DebugInformation = "";
        }

        protected override void LoadContent()
        {
            Rectangle bounds = Game.GraphicsDevice.Viewport.TitleSafeArea;

            position = new Vector2(bounds.X, bounds.Y);
            sb = new SpriteBatch(this.GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("Font");
            
        }
        public string DebugInformation
        {
            get;
            set;
        }
        

        /// <summary>
        /// totalFrames counts completed one-second windows, not frames, and is the divisor for the
        /// running average.
        /// </summary>
        int currentFrames, totalFrames;
        public override void Draw(GameTime gameTime)
        {
            this.currentFrames++;

            string debugText = string.Format("FPS: {0} ({1} ms, average {2} ms) {3}", fps, this.timePerFrame, this.averageTimePerFrame, DebugInformation);

            sb.Begin();
            sb.DrawString(font, debugText, position + new Vector2(1, 1), Color.Black);
            sb.DrawString(font, debugText, position, Color.White);
            sb.End();
        }

        // FPS
        int fps;        
        double currentTime;
        float timePerFrame, totalTimePerFrame, averageTimePerFrame;   
        public override void Update(GameTime gameTime)
        {
            // Add time between two draws
            this.currentTime += gameTime.ElapsedGameTime.TotalSeconds;

            // Accumulated ElapsedTime has reached 1 second! (Hence a second has elapsed and FPS can be evaluated)
            if (this.currentTime >= 1)
            {
                this.fps = this.currentFrames;
                this.totalFrames++;

                // For example, 1.02 seconds over 60 frames gives 17 ms per frame.
                this.timePerFrame = (float)this.currentTime / this.fps * 1000;
                this.totalTimePerFrame += timePerFrame;
                this.averageTimePerFrame = this.totalTimePerFrame / (float)this.totalFrames;

                currentFrames = 0;
                // Subtracting one second instead of zeroing carries any overshoot, such as 0.02 s,
                // into the next window.
                currentTime--;

            }
        }
    }
}
