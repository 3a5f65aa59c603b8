using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    //This is the tutorial menu.  We're using some crazy XML and HTML formatting for our tutorial screens
    //Getting this place here will likely be nonTrivial
    //I have no idea what the performance hit will look like
    public class WidgetTutorials
    {

        //just some gui stuff
        private List<GuiElement> baseCanvas;

        //a spot to parent the tutorialelements to
        private GuiElement underlay;

        //a wrap for the pages
        private GuiElement pageWrap;
        
        //some synchronous cheese
        private KeyboardState oldState;

        //start a list
        public WidgetTutorials()
        {
            //start a list of elements
            baseCanvas = new List<GuiElement>();
        }

        //Sets up a menu for displaying this crap
        public void Set(TutorialTemplate tutorialTemplate)
        {

            //some window sizing
            int titleSpace = 360;
            // The page area is 618 tall, and each page's text box starts from the same 618 below.
            int pageHeight = 618;
            // The 688 window height leaves 70 px beyond the page area for the header and the
            // paging strip.
            int windowHeight = 688;
            int pageMargin = 4;

            //how many pages do we have?
            int pages = tutorialTemplate.formatedTexts.Length;

            //this is how big the window will be
            //window width needs to be based on the number of pages
            int windowWidth = (pages * (titleSpace + pageMargin)) + pageMargin;

            //find the center of the screen
            int centerX = SCREEN_MANAGER.Device.Viewport.Width / 2;
            int centerY = SCREEN_MANAGER.Device.Viewport.Height / 2;

            //set up the main canvas
            baseCanvas.Add(new Canvas("base", SCREEN_MANAGER.white, centerX - windowWidth / 2, centerY - windowHeight / 2, 0, 0, windowWidth, windowHeight, SortType.vertical, CONFIG.transparentBlack));
            underlay = baseCanvas.Last();

            //create a window header
            CreateWindowHeader(this.underlay, tutorialTemplate.name, windowWidth);

            //start a wrp to store all the pages
            pageWrap = underlay.AddCanvas("page wrap", SCREEN_MANAGER.white, 0, 0, windowWidth, pageHeight, SortType.horizontal, new Color(0f, 0f, 0f, 0.54f));

            //add in a pagus underlay
            underlay.AddCanvas("pagging wrap", SCREEN_MANAGER.white, 0, 0, windowWidth, 46, SortType.horizontal, new Color(0f, 0f, 0f, 0.54f));

            //preload our images
            List<Canvas> images = new List<Canvas>();
            // Page i lines up with formatedTexts, compiledText and the images key i, so all three
            // must have an entry for every index below the page count.
            for(int i=0; i<pages; i++)
            {

                //make a page element
                GuiElement newPage = pageWrap.AddCanvas("tutorial Page", SCREEN_MANAGER.white, pageMargin, 0, tutorialTemplate.pageWidth, pageHeight, SortType.vertical, new Color(0f, 0f, 0f, 0.54f));

                //start at 618 px for the height of the page, since that's what we have to work with for the page
                int textHeight = 618;

                //check to see if this has an async loading image
                if (tutorialTemplate.images.ContainsKey(i))
                {

                    //set up the image
                    images.Add((Canvas)newPage.AddCanvas(tutorialTemplate.images[i], SCREEN_MANAGER.white, 0, 0, tutorialTemplate.pageWidth, 256, SortType.none));

                    //shrink the text heigh
                    textHeight -= 256;

                }//end if checking for an image

                //add some text
                newPage.AddRichTextBox("richbox", tutorialTemplate.compiledText[i], 0, 0, titleSpace, textHeight, new Vector2(8,8));

            }//end page iteration

            //disable all but the first page
            for(int i=1; i<pageWrap.elementList.Count; i++)
            {
                // Only page 0 stays visible. This hides the others through the wrap's child index,
                // so the wrap must hold nothing but pages.
                pageWrap.setVisibilityFade(i, false);
            }

            // One wrapper per image keeps each callback tied to its own canvas, however the loads
            // finish.
            List<LoaderWrap> loaderWrappers = new List<LoaderWrap>();

            //async the images
            foreach(Canvas pagen in images)
            {

                // The image canvas's name is the texture key passed to the async loader.
                loaderWrappers.Add(new LoaderWrap(pagen));

                //asynchronously send these bad boys out
                SCREEN_MANAGER.getTextureAsync(pagen.name, loaderWrappers.Last().AssignTexture);

            }//end image iteration

        }//end set function

        //Make the window with a header and a right button
        public void CreateWindowHeader(GuiElement underlay, string name, int width)
        {

            //this seems to be a static size element
            int headerHeight = 26;

            //get a new panel
            GuiElement headerPanel = underlay.AddCanvas("header wrap", SCREEN_MANAGER.white, 0, 0, width, headerHeight, SortType.horizontal, CONFIG.transparentBlack);

            //get the frame pieces
            headerPanel.AddCanvas("Left", SCREEN_MANAGER.MenuArt[295], 0, 0, 16, headerHeight, SortType.none, Color.White, new Rectangle(0, 0, 16, 26));
            // The middle strip stretches a 6 px slice to fill the width minus the 16 px left cap
            // and the 33 px reserved on the right for the close button.
            headerPanel.AddCanvas("Middle", SCREEN_MANAGER.MenuArt[295], 0, 0, width - 16 - 33, headerHeight, SortType.none, Color.White, new Rectangle(17, 0, 6, 26)).AddLabel(name, SCREEN_MANAGER.FF14, 0, 0, width - 16 - 33, headerHeight, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.center, 2);
            // The close button is added after the middle strip, so the header lays it out last on
            // the right.
            BasicButton closerButton = (BasicButton)headerPanel.AddButton("Close", SCREEN_MANAGER.MenuArt[296], 2, 0, 31, 26, Close);
            closerButton.baseColor = Color.White;
            // The close button fades between alpha 220 at rest and 255 when highlighted.
            closerButton.highAlpha = 255;
            closerButton.lowAlpha = 220;

        }//end function

        //THis closes teh thing
        public void Close(GuiElement sender)
        {

        }//end function

        //this updates the page
        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos)
        {
            
        }

        //this draws the menu
        public void Draw(SpriteBatch batch)
        {

        }//end function

        //We need a little loaderwrap, since I don't know what my lamda syntax is
        public class LoaderWrap
        {
            //this guy's going to get the texture2d
            private GuiElement targetElement;
            /// <summary>
            /// Holds the canvas the loaded texture will go to.
            /// </summary>
            public LoaderWrap(Canvas targetCanvas)
            {

                //assign our target element
                this.targetElement = targetCanvas;
            }

            //called when the async loader is done making out with the images
            public void AssignTexture(Texture2D texture)
            {
                // This runs from the async loader's completion, and the canvas may already be on
                // screen with its placeholder.
                this.targetElement.textureBase = texture;
                // Once a real texture is in place, white leaves it untinted.
                this.targetElement.baseColor = Color.White;
            }
        }

    }
}
