/*
 * A ModSelectorRow holding a horizontal run of ModSelector items over a background strip. Each
 * item is placed when it is added, based on the row's position at that moment, so position must be
 * set before adding items. makeVisible and makeInvisible toggle every item's visibility, and
 * makeVisible also queues unloaded items for loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class ItemRow: ModSelectorRow
    {
        List<ModSelector> items;

        Rectangle underSource;

        const int padx = 10;
        const int pady = 3;
        const int padBetween = 3;


        public ItemRow(Vector2 pos)
            : base()
        {
            position = pos;
            // The height is the item art height plus 3 pixels above and below. The background art
            // is clipped to that height through underSource.
            height = SCREEN_MANAGER.MenuArt[15].Height + pady + pady ;
            underSource = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[16].Width, height);

            items = new List<ModSelector>();
        }


        public void addItem(ModSelector item)
        {
            // X = position.X + 10 + (art width + 3) * index. With 40-wide art, the third item
            // (index 2) lands 96 pixels right of the row.
            item.position = new Vector2(position.X + padx + 
                (SCREEN_MANAGER.MenuArt[15].Width + padBetween) * items.Count, position.Y + pady);
            items.Add(item);
        }


        /// <summary>
        /// Every item is tested, so when several are hit, the last one is returned. Returns null
        /// when none is hit.
        /// </summary>
        public override MenuListItem hover(Rectangle clickpos)
        {
            MenuListItem hovered = null;
            foreach (MenuListItem mli in items)
            {
                if (mli.hover(clickpos))
                {
                    hovered = mli;
                }
            }
            return hovered;

        }

        /// <summary>
        /// Unloaded items are queued on every call, because nothing here marks them as loaded.
        /// Repeated calls before loading finishes enqueue the same item again.
        /// </summary>
        public override void makeVisible(Queue<ModSelector> toLoad)
        {
            foreach (ModSelector i in items)
            {
                if (!i.loaded)
                {
                    toLoad.Enqueue(i);
                }
                i.visible = true;
            }
        }
        public override void makeInvisible()
        {
            foreach (ModSelector i in items)
            {
                i.visible = false;
            }
        }



        public override void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.MenuArt[16], position, new Nullable<Rectangle>(underSource), Color.White);
            foreach (ModSelector ms in items)
            {
                ms.draw(batch);
            }
        }

    }
}
