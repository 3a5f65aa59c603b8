/*
 * Builds the ship editor's whole on-screen interface in a single pass. The pieces are a top menu
 * of toggles, a tool bar, a file menu and a scrolling stats panel with collapsible categories,
 * plus a category selector, a bottom page bar and two hidden overlay panels for beam and reactor
 * details. Each control is wired to its own handler delegate. Labels that show numbers later are
 * kept in fields so other code can change their text. Layout variables such as subval_width,
 * subsystemIndent and mainStatHeight are reassigned as the method goes, so the order of the
 * sections decides which values each panel gets.
 */
#region USING
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CoOpSpRpG;
using WaywardExtensions;
#endregion
namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        /// <summary>
        /// Builds every on-screen element of the editor in one pass. baseCanvas and worldCanvas are
        /// replaced with new lists here, so calling this again drops the elements built before and
        /// builds a fresh set.
        /// </summary>
        private void createElements()
        {
            #region ELEMENT SETUP

            // Panels fixed to the screen go into baseCanvas. worldCanvas receives only the beam
            // and reactor overlays built at the end of this method.
            baseCanvas = new List<GuiElement>();
            worldCanvas = new List<GuiElement>();

            // Both context control lists are replaced along with the canvases. Nothing in this
            // method adds to them, so they are empty after every rebuild.
            contextControlsFirst = new List<string>();
            contextControlsSecond = new List<string>();


            // guitemp is a scratch reference that holds whichever row, canvas or button was added
            // last. It carries nothing from one section to the next, because each AddCanvas or
            // AddButton result overwrites it.
            GuiElement guitemp;
            // An alpha of 240 makes the panels very slightly see-through.
            Color canvasColor = new Color(28, 35, 36, 240);
            // gap is passed as the offset of almost every child. Several sizes subtract 2 × gap so
            // that a child fills its parent minus 2 px on each side, e.g. a 120 px file menu gives
            // 116 px buttons.
            int gap = 2;
            //--------TOP MENU
            baseCanvas.Add(new Canvas("top menu", SCREEN_MANAGER.white, screenWidth / 2 - topMenuWidth / 2 + 100, 0, 0, 0, topMenuWidth, topMenuHeight, SortType.horizontal , canvasColor));
            // Last() picks up the canvas added on the line above, so each Add must come directly
            // before its Last() call. The same pattern is used for every panel below.
            topMenu = baseCanvas.Last();
            
            // The lights toggle takes a quarter of the menu minus 2 px, which is 98 px with a 400
            // px menu, and calls lightAction. The result is not stored in a field, so this method
            // keeps no handle on its state, unlike the mirror box on the next call.
            topMenu.AddCheckBoxAdv("Lights ON","Lights OFF", SCREEN_MANAGER.white , SCREEN_MANAGER.white, gap, gap, topMenuWidth / 4 - 2, topMenuHeight - 2 * gap, lightAction, SCREEN_MANAGER.FF12,CONFIG.textBrightColor);

            // The four top-menu boxes are sized so their widths net to the menu width: the mirror
            // box gives up 26 px and the two overlay boxes take 13 px each. With topMenuWidth =
            // 400 the widths are 98 + 72 + 111 + 111 = 392, plus 4 × 2 px gap = 400. Keep the
            // -26/+13/+13 balanced when changing any one of them.
            mirrorButton = topMenu.AddCheckBoxAdv("Mirror ON", "Mirror OFF",SCREEN_MANAGER.white, SCREEN_MANAGER.white, gap, gap, topMenuWidth / 4 - 2 - 26, topMenuHeight - 2 * gap, mirrorAction, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);

            // Each overlay toggle takes the 13 px the mirror box gave up. This method keeps no
            // reference to either box, so energyAction and arcAction are the only link it sets up
            // to them.
            topMenu.AddCheckBoxAdv("Energy Overlay", "Energy overlay", SCREEN_MANAGER.white, SCREEN_MANAGER.white, gap, gap, topMenuWidth / 4 - 2 + 13, topMenuHeight - 2 * gap, energyAction, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            topMenu.AddCheckBoxAdv("Turret Overlay", "Turret Overlay", SCREEN_MANAGER.white, SCREEN_MANAGER.white, gap, gap, topMenuWidth / 4 - 2 + 13, topMenuHeight - 2 * gap, arcAction, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            
           
            
            

            



            //TOOL MENU
            #region TOOL MENU
            Rectangle frame_inspect = new Rectangle(0, 0, 46, 46);
            // The tool icons share one sheet laid out in 50 px columns. The row at y = 0 holds the
            // normal frames, y = 48 the low frames, and y = 96 the shared generic low frame.
            Rectangle frame_inspect_low = new Rectangle(0, 48, 46, 46);
            
            // The multiselect frames are one 50 px column to the right of the inspect frames, so x
            // = 50 in both rows.
            Rectangle frame_multiselect = new Rectangle( 50, 0, 46, 46);
            Rectangle frame_multiselect_low = new Rectangle(50, 48, 46, 46);

            // The eyedropper uses the third column, x = 100, again with its normal frame at y = 0
            // and its low frame at y = 48.
            Rectangle frame_eyedropper = new Rectangle(100, 0, 46, 46);
            Rectangle frame_eyedropper_low = new Rectangle(100, 48, 46, 46);

            // All the tool buttons pass this one frame as their last frame argument, so they share
            // the same generic low frame.
            Rectangle frame_generic_low = new Rectangle(0, 96, 46, 46);

            // The unlock frames sit in the fourth column, x = 150. They are declared in every mode
            // but read only when the single-player branch below adds the unlock tool.
            Rectangle frame_unlock = new Rectangle(150, 0, 46, 46);
            Rectangle frame_unlock_low = new Rectangle(150, 48, 46, 46);

            // The width has to be widened before the canvas is created a few lines down, because
            // toolMenuWidth is read there. The addition changes the stored value itself, so each
            // call to this method in single player adds another toolMenuHeight to it.
            if (ScreenType == ShipDesignScreenType.SinglePlayer)
            {
                // Single player adds an unlock tool, so the tool bar is widened by one square slot
                // of toolMenuHeight.
                toolMenuWidth += toolMenuHeight;
            }



            // The tool bar sits at a fixed x of 400 px whatever the screen width. Its background
            // colour has alpha 0, so only the buttons drawn on it show.
            baseCanvas.Add(new Canvas("toolmenu menu", SCREEN_MANAGER.white, 400, 0, 0, 0, toolMenuWidth, toolMenuHeight, SortType.horizontal, new Color(0,0,0,0)));
            toolMenu = baseCanvas.Last();

           // Each tool button is a toolMenuHeight square cut from the MenuArt[278] sheet with its
           // own normal and low frame, and it calls its ToolTo handler. The buttons are kept in
           // fields, and all of them pass the same trailing false.
           inspectButton = toolMenu.AddAdvancedButton("Inspect tool", SCREEN_MANAGER.MenuArt[278], 
                frame_inspect, frame_inspect_low, frame_generic_low , gap,0,toolMenuHeight,toolMenuHeight,ToolToInspect,false);

           multiselectButton = toolMenu.AddAdvancedButton("Select tool", SCREEN_MANAGER.MenuArt[278],
                frame_multiselect, frame_multiselect_low, frame_generic_low, gap, 0, toolMenuHeight, toolMenuHeight, ToolToMultiselect, false);

           eyedropperButton = toolMenu.AddAdvancedButton("Pick tool", SCREEN_MANAGER.MenuArt[278],
                frame_eyedropper, frame_eyedropper_low, frame_generic_low, gap, 0, toolMenuHeight, toolMenuHeight, ToolToEyedropper, false);

           // This repeats the single-player test from above. Only in that mode does the bar get
           // the unlock button and a square count canvas beside it. In other modes this method
           // does not assign moduleUnlockButton or lab_coreNodes.
           if (ScreenType == ShipDesignScreenType.SinglePlayer)
           {
               moduleUnlockButton = toolMenu.AddAdvancedButton("Unlock tool", SCREEN_MANAGER.MenuArt[278],
                   frame_unlock, frame_unlock_low, frame_generic_low, gap, 0, toolMenuHeight, toolMenuHeight, ToolToUnlock, false);

               // The count canvas is one toolMenuHeight square, sorted vertically, with a
               // translucent purple fill at alpha 120.
               toolMenu.AddCanvas("unlock count canvas", SCREEN_MANAGER.white, gap, 0, toolMenuHeight, toolMenuHeight, SortType.vertical, new Color(210,0,255,120));
               // This cast takes the element just appended by AddCanvas, so nothing may be added
               // to toolMenu between these two lines.
               Canvas unlockCountCanvas = (Canvas)toolMenu.elementList.Last();
               // lab_coreNodes starts as "N/A" and fills the whole square, centred both ways. Its
               // colour has the same RGB as the canvas behind it but is fully opaque at alpha 255.
               lab_coreNodes = (Label)unlockCountCanvas.AddLabel("N/A", SCREEN_MANAGER.FF16, 0, 0, toolMenuHeight, toolMenuHeight,
                   new Color(210, 0, 255, 255), VerticalAlignment.center, 0, HorizontalAlignment.center);
           }





            #endregion TOOL MENU


            //FILE MENU
            #region SESSION BUTTON CANVAS
            Color saveColor = new Color(120, 0, 0, 120);

            // This anchors the panel to the bottom-right corner with a 2 px margin, whatever the
            // screen size.
            baseCanvas.Add(new Canvas("file menu", SCREEN_MANAGER.white, screenWidth - fileMenuWidth - 2, screenHeight - fileMenuHeight - 2, 0, 0, fileMenuWidth, fileMenuHeight, SortType.vertical, canvasColor));
            // fileMenu sorts vertically, so its five buttons stack from top to bottom in the order
            // they are added: Open Codex, Export .flt, Save, Clear, Exit.
            fileMenu = baseCanvas.Last();

            // Every file button spans fileMenuWidth - 2 × gap. The first two are 20 px tall with
            // FF14, and the last three are 40 px tall with FF16.
            fileMenu.AddButton("Open Codex", SCREEN_MANAGER.white, gap, gap, fileMenuWidth - 2 * gap, 20, OpenCodex, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            fileMenu.AddButton("Export .flt", SCREEN_MANAGER.white, gap, gap, fileMenuWidth - 2 * gap, 20, ExportToFlotilla, SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            fileMenu.AddButton("Save", SCREEN_MANAGER.white, gap, gap, fileMenuWidth - 2 * gap, 40, saveAction, SCREEN_MANAGER.FF16, CONFIG.textBrightColor);
            // The cast assumes that AddButton returns a BasicButton. The translucent red saveColor
            // becomes the base colour of Clear and Exit, while Save keeps the default. Clear and
            // Exit also use the red text colour.
            guitemp = fileMenu.AddButton("Clear", SCREEN_MANAGER.white, gap, gap, fileMenuWidth - 2 * gap, 40, clearAction, SCREEN_MANAGER.FF16, CONFIG.textColorRed);
            ((BasicButton)guitemp).baseColor = saveColor;
            guitemp = fileMenu.AddButton("Exit", SCREEN_MANAGER.white, gap, gap, fileMenuWidth - 2 * gap, 40, exitAction, SCREEN_MANAGER.FF16, CONFIG.textColorRed);
            ((BasicButton)guitemp).baseColor = saveColor;

            #endregion SESSION BUTTON CANVAS
            //STATS MENU
            #region STATS CANVAS

            int mainStatHeight = 30;            
            // subsystemIndent is the width of the name column in each stat row. The value label
            // follows it on the same horizontal row.
            int subsystemIndent = 80;
            // The name column (subsystemIndent) and the value column together fill one row: 80 +
            // subval_width = statsMenuWidth.
            int subval_width = statsMenuWidth - subsystemIndent;
            // Rs_titleheight is both the height of each category bar and the width of its square
            // unroll button. The title label gets statsMenuWidth - Rs_titleheight, so the label
            // and the button together fill the bar.
            int Rs_titleheight = 24;
            // indent is passed as the x offset of the General and Reactors rows. It is 0 here and
            // is set to 0 again before the overlay rows.
            int indent = 0;
            // placeholder_color is passed as the colour of every category bar in the stats panel.
            Color placeholder_color = Color.White;
            // GameArt[147] draws every category bar. The two overlay panels reuse it for their
            // title bars and roll canvases.
            Texture2D rolledBarTexture = SCREEN_MANAGER.GameArt[147];
            // local_font is used for names and titles, and local_font_reg for the value labels
            // next to them.
            SpriteFont local_font = SCREEN_MANAGER.FF12;
            SpriteFont local_font_reg = SCREEN_MANAGER.FF12reg;

            // The unroll button frames sit 26 px apart on one strip: the normal frame, then the
            // low frame, then the rolled frame.
            Rectangle frame_unroll = new Rectangle(25, 0, 24, 24);
            Rectangle frame_unroll_low = new Rectangle(51, 0, 24, 24);
            Rectangle frame_unroll_rolled = new Rectangle(77, 0, 24, 24);

            // These are the previous-page and next-page frames on MenuArt[276]. Here the normal
            // frames are at y = 50 and the low ones at y = 0, the reverse of the tool sheet's
            // order.
            Rectangle frame_hs1 = new Rectangle(0, 50, 130, 38);
            Rectangle frame_hs1_low = new Rectangle(0, 0, 130, 38);

            Rectangle frame_hs2 = new Rectangle(190, 50, 128, 38);
            Rectangle frame_hs2_low = new Rectangle(190, 0, 128, 38);

            // The canvas is 16 px wider than statsMenuWidth, and its x is moved left by the same
            // 16 px, so the right edge stays 2 px from the screen edge. The rows inside still use
            // statsMenuWidth.
            baseCanvas.Add(new ScrollCanvas("stats menu", SCREEN_MANAGER.white, screenWidth - statsMenuWidth - 2 - 16, 0, 0, 0, statsMenuWidth + 16, statsMenuHeight, SortType.vertical));
            // The cast assumes the last element is the ScrollCanvas just added. statsMenu keeps
            // that type, and its base colour is set after construction, unlike the plain Canvas
            // panels, which take canvasColor in the constructor.
            statsMenu = (ScrollCanvas)baseCanvas.Last();
            statsMenu.baseColor = canvasColor;
            
            //--------left menu selector
            baseCanvas.Add(new SelectorCanvas("stats menu", SCREEN_MANAGER.white, 324, 0, 0, 0, 46, 400, SortType.vertical));
            // The category boxes below are added in a fixed order. selectorID is set only after
            // all of them exist.
            SelectorCanvas canvasPagginator = baseCanvas.Last() as SelectorCanvas;
            // transparentBlack is a shared field that is also used for the overlays' roll canvases
            // below.
            canvasPagginator.baseColor = transparentBlack;
            // There are seven image-only boxes, one per category, each 46 × 46 with a 4 px offset
            // and its own handler. At 7 × (46 + 4) = 350 px they fit the 400 px selector. The
            // empty caption leaves only the MenuArt image showing.
            canvasPagginator.AddCheckBoxAdv("", SCREEN_MANAGER.MenuArt[279], 0, 4, 46, 46, actionUtility, Color.White);
            canvasPagginator.AddCheckBoxAdv("", SCREEN_MANAGER.MenuArt[280], 0, 4, 46, 46, actionDefense, Color.White);
            canvasPagginator.AddCheckBoxAdv("", SCREEN_MANAGER.MenuArt[281], 0, 4, 46, 46, actionOffense, Color.White);
            canvasPagginator.AddCheckBoxAdv("", SCREEN_MANAGER.MenuArt[282], 0, 4, 46, 46, actionEngines, Color.White);
            canvasPagginator.AddCheckBoxAdv("", SCREEN_MANAGER.MenuArt[283], 0, 4, 46, 46, actionPower, Color.White);
            canvasPagginator.AddCheckBoxAdv("", SCREEN_MANAGER.MenuArt[284], 0, 4, 46, 46, actionHallways, Color.White);
            canvasPagginator.AddCheckBoxAdv("", SCREEN_MANAGER.MenuArt[285], 0, 4, 46, 46, actionStructure, Color.White);

            // The selector starts at index 0, and this is set only after every box has been added.
            canvasPagginator.selectorID = 0;

            //--------bottom menu paginator
            baseCanvas.Add(new Canvas("paggination menu", SCREEN_MANAGER.MenuArt[277], 0, screenHeight - SCREEN_MANAGER.MenuArt[277].Height - 4, 0, 0,
                SCREEN_MANAGER.MenuArt[277].Width, SCREEN_MANAGER.MenuArt[277].Height, SortType.horizontal, Color.White));
            // The page bar is sized from MenuArt[277] itself and placed 4 px above the bottom
            // edge, at y = screenHeight - texture height - 4. It sorts horizontally: previous
            // button 130 px, page label 61 px, next button 128 px.
            pagginationMenu = baseCanvas.Last();
            ((AdvancedButton)pagginationMenu.AddAdvancedButton("", SCREEN_MANAGER.MenuArt[276], 
                frame_hs1, frame_hs1_low, 0, 0, 130, SCREEN_MANAGER.MenuArt[277].Height, prevPageAction, SCREEN_MANAGER.FF10, Color.White)).highAlpha = 255;
            
            // pageLabel shows "5/7" until other code sets its text. It is as tall as the bar and
            // centred both ways. Both page buttons around it have highAlpha raised to 255 after
            // creation.
            pageLabel = (Label)pagginationMenu.AddLabel("5/7", SCREEN_MANAGER.FF16, 0, 0, 61, SCREEN_MANAGER.MenuArt[277].Height,
                CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.center
              );
            
            ((AdvancedButton)pagginationMenu.AddAdvancedButton("", SCREEN_MANAGER.MenuArt[276],
                frame_hs2, frame_hs2_low, 0, 0, 128, SCREEN_MANAGER.MenuArt[277].Height, nextPageAction, SCREEN_MANAGER.FF10, Color.White)).highAlpha = 255;




            #region ################################################ GENERAL STATS
            // The stats panel opens with a centred title row. After it come pairs of a category
            // bar and a wrap canvas. Each wrap holds that category's stat rows, and its height is
            // fixed here from the row count.
            statsMenu.AddLabel("Stats", SCREEN_MANAGER.FF14, 0, 0, statsMenuWidth, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.center);
            // The first category bar uses a y offset of 0 and most later ones use gap. Resources
            // is the exception and also passes 0.
            guitemp = statsMenu.AddCanvas("Category canvas", rolledBarTexture, gap, 0, statsMenuWidth, Rs_titleheight, SortType.horizontal, placeholder_color);
            guitemp.AddLabel("General", local_font, 0, 0, statsMenuWidth - Rs_titleheight, Rs_titleheight, CONFIG.textBrightColor, VerticalAlignment.center,0, HorizontalAlignment.left,4);
             // Every category bar gets one of these buttons with its own roll handler; this one
             // calls rollGeneral. The buttons pass a trailing true, while the tool buttons passed
             // false.
             guitemp.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146],
                    frame_unroll, frame_unroll_low, frame_unroll_rolled, 0, 0, Rs_titleheight, Rs_titleheight, rollGeneral, true);
            // With six rows of 30 px, 6 × 30 + 12 = 192 px is reserved for this wrap.
            stat_gen_can = statsMenu.AddCanvas("General wrap", SCREEN_MANAGER.white, gap, gap, statsMenuWidth, 6 * mainStatHeight + 12, SortType.vertical);
            #region UT STAT LINES
            // Each stat row is a horizontal canvas holding two labels. The first is a name label
            // subsystemIndent wide at a 4 px offset; the second is a right-aligned value label
            // subval_width wide with padding 10. Only the value label is kept in a field, and its
            // "0" is just a starting text.
            guitemp = stat_gen_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, 0, statsMenuWidth, mainStatHeight, SortType.horizontal);
            // This name label passes VerticalAlignment.center. The later name labels leave it out
            // and take whatever AddLabel uses when it is omitted.
            guitemp.AddLabel("Price", local_font, 4, 0, subsystemIndent, mainStatHeight,CONFIG.textColorMedium, VerticalAlignment.center);
            lab_price = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);


            
            // From the second row on, the y offset is gap, so rows are 2 px apart. The Price row
            // above used 0.
            guitemp = stat_gen_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Inertia", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_inertia = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);

            guitemp = stat_gen_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Integrity", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_integrity = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);
   
            guitemp = stat_gen_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Mass", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_mass = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);
            
            guitemp = stat_gen_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            // The crew row splits into a label, a 30 px "-" button, a 30 px value and a 30 px "+"
            // button. The label is therefore statsMenuWidth - 90 - 6, leaving 6 px for spacing.
            guitemp.AddLabel("Crew", local_font, 4, 0, statsMenuWidth - 90 - 6 , mainStatHeight, CONFIG.textColorMedium);
            // The two crew buttons are mainStatHeight squares that call removeCrew and addCrew.
            // lab_crew sits between them at a literal 30 px, which matches mainStatHeight at this
            // point.
            guitemp.AddButton("-", SCREEN_MANAGER.white, 0, 0, mainStatHeight, mainStatHeight , removeCrew, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
            lab_crew = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0,30, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);
            guitemp.AddButton("+", SCREEN_MANAGER.white, 0, 0, mainStatHeight , mainStatHeight , addCrew, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);

            guitemp = stat_gen_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Cargo space", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_cargospace = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);
            #endregion
            #endregion
            #region ################################################ REACTORS STATS
            // The Reactors bar repeats the General bar's layout: a label of statsMenuWidth - 24 px
            // plus a 24 px unroll button that calls rollReactors.
            guitemp = statsMenu.AddCanvas("Category canvas", rolledBarTexture, gap, gap, statsMenuWidth, Rs_titleheight, SortType.horizontal, placeholder_color);
            guitemp.AddLabel("Reactors", local_font, 0, 0, statsMenuWidth - Rs_titleheight, Rs_titleheight, CONFIG.textBrightColor, VerticalAlignment.center,0, HorizontalAlignment.left,4);
            guitemp.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146],
                frame_unroll, frame_unroll_low,frame_unroll_rolled, 0, 0, Rs_titleheight, Rs_titleheight, rollReactors, true);
            // The wrap height is the row count times the row height plus the 2 px gap above each
            // row. For this wrap that is 4 × 30 + 4 × 2 = 128. Update it when adding or removing
            // rows here.
            stat_reactor_can = statsMenu.AddCanvas("Reactor wrap", SCREEN_MANAGER.white, gap, gap, statsMenuWidth, 4 * mainStatHeight + 8, SortType.vertical);
            #region UT STAT LINES
            // The four reactor rows go into stat_reactor_can. Each one opens with a gap offset,
            // which is why this wrap adds 8 px to the row heights.
            guitemp = stat_reactor_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Reactor count", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_reactors = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);

            guitemp = stat_reactor_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Optimal power", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_opower = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);

            guitemp = stat_reactor_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Optimal heat output", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_oheat = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);

            guitemp = stat_reactor_can.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Maximal heat venting", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_maxvent = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);
            #endregion
            #endregion

            #region ################################################ SHIELD STATS
            // The Shields bar follows the same pattern and calls rollShields. Its wrap is named
            // like the reactor wrap, but it is stored separately in stat_shield_can.
            guitemp = statsMenu.AddCanvas("Category canvas", rolledBarTexture, gap, gap, statsMenuWidth, Rs_titleheight, SortType.horizontal, placeholder_color);
            guitemp.AddLabel("Shields", local_font, 0, 0, statsMenuWidth - Rs_titleheight, Rs_titleheight, CONFIG.textBrightColor, VerticalAlignment.center,0, HorizontalAlignment.left,4);
            guitemp.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146],
                frame_unroll, frame_unroll_low, frame_unroll_rolled, 0, 0, Rs_titleheight, Rs_titleheight, rollShields, true);
            // Two rows of 30 px, each with a 2 px gap, give 2 × 30 + 4 = 64.
            stat_shield_can = statsMenu.AddCanvas("Reactor wrap", SCREEN_MANAGER.white, gap, gap, statsMenuWidth, 2 * mainStatHeight + 4, SortType.vertical);
            #region UT STAT LINES
            // The shield, engine and sensor rows pass a literal 0 as the x offset instead of
            // indent. Both are 0 here.
            guitemp = stat_shield_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Shield tiles", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_shieldtiles = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);

            guitemp = stat_shield_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Shield regeneration", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_shieldregen = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);
            #endregion
            #endregion

            #region ################################################ ENGINES STATS
            guitemp = statsMenu.AddCanvas("Category canvas", rolledBarTexture, gap, gap, statsMenuWidth, Rs_titleheight, SortType.horizontal, placeholder_color);
            guitemp.AddLabel("Engines", local_font, 0, 0, statsMenuWidth - Rs_titleheight, Rs_titleheight, CONFIG.textBrightColor, VerticalAlignment.center,0, HorizontalAlignment.left,4);
            guitemp.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146],
                frame_unroll, frame_unroll_low, frame_unroll_rolled, 0, 0, Rs_titleheight, Rs_titleheight, rollEngines, true);
            // The engine wrap reserves 6 × 30 + 8 = 188 px for its six rows.
            stat_engines_can = statsMenu.AddCanvas("Reactor wrap", SCREEN_MANAGER.white, gap, gap, statsMenuWidth, 6 * mainStatHeight + 8, SortType.vertical);
            #region UT STAT LINES
            guitemp = stat_engines_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Max speed", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_maxSpeed = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);

            guitemp = stat_engines_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Acceleration", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_acceleration = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);

            guitemp = stat_engines_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("180 degrees turn", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            // lab_rotationRate starts as "N/A", while the other engine values start as "0".
            lab_rotationRate = (Label)guitemp.AddLabel("N/A", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);
            
            guitemp = stat_engines_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Travel speed", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_travelSpeed = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);
            
            guitemp = stat_engines_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Travel drive charge time", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_travelDriveChargeTime = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);
            
            guitemp = stat_engines_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Warp Drive speed", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_warpDriveSpeed = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);
            #endregion
            #endregion

            #region ################################################ SENSOR STATS
            guitemp = statsMenu.AddCanvas("Category canvas", rolledBarTexture, gap, gap, statsMenuWidth, Rs_titleheight, SortType.horizontal, placeholder_color);
            guitemp.AddLabel("Sensors", local_font, 0, 0, statsMenuWidth - Rs_titleheight, Rs_titleheight, CONFIG.textBrightColor, VerticalAlignment.center,0, HorizontalAlignment.left,4);
            guitemp.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146],
                frame_unroll, frame_unroll_low, frame_unroll_rolled, 0, 0, Rs_titleheight, Rs_titleheight, rollSensors, true);
            // The sensor wrap reserves 2 × 30 + 12 = 72 px for its two rows.
            stat_sensors_can = statsMenu.AddCanvas("Reactor wrap", SCREEN_MANAGER.white, gap, gap, statsMenuWidth, 2 * mainStatHeight + 12, SortType.vertical);
            #region UT STAT LINES
            guitemp = stat_sensors_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Sensor range", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_sensorRange = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);

            guitemp = stat_sensors_can.AddCanvas("Stat row", SCREEN_MANAGER.white, 0, gap, statsMenuWidth, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Visual range", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_visualRange = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);
            #endregion
            #endregion


            #region ################################################ RESOURCE STATS
            // The Resources bar passes 0 as its y offset, like the General bar, and calls
            // rollResources.
            guitemp = statsMenu.AddCanvas("Category canvas", rolledBarTexture, gap, 0, statsMenuWidth, Rs_titleheight, SortType.horizontal, placeholder_color);
            guitemp.AddLabel("Resources", local_font, 0, 0, statsMenuWidth - Rs_titleheight, Rs_titleheight, CONFIG.textBrightColor, VerticalAlignment.center,0, HorizontalAlignment.left,4);
            guitemp.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146],
                frame_unroll, frame_unroll_low, frame_unroll_rolled, 0, 0, Rs_titleheight, Rs_titleheight, rollResources, true);
            // The resource wrap reserves 6 × 30 + 12 = 192 px and is stored in stat_resource_can.
            stat_resource_can = statsMenu.AddCanvas("Resource wrap", SCREEN_MANAGER.white, gap, gap, statsMenuWidth, 6 * mainStatHeight + 12, SortType.vertical);
            
            #endregion 
            #endregion

            #region WEAPON CANVAS
            // The beam overlay is 280 × 434 px at the fixed position (360, 416). It goes into
            // worldCanvas, not baseCanvas.
            int beam_stat_menu_width = 280;
            int beam_stat_menu_height = 434;
            worldCanvas.Add(new Canvas("beam canvas", SCREEN_MANAGER.white, 360, 416, 0, 0, beam_stat_menu_width, beam_stat_menu_height, SortType.vertical, canvasColor));
            beamCanvas = worldCanvas.Last();
            
            // beamRowHeight is 32 for the type, icon, damage and cost rows. It is set to 24
            // further down.
            int beamRowHeight = 32;
            // subval_width and subsystemIndent are reassigned for the 280 px overlay panels: an 80
            // px value column and a 200 px name column. The reactor panel below uses these same
            // values without setting them again, so it depends on this assignment.
            subval_width = 80;
            subsystemIndent = beam_stat_menu_width - subval_width;
            // The title bar spans the full panel width. Its label is 280 - 24 = 256 px wide,
            // beside a 24 px unroll button that calls rollStatsBeams.
            guitemp = beamCanvas.AddCanvas("Category canvas", rolledBarTexture, 0, 0, beam_stat_menu_width, Rs_titleheight, SortType.horizontal, Microsoft.Xna.Framework.Color.White);
            guitemp.AddLabel("Beam overview", SCREEN_MANAGER.FF12, 0, 0, beam_stat_menu_width - Rs_titleheight, Rs_titleheight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);
            guitemp.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146], frame_unroll, frame_unroll_low, frame_unroll_rolled
                , 0, 0, Rs_titleheight, Rs_titleheight, rollStatsBeams, true);
            // local_font_reg18 holds the same font as local_font_reg, FF12reg. It is used only for
            // the five beam type labels.
            Microsoft.Xna.Framework.Graphics.SpriteFont local_font_reg18 = SCREEN_MANAGER.FF12reg;
            // The roll canvas takes the rest of the panel, 434 - 24 = 410 px, and every beam row
            // after this goes into it. Stacked, the rows use 32 + 56 + 2 × 32 + 4 × 24 + 2 × (24 +
            // 46) = 388 px, plus 2 px on each of the ten gapped rows, for 408 of the 410 px.
            GuiElement beWrapC = beamCanvas.AddCanvas("Roll Canvas", rolledBarTexture, 0, 0, beam_stat_menu_width, beam_stat_menu_height - Rs_titleheight, SortType.vertical, transparentBlack);
            beamWrapCanvas = beWrapC;
            guitemp = beWrapC.AddCanvas("beam types", SCREEN_MANAGER.white, 0, gap, beam_stat_menu_width, beamRowHeight, SortType.horizontal);//beam types
            // beamTypesLabs has five fixed slots, matching the five icons on the next row, and
            // each label starts as "none".
            beamTypesLabs = new Label[5];
            // Five equal columns: 280 / 5 = 56 px each.
            for (int i=0;i<5;i++) beamTypesLabs[i] = (Label)guitemp.AddLabel("none", local_font_reg18 ,0,0,beam_stat_menu_width/5, beamRowHeight, CONFIG.textColorMedium, VerticalAlignment.center, 0, HorizontalAlignment.center);

            // The icon row is 56 px tall to hold 52 px icons.
            guitemp = beWrapC.AddCanvas("beam icons", SCREEN_MANAGER.white, 0, gap, beam_stat_menu_width, 56, SortType.horizontal);//beam icons
            // All five icons use GameArt[149] at 52 × 52 with the same tint and the same trailing
            // arguments. The first uses an x offset of 4 and the rest use 3.
            beamTypesIcos = new IconAnimated[5];
            Microsoft.Xna.Framework.Color icoc = new Microsoft.Xna.Framework.Color(196, 250, 255, 255);
            beamTypesIcos[0] = (IconAnimated)guitemp.AddIconAnimated("", null,SCREEN_MANAGER.GameArt[149],4,2,52,52,  icoc , 6 , 7 , 2.0f , 41 );
            beamTypesIcos[1] = (IconAnimated)guitemp.AddIconAnimated("", null, SCREEN_MANAGER.GameArt[149], 3, 2, 52, 52, icoc, 6, 7, 2.0f, 41);
            beamTypesIcos[2] = (IconAnimated)guitemp.AddIconAnimated("", null, SCREEN_MANAGER.GameArt[149], 3, 2, 52, 52, icoc, 6, 7, 2.0f, 41);
            beamTypesIcos[3] = (IconAnimated)guitemp.AddIconAnimated("", null, SCREEN_MANAGER.GameArt[149], 3, 2, 52, 52, icoc, 6, 7, 2.0f, 41);
            beamTypesIcos[4] = (IconAnimated)guitemp.AddIconAnimated("", null, SCREEN_MANAGER.GameArt[149], 3, 2, 52, 52, icoc, 6, 7, 2.0f, 41);

            // indent is reset to 0 before the overlay rows, which use it as their x offset.
            indent = 0;
            guitemp = beWrapC.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, beam_stat_menu_width, beamRowHeight, SortType.horizontal);
            // These two rows use a 32 px row with 30 px labels, since mainStatHeight is still 30
            // at this point.
            guitemp.AddLabel("Damage", SCREEN_MANAGER.FF14, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center);
            // The damage and cost values use the larger FF14 font in bright text, unlike the FF12
            // rows further down.
            lab_beamDamage = (Label)guitemp.AddLabel("0", SCREEN_MANAGER.FF14, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);
            guitemp = beWrapC.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, beam_stat_menu_width, beamRowHeight, SortType.horizontal);
            guitemp.AddLabel("Energy Cost", SCREEN_MANAGER.FF14, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center);
            lab_beamCost = (Label)guitemp.AddLabel("0", SCREEN_MANAGER.FF14, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);


            // From here on the beam rows and the whole reactor panel use 24 px rows. The stats
            // panel above was already built with 30 px rows, so this change does not affect it.
            beamRowHeight = 24;
            mainStatHeight = 24;
            // The Range row is the first built with mainStatHeight at 24, so its row and labels
            // are both 24 px.
            guitemp = beWrapC.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, beam_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Range", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_beamRange = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);
            guitemp = beWrapC.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, beam_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Realigment", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_beamRealigment = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);

            guitemp = beWrapC.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, beam_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Charge time", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_beamCharge = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);

            guitemp = beWrapC.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, beam_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Effect intensity", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_beamIntensity = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);
          
            
            // The Effect A and Effect B rows get a faint cyan fill at alpha 35, which sets them
            // apart from the plain rows.
            guitemp = beWrapC.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, beam_stat_menu_width, mainStatHeight, SortType.horizontal,new Color(196, 250, 255, 35));
            guitemp.AddLabel("Effect A", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            // lab_beamEffectA starts as "none", like the type labels.
            lab_beamEffectA = (Label)guitemp.AddLabel("none", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);
            // This 46 px text box sits directly under the Effect A row and belongs with it. The
            // pair for Effect B follows the same layout.
            tex_beamEffectA = (TextBoxStatic)beWrapC.AddTextBoxStatic("", SCREEN_MANAGER.FF12reg, 0, 0, beam_stat_menu_width, 46, CONFIG.textColorMedium, VerticalAlignment.top, 0, 2.0f);
            
            guitemp = beWrapC.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, beam_stat_menu_width, mainStatHeight, SortType.horizontal, new Color(196, 250, 255, 35));
            guitemp.AddLabel("Effect B", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_beamEffectB = (Label)guitemp.AddLabel("none", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);
            // tex_beamEffectB is 46 px tall, like the Effect A box. Both text boxes go straight
            // into beWrapC rather than into a row canvas.
            tex_beamEffectB = (TextBoxStatic)beWrapC.AddTextBoxStatic("", SCREEN_MANAGER.FF12reg, 0, 0, beam_stat_menu_width, 46, CONFIG.textColorMedium, VerticalAlignment.top, 0, 2.0f);
                        
            // The beam overview starts hidden. It has the same position and size as the reactor
            // overview, so the two overlap if both are shown.
            beamCanvas.isVisible = false;
            #endregion 


            #region REACTOR POWER CANVAS
            // The reactor overlay has the same size and position as the beam overlay. It is added
            // to worldCanvas after it.
            int reactor_stat_menu_width = 280;
            int reactor_stat_menu_height = 434;
            worldCanvas.Add(new Canvas("reactor canvas", SCREEN_MANAGER.white, 360, 416, 0, 0, reactor_stat_menu_width, reactor_stat_menu_height, SortType.vertical, canvasColor));
            reactorCanvas = worldCanvas.Last();
            // The title bar follows the beam layout, with its unroll button calling
            // rollStatsReactor.
            guitemp = reactorCanvas.AddCanvas("Category canvas", rolledBarTexture, 0, 0, reactor_stat_menu_width, Rs_titleheight, SortType.horizontal, Microsoft.Xna.Framework.Color.White);
            guitemp.AddLabel("Reactor overview", SCREEN_MANAGER.FF12, 0, 0, reactor_stat_menu_width - Rs_titleheight, Rs_titleheight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 4);
            guitemp.AddAdvancedButton("Unroll widget", SCREEN_MANAGER.GameArt[146], frame_unroll, frame_unroll_low, frame_unroll_rolled
                , 0, 0, Rs_titleheight, Rs_titleheight, rollStatsReactor, true);
            // reactorWrapCanvas is 434 - 24 = 410 px tall. Seven 24 px rows with 2 px offsets use
            // 7 × 26 = 182 px of it.
            reactorWrapCanvas = reactorCanvas.AddCanvas("Roll Canvas", rolledBarTexture, 0, 0, reactor_stat_menu_width, reactor_stat_menu_height - Rs_titleheight, SortType.vertical, transparentBlack);
            // mainStatHeight is already 24 from the beam section. Setting it again keeps these
            // rows at 24 px even if the beam section changes.
            mainStatHeight = 24;
            
            indent = 0;
            guitemp = reactorWrapCanvas.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, reactor_stat_menu_width, mainStatHeight, SortType.horizontal);
            // The reactor rows take subsystemIndent = 200 and subval_width = 80, carried over from
            // the beam section. Every name here, including the longest, shares that 200 px column.
            guitemp.AddLabel("PreWaste Power Output", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_reactorMaximumOutput = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);

            guitemp = reactorWrapCanvas.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, reactor_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Optimal Power Output", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_reactorOptimalOutput = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);

            guitemp = reactorWrapCanvas.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, reactor_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("PreWaste Heat Output", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            // The two heat values start as "0/s", while the other rows start as "0".
            lab_reactorMaximumHeatOutput = (Label)guitemp.AddLabel("0/s", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);

            guitemp = reactorWrapCanvas.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, reactor_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Optimal Heat Output", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_reactorOptimalHeatOutput = (Label)guitemp.AddLabel("0/s", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0 , HorizontalAlignment.right , 10);

            guitemp = reactorWrapCanvas.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, reactor_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Thermal Cutoff/Capacity", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            // The thermal row and the outputs row start as "0/0".
            lab_reactorThermalCap = (Label)guitemp.AddLabel("0/0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);

            guitemp = reactorWrapCanvas.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, reactor_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Connected Outputs", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_reactorOutputs = (Label)guitemp.AddLabel("0/0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);

            guitemp = reactorWrapCanvas.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, reactor_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Connected Heat Dissipation Potential", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            // The last two rows, heat dissipation and capacity, are stored in their own fields
            // like the others, so their text can be set after the panel is built.
            lab_reactorConnectedHeatDissipation = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center , 0 , HorizontalAlignment.right , 10);

            guitemp = reactorWrapCanvas.AddCanvas("Stat row", SCREEN_MANAGER.white, indent, gap, reactor_stat_menu_width, mainStatHeight, SortType.horizontal);
            guitemp.AddLabel("Connected Potential Capacity", local_font, 4, 0, subsystemIndent, mainStatHeight, CONFIG.textColorMedium);
            lab_reactorConnectedCapacity = (Label)guitemp.AddLabel("0", local_font_reg, 0, 0, subval_width, mainStatHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 10);

            // The reactor overview starts hidden, at the same place as the beam overview.
            reactorCanvas.isVisible = false;
            #endregion 
            #endregion
        }
    }
}
