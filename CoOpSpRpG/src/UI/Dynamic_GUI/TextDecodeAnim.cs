/*
 * Animates text that "decodes" from random characters into a target string, then fades its colour.
 * SetDecoder arms the animation: it fills toDecode with random characters and spreads the duration
 * evenly over the target's characters. While decoding, each Update builds outputString from three
 * parts: the revealed prefix, a flickering run of random characters, and the remaining filler.
 * This continues until the filler is gone. After that, Update only moves currentColor from the
 * base colour to the target colour over one second.
 */
using System;
using Microsoft.Xna.Framework;
namespace CoOpSpRpG.UI.Dynamic_GUI{
    public class TextDecodeAnim
    {
        public string outputString = "";
        string originText;
        string targetText;
        string currentText;
        string toDecode;
        string decoded;

        float postDuration = 1;
        float postTimer;

        float phase;
        float duration;
        float charTimer;
        float timePerChar;
        int currentIndex;

        float decodeTickTimer;
        float decodeTickDuration = .2f;
        string scrambleString;
        float decodeCount;
        bool getNew = true;

        bool finished = true;

        Color baseColor;
        Color targetColor;
        public Color currentColor;
        /// <summary>
        /// The fade's end colour is picked once here, with even odds between two fixed colours, and
        /// is reused by every later SetDecoder call.
        /// </summary>
        public TextDecodeAnim(Color color)
        {
            baseColor = color;
            //Either colors below
            if (RANDOM.chance(.5))
            {
                targetColor = new Color(180,0,0,240);
            }
            else
            {
                targetColor = new Color(197,235,255,255);
            }
        }
        /// <summary>
        /// Resets all progress, so calling it mid-animation restarts the animation from the start.
        /// </summary>
        public void SetDecoder(string targetText, int originLength,float duration)
        {
            getNew = true;
            finished = false;
            postTimer = 0;
            currentColor = baseColor;
            this.charTimer = 0;
            decodeTickTimer = 0;
            currentIndex = 0;
            this.targetText = targetText;
            decoded = "";
            if (targetText == null)
            {
                this.targetText = "afuck";
            }
            // The filler is as long as the longer of the target text and the originLength passed
            // in, so the shown text can shrink from an old length to the new one.
            toDecode = RANDOM.RandomString(Math.Max(this.targetText.Length,originLength));
            // Example: a duration of 2 over a 4-character target gives 0.5 per revealed character.
            timePerChar = duration/ this.targetText.Length;
        }
        public void Update(float elapsed)
        {
            if (!finished)
            {
                if (getNew)
                {
                    //Decrypt all letters over time
                    decodeCount = (float)toDecode.Length / (float)(this.targetText.Length - currentIndex);
                    // Each step removes enough filler, rounded up, for it to run out exactly when
                    // the last character is revealed. Example: 6 filler chars and 4 target chars
                    // remove 2, then ceil(4/3)=2, ceil(2/2)=1 and ceil(1/1)=1, which leaves 0.
                    decodeCount = (float)Math.Ceiling(decodeCount);

                    this.toDecode = toDecode.Substring((int)decodeCount, toDecode.Length - (int)decodeCount);
                    getNew = false;
                }
                this.charTimer += elapsed;
                if (charTimer < timePerChar)
                {
                    this.decodeTickTimer += elapsed;
                    // The scramble is re-randomised every frame for 0.2 seconds, is blank for one
                    // frame, and then the cycle repeats.
                    if (decodeTickTimer < decodeTickDuration)
                    {
                        scrambleString = RANDOM.RandomString((int)decodeCount);
                    }
                    else
                    {
                        scrambleString = "";
                        decodeTickTimer = 0;
                    }
                }
                else
                {
                    charTimer = 0;
                    decoded += targetText[currentIndex].ToString();
                    currentIndex += 1;
                    getNew = true;
                    scrambleString = "";
                    // Finishing depends on the filler being empty, which by the rounding above
                    // happens as the final target character is appended.
                    if (this.toDecode.Length == 0)
                    {
                        finished = true;
                    }

                }
                this.outputString = this.decoded + this.scrambleString + this.toDecode;
            }
            else
            {

                // outputString is no longer rebuilt here, so it keeps the fully decoded text while
                // only the colour changes.
                this.postTimer += elapsed;
                if (this.postTimer >= this.postDuration)
                {
                    this.currentColor = targetColor;
                }
                else
                {
                    this.currentColor = Color.Lerp(baseColor, targetColor, this.postTimer / this.postDuration);
                }
            }
        }
    }
}
