/*
 * List row for one saved game: a Canvas that shows the save's name above its modified date, with
 * both labels built by the constructor. A left click focuses the row and reports it through
 * clickEvent. Focus shows as the panel drawn at three times its base colour. reposition stacks the
 * visible children top to bottom under the row's position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using WaywardExtensions;

namespace CoOpSpRpG
{
  public class SaveEntry : Canvas
  {
    #region members

    private Color baseColor;
    private int selectorID = -1;
    private int headPosition = 0;
    private Color selectionColor = new Color(197, 250, 255, 42);

    private Rectangle selectionBox;
    private Rectangle originBox;
    private Rectangle targetBox;
    private Rectangle boxTL;

    public Point grid;
    public Vector2 location;
    public TriggerEvent quest;
    public bool hasDestination;
    public bool tracked;

    public ClickJournalEvent clickEvent;
    public ClickJournalMapEvent clickMapEvent;

    public GuiElement distanceLabel;
    private GuiElement distanceName;

    private string dateModified = "";

    #endregion

    public SaveEntry(string name, string date, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType, ClickJournalEvent method, ClickJournalMapEvent mapMethod)
        : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
    {

      this.name = name;
      this.textureBase = textureBase;
      this.width = width;
      this.height = height;
      this.offsetX = offsetX;
      this.offsetY = offsetY;
      boxTL = new Rectangle(0, 0, 8, 8);
      // A very faint tint. When focused it is multiplied by 3, giving (255, 255, 255, 45) after
      // each channel clamps at 255.
      this.baseColor = new Color(196, 250, 255, 15);
      this.clickEvent = method;
      this.clickMapEvent = mapMethod;
      // Stored before SetupEntry runs, because SetupEntry reads it to build the date label.
      this.dateModified = date;
      this.currentValue = 1f;
      this.posX = posX;
      this.posY = posY;

      this.selectionBox = Rectangle.Empty;
      region = new Rectangle(posX, posY, width, height);

      inicialize();

      // Runs inside the constructor. Each further call adds two more labels.
      SetupEntry();

    }


    public void SetupEntry()
    {
      int lineH = 28;
      
      // Both labels use offsetY -2; reposition uses these offsets to stack them.
      this.addLabel(name, SCREEN_MANAGER.FF16, 8, -2, width , 30, CONFIG.textBrightColor);
      this.addLabel(dateModified, SCREEN_MANAGER.FF12, 8, -2, 60, height - lineH, CONFIG.textColor);
      

    }

    public void SetTarget(Vector2 location, Point grid)
    {
      this.location = location;
      this.grid = grid;
      hasDestination = true;
      // The distance labels are never created in this class, so here SetTarget only stores the
      // destination.
      if (distanceLabel != null) distanceLabel.isVisible = true;
      if (distanceName != null) distanceName.isVisible = true;
    }

    public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
    {
      if (region.Intersects(mousePos) && isVisible)
      {

        if (mouseClick == MouseAction.leftClick)
        {
          hasFocus = true;
          clickEvent(this);
        }

        mouseOver = true;

        foreach (GuiElement element in elementList)
        {
          // A left click clears focus on every child before forwarding the click to the children
          // under the cursor.
          if (mouseClick == MouseAction.leftClick) element.hasFocus = false;
          if (element.region.Intersects(mousePos)) element.mouseCheck(mousePos, mouseClick);
        }
      }
      else mouseOver = false;
    }

    public void Placeholder(Object sender)
    {

    }

    public override void reposition(bool autoscale)
    {
      // Each visible child goes below the previous one. The title (height 30, offsetY -2) lands at
      // posY-2 and advances the stack by 28, so the date lands at posY-2+28 = posY+26.
      headPosition = 0;
      foreach (GuiElement element in elementList)
      {
        if (element.isVisible)
        {
          // Hidden children are skipped and take up no vertical space.
          element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition, false);
          headPosition += element.height + element.offsetY;
        }
      }
    }

    private void showOnMap(GuiElement sender)
    {
    }

    public void SetDistance(string sDistance, float distance)
    {
      this.hasDestination = true;
      // The numeric distance is stored in currentValue, and the display text is written into the
      // label's name.
      this.currentValue = distance;
      this.distanceLabel.name = sDistance;
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
      if (isVisible)
      {
        if (alphaMultiplier != 1f)
        {
          Color corrColor = baseColor;
          corrColor.A = (byte)((float)corrColor.A * alphaMultiplier);

          // Focus triples the already faded colour, each channel clamped at 255, so a focused row
          // stays visibly brighter while fading.
          if (hasFocus) spriteBatch.Draw(textureBase, region, corrColor * 3);
          else spriteBatch.Draw(textureBase, region, corrColor);
        }
        else
        {
          if (hasFocus) spriteBatch.Draw(textureBase, region, baseColor * 3);
          else spriteBatch.Draw(textureBase, region, baseColor);
        }


        foreach(GuiElement element in elementList)
        {
          element.Draw(spriteBatch);
        }
      }
    }

    public delegate void ClickJournalEvent(SaveEntry saveEntry);
    public delegate void ClickJournalMapEvent(GuiElement guiElement);

  }
}
