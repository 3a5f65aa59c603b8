/*
 * A uint guarded by a lock, plus a timed speech bubble drawn above a Ship. ThreadUint reads never
 * wait; if the lock is busy they return the last value read. ChatBubble must get Set before Update
 * or Draw. Update advances a timer, steps through the text one character at a time and feeds each
 * character's levels into eight decaying bars. Once the duration has passed, it hands itself back
 * to CHAT_MANAGER. Draw places the bubble over the ship, shifted by the ship's grid offset from
 * the player's session, then paints the bar panel and the text.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using System.Windows.Forms;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class ThreadUint
    {
        uint oldData;

        public ThreadUint(uint init)
        {
            // Seeding oldData means a read that loses the lock before any successful read still
            // returns init.
            oldData = init;
            data = init;
        }

        uint _data;
        public uint data
        {
            get
            {
                // TryEnter does not block. oldData is refreshed only by successful reads, not by
                // writes, so a contended read can return a value older than the latest set.
                if (System.Threading.Monitor.TryEnter(lockThis))
                {
                    try
                    {
                        oldData = _data;
                        return _data;
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(lockThis);
                    }
                }
                else
                {
                    return oldData;
                }

            }
            set
            {
                lock (lockThis)
                {
                    _data = value;
                }
            }
        }

        private object lockThis = new object();
    }

    public class ChatBubble 
    {
        public bool visible;
        float timer;
        int totalLength;
        float duration;
        string text;
        Vector2 position;
        Vector2 textSize;

        private const int channelsCount = 8;
        float[] targetValues; 
        float[] sourceValues; 
        private SpriteFont font;
        public Ship sourceActor;
        private int currentCharId;
        private int prevCharId;
        private float[] currentValues;
        float phase;

        float timePerCharacter;
        const int textPadding = 4;
        const int wavecanWidth = 51;
        const int offsetWidth = 2;

        public ChatBubble()
        { 
            targetValues = new float[channelsCount];
            currentValues = new float[channelsCount];
            sourceValues = new float[channelsCount];
            font = SCREEN_MANAGER.FF16;
        }

        public void Set(string text,Ship ship)
        {
            this.text = text;
            this.sourceActor = ship;
            // For a 10-character text this gives 10/5 + 1.2 = 3.2, so timePerCharacter is 0.32.
            duration = (text.Length/5f)+1.2f;

            textSize = font.MeasureString(text);
            timer = 0;
            timePerCharacter = duration / text.Length;
            currentCharId = 0;
            prevCharId = -1;

            // Full width covers both panels. For text 100 wide: 8 + 100 + 51 + 2 = 161.
            totalLength = textPadding*2 + (int)textSize.X + wavecanWidth + offsetWidth;
        }

        public void Update(float elapsed)
        {
            timer += (elapsed);

            if (timer > duration)
            {
                FreeObject();
                // Returning right after recycling keeps the rest of Update off an object the
                // manager now owns.
                return;
            }

            // With 0.32 per character and timer 1.0: floor(3.125) = 3. The Min keeps the index on
            // the last character while the timer runs on.
            currentCharId = (int)Math.Min(Math.Floor(timer / timePerCharacter),text.Length-1);
            // Levels are applied only when the index changes, so each character raises the bars
            // once.
            if (prevCharId != currentCharId) SetChannel(text[currentCharId]);
            prevCharId = currentCharId;

            for (int i = 0; i < channelsCount; i++)
            {
                // Bars fall 5 per unit of elapsed and stop at 0.
                currentValues[i] -= elapsed*5;
                if (currentValues[i] < 0) currentValues[i] = 0;
            }
        }

        private void SetChannel(char character)
        {
            float[] val = WaveformAlpha.GetChannels(character);
            for (int i = 0; i < channelsCount; i++)
            {
                // Taking the maximum means a new character can raise a bar but never lower it;
                // only the decay above does that.
                if (val[i] > currentValues[i]) currentValues[i] = val[i];
            }
        }

        private void FreeObject()
        {
            CHAT_MANAGER.Recycle(this);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Horizontal centre of the ship; the bubble sits 20 above its top.
            var targetPos = this.sourceActor.fBbox.X + this.sourceActor.bBox.Width/2;

            var targetHeight = this.sourceActor.fBbox.Y - 20;

            var v = new Vector2(targetPos - (this.totalLength) / 2,targetHeight);

            // For a ship one grid to the right, off is (1,0), so it shifts by one session width.
            var off = sourceActor.grid - PLAYER.currentSession.grid;
            var offset = off.ToVector2() * PLAYER.currentSession.width;
            this.position = v + offset;

            var t = (int)this.textSize.X + textPadding*2;

            var source = new fRectangle(this.position.X , this.position.Y, wavecanWidth, 24);
            var source2 = new fRectangle((int)this.position.X + wavecanWidth + offsetWidth, this.position.Y, t, 24);
            spriteBatch.Draw(SCREEN_MANAGER.white, source, new Color(0,0,0,60));
            spriteBatch.Draw(SCREEN_MANAGER.white, source2, new Color(0, 0, 0,60));

            for (int i = 0; i < channelsCount; i++)
            {
                // Bars are 6 apart and 5 wide. For level 5 the top is at Y+11 and the height is
                // 12, so every bar's bottom stays at Y+23.
                var position = new Vector2(this.position.X + (6 * i) + offsetWidth, this.position.Y + 20 - currentValues[i] * 2.2f + 2);
                var source3 = new fRectangle(position, 5, currentValues[i]*2.2f + 1);
                spriteBatch.Draw(SCREEN_MANAGER.white, source3, new Color(197,255,255,80));
            }

            spriteBatch.DrawString(font, text, new Vector2(this.position.X + textPadding + offsetWidth + wavecanWidth, this.position.Y + 2), new Color(197, 255, 255, 240));
        }
    }
}
