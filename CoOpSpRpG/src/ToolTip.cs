/*
 * Builds and draws a tooltip panel: a fixed header with the title text, a detail line and a tier
 * icon, followed by a vertical stack of TipElement rows. Callers fill the panel through the
 * property setters and add methods, each of which appends to the shared elements list and usually
 * re-sorts it. Most setters handle a failure by clearing the whole list, while the add methods
 * return null instead. Set position after the content is in place, because its clamp measures the
 * list at that moment. Update switches draw between the normal element stack and a per-resource
 * listing read from resourceElement.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace CoOpSpRpG
{
    public class ToolTip
    {
        public const int width = 272;
        public const float heatBarMin = 0.7f;
        public const float heatBarMax = 0.95f;
        /// <summary>
        /// Header strip in MenuArt[294]. Its 63px height is where draw starts the element stack,
        /// and the position clamp counts it too.
        /// </summary>
        private static Rectangle topSource = new Rectangle(0, 0, 272, 63);
        private static Rectangle small2StatSource = new Rectangle(0, 355, 272, 26);
        private static Rectangle heatBarSource = new Rectangle(11, 456, 254, 17);
        private static Vector2 tierIconOffset = new Vector2(192, 3);
        private Color nameColor = new Color(197, 250, 255);
        public Color detailColor = new Color(99, 132, 130);
        private Vector2 nameOffset = new Vector2(9, 8);
        private Vector2 detailOffset = new Vector2(10, 38);
        /// <summary>
        /// One row of the resource listing; draw advances by the same 40px for each resource.
        /// </summary>
        private Rectangle resourceUnderSource = new Rectangle(0, 703, 272, 40);
        /// <summary>
        /// Set by Update from altPressed; when true, draw shows the resource listing in place of
        /// the elements.
        /// </summary>
        private bool resourceMode = false;
        public TierIcon tierIcontype;
        public string tip;
        public string botLeftText;
        public string botRightText;
        public TipImageElement artElement;
        public TipDescElement descElement;
        public TipCostElement costElement;
        public TipModPreview modElement;
        public Vector2 _position;
        public List<TipElement> elements;
        public TipStatResources resourceElement;
        /// <summary>
        /// Next order value handed to small stats, progress, dynamic and biome rows, so successive
        /// additions get 100, 101, 102 and so on.
        /// </summary>
        private int lastTipOrder = 100;


        public ToolTip()
        {
            tip = "";
            botLeftText = "";
            botRightText = "";
            _position = new Vector2(180, 90);
            elements = new List<TipElement>();
        }

        public Vector2 position
        {
            get { return _position; }
            // Pulls the panel back inside the viewport, using a height of 63 plus every element's
            // source height, visible or not. Example: on a viewport 720 high, three 26px rows give
            // 141, so a requested Y of 650 (650+141=791) becomes 579. On a 1280-wide viewport,
            // X=1100 becomes 1280-272=1008. No lower bound is applied, so content taller than the
            // viewport gets a negative Y, and CONFIG.uiScale is not factored in.
            set
            {
                // check combined heights of all elements
                float height = topSource.Height;
                foreach (TipElement t in elements)
                {
                    height += t.source.Height;
                }
                if ((value.Y + height) > SCREEN_MANAGER.graphics.GraphicsDevice.Viewport.Height)
                {
                    value.Y = SCREEN_MANAGER.graphics.GraphicsDevice.Viewport.Height - height;
                }
                if ((value.X + width) > SCREEN_MANAGER.graphics.GraphicsDevice.Viewport.Width)
                {
                    value.X = SCREEN_MANAGER.graphics.GraphicsDevice.Viewport.Width - width;
                }
                _position = value;
            }
        }

        public string cost
        {
            get { if (costElement == null) return ""; return costElement.c; }
            // The first assignment creates and appends the cost element without sorting; later
            // assignments update it in place. Any exception clears every element, not just the
            // cost row.
            set
            {
                try
                {
                    if (costElement == null)
                    {
                        costElement = new TipCostElement(value);
                        elements.Add(costElement);
                    }
                    else
                    {
                        costElement.updateStat(value);
                    }
                }
                catch
                {
                    elements.Clear();
                }
            }
        }

        public Texture2D image
        {
            get { if (artElement == null) return null; return artElement.texture; }
            // Null removes the art element, and a texture replaces it with a fresh element, but
            // one is only created when CONFIG.rendering is on. The list is re-sorted afterward, so
            // the image takes its place by the elements' comparison rather than by insertion.
            set
            {
                try
                {
                    if (value != null)
                    {
                        if (artElement == null)
                        {
                            if (CONFIG.rendering)
                            {
                                artElement = new TipImageElement(value);
                                elements.Add(artElement);
                            }
                        }
                        else
                        {
                            elements.Remove(artElement);
                            if (CONFIG.rendering)
                            {
                                artElement = new TipImageElement(value);
                                elements.Add(artElement);
                            }
                        }
                    }
                    else
                    {
                        elements.Remove(artElement);
                        artElement = null;
                    }
                    elements.Sort();
                }
                catch
                {
                    elements.Clear();
                }
            }
        }

        public string description
        {
            get { if (descElement == null) return ""; return descElement.unformattedDesc; }
            // Replaces the description element with a new one rather than editing it. On failure,
            // both the element reference and the whole list are reset.
            set
            {
                try
                {
                    if (descElement == null)
                    {
                        descElement = new TipDescElement(value);
                        elements.Add(descElement);
                    }
                    else
                    {
                        elements.Remove(descElement);
                        descElement = new TipDescElement(value);
                        elements.Add(descElement);
                    }
                    elements.Sort();
                }
                catch
                {
                    descElement = null;
                    elements.Clear();
                }
            }
        }

        /// <summary>
        /// setModulePreview must have run first; otherwise modElement is null and this call throws.
        /// </summary>
        public void PrerenderModule()
        {
            modElement.Prerender();
        }

        /// <summary>
        /// Each call appends another preview. Last() is read before sorting, so modElement points
        /// at the element just added.
        /// </summary>
        public void setModulePreview(Color c)
        {
            try
            {
                elements.Add(new TipModPreview(c));
                modElement = (TipModPreview)elements.Last();
                elements.Sort();
            }
            catch
            {
                elements.Clear();
            }
        }

        public void setDescription(String desc)
        {
            try
            {
                if (descElement == null)
                {
                    descElement = new TipDescElement(desc);
                    elements.Add(descElement);
                }
                else
                {
                    elements.Remove(descElement);
                    descElement = new TipDescElement(desc);
                    elements.Add(descElement);
                }
                elements.Sort();
            }
            catch
            {
                descElement = null;
                elements.Clear();
            }
        }


        /// <summary>
        /// A failure returns null and leaves the list untouched, unlike the setters.
        /// </summary>
        public TipGraphElement addGraph(ProceduralDamageMap splod)
        {
            try
            {
                TipGraphElement newGraph = new TipGraphElement(splod.map);
                elements.Add(newGraph);
                elements.Sort();
                return newGraph;
            }
            catch { return null; }
        }

        public TipCrystalElement addCrystal()
        {
            try
            {
                TipCrystalElement newCrystal = new TipCrystalElement(null);
                elements.Add(newCrystal);
                elements.Sort();
                return newCrystal;
            }
            catch { return null; }
        }

        /// <summary>
        /// Keeps a trailing cost element last by inserting in front of it, and does not sort. Also
        /// records the element in resourceElement, which the resource listing in draw reads.
        /// </summary>
        public TipStatResources addResources(Dictionary<InventoryItemType, float> resources)
        {
            try
            {
                TipStatResources newResource = new TipStatResources(resources);
                resourceElement = newResource;
                if (elements.Count() > 0 && elements[elements.Count() - 1] is TipCostElement) elements.Insert(elements.Count() - 1, newResource);
                else elements.Add(newResource);
                return newResource;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Large stats keep whatever order their constructor gives; only small stats are stamped
        /// from lastTipOrder.
        /// </summary>
        public TipElement addStat(string name, string value, bool big = false)
        {
            try
            {
                TipElement newStat;
                if (big) newStat = new TipStatLarge(name, value);
                else
                {
                    newStat = new TipStatSmall(name, value);
                    newStat.order = lastTipOrder;
                    lastTipOrder++;
                }

                elements.Add(newStat);
                elements.Sort();
                return newStat;
            }
            catch
            {
                return null;
            }
        }

        public TipElement addBiomeResource(InventoryItemType itemType, string condensation)
        {
            // Returns null without adding anything when CONFIG.rendering is off, as addProgress
            // and addDynamic also do.
            if (!CONFIG.rendering) return null;
            try
            {
                TipElement newElement = new TipBiomeResource(itemType);
                newElement.order = lastTipOrder;
                lastTipOrder++;

                elements.Add(newElement);
                elements.Sort();
                return newElement;
            }
            catch
            {
                return null;
            }
        }

        public TipElement addProgress(string name, float value, StatProgressType type)
        {
            if (!CONFIG.rendering) return null;
            try
            {
                TipElement prog = new TipStatProgress(name, value);
                prog.order = lastTipOrder;
                lastTipOrder++;
                elements.Add(prog);
                elements.Sort();
                return prog;
            }
            catch { return null; }
        }

        public TipStatDynamic addDynamic(string name, StatProgressType type)
        {
            if (!CONFIG.rendering) return null;
            try
            {
                TipStatDynamic prog = new TipStatDynamic(name, type);
                prog.order = lastTipOrder;
                lastTipOrder++;
                elements.Add(prog);
                elements.Sort();
                return prog;
            }
            catch { return null; }
        }

        /// <summary>
        /// resourceMode simply mirrors altPressed, so the resource listing shows only while
        /// altPressed stays true across calls.
        /// </summary>
        public void Update(float elapsed, bool altPressed)
        {
            if (altPressed)
            {
                resourceMode = true;
                return;
            }
            resourceMode = false;
        }

        /// <summary>
        /// Overload that also flags the row red: passed to the small constructor, or set by
        /// initializer on the large one.
        /// </summary>
        public TipElement addStat(string name, string value, bool big, bool red)
        {
            try
            {
                TipElement newStat;
                if (big) newStat = new TipStatLarge(name, value) { red = red };
                else
                {
                    newStat = new TipStatSmall(name, value, red);
                    newStat.order = lastTipOrder;
                    lastTipOrder++;
                }

                elements.Add(newStat);
                elements.Sort();
                return newStat;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens and closes its own SpriteBatch pass, so the batch must not already be between
        /// Begin and End. gutter is the running vertical offset from the panel top: 63 after the
        /// header, then grows by each drawn row's height.
        /// </summary>
        public void draw(int screenWidth, int screenHeight, SpriteBatch batch)
        {
            int gutter = 0;

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            batch.Draw(SCREEN_MANAGER.MenuArt[294], _position, topSource, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);

            gutter += topSource.Height;

            // Tier values map to TierIcons[0..5]; none and any unlisted value both use index 4.
            switch (tierIcontype)
            {
                case TierIcon.tier1:
                    batch.Draw(SCREEN_MANAGER.TierIcons[0], _position + tierIconOffset, null, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
                    break;
                case TierIcon.tier2:
                    batch.Draw(SCREEN_MANAGER.TierIcons[1], _position + tierIconOffset, null, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
                    break;
                case TierIcon.tier25:
                    batch.Draw(SCREEN_MANAGER.TierIcons[2], _position + tierIconOffset, null, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
                    break;
                case TierIcon.tier3:
                    batch.Draw(SCREEN_MANAGER.TierIcons[3], _position + tierIconOffset, null, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
                    break;
                case TierIcon.none:
                    batch.Draw(SCREEN_MANAGER.TierIcons[4], _position + tierIconOffset, null, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
                    break;
                case TierIcon.resource:
                    batch.Draw(SCREEN_MANAGER.TierIcons[5], _position + tierIconOffset, null, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
                    break;
                default:
                    batch.Draw(SCREEN_MANAGER.TierIcons[4], _position + tierIconOffset, null, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
                    break;
            }



            // Header text offsets are scaled by CONFIG.uiScale, while the gutter offsets below are
            // not.
            batch.DrawString(SCREEN_MANAGER.FF16, tip, _position + nameOffset * CONFIG.uiScale, nameColor, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
            batch.DrawString(SCREEN_MANAGER.FF12reg, botLeftText, _position + detailOffset * CONFIG.uiScale, detailColor, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);



            if (!resourceMode)
            {
                foreach (TipElement t in elements)
                {
                    // Invisible elements take no space here, although the position clamp still
                    // counts them.
                    if (!t.visible) continue;
                    t.draw(_position + new Vector2(0, gutter), batch);
                    gutter += t.source.Height;
                }
            }
            else
            {
                // Draws each resource as a 40px row: a background strip, a 42x42 icon nudged one
                // pixel up and left, the item name dimmed to alpha 140, and the value
                // right-aligned.
                if (resourceElement != null && resourceElement.resourceList != null)
                {
                    foreach (KeyValuePair<InventoryItemType, Single> r in resourceElement.resourceList)
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[294], position + new Vector2(0, gutter), resourceUnderSource, Color.White, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);

                        Rectangle source = new Rectangle();
                        // Items without a default icon draw with an empty source rectangle.
                        if (ITEMBAG.defaultIcons.ContainsKey(r.Key)) source = ITEMBAG.defaultIcons[r.Key];

                        batch.Draw(SCREEN_MANAGER.GameArt[31], new Rectangle((int)(position.X + 0 - 1), (int)(position.Y + gutter - 1), 42, 42), source, Color.White, 0f, Vector2.Zero, 0, 0);

                        // The indexer needs a defaultTip entry for every listed item, or it
                        // throws.
                        batch.DrawString(SCREEN_MANAGER.FF16, ITEMBAG.defaultTip[r.Key].tip, position + new Vector2(48, gutter + 8), new Color(nameColor, 140), 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);
                        
                        // Right-aligns the value 12px from the panel edge: text 30px wide lands at
                        // x = 272 - 30 - 12 = 230.
                        Vector2 measure = SCREEN_MANAGER.FF16.MeasureString(r.Value.ToString());
                        batch.DrawString(SCREEN_MANAGER.FF16, r.Value.ToString(), position + new Vector2(width - measure.X - 12, gutter + 8), nameColor, 0.0f, Vector2.Zero, CONFIG.uiScale, 0, 0);

                        gutter += 40;
                    }
                }
            }

            batch.End();
        }



    }
}
