/*
 * Single-line text box for the GUI. It draws a tinted panel, the current text centred in it and,
 * while focused, a blinking 2-pixel caret just right of the text. The owner passes typed
 * characters to InputCharacter, which filters them by the TextInputType given at construction and
 * then re-centres the text. The field's name also serves as placeholder text: it is the starting
 * value, and a left click clears it. mouseCheck raises mouseOver and every update clears it after
 * using it, so the hover fade lasts only while mouseCheck keeps reporting the cursor each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Text.RegularExpressions;
using WaywardExtensions;

namespace CoOpSpRpG
{
  public class InputField : GuiElement
  {
    public delegate void ClickEvent(GuiElement sender);
    public delegate void MouseOverEvent(GuiElement sender);

    public ClickEvent clickEvent;
    public MouseOverEvent mouseOverEvent;

    /// <summary>
    /// Lower and upper alpha limits for the panel's hover fade in update; the constructor sets them
    /// to 80 and 140.
    /// </summary>
    public byte lowAlpha;
    public byte highAlpha;

    private Color fontColor;
    private Color previewColor;
    private Color previewBaseColor;
    /// <summary>
    /// Caret colour. It starts as baseColor, and update rewrites its alpha on every focused frame
    /// to make it blink.
    /// </summary>
    private Color headColor;

    private Texture2D blankTexture;
    private Texture2D textureBase2;

    private Rectangle headRegion;
    /// <summary>
    /// Seconds since the field gained focus; this drives the blink. It resets to 0 while unfocused,
    /// so each new focus starts the blink from the same point.
    /// </summary>
    private float headElapsed;

    private Vector2 textSize;
    private string _inputFieldValue;

    /// <summary>
    /// Height of a measured digit string. It sizes the caret so the caret does not grow or shrink
    /// with the current text.
    /// </summary>
    private float fontHeight = 10;
    public override string inputFieldValue
    {
      get { return _inputFieldValue; }
      // Assigning through the property re-centres the text; InputCharacter writes the backing
      // field directly and repeats that work itself.
      set { _inputFieldValue = value; refreshTextPos(); }
    }

    Vector2 textPosition;
    /// <summary>
    /// Blend factor from 0 to 1 between previewBaseColor and white, clamped in update.
    /// </summary>
    float phase;

    TextInputType inputType;
    SpriteFont font;
    public InputField(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, SpriteFont font, Color fontColor, TextInputType inputType)
    {
      this.name = name;
      this.textureBase = textureBase;
      this.width = width;
      this.height = height;
      this.offsetX = offsetX;
      this.offsetY = offsetY;
      this.clickEvent = method;
      this.inputType = inputType;
      baseColor = new Color(124, 162, 167, 110);
      headColor = baseColor;
      this.posX = posX;
      this.posY = posY;

      this.font = font;
      this.fontColor = fontColor;

      // The name is the initial value and acts as placeholder text until the first left click
      // clears it.
      this._inputFieldValue = name;
      // If MeasureString throws, a size derived from the region is used instead, so layout can
      // still proceed.
      try
      {
        textSize = font.MeasureString(_inputFieldValue);
      }
      catch
      {
        textSize = new Vector2((float)((region.Width / 2) + 4), (float)((region.Height / 2) + 4));

      }
      textPosition = new Vector2((float)Math.Round((double)region.X + (region.Width / 2 - (double)textSize.X / 2)), (float)Math.Round((double)region.Y + (region.Height / 2 - (double)textSize.Y / 2)));

      try
      {
        // A fixed string is measured rather than the current value, so the caret height depends
        // only on the font.
        fontHeight = font.MeasureString("123456789").Y;
      }
      catch
      {
        fontHeight = (region.Height / 2) - 4;
      }

      region = new Rectangle(posX, posY, width, height);
      // The caret is 2 px wide and sits 2 px right of the centred text, vertically centred on
      // fontHeight and fontHeight+2 tall. With width 200 and text 50 wide, its X is posX+100+25+2
      // = posX+127.
      headRegion = new Rectangle(posX + (int)(region.Width / 2 + (double)textSize.X / 2 + 2), posY + (int)(region.Height / 2 - (double)fontHeight / 2), 2, (int)fontHeight + 2);
      highAlpha = 140;
      lowAlpha = 80;
      // This runs after region is assigned, so textPosition and the caret X come from the field's
      // actual bounds.
      refreshTextPos();
      blankTexture = SCREEN_MANAGER.white;
    }

    public override void reposition(int posX, int posY, bool autoscale)
    {
      this.posX = posX;
      this.posY = posY;
      // Only the target is recorded here; moveRegion slides region from its current bounds over
      // regionMoveDuration.
      originRegion = region;
      targetRegion = new Rectangle(posX, posY, width, height);
      elapsedRegion = 0;
      animateRegion = true;
    }

    public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
    {
      ToolBox.AnimateAlpha(ref baseColor, lowAlpha, highAlpha, mouseOver, elapsed, 400);

      // Brightening runs at 2 per second (about 0.5 s to white), and fading back runs at 1.2 per
      // second (about 0.83 s).
      if (mouseOver && isPreviewing) phase += elapsed * 2f;
      else phase -= elapsed * 1.2f;
      phase = MathHelper.Clamp(phase, 0, 1);

      previewColor = Color.Lerp(previewBaseColor, Color.White, phase);

      if (hasFocus)
      {
        headElapsed += elapsed;
        // The sine maps the alpha into 0..240 with a period of 2π/5, about 1.26 s. At headElapsed
        // 0 the alpha is 0.5*240 = 120.
        headColor.A = (byte)((Math.Sin(headElapsed * 5.0) * 0.5 + 0.5) * 240.0);
      }
      else
      {
        headElapsed = 0.0f;
      }
      moveRegion(elapsed);

      mouseOver = false;
    }

    public override void moveRegion(float elapsed)
    {
      if (animateRegion)
      {
        elapsedRegion += elapsed;
        // Fraction of the slide completed, handed to lerpRectangle to place the region between
        // origin and target.
        phaseRegion = elapsedRegion / regionMoveDuration;
        region = WaywardExtensions.ToolBox.lerpRectangle(originRegion, targetRegion, phaseRegion);
        // The text and caret are recomputed every frame of the slide so they move with the panel.
        textPosition = new Vector2((float)Math.Round((double)region.X + (region.Width / 2 - (double)textSize.X / 2)), (float)Math.Round((double)region.Y + (region.Height / 2 - (double)textSize.Y / 2)));
        headRegion = new Rectangle(region.X + (int)(region.Width / 2 + (double)textSize.X / 2 + 2), region.Y + (int)(region.Height / 2 - (double)fontHeight / 2), 2, (int)fontHeight + 2);
        // When the duration is reached, the region snaps exactly to the target and the animation
        // stops.
        if (elapsedRegion >= regionMoveDuration)
        {
          animateRegion = false;
          region = targetRegion;
          elapsedRegion = 0;
        }
      }
    }

    private void refreshTextPos()
    {
      try
      {
        textSize = font.MeasureString(_inputFieldValue);
      }
      catch
      {
        textSize = new Vector2((float)((region.Width / 2) + 4), (float)((region.Height / 2) + 4));

      }

      // Centring example: region X 100, width 200, text width 50 gives 100 + (100 - 25) = 175.
      textPosition = new Vector2((float)Math.Round((double)region.X + (region.Width / 2 - (double)textSize.X / 2)), (float)Math.Round((double)region.Y + (region.Height / 2 - (double)textSize.Y / 2)));
      // Only the caret X is updated; its Y and height keep the values from the last full layout.
      headRegion.X = region.X + (int)(region.Width / 2 + (double)textSize.X / 2 + 2);
    }

    public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
    {
      if (region.Intersects(mousePos) && isVisible)
      {
        this.mouseOver = true;
        switch (mouseClick)
        {
          case (MouseAction.leftClick):
            if (this.clickEvent != null) this.clickEvent(this);
            hasFocus = true;
            // Clears the placeholder. A value typed to equal the name is cleared the same way.
            if (this.inputFieldValue == this.name) inputFieldValue = "";
            break;
          // A shift-click fires the callback but does not give the field focus.
          case (MouseAction.shiftLeftClick):
            if (this.clickEvent != null) this.clickEvent(this);
            break;
        }
        // Fires on every mouseCheck call while the cursor is over the visible field.
        if (this.mouseOverEvent != null)
          mouseOverEvent(this);
      }

    }

    /// <summary>
    /// Adds or removes one character according to inputType and then re-centres the text and caret.
    /// Nothing changes while the field is hidden.
    /// </summary>
    public void InputCharacter(char character)
    {
      if (isVisible)
      {
        switch (inputType)
        {
          case (TextInputType.textFull):
            // Accepts letters, digits, punctuation and whitespace other than tab. Character 8
            // (backspace) removes the last character and does nothing on an empty value; every
            // other character is ignored.
            if (character != '\t' && (char.IsLetterOrDigit(character) || char.IsWhiteSpace(character) || char.IsPunctuation(character)))
              this._inputFieldValue = this._inputFieldValue + character.ToString();
            else if (character == 8 && this._inputFieldValue.Length > 0)
              this._inputFieldValue = this._inputFieldValue.Substring(0, this._inputFieldValue.Length - 1);
            break;
          case (TextInputType.digits):
            if (character != '\t' && char.IsDigit(character))
              this._inputFieldValue = this._inputFieldValue + character.ToString();
            else if (character == 8 && this._inputFieldValue.Length > 0)
              this._inputFieldValue = this._inputFieldValue.Substring(0, this._inputFieldValue.Length - 1);
            break;
          case (TextInputType.resolution):
            // Accepts digits only, up to 4 of them (for example "1920"); a fifth digit is ignored.
            if (character != '\t' && char.IsDigit(character) && this._inputFieldValue.Length < 4)
              this._inputFieldValue = this._inputFieldValue + character.ToString();
            else if (character == 8 && this._inputFieldValue.Length > 0)
              this._inputFieldValue = this._inputFieldValue.Substring(0, this._inputFieldValue.Length - 1);
            break;
          case (TextInputType.chars):
            // Accepts letters, digits, whitespace other than tab, underscore and hyphen.
            if (character != '\t' && (char.IsLetterOrDigit(character) || char.IsWhiteSpace(character) || character == '_' || character == '-'))
              this._inputFieldValue = this._inputFieldValue + character.ToString();
            else if (character == 8 && this._inputFieldValue.Length > 0)
              this._inputFieldValue = this._inputFieldValue.Substring(0, this._inputFieldValue.Length - 1);
            break;
          case (TextInputType.nonUTFchars):
            // The outer test admits letters, digits, whitespace (tab included), underscore and
            // hyphen, but the regex appends only ASCII letters a-z in either case. Any other
            // admitted character is dropped, and because it entered this branch it never reaches
            // the backspace branch.
            if ((character != '\t' && char.IsLetterOrDigit(character)) || char.IsWhiteSpace(character) || character == '_' || character == '-')
            {
              if (Regex.IsMatch(character.ToString(), "[a-z]", RegexOptions.IgnoreCase))
                this._inputFieldValue = this._inputFieldValue + character.ToString();
            }
            else if (character == 8 && this._inputFieldValue.Length > 0)
              this._inputFieldValue = this._inputFieldValue.Substring(0, this._inputFieldValue.Length - 1);
            break;
        }

        try
        {
          textSize = font.MeasureString(_inputFieldValue);
        }
        catch
        {
          textSize = new Vector2((float)((region.Width / 2) + 4), (float)((region.Height / 2) + 4));

        }

        textPosition = new Vector2((float)Math.Round((double)region.X + (region.Width / 2 - (double)textSize.X / 2)), (float)Math.Round((double)region.Y + (region.Height / 2 - (double)textSize.Y / 2)));
        headRegion.X = region.X + (int)(region.Width / 2 + (double)textSize.X / 2 + 2);
      }
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
      if (isVisible)
      {
        spriteBatch.Draw(textureBase, region, baseColor);
        // If DrawString throws, for example on a character the font cannot render, a fixed message
        // is drawn in its place.
        if (_inputFieldValue != null)
          try { spriteBatch.DrawString(font, this._inputFieldValue, textPosition, fontColor); }
          catch { spriteBatch.DrawString(font, "Invalid char", textPosition, fontColor); }

        // The caret is drawn with the panel texture, tinted by the blinking headColor.
        if (hasFocus)
          spriteBatch.Draw(textureBase, headRegion, headColor);
      }
    }
  }
}
