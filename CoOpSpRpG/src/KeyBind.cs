/*
 * Represents one input binding: a keyboard key or a mouse button numbered 1 to 5, optionally
 * combined with one Alt, Control or Shift key. makeBind captures a binding from the current
 * keyboard and mouse state, and the constructors build the bracketed label that ToString returns.
 * writeData and the BinaryReader constructor store and restore the same five fields in the same
 * order. isPressed tests the held state for one frame, while wasJustReleased compares a previous
 * and a current snapshot to detect a release edge. An unmodified bind yields to any bind in
 * pairOverlaps that is active at the same moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework.Input;


namespace CoOpSpRpG
{
    public class KeyBind
    {
        /// <summary>
        /// Display label such as "[LeftShift + A]" or "[MB 2]"; it is serialized as stored rather
        /// than rebuilt on load.
        /// </summary>
        public string tip;

        /// <summary>
        /// When true, mouseKey is checked and bind is ignored by isPressed and wasJustReleased.
        /// </summary>
        public bool mouseBind;
        public Keys bind;
        /// <summary>
        /// Keys.None, the default, means no modifier; any other value must be held for the bind to
        /// register.
        /// </summary>
        public Keys modifier;
        /// <summary>
        /// Mouse button index: 1 left, 2 right, 3 middle, 4 XButton1, 5 XButton2; any other value
        /// never counts as pressed or released.
        /// </summary>
        public int mouseKey;

        /// <summary>
        /// Checked only by a bind with no modifier: if any listed bind is active, this one reports
        /// false, so plain A stays quiet while a listed Shift + A is held. It is not serialized and
        /// may be null.
        /// </summary>
        public List<KeyBind> pairOverlaps;

        public override string ToString()
        {
            return this.tip;
        }

        /// <summary>
        /// Returns the first pressed button in the order left, right, middle, X1, X2, or 0 when
        /// none is down; with left and right both held the result is 1.
        /// </summary>
        private static int getKeyPressedIndex(MouseState mouse)
        {
            if(mouse.LeftButton == ButtonState.Pressed)
            {
                return 1;
            }
            if (mouse.RightButton == ButtonState.Pressed)
            {
                return 2;
            }
            if (mouse.MiddleButton == ButtonState.Pressed)
            {
                return 3;
            }
            if (mouse.XButton1 == ButtonState.Pressed)
            {
                return 4;
            }
            if (mouse.XButton2 == ButtonState.Pressed)
            {
                return 5;
            }
            return 0;
        }

        /// <summary>
        /// Builds a binding from live input. A mouse button wins over a key, so Shift held with a
        /// left click and A gives MB 1 with LeftShift. Returns null when only modifiers or nothing
        /// are pressed.
        /// </summary>
        public static KeyBind makeBind(KeyboardState keys, MouseState mouse)
        {
            Keys[] keyBuffer = keys.GetPressedKeys();
            Keys modkey = Keys.None;
            Keys key = Keys.None;

            if (keyBuffer.Length != 0)
            {
                // If several modifiers or several ordinary keys are down, the last of each kind in
                // GetPressedKeys order is kept.
                foreach (Keys k in keyBuffer)
                {
                    switch (k)
                    {
                        case Keys.LeftAlt:
                            modkey = k;
                            break;
                        case Keys.RightAlt:
                            modkey = k;
                            break;
                        case Keys.RightControl:
                            modkey = k;
                            break;
                        case Keys.LeftControl:
                            modkey = k;
                            break;
                        case Keys.RightShift:
                            modkey = k;
                            break;
                        case Keys.LeftShift:
                            modkey = k;
                            break;
                        default:
                            key = k;
                            break;
                    }
                }
            }
            int mouseK = getKeyPressedIndex(mouse);


            if(mouseK != 0)
            {
                return new KeyBind(mouseK, modkey);
            }
            if (key != Keys.None)
            {
                return new KeyBind(key, modkey);
            }
            // Only modifier keys or nothing are held, so no binding can be formed.
            return null;
        }


        /// <summary>
        /// Plain key; modifier keeps its default Keys.None.
        /// </summary>
        public KeyBind(Keys key)
        {
            this.bind = key;
            this.tip = "[" + Enum.GetName(typeof(Keys), key) + "]";
        }

        public KeyBind(Keys key, Keys modkey)
        {
            this.bind = key;
            this.modifier = modkey;
            if (modkey != Keys.None)
            {
                this.tip = "[" + Enum.GetName(typeof(Keys), modkey) + " + " + Enum.GetName(typeof(Keys), key) + "]";
            }
            else
            {
                this.tip = "[" + Enum.GetName(typeof(Keys), key) + "]";
            }
        }

        /// <summary>
        /// Mouse-only bind; the label shows the raw index, e.g. "[MB 3]" for the middle button.
        /// </summary>
        public KeyBind(int keyIndex)
        {
            this.mouseBind = true;
            this.mouseKey = keyIndex;
            this.tip = "[MB " + keyIndex.ToString() + "]";
        }

        public KeyBind(int keyIndex, Keys modkey)
        {
            this.mouseBind = true;
            this.modifier = modkey;
            this.mouseKey = keyIndex;

            if (modkey != Keys.None)
            {
                this.tip = "[" + Enum.GetName(typeof(Keys), modkey) + " + MB "+keyIndex.ToString()+"]";
            }
            else
            {
                this.tip = "[MB " + keyIndex.ToString() + "]";
            }
        }


        /// <summary>
        /// Reads the fields in exactly the order writeData writes them; changing one side without
        /// the other corrupts every bind read after it.
        /// </summary>
        public KeyBind(BinaryReader r)
        {
            this.tip = r.ReadString();
            this.mouseBind = r.ReadBoolean();
            this.bind = (Keys)r.ReadInt32();
            this.modifier = (Keys)r.ReadInt32();
            this.mouseKey = r.ReadInt32();
        }

        /// <summary>
        /// Enums are written as 32-bit integers, so saved data depends on the numeric values of
        /// Keys.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(this.tip);
            w.Write(this.mouseBind);
            w.Write((Int32)this.bind);
            w.Write((Int32)this.modifier);
            w.Write(this.mouseKey);
        }

        /// <summary>
        /// Level check for one frame. A modified bind needs its modifier in pressed, then its key
        /// or button. An unmodified bind does not require modifiers to be absent; it relies on
        /// pairOverlaps to yield.
        /// </summary>
        public bool isPressed(Keys[] pressed, MouseState mouse)
        {
            if (this.modifier == Keys.None)
            {
                if (this.pairOverlaps != null)
                {
                    foreach (KeyBind b in this.pairOverlaps)
                    {
                        if (b.isPressed(pressed, mouse))
                        {
                            return false;
                        }
                    }
                }
                // For a mouse bind the keyboard array matters only through the overlap check
                // above.
                if (this.mouseBind == true)
                {
                    switch (this.mouseKey)
                    {
                        case 1:
                            return mouse.LeftButton == ButtonState.Pressed;
                        case 2:
                            return mouse.RightButton == ButtonState.Pressed;
                        case 3:
                            return mouse.MiddleButton == ButtonState.Pressed;
                        case 4:
                            return mouse.XButton1 == ButtonState.Pressed;
                        case 5:
                            return mouse.XButton2 == ButtonState.Pressed;
                        default:
                            return false;
                    }
                }
                return pressed.Contains(this.bind);

            }

            else
            {
                // Modified binds skip the overlap check entirely.
                if (pressed.Contains(this.modifier))
                {
                    if (this.mouseBind == true)
                    {
                        switch (this.mouseKey)
                        {
                            case 1:
                                return mouse.LeftButton == ButtonState.Pressed;
                            case 2:
                                return mouse.RightButton == ButtonState.Pressed;
                            case 3:
                                return mouse.MiddleButton == ButtonState.Pressed;
                            case 4:
                                return mouse.XButton1 == ButtonState.Pressed;
                            case 5:
                                return mouse.XButton2 == ButtonState.Pressed;
                            default:
                                return false;
                        }
                    }
                    return pressed.Contains(this.bind);
                }
            }
            return false;
        }

        /// <summary>
        /// Edge check: true only when the key or button is held in the old snapshot and not held in
        /// the new one. Returns false when there is no previous key snapshot.
        /// </summary>
        public bool wasJustReleased(Keys[] oldKeys, Keys[] newKeys, MouseState oldMouse, MouseState newMouse)
        {
            if (oldKeys == null)
            {
                return false;
            }
            if (this.modifier == Keys.None)
            {
                if (this.pairOverlaps != null)
                {
                    foreach (KeyBind b in this.pairOverlaps)
                    {
                        if (b.wasJustReleased(oldKeys, newKeys, oldMouse, newMouse))
                        {
                            return false;
                        }
                    }
                }
                if (this.mouseBind == true)
                {
                    switch (this.mouseKey)
                    {
                        case 1:
                            return (oldMouse.LeftButton == ButtonState.Pressed && newMouse.LeftButton == ButtonState.Released);
                        case 2:
                            return (oldMouse.RightButton == ButtonState.Pressed && newMouse.RightButton == ButtonState.Released);
                        case 3:
                            return (oldMouse.MiddleButton == ButtonState.Pressed && newMouse.MiddleButton == ButtonState.Released);
                        case 4:
                            return (oldMouse.XButton1 == ButtonState.Pressed && newMouse.XButton1 == ButtonState.Released);
                        case 5:
                            return (oldMouse.XButton2 == ButtonState.Pressed && newMouse.XButton2 == ButtonState.Released);
                        default:
                            return false;
                    }
                }
                // Example: A present in oldKeys and absent from newKeys gives true; A held in both
                // gives false.
                return ((oldKeys.Contains(this.bind)) && !(newKeys.Contains(this.bind)));

            }

            else
            {
                // The modifier is tested in the new snapshot. For Ctrl + S, releasing S while
                // still holding Ctrl counts, but releasing Ctrl first or on the same frame does
                // not.
                if (newKeys.Contains(this.modifier))
                {
                    if (this.mouseBind == true)
                    {
                        switch (this.mouseKey)
                        {
                            case 1:
                                return (oldMouse.LeftButton == ButtonState.Pressed && newMouse.LeftButton == ButtonState.Released);
                            case 2:
                                return (oldMouse.RightButton == ButtonState.Pressed && newMouse.RightButton == ButtonState.Released);
                            case 3:
                                return (oldMouse.MiddleButton == ButtonState.Pressed && newMouse.MiddleButton == ButtonState.Released);
                            case 4:
                                return (oldMouse.XButton1 == ButtonState.Pressed && newMouse.XButton1 == ButtonState.Released);
                            case 5:
                                return (oldMouse.XButton2 == ButtonState.Pressed && newMouse.XButton2 == ButtonState.Released);
                            default:
                                return false;
                        }
                    }
                    return ((oldKeys.Contains(this.bind)) && !(newKeys.Contains(this.bind)));
                }
            }
            return false;
        }
    }
}
