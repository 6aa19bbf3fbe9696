/*
 * Builds the board options popup from the current scenario and writes each edit straight back to
 * it. SetupMenuItems loads width, height, weather and segment mode from DetourBase.Sc and
 * Weather.Current into four controls. Each control's change handler pushes its value back and sets
 * IsDamagedInEditor. Back and the PC-only OK button both lead to GameWrapperEditor.Singelton.
 */
using System.Collections.Generic;
using Detour.Properties;
using Detour.ScreenComponents;

namespace Detour.Screens
{
    /// <summary>
    /// The editor popup for the whole board: width, height, weather and whether the map is a
    /// scrolling segment. Each change is made to the scenario at once, marks the map as changed,
    /// and is written with the map on the next save.
    /// </summary>
    public class EditorBoardOptions : ScreenBase
    {
        /// <summary>
        /// Both bounds are inclusive: 10 to 40 gives 31 entries, and width and height share those
        /// lists.
        /// </summary>
        public static int MinBoardSize = 10;
        public static int MaxBoardSize = 40;

        /// <summary>
        /// Created once, when the class is first used, with no parent component.
        /// </summary>
        public static EditorBoardOptions Singleton = new EditorBoardOptions(null);

        public NumberSelectionComponent WidthChoice;
        public NumberSelectionComponent HeightChoice;
        public NumberSelectionComponent WeatherChoice;
        public CheckboxComponent SegmentCheckbox;

        public EditorBoardOptions(ScreenComponent parent)
            : base(parent, "EditorBoardOptions")
        {
            IsPopupScreen = true;
            SetBackground(null, Resources.editoptions_background_texture, null);
            TheMenuBackgroundElement.PositionAndTarget = DefaultPopupPosition;
            Use3DBackground = false;
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            SetupDefaultPopupMenuScreenComponents("GUI\\Factoryselect", "editoptions_title");

            List<float> sizes = new List<float>();
            List<string> sizeLabels = new List<string>();
            for (int i = MinBoardSize; i <= MaxBoardSize; i++)
            {
                sizes.Add(i);
                sizeLabels.Add(i.ToString());
            }

            WidthChoice = new NumberSelectionComponent(MainMenuButtonsList, "editoptions_board_width", sizes, sizeLabels, true, SizeChanged);
            WidthChoice.SetToolTip("editoptions_board_width_tooltip", "pc_editoptions_board_width_tooltip");
            // The controls start at the board's present size, so opening and closing the popup
            // without edits changes nothing.
            WidthChoice.CurrentValue = DetourBase.Sc.WidthInTiles;

            HeightChoice = new NumberSelectionComponent(MainMenuButtonsList, "editoptions_board_height", sizes, sizeLabels, true, SizeChanged);
            HeightChoice.SetToolTip("editoptions_board_height_tooltip", "pc_editoptions_board_height_tooltip");
            HeightChoice.CurrentValue = DetourBase.Sc.HeightInTiles;

            // The weather values are Weather.WeatherType from Day (0) to Evening (10).
            List<float> weathers = new List<float>();
            List<string> weatherLabels = new List<string>();
            for (int i = (int)Weather.WeatherType.Day; i <= (int)Weather.WeatherType.Evening; i++)
            {
                weathers.Add(i);
                weatherLabels.Add(Weather.WeatherTypeToString((Weather.WeatherType)i));
            }
            WeatherChoice = new NumberSelectionComponent(MainMenuButtonsList, "editoptions_board_weather", weathers, weatherLabels, true, WeatherChanged);
            WeatherChoice.SetToolTip("editoptions_board_weather_tooltip", "pc_editoptions_board_weather_tooltip");
            WeatherChoice.CurrentValue = (float)Weather.Current;

            SegmentCheckbox = new CheckboxComponent(MainMenuButtonsList, "editoptions_board_is_segment", SegmentChanged);
            SegmentCheckbox.SetToolTip("editoptions_board_is_segment_tooltip");
            SegmentCheckbox.TheValue = DetourBase.Sc.IsSegmentMode;

            // Only the PC build gets an OK button; on other platforms the popup is left through
            // BOrBackButtonTarget.
            if (Detour.IsPC)
                new TextButtonComponent(MainMenuButtonsList, "okcancelpopup_ok", OkCallback);

            BackgroundScreen = GameWrapperEditor.Singelton;
            BOrBackButtonTarget = GameWrapperEditor.Singelton;

            MoveToFirstMenuItem();
        }

        public override void OnEnter()
        {
            // The values are read from the board each time the popup opens.
            SetupMenuItems();
            base.OnEnter();
            SetButtonState("", "", null, null, null, null, null);
        }

        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("editor", "splash");
            base.Update(idle);
        }

        public void SizeChanged(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // Both sizes are read on every change, so editing either control resizes using the
            // other's current value. For example, width changed to 25 while height shows 18 gives
            // ResizeBoard(25, 18). The graphics are then refreshed for the player who made the
            // change.
            DetourBase.Sc.ResizeBoard((int)WidthChoice.CurrentValue, (int)HeightChoice.CurrentValue);
            DetourBase.Sc.IsDamagedInEditor = true;
            p.RefreshBoardGraphics();
        }

        public void WeatherChanged(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // The float value is cast through int to the enum, so list entry i becomes WeatherType
            // i again.
            Weather.Current = (Weather.WeatherType)(int)WeatherChoice.CurrentValue;
            DetourBase.Sc.IsDamagedInEditor = true;
        }

        public void SegmentChanged(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // The checkbox value is copied directly, so unticking it turns segment mode off at
            // once.
            DetourBase.Sc.IsSegmentMode = SegmentCheckbox.TheValue;
            DetourBase.Sc.IsDamagedInEditor = true;
        }

        public void OkCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(GameWrapperEditor.Singelton, ReasonType.Ok, p);
        }
    }
}
