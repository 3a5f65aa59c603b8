/*
 * Steps a frame index through a sprite sheet laid out in fixed-size cells, and turns the current
 * index into the source rectangle to draw. Setting index adds sheetOffset and recomputes source,
 * so both update paths finish by writing index. update advances by whole frame durations and also
 * raises a one-shot key frame flag. updateSmart instead derives the frame from total elapsed time
 * and can run backward. start resets the timers and the key frame before a replay.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class SheetAnimation
    {
        public Rectangle source;
        private int _index;
        /// <summary>
        /// The public index is relative to sheetOffset, while _index is the absolute cell. With 4
        /// columns, 32x32 cells, offset 5 and index 2, _index is 7, which gives column 3 and row 1,
        /// so source starts at (96, 32).
        /// </summary>
        public int index {
            get
            {
                return _index - sheetOffset;
            }
            set
            {
                _index = value +sheetOffset;
                int sourceX = _index % columns;
                int sourceY = _index / columns;
                sourceX *= width;
                sourceY *= height;
                source = new Rectangle(sourceX,sourceY,width,height);
            }
        }

        private float whichFrame;
        private bool _keyFrame;
        /// <summary>
        /// Reading keyframe clears the flag, so only the first read after the key time passes sees
        /// true.
        /// </summary>
        public bool keyframe
        {
            get
            {
                if (_keyFrame)
                {
                    _keyFrame = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Stops the key frame from firing again until start clears it.
        /// </summary>
        private bool keyTripped;

        private int height;
        private int width;

        private int columns;
        private int stepCount;
        private int sheetOffset;
        private float stepDuration;
        private float stepTime;
        private float totalTime;

        private bool loop;
        public bool finished;

        public SheetAnimation(int frameHeight, int frameWidth, int columnCount, int indexOffset, float frameDuration, int frameCount, bool looped)
        {
            loop = looped;
            columns = columnCount;
            height = frameHeight;
            width = frameWidth;
            stepDuration = frameDuration;
            stepCount = frameCount;
            // keyTripped starts true here, so this animation raises no key frame until start
            // clears it. whichFrame stays 0, so after start the key frame fires on the first
            // update.
            keyTripped = true;
            sheetOffset = indexOffset;
            index = 0;
        }

        public SheetAnimation(int frameHeight, int frameWidth, int columnCount, int indexOffset, float frameDuration, int frameCount, bool looped, float keyFrameLocation)
        {
            loop = looped;
            columns = columnCount;
            height = frameHeight;
            width = frameWidth;
            stepDuration = frameDuration;
            stepCount = frameCount;
            whichFrame = keyFrameLocation;
            sheetOffset = indexOffset;
            index = 0;
        }

        public void start()
        {
            index = 0;
            finished = false;
            stepTime = 0f;
            totalTime = 0f;
            keyTripped = false;
            _keyFrame = false;

        }

        public void goToRandomFrame()
        {
            index = RANDOM.Next(stepCount);
        }

        public void updateSmart(float elapsed)
        {
            totalTime += elapsed;

            // Rounds to the nearest frame: with stepDuration 0.1 and totalTime 0.34 the index is
            // 3. Math.Round by default sends exact halves to the even neighbour.
            index = (int) Math.Round(totalTime / stepDuration);

            // The check includes equality, so index never stays at stepCount.
            // That would point one cell past the last frame.
            if (index >= stepCount)
            {
                if (loop)
                {
                    // Taking off one full cycle keeps totalTime within the loop. With 8 frames of
                    // 0.1 and totalTime 0.83, it becomes 0.03 and the index 0. The modulo wraps a
                    // time that is still more than one cycle past.
                    totalTime -= stepDuration * stepCount;
                    index = (int) Math.Round(totalTime / stepDuration) % stepCount;
                }
                else
                {
                    // A time that only rounds up to stepCount is kept, so backward play
                    // (negative elapsed) still leaves the end.
                    totalTime = Math.Min(totalTime, stepDuration * stepCount);
                    index = stepCount - 1;
                    finished = true;
                }
            }
            else if (index < 0)
            {
                index = 0;
                // Time is reset as well, so playback resumes from the first frame.
                totalTime = 0;
            }
        }

        public void update(float elapsed)
        {
            stepTime += elapsed;
            totalTime += elapsed;

            if (!keyTripped && totalTime >= whichFrame)
            {
                _keyFrame = true;
                keyTripped = true;
            }

            // Works on the relative index in a local and writes it back once, so source is rebuilt
            // a single time per call.
            int index = this.index;
            // Each pass uses up one frame duration and keeps the remainder. With stepDuration 0.1
            // and 0.25 accumulated, the index moves two frames and 0.05 carries over.
            while (stepTime >= stepDuration)
            {
                stepTime -= stepDuration;
                index += 1;
                if (index >= stepCount)
                {
                    if (loop)
                    {
                        index = 0;
                    }
                    else
                    {
                        index = stepCount - 1;
                        finished = true;
                        // Stops using up time once a one-shot animation reaches its last frame;
                        // the leftover stepTime stays.
                        break;
                    }
                }

            }
            this.index = index;

        }


    }
}
