/*
 * Event arguments holding one XNA Keys value, set once in the constructor and readable only
 * through KeyCode.
 */
using System;

using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class KeyEventArgs : EventArgs
    {
        //key code for event
        private Keys keyCode;
        //constructor
        public KeyEventArgs(Keys keyCode) {
            this.keyCode = keyCode;
        }

        public Keys KeyCode {
            get {
                return keyCode;
            }
        }
    }
}
