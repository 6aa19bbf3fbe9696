/*
 * Shows the credits as one localized text block scrolling upward over black. The constructor loads
 * the credits_all resource, substitutes a visible placeholder if it is absent, and measures it
 * with Font18. Update moves a scroll offset by elapsed time and mouse-wheel input within fixed
 * limits, keeps the credits music going, and returns to HelpAndOptions on Escape. Draw places the
 * text at y = -offset. OnEnter resets the offset, so every visit starts from the same position.
 */
using Detour.ScreenComponents;
using Detour.Properties;
using Detour.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
namespace Detour.Screens {
    public   class Credits : ScreenBase
    {
        private string AllTheText;
        private Vector2 AllTheTextSize;

        public string[] CreditsTags = {
                    "credits_additionalhelp", "credits_colename", "credits_colequote", "credits_coletitle", "credits_dananame", "credits_danaquote", "credits_danatitle", 
                                "credits_bigcatmelterix", "credits_evanname", "credits_evanquote", "credits_finnname", "credits_finnquote", "credits_evantitle", 
                                "credits_cataddhelp", "credits_catart", "credits_cataudio", "credits_catcommunity", "credits_catdesignmanage", "credits_catengineering", "credits_catspecialthx", 
                                "credits_galename", "credits_galequote", "credits_galetitle", 
                                "credits_hananame", "credits_hanaquote", "credits_hanatitle", 
                                "credits_ivorname", "credits_ivorquote", "credits_ivortitle", "credits_menutitle", 
                                "credits_qa", "credits_judename", "credits_judequote", "credits_judetitle", 
                                "credits_kentname", "credits_kentquote", "credits_kenttitle", "credits_specialthanks", "credits_specialthanks2", 
                                "credits_testersname", "credits_testerstitle", 
                                "credits_larsname", "credits_larsquote", "credits_larstitle"
                                };

        /// <summary>
        /// Scroll position: -1200 puts the text's top at y = 1200, and larger values move the text
        /// up.
        /// </summary>
        float offset = -1200;
	
	    public Credits(ScreenComponent parent): base(parent, "Credits") {
		    AllTheText = Resources.ResourceManager.GetString("credits_all",Resources.Culture);
            if( AllTheText == null ) {
                AllTheText = "??? [F18][#FF8080]credits_all resource missing[#] ???";
            }
            // Measured once here; only its height is used, as the upper scroll limit in Update.
            AllTheTextSize = Gm.Font18.MeasureString(AllTheText);
	    }

        public override void SetupMenuItems() {
            Use3DBackground = false;
            BOrBackButtonTarget = HelpAndOptions.Singelton;

            MoveToFirstMenuItem();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            offset = -1200;
        }

        public override void Draw(bool idle) {
	        int x = 500;
	        int y = (int)(-offset);
	
	        if( VerifySignedIn() ) {
                return;
            }

	        Gm.GraphicsDevice.Clear(Color.Black);
	        Gm.DrawStringInCurrentBatch(Gm.Font18, x, y, AllTheText );
        }

        public override void Update(bool idle)
        {
	        // DeltaT times 37 is the automatic scroll step. ScrollWheelValue is an int, so the
	        // wheel delta uses integer division: a delta of 120 subtracts 30, while a delta of 3
	        // subtracts nothing, and a positive delta scrolls back toward the start.
	        float mult = DeltaT * 37;
	        mult -= (Gm.CurrentMouseState.ScrollWheelValue - Gm.LastMouseState.ScrollWheelValue)/4;

	        offset += mult;

	        // Out-of-range steps are undone rather than clamped: from offset -1190, a step of -30
	        // would reach -1220, so it is reverted and the offset stays at -1190.
	        if (offset > AllTheTextSize.Y + 400 || offset < -1200) {
		        offset -= mult;
	        }

	        Gm.IfExpectedMusicPlay( "credits" );

	        if (Gm.ALocalGamer.IsPressed(KeyBinding.BindingCode.Escape)) {
                SwitchTo(HelpAndOptions.Singelton, Gm.ALocalGamer);
	        }
        }

        static public Credits Singelton = new Credits(null);

    }
}
