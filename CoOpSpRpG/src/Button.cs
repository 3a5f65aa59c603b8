/*
 * Draws a menu button as three stretched sprite pieces (left cap, middle, right cap) with its
 * label on top, and sizes those pieces from the measured width of the label. The constructor and
 * the text setter both rebuild all four rectangles from position and the font measurement. The
 * update method only slides the existing rectangles to position plus offset and keeps their sizes.
 * Draw chooses between two rows of the menu art sheet depending on glow.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
   public class Button : Clickable
    {
       private string _text;
       public Vector2 position;
       public Vector2 offset;
       public Rectangle regionLeft;
       public Rectangle regionRight;
       public Rectangle regionMid;

       /// <summary>
       /// Returns the label size in Font1 as a fresh Vector2, so callers can lay out buttons before
       /// building them.
       /// </summary>
       public static Vector2 measure(string input)
       {
           Vector2 test = SCREEN_MANAGER.Font1.MeasureString(input);
           float x = test.X;
           float y = test.Y;
           return new Vector2(x, y);
       }
      public Button(string whatSay, Vector2 where, Byte whatDo)
      {
          _text = whatSay;
          position = where;
          action = whatDo;
          // If measuring fails, region and regionMid keep their default empty rectangles, but the
          // caps are still built from them below. Example: a label measuring 100x20 at (50,40)
          // gives region (34,34,132,30) and regionMid (50,34,100,30).
          try
          {
              region = new Rectangle((int)position.X - 16, (int)position.Y - 6, (int)SCREEN_MANAGER.Font1.MeasureString(_text).X + 32, (int)SCREEN_MANAGER.Font1.MeasureString(_text).Y + 10);
              regionMid = new Rectangle((int)position.X, (int)position.Y - 6, (int)SCREEN_MANAGER.Font1.MeasureString(_text).X, (int)SCREEN_MANAGER.Font1.MeasureString(_text).Y + 10);
          }
          catch
          {
          }
          // Each cap is 16 pixels wide, on either side of the text area. With the example above
          // that gives left (34,34,16,30) and right (150,34,16,30), so the three pieces together
          // span region.
          regionLeft = new Rectangle(regionMid.X - 16, regionMid.Y, 16, region.Height);
          regionRight = new Rectangle(regionMid.X + regionMid.Width, region.Y, 16, region.Height);
          offset = Vector2.Zero;
      }

      /// <summary>
      /// Only X and Y change here. A new label size is picked up only through the text setter.
      /// </summary>
      public override void update(float elapsed)
      {
          region.X = (int)position.X - 16 + (int)offset.X;
          region.Y = (int)position.Y - 6 + (int)offset.Y;
          regionMid.X = (int)position.X + (int)offset.X;
          regionMid.Y = (int)position.Y - 6 + (int)offset.Y;
          regionLeft.X = regionMid.X - 16;
          regionLeft.Y = regionMid.Y;
          regionRight.X = regionMid.X + regionMid.Width;
          regionRight.Y = region.Y;
      }

      public string text
      {
          get{return _text;}
          // The rectangles are rebuilt from position alone. Offset is added back the next time
          // update runs.
          set
          {
              _text = value;
              try
              {
                  region = new Rectangle((int)position.X - 16, (int)position.Y - 6, (int)SCREEN_MANAGER.Font1.MeasureString(_text).X + 32, (int)SCREEN_MANAGER.Font1.MeasureString(_text).Y + 10);
                  regionMid = new Rectangle((int)position.X, (int)position.Y - 6, (int)SCREEN_MANAGER.Font1.MeasureString(_text).X, (int)SCREEN_MANAGER.Font1.MeasureString(_text).Y + 10);
              }
              catch
              {
              }
              regionLeft = new Rectangle(regionMid.X - 16, regionMid.Y, 16, region.Height);
              regionRight = new Rectangle(regionMid.X + regionMid.Width, region.Y, 16, region.Height);
          }
      }

      /// <summary>
      /// Source rectangles in MenuArt[1]. The top row (y 0) is the normal look and the row at y 32
      /// is the glow look. The 16-wide middle slice is stretched across regionMid.
      /// </summary>
      static Rectangle ButtonLeft = new Rectangle(0, 0, 16, 32);
      static Rectangle ButtonRight = new Rectangle(48, 0, 16, 32);
      static Rectangle ButtonMid = new Rectangle(24, 0, 16, 32);

      static Rectangle GlowLeft = new Rectangle(0, 32, 16, 32);
      static Rectangle GlowRight = new Rectangle(48, 32, 16, 32);
      static Rectangle GlowMid = new Rectangle(24, 32, 16, 32);

      public override void Draw(SpriteBatch batch)
      {
          // Glow switches both the art row and the label color, from SandyBrown to Orange.
          if (visible)
          {
              if (glow == true)
              {
                  batch.Draw(SCREEN_MANAGER.MenuArt[1], regionMid, GlowMid, Color.White);
                  batch.Draw(SCREEN_MANAGER.MenuArt[1], regionLeft, GlowLeft, Color.White);
                  batch.Draw(SCREEN_MANAGER.MenuArt[1], regionRight, GlowRight, Color.White);
                  batch.DrawString(SCREEN_MANAGER.Font1, _text, position + offset, Color.Orange);
              }
              else
              {
                  batch.Draw(SCREEN_MANAGER.MenuArt[1], regionMid, ButtonMid, Color.White);
                  batch.Draw(SCREEN_MANAGER.MenuArt[1], regionLeft, ButtonLeft, Color.White);
                  batch.Draw(SCREEN_MANAGER.MenuArt[1], regionRight, ButtonRight, Color.White);
                  batch.DrawString(SCREEN_MANAGER.Font1, _text, position + offset, Color.SandyBrown);
              }
          }

      }
    }
}
