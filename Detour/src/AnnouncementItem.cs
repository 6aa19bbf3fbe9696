/*
 * Holds one on-screen announcement and turns it into colour-tagged text. FormatText either puts a
 * single colour tag in front of the plain text, or, when a player name is set, uses the localized
 * string named by ResourceId as a format template and drops the player-coloured name into it. If
 * the lookup fails, it falls back to the bare text.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.GamePlay;

namespace Detour {
  public class AnnouncementItem {
    public static float DefaultTimeToLive = 6;
    public Point BoardLocation = new Point(-1, -1);
    /// <summary>
    /// Fields marked XmlIgnore are left out when the item is XML-serialized, so the colour, vehicle
    /// and float position do not survive a round trip.
    /// </summary>
    [XmlIgnore]
    public  Color RawPlayerColor;
    public string ResourceId;
    public string TheText;
    [XmlIgnore]
    public Vehicle TheVehicle;
    public string ThePlayerNameSanitized;
    [XmlIgnore]
    public float floatX, floatY;

    /// <summary>
    /// Copied from DefaultTimeToLive when the item is built, so later changes to the static only
    /// affect new items.
    /// </summary>
    public float TimeToLive = DefaultTimeToLive;
    public float velMul = 0.005f;
    public float velMulAccel = 0.005f;
    public float velMulMax = 2f;

    public AnnouncementItem(string resourceId, string text, string playerNameSanitized, ref Color rawPlayerColor) {
      this.ResourceId = resourceId;
      this.TheText = text;
      this.ThePlayerNameSanitized = playerNameSanitized;
      this.RawPlayerColor = rawPlayerColor;
    }
    public AnnouncementItem(string text, Color c, bool raw) {
      ResourceId = null;
      TheText = text;
      ThePlayerNameSanitized = "";
      RawPlayerColor = c;
    }

    public static string ColorText(string theText, Vector4 textColor, float fade) {
      return "[#" + ColorUtil.ColorToHexString(new Color(new Vector4(textColor.X, textColor.Y, textColor.Z, fade))) + "]"
             + theText;
    }

    public string FormatText(Vector4 textColor, float fade, bool forcePlayerColorToBlack) {
      if (ThePlayerNameSanitized == null || ThePlayerNameSanitized == "") {
        if (ResourceId == null) {
          return ColorText(TheText, textColor, fade);
        } else {
          try {
            return ColorText(TheText, textColor, fade);
          } catch {
          }
        }
      } else {
        try {
          string resText = Properties.Resources.ResourceManager.GetString(ResourceId, Properties.Resources.Culture);
          if (resText != null) {
              Vector4 playerColor = RawPlayerColor.ToVector4();
              if (forcePlayerColorToBlack) {
                playerColor = new Vector4(0, 0, 0, fade);
              }
              playerColor.W = fade; // necessary for backgrounds and shadows, but not the text

              resText = "[#" + ColorUtil.ColorToHexString(new Color(new Vector4(textColor.X, textColor.Y, textColor.Z, fade)))
                + "]" + resText;

              string playerText = "[#" + ColorUtil.ColorToHexString(new Color(playerColor))
                + "]" + ThePlayerNameSanitized;

              string restOfText = "[#" + ColorUtil.ColorToHexString(new Color(new Vector4(textColor.X, textColor.Y, textColor.Z, fade)))
                + "]";

              // Example: the template "{0} built a road" gives the text-colour tag, then the
              // player-colour tag and the name, then the text-colour tag again, so the words after
              // the name go back to the text colour.
              return string.Format(resText, playerText + restOfText);
          }
        } catch {
        }
      }

      // Reached when the resource is missing or formatting throws; the text is returned with no
      // colour tag.
      return TheText;
    }
  }
}
