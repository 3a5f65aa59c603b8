/*
 * Splits a category of selectable entries into fixed-height ModuleSelectPage pages for a station
 * menu and shows one page at a time. buildCategory fills pages in order, starting a new page
 * whenever the current one refuses a header or item, then shows the first page. Page changes go
 * through selectPage, which hides every page before showing the chosen one; the overloads taking a
 * queue pass it on to the page's makeVisible. ModSelector is one hoverable tile that creates its
 * ModPreview only when load is called, picks a tooltip on hover and fades a highlight overlay in
 * and out. ModSelectorRow is a base type whose virtual members do nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	/// <summary>
	/// The menu that lives in the upper-left corner of Station UI and handles interaction with modules.
	/// </summary>
	public class ModMenuList
	{
		/// <summary>
		/// The page that is shown and asked for hover results; null only when selectPage finds no
		/// pages.
		/// </summary>
		public ModuleSelectPage currentPage;
		/// <summary>
		/// Index of currentPage in pages; the page methods keep it between 0 and pages.Count - 1,
		/// or at 0 when there are no pages.
		/// </summary>
		public int pageNumber;
		public List<ModuleSelectPage> pages; 
		/// <summary>
		/// Category title drawn at the top; set by either buildCategory.
		/// </summary>
		private string currentCat = "";

        /// <summary>
        /// Set once in the constructor: true reserves 100 pixels of pageHeight instead of 20, for
        /// both page height and the bottom art position.
        /// </summary>
        private bool bottomFill;

        private Vector2 catPos;
        private Vector2 catOrigin;
        private Vector2 botPos;

        private const int heightOffset = 100;
        private const int nonheightOffset = 20;

        public ModMenuList(bool bottomFiller)
		{
			pages = new List<ModuleSelectPage>();
            // Center of the header art, cut to whole pixels; the title is centered on this point
            // in draw.
            catPos = new Vector2(SCREEN_MANAGER.MenuArt[18].Width / 2, SCREEN_MANAGER.MenuArt[18].Height / 2);
            catPos.X = (int)catPos.X;
            catPos.Y = (int)catPos.Y;
            botPos = Vector2.Zero;
            bottomFill = bottomFiller;
		}

		/// <summary>
		/// Rebuilds all pages from headers and their selectors in dictionary order; with pageHeight
		/// 600, each page gets 500 pixels when bottomFill is set, else 580.
		/// </summary>
		public void buildCategory(int pageHeight, string categoryName, Dictionary<string, List<ModSelector>> category, Queue<ModSelector> toLoad)
		{
			currentCat = categoryName;
			// Any exception while measuring the title is dropped, leaving catOrigin as it was
			// before.
			try
			{
                catOrigin = SCREEN_MANAGER.LCDFont.MeasureString(categoryName) / 2f; //center of text
				// Title center cut to whole pixels, nudged 4 right and 20 down to clear the header
				// art.
				catOrigin.X = (int)catOrigin.X + 4; //scoop, it's rounded down
				catOrigin.Y = (int)catOrigin.Y + nonheightOffset; //clipAdjustment
			}
			catch
			{

			}

            // Old pages are dropped before rebuilding; pageNumber is reset by the selectPage call
            // at the end.
            this.pages.Clear();

			ModuleSelectPage currentPage;
			
            if (bottomFill)
            {
                currentPage = new ModuleSelectPage(pageHeight - heightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
            }
            else
            {
                currentPage = new ModuleSelectPage(pageHeight - nonheightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
            }

			
			
			this.pages.Add(currentPage);
			this.currentPage = currentPage;
			
			
			foreach (string header in category.Keys)
			{
				
				// When the page is full, the header is added again to a new, empty page appended
				// to pages.
				if (!currentPage.addHeader(header))
				{
                    if (bottomFill)
                    {
                        currentPage = new ModuleSelectPage(pageHeight - heightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
                    }
                    else
                    {
                        currentPage = new ModuleSelectPage(pageHeight - nonheightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
                    }
					pages.Add(currentPage);
					
					currentPage.addHeader(header);
				}
				foreach ( ModSelector item in category[header])
				{
					
					// Items follow their header; an item that does not fit starts a new page, so
					// one header's items can span pages.
					if (!currentPage.addItem(item))
					{
                        if (bottomFill)
                        {
                            currentPage = new ModuleSelectPage(pageHeight - heightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
                        }
                        else
                        {
                            currentPage = new ModuleSelectPage(pageHeight - nonheightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
                        }
						pages.Add(currentPage);
						
						currentPage.addItem(item);
					}
				}
			}
			// The bottom art sits at the same height as the usable page area.
			if (bottomFill)
            {
                botPos.Y = pageHeight - heightOffset;
            }
            else
            {
                botPos.Y = pageHeight - nonheightOffset;
            }
				// Shows the first page and passes toLoad on to it.
				selectPage(0, toLoad);
		}

        /// <summary>
        /// Same paging as the selector overload, but for a flat list of research entries with no
        /// headers.
        /// </summary>
        public void buildCategory(int pageHeight, string categoryName, List<ResearchProgress> items)
        {
            currentCat = categoryName;
            try
            {
                // Measured with FF16 with no extra X nudge.
                catOrigin = SCREEN_MANAGER.FF16.MeasureString(categoryName) / 2f; //center of text
                catOrigin.X = (int)catOrigin.X; //scoop, it's rounded down
                catOrigin.Y = (int)catOrigin.Y + nonheightOffset; //clipAdjustment
            }
            catch
            {

            }

            this.pages.Clear();

            ModuleSelectPage currentPage;

            if (bottomFill)
            {
                currentPage = new ModuleSelectPage(pageHeight - heightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
            }
            else
            {
                currentPage = new ModuleSelectPage(pageHeight - nonheightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
            }



            this.pages.Add(currentPage);
            this.currentPage = currentPage;

            foreach (ResearchProgress item in items)
            {

                // A refused entry is added again to a fresh page.
                if (!currentPage.addResearchItem(item))
                {
                    if (bottomFill)
                    {
                        currentPage = new ModuleSelectPage(pageHeight - heightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
                    }
                    else
                    {
                        currentPage = new ModuleSelectPage(pageHeight - nonheightOffset, SCREEN_MANAGER.MenuArt[18].Height); //height adjustment
                    }
                    pages.Add(currentPage);

                    currentPage.addResearchItem(item);
                }
            }
            if (bottomFill)
            {
                botPos.Y = pageHeight - heightOffset;
            }
            else
            {
                botPos.Y = pageHeight - nonheightOffset;
            }
            selectPage(0);
        }

		/// <summary>
		/// Only the visible page is hit-tested; returns null when no page exists.
		/// </summary>
		public MenuListItem hover(Rectangle clickpos)
		{
			if (currentPage != null)
			{
				return currentPage.hover(clickpos);
			}
            return null;
		}
		/// <summary>
		/// Go forward in pages if possible.
		/// </summary>
		public void nextPage()
		{
			// Steps forward and undoes the step at the end: with 3 pages and pageNumber 2, it
			// becomes 3, fails the check and returns to 2.
			pageNumber ++;
			
			if (pageNumber < pages.Count)
			{
				selectPage(pageNumber);
				return;
			}
			pageNumber--;
		}

		/// <summary>
		/// Move backwards, if possible, in pages.
		/// </summary>
		public void prevPage()
		{
			// Steps back and undoes the step below 0, so page 0 stays selected.
			pageNumber--;
			
			if (pageNumber >= 0)
			{
				selectPage(pageNumber);
				return;
			}
			pageNumber ++;

		}

		/// <summary>
		/// Same bounds handling as nextPage, passing toLoad to the page shown.
		/// </summary>
		public void nextPage(Queue<ModSelector> toLoad)
		{
			pageNumber ++;
			
			if (pageNumber < pages.Count)
			{
				selectPage(pageNumber, toLoad);
				return;
			}
			pageNumber--;
		}

		/// <summary>
		/// Move backwards, if possible, in pages.
		/// </summary>
		public void prevPage(Queue<ModSelector> toLoad)
		{
			pageNumber--;
			
			if (pageNumber >= 0)
			{
				selectPage(pageNumber, toLoad);
				return;
			}
			pageNumber ++;
		}

		/// <summary>
		/// Select pages by number on the category listed in ModMenuList. Pages not selected are de-visiblized.
		/// </summary>
		/// <param name="p">P.</param>
		public void selectPage(int p)
		{

			// All pages are hidden first, so at most one is visible afterwards.
			foreach (var item in pages)
			{
				item.makeInvisible();
			}
			
			// p of 0, a negative p or one past the end all select page 0; for example, p 5 with 3
			// pages shows page 0.
			if (p > 0 && p < pages.Count)
			{
				currentPage = pages[p];
				pageNumber = p;
			}
			else if (pages.Count > 0)
			{
				currentPage = pages[0];
				pageNumber = 0;
			}
			else
			{
				currentPage = null;
				pageNumber = 0;
			}
			if (currentPage != null)
			{
				currentPage.makeVisible();
			}
		}
		/// <summary>
		/// Same selection rules as selectPage(int); only the way the page is made visible differs.
		/// </summary>
		public void selectPage(int p, Queue<ModSelector> toLoad)
		{
			
			foreach (var item in pages)
			{
				item.makeInvisible();
			}
			
			if (p > 0 && p < pages.Count)
			{
				currentPage = pages[p];
				pageNumber = p;
			}
			else if (pages.Count > 0)
			{
				currentPage = pages[0];
				pageNumber = 0;
			}
			else
			{
				currentPage = null;
				pageNumber = 0;
			}
			if (currentPage != null)
			{
				// The queue goes to the page, which decides what to do with it.
				currentPage.makeVisible(toLoad);
			}
		}

		/// <summary>
		/// Header art at the top-left, bottom art at botPos, the centered title, then the visible
		/// page over them.
		/// </summary>
		public void draw(SpriteBatch batch)
		{
			batch.Draw(SCREEN_MANAGER.MenuArt[18], Vector2.Zero, Color.White);
            batch.Draw(SCREEN_MANAGER.MenuArt[18 + 2], this.botPos, Color.White);
			batch.DrawString(SCREEN_MANAGER.FF16, this.currentCat, catPos - catOrigin, CONFIG.textBrightColor);
			
			if (this.currentPage != null)
			{
				currentPage.draw(batch);
			}
		}
	}

	/// <summary>
	/// A square tile with underlay art, a lazily created module preview and a highlight overlay
	/// that fades in on hover.
	/// </summary>
	public class ModSelector : MenuListItem
	{
		/// <summary>
		/// Null until load runs, so until then hover shows no tooltip and draw shows no preview.
		/// </summary>
		private ModPreview preview;
		private Vector2 offset;
		private Vector2 _position;

		/// <summary>
		/// Overlay opacity from 0 to 1; animates stays true while it is fading.
		/// </summary>
		private float phase;
		private bool animates;

        private Texture2D overlayArt;
        private Texture2D underlayArt;

		public Color color;
		public bool loaded;

		private ToolTip tip;

		private const float animMulti = 5;

        /// <summary>
        /// Side length of the preview, 4 pixels less than the underlay width.
        /// </summary>
        public int size = 92;

        /// <summary>
        /// Uses the default tile art for both the underlay and the overlay.
        /// </summary>
        public ModSelector(Color c)
        {
            color = c;

            offset = new Vector2(SCREEN_MANAGER.MenuArt[15].Width / 2, SCREEN_MANAGER.MenuArt[15].Height / 2);

            region = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[15].Width, SCREEN_MANAGER.MenuArt[15].Height);
            overlayArt = SCREEN_MANAGER.MenuArt[19];
            underlayArt = SCREEN_MANAGER.MenuArt[15];
            this.size = SCREEN_MANAGER.MenuArt[15].Width - 4;
        }
        public ModSelector (Color c, Texture2D underlay, Texture2D overlay)
		{
		
			color = c;
			
			// The offset is the underlay's center, so the preview is centered on the tile.
			offset = new Vector2(underlay.Width / 2, 
			                 underlay.Height / 2);
			
			region = new Rectangle(0, 0, underlay.Width, 
			                  underlay.Height);
            overlayArt = overlay;
            underlayArt = underlay;
            this.size = underlay.Width - 4;
		}



		/// <summary>
		/// Creates the preview only once; later calls do nothing, even if color has changed.
		/// </summary>
		public void load()
		{
			if (!loaded)
			{
                this.preview = new ModPreview(size, size, color);
				preview.position = _position + offset;
				loaded = true;
			}
		}

		public override bool hover (Rectangle clickpos)
		{
            
			// A hit needs both visibility and an overlap with the tile's region.
			bool toReturn = visible && clickpos.Intersects(region);
			
            if (toReturn)
			{
				// Tooltip choice: the module's own, then the cached one, then a new one built from
				// the module's text and cost and cached in tip for later hovers.
				if (preview != null)
				{
					if (preview.module.tip != null)
					{
						SCREEN_MANAGER.toolTip = preview.module.tip;
					}
					else if (tip != null)
					{
						SCREEN_MANAGER.toolTip = tip;
					}
					else
					{
						
						SCREEN_MANAGER.toolTip = new ToolTip();
						SCREEN_MANAGER.toolTip.tip = "placeholder tooltip name";
						
						SCREEN_MANAGER.toolTip.description = preview.module.toolTip;
						SCREEN_MANAGER.toolTip.cost = "$" + SCREEN_MANAGER.formatCreditString (preview.module.cost);
						tip = SCREEN_MANAGER.toolTip;
						
					}
				}
				// Fades in at half the fade-out rate: with globalElapsed 0.1 the phase grows 0.25
				// per call and falls 0.5 per call once hover ends.
				phase += (SCREEN_MANAGER.globalElapsed * animMulti) / 2f;
				animates = true;
				
				if (phase >= 1)
				{
					phase = 1;
				}
			}
			// Fading out waits until the tile is neither hovered nor glowing.
			if (animates && !toReturn && !glow)
			{
				phase -= SCREEN_MANAGER.globalElapsed * animMulti;
				
				if (phase <= 0)
				{
					phase = 0;
					animates = false;
				}
			}
            
			return toReturn;
		}
		
		/// <summary>
		/// Setting the position also moves the hit region and, once it is loaded, the preview.
		/// </summary>
		public Vector2 position 
		{
			get
			{
				return _position;
			}
			set
			{
				_position = value;
				
				this.region.X = (int)(value.X);
				this.region.Y = (int)(value.Y);
				
				if (preview != null) 
				{
					preview.position = _position + offset;
				}
			}
		}

        /// <summary>
        /// With glow set the overlay is drawn at full strength; otherwise it is drawn at phase
        /// opacity while fading.
        /// </summary>
        public void draw(SpriteBatch batch)
		{
			if (visible)
			{
                batch.Draw(this.underlayArt, _position, Color.White);
				if (preview != null)
				{
					preview.Draw(batch);
				}
				
				if (glow)
				{
					batch.Draw(overlayArt, _position, Color.White);
				}
				else if (animates)
				{
					batch.Draw(overlayArt, _position, Color.White * phase);
				}
			}
		}
	}

	/// <summary>
	/// Base row type: hover returns null and the other virtual members do nothing.
	/// </summary>
	public class ModSelectorRow
	{
		public Vector2 position;
		public int height;

		public virtual MenuListItem hover(Rectangle clickpos)
		{
            return null;
		}

		public virtual void makeVisible(Queue<ModSelector> toLoad){}

		public virtual void makeVisible(){}

		public virtual void makeInvisible ()
		{

		}

		public virtual void draw (SpriteBatch batch)
		{
			
		}

	}
}
