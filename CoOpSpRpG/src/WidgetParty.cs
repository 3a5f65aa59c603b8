using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    //WidgetPARTY 
    public class WidgetParty
    {
        /// <summary>
        /// Holds the three top-level panels: party list, context menu and player selection.
        /// </summary>
        private List<GuiElement> baseCanvas;                        //gui stuffss

        private ScrollCanvas textScroll;                            //the thing that allows us to scroll across our battle

        private GuiElement baseUnder;                               //something to disable and enable with us
        private GuiElement addButton;                               //we can add a new button

        private GuiElement contextUnder;                            //appears when we sacrifice a player

        private GuiElement playerSelUnder;                          //the context menu for selecting a player from this battle
        private ScrollCanvas playerScroll;                          //the place we keep each player.

        /// <summary>
        /// The number of party slots. Every slot loop and the add-button cutoff depend on it.
        /// </summary>
        private ushort maxPartyMembers = 5;                         //we have limited capacity in the party
        /// <summary>
        /// Set by FocusContext and used later by KickPlayer, so a kick targets the entry last
        /// right-clicked into the context menu.
        /// </summary>
        private ushort focusedPlayerId;

        //some elements
        private Label creditLabel, capLabel;

        //some handlers
        public SectorProgressBar progressBar;

        //some storages
        List<PartyEntry> memberList;


        //build it
        public WidgetParty()
        {

            //start teh base list
            baseCanvas = new List<GuiElement>();

            //create some standard gui
            CreateElemenets();


        }//end constructor


        //resize the gui
        public void Resize()
        {

        }//end function


        //build the basic gui
        private void CreateElemenets()
        {

            //alock memberlist
            memberList = new List<PartyEntry>();

            //create a size
            int width = 151;
            // The party column is 151 wide and 800 tall, placed 6 px from the left and 72 px from
            // the top.
            int size = 800;
            int marginLeft = 6;
            int marginTop = 72;

            //create a color
            Color standardLabelBack = new Color(174, 250, 255, 210);

            //this is the base can that gets moved around with the whole group
            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.white, marginLeft, marginTop, 0, 0, width, size, SortType.vertical, CONFIG.transparentBlack));
            baseUnder = baseCanvas.Last();

            //make our players
            for (int i = 0; i < maxPartyMembers; i++)
            {

                // The slots are created once and reused. SetEntries only relabels them and changes
                // their visibility.
                memberList.Add((PartyEntry)baseUnder.AddPartyEntry("", SCREEN_MANAGER.GameArt[179], 0, 12, 151, 44, SortType.vertical, FocusContext));

            }//end iteration

            //make our button
            addButton = baseUnder.AddButton("Add", SCREEN_MANAGER.GameArt[180], 0, 12, 44, 44, AddMember, Color.White);

            //disable all our players
            for (ushort i = 0; i < maxPartyMembers; i++)
            {
                // All slots start hidden until SetEntries fills them.
                memberList[i].isVisible = false;
            }

            //reposition
            baseUnder.reposition(false);

            //get the width 
            int contextWidth = 120;

            //make a context menu
            baseCanvas.Add(new Canvas("context", SCREEN_MANAGER.white, -200, -200, 0, 0, contextWidth, 64, SortType.vertical, CONFIG.transparentBlack));
            // The context menu lives off-screen at -200,-200 when not in use. CloseContext puts it
            // back there.
            contextUnder = baseCanvas.Last();
            // The 64 px height fits the three 20 px buttons plus the 2 px gaps.
            contextUnder.AddButton("Kick player", SCREEN_MANAGER.white, 0, 0, contextWidth, 20, KickPlayer, SCREEN_MANAGER.FF12reg, CONFIG.textBrightColor);
            contextUnder.AddButton("Leave party", SCREEN_MANAGER.white, 0, 2, contextWidth, 20, LeaveParty, SCREEN_MANAGER.FF12reg, CONFIG.textBrightColor);
            contextUnder.AddButton("Close", SCREEN_MANAGER.white, 0, 2, contextWidth, 20, CloseContext, SCREEN_MANAGER.FF12reg, CONFIG.textBrightColor);


            //create a player selection underlay
            baseCanvas.Add(new Canvas("Player selection", SCREEN_MANAGER.white, marginLeft, marginTop, 0, 0, 344, 508, SortType.vertical, new Color(48,62,63,75)));
            playerSelUnder = baseCanvas.Last();
            GuiElement partyOptions = playerSelUnder.AddCanvas("options", SCREEN_MANAGER.white, 0, 0, 344, 20, SortType.horizontal);
            partyOptions.AddButton("Refresh", SCREEN_MANAGER.white, 200, 0, 80, 20, RefreshList, null, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            partyOptions.AddButton("Close", SCREEN_MANAGER.white, 2, 0, 60, 20, CloseSelection, null, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            // The scroll area fills what is left of the 508 px panel: 508 - 20 - 2 = 486 px.
            playerScroll = (ScrollCanvas)playerSelUnder.AddScrollCanvas("Scroll", SCREEN_MANAGER.white, 0, 2, 344, 508 - partyOptions.height - 2, SortType.vertical);
            // The selection panel opens at x 300, to the right of the 151 px party column.
            playerSelUnder.setPosition(300, marginTop);
            playerSelUnder.isVisible = false;
            
        }//end function

        //This addes a new member to the group
        public void AddMember(GuiElement sender)
        {

            //enable our selection window
            playerSelUnder.isVisible = true;

            //refresh our list
            this.RefreshList(null);

        }//end function



        //rebuild the player list
        public void RefreshList(GuiElement sender)
        {

            //clear the list
            playerScroll.elementList.Clear();

            //check for a battle session
            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {

                //cast to a battle session as a dict
                Dictionary<ushort, string> playerNames = (PLAYER.currentSession as BattleSessionSC).playerNames;

                //check for null state
                if (playerNames != null)
                {

                    //iterate a new player entry
                    foreach (KeyValuePair<ushort, string> team in playerNames)
                    {

                        //add an entry 
                        playerScroll.AddPlayerEntry("", SCREEN_MANAGER.white, 0, 2, 330, 20, SortType.vertical, InviteToGroup);

                        //assign the entry text
                        (playerScroll.elementList.Last() as PlayerEntry).SetEntry(team.Value, team.Key);

                    }//end each iteration
                }//end battle check

            }//end null check

        }//end function

        //A method got called when a group member was clicked
        public void InviteToGroup(PlayerEntry entry)
        {
            //do we have a battle?
            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {

                //inviet to group!
                (PLAYER.currentSession as BattleSessionSC).partyInvite(entry.playerId);
            }

        }//end function


        //closes the selevction window
        public void CloseSelection(GuiElement sender)
        {

            //enable our selection window
            playerSelUnder.isVisible = false;

        }//end function


        //disables teh conetxt menu
        public void CloseContext(GuiElement sender)
        {

            // The menu is both hidden and moved off-screen, so it cannot catch clicks at its old
            // place.
            contextUnder.isVisible = false;
            contextUnder.setPosition(-200, -200);

        }//end function

        //shows the context menu
        public void FocusContext(PartyEntry senderEntry)
        {

            //move the context
            contextUnder.setPosition(senderEntry.posX + 140, senderEntry.posY + 30);

            //make this not invisible
            contextUnder.isVisible = true;

            //get hte id of who we clicked
            focusedPlayerId = senderEntry.playerId;

        }//end function

        //executes when the kick player is called
        public void KickPlayer(GuiElement sender)
        {

            //get the player id of the clicked element
            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                (PLAYER.currentSession as BattleSessionSC).partyKick(this.focusedPlayerId);
            }

            //close the context
            this.CloseContext(sender);

        }//end function


        //executes when someone wants out of this party
        public void LeaveParty(GuiElement sender)
        {

            //get the player id of the clicked element
            if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                (PLAYER.currentSession as BattleSessionSC).partyLeave();
            }

            //close the context
            this.CloseContext(sender);

        }//end function



        //truncate the displayed elements to show we're in the group.  Takes id's but no summoner names.
        public void SetEntries(List<ushort> playerIds)
        {

            //get the maxiumum
            ushort max = (ushort)playerIds.Count;
            // Ids beyond the five slots are ignored. For 7 ids, the first 5 are shown and the add
            // button is hidden.
            if (max > maxPartyMembers)
            {
                max = maxPartyMembers;
            }

            //assign the members and make relevant ones visible
            for (ushort i = 0; i < max; i++)
            {
                // This overload has no names, so the id's digits are used as the label.
                memberList[i].SetEntry(playerIds[i].ToString(), playerIds[i]);
                memberList[i].isVisible = true;
            }

            //disable the rest
            for (ushort i = max; i < maxPartyMembers; i++)
            {
                // Slots past the given count are hidden, so leftovers from a larger party
                // disappear.
                memberList[i].isVisible = false;
            }

            //check if we can still add more people to this fray
            if (max >= maxPartyMembers)
            {
                // A full party hides the add button, so no invite can be started from here.
                addButton.isVisible = false;
            }
            else
            {
                addButton.isVisible = true;
            }

            //move y'alls everything
            baseUnder.reposition(false);

        }//end function



        //get the playerid
        public int GetPlayerId(string playerName, BattleSessionSC session)
        {

            //one time only
            if (session.playerNames != null && session.playerNames.ContainsValue(playerName))
            {
                // If several players share a name, this returns the key of the first match in the
                // dictionary's order.
                return session.playerNames.FirstOrDefault(x => x.Value == playerName).Key;
            }
            else
            {
                // Ids are ushort, so -1 can never be a real player id and signals "not found".
                return -1;
            }

        }//end id function


        //truncate the displayed elements to show we're in the group.  Takes id's but no summoner names
        public void SetEntries(List<ushort> playerIds, BattleSessionSC session)
        {

            //get the maxiumum
            ushort max = (ushort)playerIds.Count;
            // Clamped to the five slots, like the overload without a session.
            if (max > maxPartyMembers)
            {
                max = maxPartyMembers;
            }

            //assign the members and make relevant ones visible
            for (ushort i = 0; i < max; i++)
            {
                //check for containyness
                if (session.playerNames != null && session.playerNames.ContainsKey(playerIds[i]))
                {
                    // The name from the session is used when known, with the id as the fallback
                    // label.
                    memberList[i].SetEntry(session.playerNames[playerIds[i]], playerIds[i]);
                }
                else
                {
                    memberList[i].SetEntry(playerIds[i].ToString(), playerIds[i]);
                }
                memberList[i].isVisible = true;
            }

            //disable the rest
            for (ushort i = max; i < maxPartyMembers; i++)
            {
                memberList[i].isVisible = false;
            }

            //check if we can still add more people to this fray
            if (max >= maxPartyMembers)
            {
                addButton.isVisible = false;
            }
            else
            {
                addButton.isVisible = true;
            }

            //move y'alls everything
            baseUnder.reposition(false);

        }//end function


        //this spot just stops the thing from checking the postions of the underlying gui stuff since they should be invisible
        public void Reset()
        {

            //just disable all this crap
            for (ushort i = 0; i < maxPartyMembers; i++)
            {
                // Hides the member slots and nothing else. The add button and the context menu
                // keep their state.
                memberList[i].isVisible = false;
            }
            
        }//end function


        //this spot is the member of the menu that takes care of all the normal calls that often go back up the hierarchy
        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos)
        {

            //iterate our canvases
            foreach (GuiElement element in this.baseCanvas)
            {
                //mouse checking
                if (Game1.instance.IsActive == true)
                {
                    // Clicks are handled only while the game window is active.
                    element.mouseCheck(mousePos, clickState);
                }

                element.update(elapsed, mousePos, clickState);

            }//end element iteration
        }//end update function

        //draw
        public void Draw(SpriteBatch batch)
        {

            //iterate our canvases
            foreach (GuiElement element in this.baseCanvas)
            {
                // All three panels are drawn every frame. Hidden ones are filtered through their
                // own visibility.
                element.Draw(batch);
            }


        }//end function


    }//end class

}//end namespace
