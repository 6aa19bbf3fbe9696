/*
 * Base for animated screen parts with a four-state visibility cycle. Subclasses supply drawing and
 * a per-frame update that receives both the elapsed time and a state.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Detour.ScreenComponents;
#endregion

namespace Detour.Screens.Elements {
  public abstract class Element : DetourBase {
    public enum State {
      Visible,
      FadeIn,
      FadeOut,
      Hidden
    }
    private State state = State.Hidden;
    public State CurrentState { 
      get { 
        return state; 
      } 
      // The subclass's Update runs with a zero step and the new state while the stored field still
      // holds the old one, so it can handle the transition before the change is recorded.
      set {
        Update(0, value);
        state = value;
      }
    }

    /// <summary>
    /// Shared by all elements.
    /// </summary>
    public static float PositionSeekMultiplier = 0.2f;

    public abstract void Draw(SpriteBatch sb);

    protected Element() { }

    public void Update(float delta) {
      Update(delta, state);
    }

    protected abstract void Update(float dt, State state);
  }
}
