/*
 * List row for one quest in the journal. It is a Canvas holding a title label and a child canvas
 * that carries a distance caption, a distance value and a tracking checkbox. The constructor
 * builds only the empty panel; SetupEntry creates the labels that SetTarget and SetDistance later
 * use, so it has to run first. A left click focuses the row and reports it through clickEvent, and
 * the checkbox's callback reports the row through clickMapEvent. update fades the panel with hover
 * and focus and copies its alphaMultiplier to every child before updating that child.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using WaywardExtensions;

namespace CoOpSpRpG
{
  public class JournalEntry : Canvas
  {
    #region members

    private Color baseColor;
    private int selectorID = -1;
    private int headPosition = 0;
    private Color selectionColor = new Color(197, 250, 255, 42);
    private float alphaPhase;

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
    public GuiElement trackButton;
    #endregion

    public JournalEntry(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType, ClickJournalEvent method, ClickJournalMapEvent mapMethod)
      : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
    {
      this.name = name;
      this.textureBase = textureBase;
      this.width = width;
      this.height = height;
      this.offsetX = offsetX;
      this.offsetY = offsetY;
      boxTL = new Rectangle(0, 0, 8, 8);
      this.baseColor = new Color(114, 146, 149, 68);
      this.clickEvent = method;
      this.clickMapEvent = mapMethod;
      // currentValue holds 1 after construction, -1 after SetupEntry, and the numeric distance
      // after SetDistance.
      this.currentValue = 1f;
      this.posX = posX;
      this.posY = posY;

      this.selectionBox = Rectangle.Empty;
      region = new Rectangle(posX, posY, width, height);

      inicialize();

    }


    public void SetupEntry(TriggerEvent quest, string name)
    {
      this.name = name;
      this.quest = quest;
      // Height reserved for the title line; the child canvas gets the rest of the row.
      int lineH = 28;

      this.addLabel(name, SCREEN_MANAGER.FF16, 4, -2, width, 30, CONFIG.textBrightColor);
      this.AddCanvas("test canvas", SCREEN_MANAGER.white, 0, 0, width, height - lineH);
      this.elementList.Last().addLabel("Distance", SCREEN_MANAGER.FF12, 4, 0, 60, height - lineH, new Color(122, 142, 144));

      // Captured immediately after addLabel because Last() returns the most recently added child;
      // adding another element first would capture the wrong one.
      distanceName = this.elementList.Last<GuiElement>().elementList.Last<GuiElement>();
      this.elementList.Last().addLabel("n/a", SCREEN_MANAGER.FF12, 4, 0, 70, height - lineH, new Color(167, 192, 195));

      distanceLabel = this.elementList.Last<GuiElement>().elementList.Last<GuiElement>();

      // The checkbox width is the row width minus 138 px.
      trackButton = this.elementList.Last().AddCheckBoxAdv("tracked", "untracked", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[269], 0, 0, width-130-8, height - lineH, track, SCREEN_MANAGER.FF12, Color.White);
      // The checkbox starts from the quest's tracked flag; with no quest it keeps its default
      // state.
      if (quest != null) trackButton.state = quest.tracked;
      // -1 marks that no distance has been set yet.
      currentValue = -1f;
      // The distance caption and value stay hidden until SetTarget supplies a destination.
      distanceLabel.isVisible = false;
      distanceName.isVisible = false;
    }

    public void SetTarget(Vector2 location, Point grid)
    {
      this.location = location;
      this.grid = grid;
      hasDestination = true;
      distanceLabel.isVisible = true;
      distanceName.isVisible = true;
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

        // A left click clears focus on every child before forwarding the click, so focus cannot
        // stay on a child other than the one clicked. Only children under the cursor receive the
        // check.
        foreach (GuiElement element in elementList)
        {
          if (mouseClick == MouseAction.leftClick) element.hasFocus = false;
          if (element.region.Intersects(mousePos)) element.mouseCheck(mousePos, mouseClick);
        }
      }
    }

    public void Placeholder(Object sender)
    {

    }
    
    private void track(GuiElement sender)
    {
      // Passes the journal entry itself rather than the checkbox that raised the event.
      this.clickMapEvent(this);
    }

    
    #region animation and rendering

    public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
    {
      moveRegion(elapsed);

      if (animateAlpha) interpolateAlpha(elapsed);


      byte alphaAmount = 0;
      if (hasFocus)
      {
        alphaPhase = 1;
        // Focus pins the phase at 1 and adds 15 to the top of the range, so a focused row sits at
        // alpha 130.
        alphaAmount = 15;
      }
      else if (mouseOver)
        alphaPhase += elapsed * 2f;
      else
        alphaPhase -= elapsed * 2f;

      alphaPhase = MathHelper.Clamp(alphaPhase, 0, 1);

      baseColor.A = (byte)WaywardExtensions.ToolBox.easeInEaseOut(48f, 115f + alphaAmount, alphaPhase);

      foreach (GuiElement element in elementList)
      {
        // Children take the row's fade factor so they fade together with the panel.
        element.alphaMultiplier = this.alphaMultiplier;
        element.update(elapsed, mousePos, mouseState);
      }

      // Cleared every frame; mouseCheck must set it again for the hover to continue.
      mouseOver = false;
    }

    public void SetDistance(string sDistance, float distance)
    {
      this.hasDestination = true;
      this.currentValue = distance;
      // The display text goes into the label's name, and the numeric distance into currentValue.
      this.distanceLabel.name = sDistance;
    }

    public override void Draw(SpriteBatch spriteBatch)
    {

      if (isVisible)
      {
        
          if (alphaMultiplier != 1f)
          {
            Color corrColor = baseColor;
            // Scales only the alpha, for example 130 * 0.5 = 65.
            corrColor.A = (byte)((float)corrColor.A * alphaMultiplier);

            spriteBatch.Draw(textureBase, region, corrColor);
          }
          else spriteBatch.Draw(textureBase, region, baseColor);
          

        foreach (GuiElement element in elementList)
        {
          element.Draw(spriteBatch);
        }
      }
    }

    #endregion
    public delegate void ClickJournalEvent(JournalEntry journalEntry);
    public delegate void ClickJournalMapEvent(GuiElement guiElement);

  }
}
