/*
 * Registry of sound cue settings keyed by cue name. The static constructor creates each known cue
 * once, and every constructor call adds the new cue to AllCues. UpdateAllCues counts down each
 * cue's interval timer by the frame time.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Detour;

namespace Detour.Sfx {
  public class SfxDefinition : DetourBase {
    /// <summary>
    /// Built by the static field initializer, which runs before the static constructor body, so the
    /// registrations below can add to it.
    /// </summary>
    public static Dictionary<string, SfxDefinition> AllCues = new Dictionary<string, SfxDefinition>();

    /// <summary>
    /// The groups are gui, actions and ambient. The flag marks positional cues; it is set for most
    /// object_ cues but not for object_truck_stopped. The last number is the minimum interval, from
    /// 0 up to 100 for ambient_rain.
    /// </summary>
    static SfxDefinition() {
      // gui
      new SfxDefinition("gui", "menu_sandlogo", false, 10);
      new SfxDefinition("gui", "menu_splash", false, .5f);
      new SfxDefinition("gui", "menu_click", false, .05f);
      new SfxDefinition("gui", "menu_transition", false, .2f);
      new SfxDefinition("gui", "menu_creasetalk", false, 3);
      new SfxDefinition("gui", "menu_rovertalk", false, 3);
      new SfxDefinition("gui", "menu_officertalk", false, 3);
      new SfxDefinition("gui", "menu_tewleptalk", false, 3);
      new SfxDefinition("gui", "menu_captaintalk", false, 3);
      new SfxDefinition("gui", "menu_trannytalk", false, 3);
      new SfxDefinition("gui", "menu_bridgittalk", false, 3);
      new SfxDefinition("gui", "menu_rushtalk", false, 3);
      new SfxDefinition("gui", "menu_countdownlow", false, .1f );
      new SfxDefinition("gui", "menu_countdownhigh", false, 1.2f);
      new SfxDefinition("gui", "menu_error", false, .3f);
      


      // actions
      new SfxDefinition("actions", "action_buildroad", false, 0);
      new SfxDefinition("actions", "action_buildbridge", false, 0);
      new SfxDefinition("actions", "action_buildtunnel", false, 0);
      new SfxDefinition("actions", "action_donate", false, 30);
      new SfxDefinition("actions", "action_bribe", false, 15);
      new SfxDefinition("actions", "action_holdbrake", false, 0);
      new SfxDefinition("actions", "action_releasebrake", false, 0);
      new SfxDefinition("actions", "action_upgradetruck", false, 0);
      new SfxDefinition("actions", "action_dynamite", false, 0);
      new SfxDefinition("actions", "action_smallexplode", false, 0);
      new SfxDefinition("actions", "action_bigexplode", false, 0);
      new SfxDefinition("actions", "action_empexplode", false, 0);
      new SfxDefinition("actions", "action_bubble", false, 0);
      new SfxDefinition("actions", "action_scan", false, 0);
      new SfxDefinition("actions", "action_launchsweeper", false, 0);
      new SfxDefinition("actions", "action_launchtruck", false, 0);
      new SfxDefinition("actions", "action_largebomb", false, 0);
      new SfxDefinition("actions", "action_empbomb", false, 0);
      new SfxDefinition("actions", "action_nails", false, 0);
      new SfxDefinition("actions", "action_donutshop", false, .5f);
      new SfxDefinition("actions", "object_turretturn", true, 0);
      new SfxDefinition("actions", "object_groundturretfire", true, 0);
      new SfxDefinition("actions", "object_airturretfire", true, 0);
      new SfxDefinition("actions", "action_goldmine", false, 0);
      new SfxDefinition("actions", "action_garage", false, 0);
      new SfxDefinition("actions", "action_truckwin", false, 0);
      new SfxDefinition("actions", "object_police", true, 0);
      new SfxDefinition("actions", "object_sweeper", true, 0);
      new SfxDefinition("actions", "object_truck", true, 0);
      new SfxDefinition("actions", "object_truck_stopped", false, 0);
      new SfxDefinition("actions", "object_bomb", true, 0);
      new SfxDefinition("actions", "object_empbomb", true, 0);
      new SfxDefinition("actions", "object_factory", true, 0);
      new SfxDefinition("actions", "object_factorycannon", true, 0);

      // ambient
      new SfxDefinition("ambient", "ambient_rain", false, 100);
      new SfxDefinition("ambient", "ambient_closelightning", false, 5);
      new SfxDefinition("ambient", "ambient_distantlightning", false, 7);
      new SfxDefinition("ambient", "ambient_birds", false, 7);
      new SfxDefinition("ambient", "ambient_wind", false, 7);
      new SfxDefinition("ambient", "ambient_wetlands", false, 5);
      new SfxDefinition("ambient", "ambient_cardriveby", false, 7);
    }

    /// <summary>
    /// Each call advances the timer of every registered cue by one DeltaT.
    /// </summary>
    public static void UpdateAllCues() {
      foreach (var cue in AllCues.Values) {
        cue.Update();
      }
    }
    
    public string Group;
    public string CueName;
    public bool IsPositional;

    /// <summary>
    /// Counts down toward zero; values at or below zero are left alone.
    /// </summary>
    public float intervalTimer = 0;
    /// <summary>
    /// The .1 default is always overwritten by the constructor argument.
    /// </summary>
    public float MinInterval = .1f;

    public SfxDefinition(string group, string cueName, bool isPositional, float minInterval) {
      Group = group;
      CueName = cueName;
      IsPositional = isPositional;
      MinInterval = minInterval;

      // Dictionary.Add throws on a repeated cue name, so each name can be defined only once.
      AllCues.Add(cueName, this);
    }

    public void Update() {
      // Stops once the timer reaches zero, but it can overshoot: 0.03 with a DeltaT of 0.05 ends
      // at -0.02.
      if (intervalTimer > 0) {
        intervalTimer -= DeltaT;
      }
    }
  }
}
