/*
 * Draws a menu button as a scalable box with its label centered across the box. The box width
 * either follows the LCDFont width of the label or is fixed by the width constructor, which sets
 * fix. Every change to text or position copies box.region into the clickable region and then
 * re-centers the text, so region must be updated before setTextPosition runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
   public class ButtonRev2 : Clickable
    {
      string _text;
      Vector2 _position;
      Vector2 textPos;
      ScaleBox box;
      Color color;

      /// <summary>
      /// Set only by the width constructor, so the text setter keeps that width instead of resizing
      /// to the label.
      /// </summary>
      bool fix;
      public ButtonRev2(string whatSay, Vector2 where, Byte whatDo)
      {
          color = new Color(206,253,255,255);
          _text = whatSay;
          _position = where;
          action = whatDo;
          box = new ScaleBox(
              SCREEN_MANAGER.ScaleBoxes[6],
              SCREEN_MANAGER.ScaleBoxes[7],
              SCREEN_MANAGER.ScaleBoxes[8]);
          // If measuring fails, the box keeps whatever width ScaleBox starts with.
          try
          {
              box.width = (int)SCREEN_MANAGER.LCDFont.MeasureString(_text).X;
          }
          catch
          {
          }
          box.position = _position;
          region = box.region;
          setTextPosition();
      }

      public ButtonRev2(string whatSay, Vector2 where, Byte whatDo, int width)
      {
          color = new Color(206, 253, 255, 255);
          _text = whatSay;
          _position = where;
          action = whatDo;
          box = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[6],
              SCREEN_MANAGER.ScaleBoxes[7],
              SCREEN_MANAGER.ScaleBoxes[8]);
          box.width = width;
          fix = true;
          box.position = _position;
          region = box.region;
          setTextPosition();
      }

      /// <summary>
      /// Centers the label using half the region width minus half the text width. Example: a region
      /// 120 wide and text 60 wide give an inset of 30, so textPos is (x+30, y+5). If measuring
      /// throws, the text falls back to the left edge.
      /// </summary>
      private void setTextPosition()
      {
          try
          {
              Vector2 textSize = SCREEN_MANAGER.LCDFont.MeasureString(_text);
              int width = region.Width / 2;
              width -= (int)textSize.X / 2;
              textPos = new Vector2(_position.X + width, _position.Y + 5);
          }
          catch
          {
              textPos = new Vector2(_position.X, _position.Y + 5);
          }
      }

      public string text
      {
          get { return _text; }
          set 
          { 
              _text = value;
              if (!fix)
              {
                  try
                  {
                      box.width = (int)SCREEN_MANAGER.LCDFont.MeasureString(_text).X;
                  }
                  catch
                  {
                  } 
                  region = box.region;              
              }
              setTextPosition();
          }
      }

      /// <summary>
      /// Moves the box and refreshes region and the text position together, so hit testing and
      /// drawing stay aligned.
      /// </summary>
      public Vector2 position
      {
          get { return _position; }
          set
          {
              _position = value;
              box.position = _position;
              region = box.region;
              setTextPosition();
          }
      }

      /// <summary>
      /// The box is drawn before the label so the text appears on top.
      /// </summary>
      public override void Draw(SpriteBatch batch)
      {
          if (visible)
          {
              box.draw(batch, Color.White);
              batch.DrawString(SCREEN_MANAGER.LCDFont, _text, textPos, color);
          }
            

      }
    }
}
