/*
 * A popup menu that a lobby opens for one player slot. Its items depend on the slot's player and
 * on whether the opener is party leader. Popup records the calling lobby and the leader mode,
 * builds the items and switches here. Each leader action then switches back to that lobby with a
 * reason such as kick, open, friends-only, invite-only or closed, and the lobby acts on it. Adding
 * a computer player instead opens the colour picker with AddAIPending set.
 */
using Detour.NetFacade;
using Microsoft.Xna.Framework.Graphics;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using GameTypeType = Detour.Detour.GameTypeType;

namespace Detour.Screens
{
    public class PlayerSlotOptions : ScreenBase
    {
        public static PlayerSlotOptions Singleton = new PlayerSlotOptions(null);
        /// <summary>
        /// Copied from the opener in Popup; only in this mode are the kick, computer and privacy
        /// items built.
        /// </summary>
        public bool PartyLeaderMode;

        TextButtonComponent ViewGamercardItem;
        TextButtonComponent KickPlayerItem;
        TextButtonComponent ComputerItem;
        TextButtonComponent OpenItem, FriendsOnlyItem, InviteOnlyItem, ClosedItem;
        LabelComponent PrivacyItem;

        public PlayerSlotOptions(ScreenComponent parent) : base(parent, "PlayerSlotOptions")
        {
            IsPopupScreen = true;
            SetBackground(null, Properties.Resources.playerslot_backgroundtexture, null);
            TheMenuBackgroundElement.PositionAndTarget = DefaultPopupPosition;
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            SetupDefaultPopupMenuScreenComponents("GUI\\Factoryselect", "playerslot_title");
            MainMenuButtonsList.VerticalSpacing = 35.0f;
            MainMenuTitle.Y += 3;

            // The next line needs BackgroundScreen to be a LobbyBase, since the cast gives null
            // for any other screen.
            LobbyBase LBase = BackgroundScreen as LobbyBase;
            // p is null for an empty slot, which leaves out the gamercard and kick items.
            Player p = LBase.FindNthLobbyPlayer(LBase.SelectedPlayerIndex);

            if ((p != null) && (! p.IsAI))
            {
                ViewGamercardItem = new TextButtonComponent(MainMenuButtonsList, "playerslot_gamercard", GamercardCallback);
            }

            if (PartyLeaderMode)
            {
                // The leader's own slot cannot be given to a computer or have its privacy changed,
                // so those items go inactive.
                bool slotIsLeader = (p != null) && p.IsPartyLeader;

                if (p != null)
                {
                    KickPlayerItem = new TextButtonComponent(MainMenuButtonsList, "playerslot_kick", KickCallback);
                    // Kick is listed but inactive on the leader's slot, so the leader cannot kick
                    // themself.
                    KickPlayerItem.Active = !p.IsPartyLeader;
                }

                ComputerItem = new TextButtonComponent(MainMenuButtonsList, "playerslot_computer", ComputerCallback);
                // No computer can be added once four players are present, e.g. three humans and
                // one AI.
                if ((Gm.Players.Count == 4) || (slotIsLeader)) ComputerItem.Active = false;
                
                PrivacyItem = new LabelComponent(MainMenuButtonsList, "playerslot_privacysettings");
                PrivacyItem.TheColor = Color.Yellow;
                OpenItem = new TextButtonComponent(MainMenuButtonsList, "playerslot_open", OpenCallback);
                OpenItem.Active = !slotIsLeader;
                FriendsOnlyItem = new TextButtonComponent(MainMenuButtonsList, "playerslot_friends", FriendCallback);
                FriendsOnlyItem.Active = !slotIsLeader;
                InviteOnlyItem = new TextButtonComponent(MainMenuButtonsList, "playerslot_invite", InviteCallback);
                InviteOnlyItem.Active = !slotIsLeader;
                ClosedItem = new TextButtonComponent(MainMenuButtonsList, "playerslot_closed", CloseCallback);
                ClosedItem.Active = !slotIsLeader;
            }

            BOrBackButtonTarget = BackgroundScreen;
            MoveToFirstMenuItem();
        }

        public override void OnEnter()
        {
            // Items are rebuilt on every entry, so they follow the lobby's currently selected
            // slot.
            SetupMenuItems();
            base.OnEnter();
            SetButtonState("", "", null, null, null, null, null);
        }

        public override void Update(bool idle)
        {
            base.Update(idle);
        }

        public void GamercardCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
        }

        public void KickCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // The callback's player is handed to the lobby together with the reason; the lobby
            // decides what a kick does.
            SwitchTo(BackgroundScreen, ReasonType.KickedOut, p);
        }

        public void ComputerCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // AddAIPending is set before the colour picker appears; the third argument is true
            // only for Conglomerate and Merge game types.
            LobbyBase.AddAIPending = true;
            ChoosePlayerColor.Singelton.Popup(null, BackgroundScreen,
                (Gm.GameType == GameTypeType.Conglomerate) || (Gm.GameType == GameTypeType.Merge), true);
            Gm.PreviousScreen = null;
        }

        public void OpenCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BackgroundScreen, ReasonType.SlotOpened, p);
        }

        public void FriendCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BackgroundScreen, ReasonType.SlotFriend, p);
        }

        public void InviteCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BackgroundScreen, ReasonType.SlotInvite, p);
        }

        public void CloseCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BackgroundScreen, ReasonType.SlotClosed, p);
        }

        public void Popup(Player p, ScreenBase caller)
        {
            BackgroundScreen = caller;
            // Leader mode comes from the player who opened the popup, not from the slot's player,
            // and that player must not be null.
            PartyLeaderMode = p.IsPartyLeader;
            // Items are built before switching here, and OnEnter builds them once more.
            SetupMenuItems();
            SwitchTo(this, ReasonType.PoppingUp, p);
        }
    }
}
