/*
 * Captures, labels, saves and tests a single input binding: either a keyboard key or a mouse
 * button, optionally paired with one modifier key. makeBind builds a binding from whatever is held
 * when it is called. The constructors also build the bracketed label that ToString returns.
 * writeData and the BinaryReader constructor round-trip the binding. isPressed and wasJustReleased
 * are then polled each frame against keyboard and mouse snapshots.
 */
using System;
using Microsoft.Xna.Framework.Input;
using System.Linq;
using System.IO;

namespace CoOpSpRpG
{
    public class KeyBindRev2
    {
        public String tip;
        public String altTip;

        /// <summary>
        /// When true, mouseKey is the binding and bind is not consulted by isPressed or
        /// wasJustReleased.
        /// </summary>
        private bool mouseBind;
        private Keys bind;
        private Keys modifier;
        private bool hasAlt = false;
        private Keys altBind;
        private Keys altModifier;
        /// <summary>
        /// Mouse button index 1 to 5 as produced by getKeyPressedIndex; any other value never
        /// reports as pressed.
        /// </summary>
        private int mouseKey;

        public override String ToString()
        {
            return tip;
        }

        /// <summary>
        /// Checks buttons in a fixed priority, so holding left and right together yields 1; returns
        /// 0 when none is down.
        /// </summary>
        private static int getKeyPressedIndex(MouseState mouse)
        {
            if (mouse.LeftButton == ButtonState.Pressed) return 1;
            if (mouse.RightButton == ButtonState.Pressed) return 2;
            if (mouse.MiddleButton == ButtonState.Pressed) return 3;
            if (mouse.XButton1 == ButtonState.Pressed) return 4;
            if (mouse.XButton2 == ButtonState.Pressed) return 5;
            return 0;
        }

        /// <summary>
        /// A mouse button wins over any keyboard key, so Ctrl held with a left click gives a mouse
        /// bind "[LeftControl + MB 1]". When several modifiers or keys are held, the last one in
        /// the pressed array is kept. Returns null if only modifiers, or nothing, are held.
        /// </summary>
        public static KeyBindRev2 makeBind(KeyboardState keys, MouseState mouse)
        {
            Keys[] pressed = keys.GetPressedKeys();
            Keys modif = Keys.None;
            Keys key = Keys.None;

            if (pressed.Length > 0)
            {
                foreach (Keys check in pressed)
                {
                    switch (check)
                    {
                        case Keys.LeftAlt:
                            modif = check;
                            break;
                        case Keys.LeftControl:
                            modif = check;
                            break;
                        case Keys.LeftShift:
                            modif = check;
                            break;
                        case Keys.RightAlt:
                            modif = check;
                            break;
                        case Keys.RightControl:
                            modif = check;
                            break;
                        case Keys.RightShift:
                            modif = check;
                            break;
                        default:
                            key = check;
                            break;
                    }
                }
            }

            int mouseIndex = getKeyPressedIndex(mouse);

            if (mouseIndex != 0)
            {
                return new KeyBindRev2(mouseIndex, modif);
            }
            else if (key != Keys.None)
            {
                // The alternate binding starts as a copy of the primary one.
                return new KeyBindRev2(key, modif, key, modif);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// modifier stays Keys.None, so the modifier test in isPressed requires Left Shift to be
        /// up.
        /// </summary>
        public KeyBindRev2(Keys key)
        {
            bind = key;
            tip = "[" + Enum.GetName(typeof(Keys), key) + "]";
        }

        public KeyBindRev2(Keys key, Keys modkey, Keys altKey, Keys altModkey)
        {
            bind = key;
            modifier = modkey;
            altBind = altKey;
            altModifier = altModkey;

            if (modkey != Keys.None)
            {
                // For example, LeftControl with E gives "[LeftControl + E]".
                tip = "[" + Enum.GetName(typeof(Keys), modkey) + " + " + Enum.GetName(typeof(Keys), key) + "]";
            }
            else
            {
                tip = "[" + Enum.GetName(typeof(Keys), key) + "]";
            }

            // altTip stays null when there is no alternate key.
            if (altKey != Keys.None)
            {
                if (altModkey != Keys.None)
                {
                    altTip = "[" + Enum.GetName(typeof(Keys), altModkey) + " + " + Enum.GetName(typeof(Keys), altKey) + "]";
                }
                else
                {
                    altTip = "[" + Enum.GetName(typeof(Keys), altKey) + "]";
                }
            }
        }

        public KeyBindRev2(int keyIndex)
        {
            mouseBind = true;
            mouseKey = keyIndex;
            tip = "[MB " + keyIndex + "]";
        }

        public KeyBindRev2(int keyIndex, Keys modkey)
        {
            mouseBind = true;
            modifier = modkey;
            mouseKey = keyIndex;

            if (modkey != Keys.None)
            {
                tip = "[" + Enum.GetName(typeof(Keys), modkey) + " + MB " + keyIndex + "]";
            }
            else
            {
                tip = "[MB " + keyIndex + "]";
            }
        }

        /// <summary>
        /// Fields must be read in exactly the order writeData writes them: label, mouse flag, key,
        /// modifier, mouse index.
        /// </summary>
        public KeyBindRev2(BinaryReader r)
        {
            tip = r.ReadString();
            mouseBind = r.ReadBoolean();
            bind = (Keys)r.ReadInt32();
            modifier = (Keys)r.ReadInt32();
            mouseKey = r.ReadInt32();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write(tip);
            w.Write(mouseBind);
            w.Write((Int32)bind);
            w.Write((Int32)modifier);
            w.Write(mouseKey);
        }

        /// <summary>
        /// pressed is the current list of held keys. With no modifier, holding Left Shift blocks
        /// the binding, so Shift+E does not fire a plain E bind. Other modifiers do not block it.
        /// With a modifier, that key must also be held.
        /// </summary>
        public bool isPressed(Keys[] pressed, MouseState mouse)
        {
            if (!((modifier == Keys.None && !pressed.Contains(Keys.LeftShift)) || pressed.Contains(modifier)))
                return false;
            if (mouseBind)
            {
                switch (mouseKey)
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
                }

                return false;
            }
            else
            {
                return pressed.Contains(bind);
            }
        }

        /// <summary>
        /// Detects a press-to-release edge between two frames; note the mouse arguments come new
        /// then old, unlike the key arrays.
        /// </summary>
        public bool wasJustReleased(Keys[] oldKeys, Keys[] newKeys, MouseState newMouse, MouseState oldMouse)
        {
            // With no previous frame there is no edge to detect.
            if (oldKeys == null)
                return false;

            // The modifier is checked against the current frame only, so it must still be held at
            // the moment of release.
            if (!((modifier == Keys.None && !newKeys.Contains(Keys.LeftShift)) || newKeys.Contains(modifier)))
                return false;
            if (mouseBind)
            {
                switch (mouseKey)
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
                }

                return false;
            }
            else
            {
                // True only on the frame the key goes from down to up.
                return (oldKeys.Contains(bind) && !newKeys.Contains(bind));
            }
        }
    }
}
