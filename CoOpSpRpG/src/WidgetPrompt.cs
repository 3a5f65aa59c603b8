using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    //Get me some input
    public class WidgetPrompt
    {

        //a delegate to take an action when we accept this prompt
        public AcceptDelegate acceptDelegate;

        //the function that takes place when we decliner
        public DeclineDelegate declineDelegate;

        //just some standard gui 
        private List<GuiElement> baseCanvas;
        private GuiElement baseUnderlay;
        private InputField inputField;

        //keep track of if this needms to stay open
        public bool open;

        //the text to display in teh text label
        private Label textLabel;

        //the base element of the text canvas
        private GuiElement baseTextUnderlay;

        //just start a dang widget
        public WidgetPrompt()
        {

            //start teh base list
            baseCanvas = new List<GuiElement>();

            //create some standard gui
            CreateElemenets();

        }//end constructor

        //resizes the entire prompt mesh
        public void Resize()
        {

            //create some size constants
            int windowWidth = 400;
            // Must match the size in CreateElemenets, or the recentered prompt drifts off the true
            // center.
            int windowHeight = 68;

            //create some coordinates
            int centerX = SCREEN_MANAGER.Device.Viewport.Width / 2 - windowWidth / 2;
            int centerY = SCREEN_MANAGER.Device.Viewport.Height / 2 - windowHeight / 2;

            //move the prompt if we have it open
            if (baseUnderlay.isVisible == true)
            {
                // The visible panel goes back to the center of the current viewport.
                baseUnderlay.reposition(centerX, centerY);
            }
            else
            {
                // A hidden panel is parked one panel width to the left of center. Its fade back in
                // then starts from that point.
                baseUnderlay.reposition(centerX - baseUnderlay.width, centerY);
            }

            //move the prompt if we have it open
            if (baseTextUnderlay.isVisible == true)
            {
                // The text-entry panel is handled the same way, on its own visibility.
                baseTextUnderlay.reposition(centerX, centerY);
            }
            else
            {
                // A hidden text panel is parked one panel width to the left, like the yes/no
                // panel.
                baseTextUnderlay.reposition(centerX - baseTextUnderlay.width, centerY);
            }

        }//end function

        //build the elements that we need
        private void CreateElemenets()
        {

            //so we have a rule that we need to have a certain number of pixels on the input screen
            //so I arbitrarily chose 400x68

            //for now we're hardcoding this GG
            int windowWidth = 400;
            int windowHeight = 68;

            //create some coordinates
            int centerX = SCREEN_MANAGER.Device.Viewport.Width / 2 - windowWidth / 2;
            int centerY = SCREEN_MANAGER.Device.Viewport.Height / 2 - windowHeight / 2;

            //create a color
            Color standardLabelBack = new Color(196, 250, 255, 210);

            //get the quarter window size
            int buttonWidth = windowWidth / 2;

            //create a base underlay
            baseCanvas.Add(new Canvas("Underlay can", SCREEN_MANAGER.white, centerX, centerY, 0, 0, windowWidth, windowHeight, SortType.vertical, new Color(14, 18, 19, 190)));
            // Element 0 of baseCanvas is the yes/no panel. Close and accept code reaches it
            // through that index.
            baseUnderlay = baseCanvas.Last();

            //create the text label
            this.textLabel = (Label)baseUnderlay.AddLabel("Confirm?", SCREEN_MANAGER.FF14, 0, 0, windowWidth, 28, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.center, 4);

            //start a cannn
            GuiElement associatedCan = baseCanvas.Last();

            //first create the base can
            associatedCan = (associatedCan).AddCanvas("Options can", SCREEN_MANAGER.white, 0, 0, windowWidth, 40, SortType.horizontal);

            //make some buttons
            associatedCan.AddButton("Confirm", SCREEN_MANAGER.white, 0, 0, buttonWidth, 40, this.AcceptFunction, SCREEN_MANAGER.FF16, CONFIG.textBrightColor);
            // Two buttons each half the 400 width fill the 40 px options strip side by side.
            associatedCan.AddButton("Cancel", SCREEN_MANAGER.white, 0, 0, buttonWidth, 40, this.DeclineFunction, SCREEN_MANAGER.FF16, CONFIG.textBrightColor);


            //create a base underlay
            baseCanvas.Add(new Canvas("Underlay text can", SCREEN_MANAGER.white, centerX, centerY, 0, 0, windowWidth, windowHeight+28, SortType.vertical, new Color(14, 18, 19, 190)));
            // Element 1 of baseCanvas is the text-entry panel. It is 28 px taller to make room for
            // the input row.
            baseTextUnderlay = baseCanvas.Last();

            //start a cannn
            associatedCan = baseCanvas.Last();

            //create the text label
            this.textLabel = (Label)baseTextUnderlay.AddLabel("Confirm?", SCREEN_MANAGER.FF14, 0, 0, windowWidth, 28, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.center, 4);

            //start the text input
            inputField = (InputField)associatedCan.AddInputField("", SCREEN_MANAGER.white, 0, 0, windowWidth, 28, null, SCREEN_MANAGER.FF12reg, CONFIG.textBrightColor, TextInputType.textFull);

            //first create the base can
            associatedCan = (associatedCan).AddCanvas("Options can", SCREEN_MANAGER.white, 0, 0, windowWidth, 40, SortType.horizontal);

            //make some buttons
            associatedCan.AddButton("Confirm", SCREEN_MANAGER.white, 0, 0, buttonWidth, 40, this.AcceptFunction, SCREEN_MANAGER.FF16, CONFIG.textBrightColor);
            associatedCan.AddButton("Cancel", SCREEN_MANAGER.white, 0, 0, buttonWidth, 40, this.DeclineFunction, SCREEN_MANAGER.FF16, CONFIG.textBrightColor);


            //fad that can out
            this.baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            // Both panels start faded out, and OpenPrompt or OpenInputPrompt brings one back.
            this.baseCanvas.ElementAt(1).setVisibilityFadeSelf(false);

        }//end function

        public void OpenPrompt()
        {
            // Each open adds a TextInput handler and each close removes one. Opening twice without
            // closing leaves a handler that still forwards keys after the close.
            SCREEN_MANAGER.game.winForm.TextInput += this.Window_TextInput;
            open = true;

            // Only the yes/no panel is shown here. The text-entry panel keeps its current
            // visibility.
            this.baseUnderlay.setVisibilityFadeSelf(true);

        }//end function

        //called when the physical keyboard has a character entered
        private void keyboardCharacterEntered(char character)
        {
            //check for pressing enter
            if (character == (char)0x0D)
            {
                //enter is ignored
            }

            //otherwise send it off to the sieve
            else
            {
                // Carriage return is dropped, so Enter never lands in the input field.
                this.InputChar(character);
            }

        }//end function

        //this thor out when the window gets a char
        public void InputChar(char character)
        {

            //disallow windows from scroll
            if (Game1.instance.IsActive == true)
            {
                // Characters are forwarded only while the game window has focus. Typing into
                // another window never reaches the field.
                this.inputField.InputCharacter(character);
            }

        }//end function

        private void Window_TextInput(object sender, TextInputEventArgs e)
        {
            this.keyboardCharacterEntered(e.Character);

        }//end function




        //open a prompt with an accept and a decline
        public void OpenPrompt(string promptText, AcceptDelegate acceptFunction)
        {
            textLabel.setText(promptText);
            this.acceptDelegate = acceptFunction;
            // The decline delegate is cleared, so one left over from an earlier prompt cannot fire
            // on Cancel.
            this.declineDelegate = null;
            this.OpenPrompt();
        }//end overload

        //open a prompt with accept and decline
        public void OpenPrompt(string promptText, AcceptDelegate acceptFunction, DeclineDelegate declineFunction)
        {
            textLabel.setText(promptText);
            this.acceptDelegate = acceptFunction;
            this.declineDelegate = declineFunction;
            this.OpenPrompt();
        }//end overload


        /// <summary>
        /// Opens the text-entry panel. The accept delegate gets the typed text as its sender
        /// argument.
        /// </summary>
        public void OpenInputPrompt(string promptText, AcceptDelegate acceptFunction)
        {
            textLabel.setText(promptText);
            this.acceptDelegate = acceptFunction;
            this.declineDelegate = null;
            // The other OpenInputPrompt overload subscribes to the keyboard, so the text goes
            // through before the panel appears.
            this.OpenInputPrompt();
        }//end overload

        public void OpenInputPrompt()
        {
            SCREEN_MANAGER.game.winForm.TextInput += this.Window_TextInput;
            open = true;
            this.baseTextUnderlay.setVisibilityFadeSelf(true);

        }//end function



        //Closes the prompt nectar
        public void ClosePrompot()
        {

            //unallow this
            SCREEN_MANAGER.game.winForm.TextInput -= this.Window_TextInput;
            
            // Both delegates are cleared on close, so a later button press without a fresh open
            // calls nothing.
            this.acceptDelegate = null;
            this.declineDelegate = null;

            // Both panels fade out, whichever one was open.
            this.baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);
            this.baseCanvas.ElementAt(1).setVisibilityFadeSelf(false);

            //close this puppy up lol
            this.open = false;

        }//end function


        //guk me son
        public void AcceptFunction(GuiElement sender)
        {
            //lose
            this.open = false;

            //fade
            this.baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);

            //only execute if we have a delegate
            if (acceptDelegate != null)
            {
                //call the delegate
                acceptDelegate(inputField.inputFieldValue);
            }

            //if we didn't open another prompt, close this place
            if (!this.open)
            {
                // The delegate may have opened a new prompt and set open again. In that case the
                // close is skipped, so the new prompt keeps its delegates and key handler.
                this.ClosePrompot();
            }

        }//end function


        //the function that takes place when we decliner
        public void DeclineFunction(GuiElement sender)
        {
            //lose
            this.open = false;

            //fade
            this.baseCanvas.ElementAt(0).setVisibilityFadeSelf(false);

            //only execute if we have a lambda
            if (declineDelegate != null)
            {
                //call the lambda function
                this.declineDelegate(this);
            }

            //if we din't open something in the last funciton we close the widget since it's usually a configured to not close
            if (!this.open)
            {
                // Closes only if the decline delegate did not open another prompt.
                this.ClosePrompot();
            }
        }//end function


        //this spot just stops the thing from checking the postions of the underlying gui stuff since they should be invisible
        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos)
        {

            //iterate our canvases
            foreach (GuiElement element in this.baseCanvas)
            {
                //mouse checking
                if (Game1.instance.IsActive == true)
                {
                    // Mouse hits are tested only while the game window is active, so clicks in
                    // another window cannot press buttons.
                    element.mouseCheck(mousePos, clickState);
                }

                // Update runs even without focus, so fades and animations keep going.
                element.update(elapsed, mousePos, clickState);

            }//end element iteration
        }//end update function

        //draw
        public void Draw(SpriteBatch batch)
        {

            //iterate our canvases
            foreach (GuiElement element in this.baseCanvas)
            {
                // Both panels are drawn every frame. The fade state decides what is actually seen.
                element.Draw(batch);
            }


        }//end function

        //called when the prompt is accepted
        public delegate void AcceptDelegate(object sender);

        //called when the prompt is declined
        public delegate void DeclineDelegate(object sender);

    }//end class


}//end namespace
