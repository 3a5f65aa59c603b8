/*
 * Settings row for one key binding. It shows the action name on the left and one or two clickable
 * cells on the right, with the binding's tip text centred in the first cell. The single-binding
 * constructor reserves a 240-px text area before one cell; the dual constructor splits the space
 * after a 120-px label area into two equal cells. mouseCheck records which cell is under the
 * cursor and sends left clicks to bindOutput1 or bindOutput2. update fades each cell toward
 * highAlpha while hovered and back toward lowAlpha otherwise, then clears the hover flags.
 * reposition starts a slide that moveRegion plays out, rebuilding the cells through layoutCells.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

using WaywardExtensions;

namespace CoOpSpRpG
{
  public class KeyBindEntry : GuiElement
  {
    public delegate void ClickEvent(GuiElement sender);
    public delegate void MouseOverEvent(GuiElement sender);

    public ClickEvent bindOutput1;
    public ClickEvent bindOutput2;
    public MouseOverEvent mouseOverEvent;

    /// <summary>
    /// Clamp limits for the cell alphas in update.
    /// </summary>
    byte lowAlpha;
    byte highAlpha;

    public Color baseColor;
    /// <summary>
    /// Tints for the first and second cells; only their alpha changes at run time.
    /// </summary>
    public Color baseColorA;
    public Color baseColorB;
    public Color fontColor;
    public Color previewColor;
    public Color previewBaseColor;

    Texture2D blankTexture;
    Texture2D textureBase2;

    Vector2 textSize;
    Vector2 textSize2;

    Rectangle regionA;
    Rectangle regionB;

    /// <summary>
    /// Supplies the tip text drawn in the first cell.
    /// </summary>
    KeyBind keybind;

    int index;
    /// <summary>
    /// Used only by the single-cell layout.
    /// </summary>
    int textAreaWidth;
    float phase = 0;
    float phase2 = 0;
    bool mouseOverA;
    bool mouseOverB;
    /// <summary>
    /// Set only by the two-callback constructor. It selects the layout and whether the second cell
    /// is drawn.
    /// </summary>
    bool dualBinding;

    SpriteFont font;
    Color fontColor2;
    public KeyBindEntry(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent bind1, SpriteFont font, Color fontColor, Color fontColor2, KeyBind keybind, int index)
    {
      this.name = name;
      this.textureBase = textureBase;
      this.width = width;
      this.height = height;
      this.offsetX = offsetX;
      this.offsetY = offsetY;
      this.bindOutput1 = bind1;
      this.keybind = keybind;
      this.index = index;
      baseColor = new Color(124, 162, 167, 110);
      baseColorA = new Color(104, 142, 144, 160);
      baseColorB = new Color(124, 162, 255, 110);

      this.posX = posX;
      this.posY = posY;
      this.fontColor2 = fontColor2; 
      this.font = font;
      this.fontColor = fontColor;
      try
      {
        textSize = font.MeasureString(this.name);
      }
      catch
      {
        // If MeasureString throws, a size derived from the region is used instead.
        textSize = new Vector2((float)((region.Width / 2) + 4), (float)((region.Height / 2) + 4));
      }

      try
      {
        // The tip is measured once here; later layout reuses this size.
        textSize2 = font.MeasureString(this.keybind.tip);
      }
      catch
      {
        textSize2 = new Vector2((float)((region.Width / 2) + 4), (float)((region.Height / 2) + 4));
      }

      region = new Rectangle(posX, posY, width, height);
      textAreaWidth = (240);
      // One cell running from posX+240 to the row end minus 1 px. With width 400 the cell is 159
      // px wide.
      regionA = new Rectangle(posX + textAreaWidth, posY, width - (textAreaWidth + 1), height);

      // Alpha range for the single layout's cell fade: 100 to 240.
      highAlpha = 240;
      lowAlpha = 100;
      blankTexture = SCREEN_MANAGER.white;
    }

    public KeyBindEntry(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent bind1, ClickEvent bind2, SpriteFont font, Color fontColor, Color fontColor2, KeyBind keybind, int index)
    {
      this.name = name;
      this.textureBase = textureBase;
      this.width = width;
      this.height = height;
      this.offsetX = offsetX;
      this.offsetY = offsetY;
      this.bindOutput1 = bind1;
      this.bindOutput2 = bind2;
      this.dualBinding = true;
      this.keybind = keybind;
      this.index = index;
      baseColor = new Color(124, 162, 167, 110);
      baseColorA = new Color(255, 162, 167, 110);
      baseColorB = new Color(124, 162, 255, 110);

      this.posX = posX;
      this.posY = posY;
      this.fontColor2 = fontColor2;

      this.font = font;
      this.fontColor = fontColor;
      try
      {
        textSize = font.MeasureString(this.name);
      }
      catch
      {
        textSize = new Vector2((float)((region.Width / 2) + 4), (float)((region.Height / 2) + 4));
      }

      try
      {
        textSize2 = font.MeasureString(this.keybind.tip);
      }
      catch
      {
        textSize2 = new Vector2((float)((region.Width / 2) + 4), (float)((region.Height / 2) + 4));
      }

      region = new Rectangle(posX, posY, width, height);
      int middlePoint = 120;
      // With width 400 each cell is 139 px wide. The first starts at +120 and ends at +259, and
      // the second starts at +262.
      regionA = new Rectangle(posX + middlePoint, posY, (width - middlePoint) / 2 - 1, height);
      regionB = new Rectangle(posX + ((width - middlePoint) / 2 + 2 + middlePoint), posY, (width - middlePoint) / 2 - 1, height);

      // The dual layout's cell fade runs from 100 to 230.
      highAlpha = 230;
      lowAlpha = 100;
      blankTexture = SCREEN_MANAGER.white;
    }

    public override void reposition(int posX, int posY, bool autoscale)
    {
      this.posX = posX;
      this.posY = posY;
      // Only the target is set here; moveRegion slides from the current region over
      // regionMoveDuration.
      originRegion = region;
      targetRegion = new Rectangle(posX, posY, width, height);
      elapsedRegion = 0;
      animateRegion = true;
    }

    public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
    {
      int alphaA = baseColorA.A;
      if (mouseOverA)
      {
        // Alpha rises at 800 per second and falls at 550 per second, truncated to whole steps each
        // frame. At elapsed 0.016 that is +12 or -8.
        alphaA += (int)(elapsed * 800f);
      }
      else
      {
        alphaA -= (int)(elapsed * 550f);
      }
      // The clamp keeps each cell's alpha between lowAlpha and highAlpha however long the hover
      // lasts.
      baseColorA.A = (byte)MathHelper.Clamp(alphaA, lowAlpha, highAlpha);

      int alphaB = baseColorB.A;
      if (mouseOverB)
      {
        alphaB += (int)(elapsed * 800f);
      }
      else
      {
        alphaB -= (int)(elapsed * 550f);
      }
      baseColorB.A = (byte)MathHelper.Clamp(alphaB, lowAlpha, highAlpha);

      moveRegion(elapsed);

      mouseOver = false;
      // All hover flags reset each frame; mouseCheck must raise them again for the fade to keep
      // rising.
      mouseOverA = false;
      mouseOverB = false;
    }

    /// <summary>
    /// During the slide, the cells are rebuilt from the row's own layout.
    /// </summary>
    public override void moveRegion(float elapsed)
    {
      if (animateRegion)
      {
        elapsedRegion += elapsed;
        phaseRegion = elapsedRegion / regionMoveDuration;
        region = WaywardExtensions.ToolBox.lerpRectangle(originRegion, targetRegion, phaseRegion);
        layoutCells();

        if (elapsedRegion >= regionMoveDuration)
        {
          animateRegion = false;
          region = targetRegion;
          // The cells are laid out again after the snap so they match the target exactly, not the
          // last interpolated frame.
          layoutCells();
          elapsedRegion = 0;
        }
      }
    }

    /// <summary>
    /// Uses the same formulas as the constructors but anchors them to the current region.X and
    /// region.Y; width and height come from the fields.
    /// </summary>
    private void layoutCells()
    {
      if (dualBinding)
      {
        int middlePoint = 120;
        regionA = new Rectangle(region.X + middlePoint, region.Y, (width - middlePoint) / 2 - 1, height);
        regionB = new Rectangle(region.X + ((width - middlePoint) / 2 + 2 + middlePoint), region.Y, (width - middlePoint) / 2 - 1, height);
      }
      else
      {
        regionA = new Rectangle(region.X + textAreaWidth, region.Y, width - (textAreaWidth + 1), height);
      }
    }

    public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
    {
      if (region.Intersects(mousePos) && isVisible)
      {
        // The first cell is checked first and the second only when the cursor is not over the
        // first, so at most one cell flag is set.
        if(regionA.Intersects(mousePos) && isVisible)
        {
          mouseOverA = true;
        }
        else if(regionB.Intersects(mousePos) && isVisible)
        {
          mouseOverB = true;
        }
        mouseOver = true;
        // A left click on the second cell calls bindOutput2; any other left click inside the row calls bindOutput1.
        if(mouseClick == MouseAction.leftClick) { if (mouseOverB && bindOutput2 != null) bindOutput2(this); else bindOutput1(this); }
        // Fires on every mouseCheck call while the cursor is inside the visible row.
        if(mouseOverEvent != null) mouseOverEvent(this);
      }
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
      if (isVisible)
      {
        // While faded, only the base panel is drawn. The cells and the binding tip appear only at
        // full alpha.
        if (alphaMultiplier != 1f)
        {
          Color corrColor = baseColor;
          corrColor.A = (byte)((float)corrColor.A * alphaMultiplier);

          spriteBatch.Draw(textureBase, region, corrColor);
        }
        else
        {
          spriteBatch.Draw(textureBase, region, baseColor);
          spriteBatch.Draw(textureBase, regionA, baseColorA);
          if (dualBinding) spriteBatch.Draw(textureBase, regionB, baseColorB);
        }
        if(font != null)
        {
          if (alphaMultiplier != 1f)
          {
            Color corrColor = fontColor;
            corrColor.A = (byte)((float)fontColor.A * alphaMultiplier);
            // The name sits 4 px from the left edge and is centred vertically; when faded, only
            // its alpha is scaled.
            spriteBatch.DrawString(font, this.name, new Vector2(region.X + 4, (float)Math.Round((double)region.Y + (region.Height / 2 - (double)textSize.Y / 2))), corrColor);
          }
          else
          {
            spriteBatch.DrawString(font, this.name, new Vector2(region.X + 4, (float)Math.Round((double)region.Y + (region.Height / 2 - (double)textSize.Y / 2))), fontColor);
            // The tip is centred in the first cell, rounded only vertically. In the dual layout
            // the second cell is drawn without text.
            spriteBatch.DrawString(font, this.keybind.tip, new Vector2((float)(regionA.X + (regionA.Width / 2 - (double)textSize2.X / 2)), (float)Math.Round((double)regionA.Y + (regionA.Height / 2 - (double)textSize2.Y / 2))), fontColor2);

          }

        }
        
      }
    }
  }
}
