using System;
using System.Threading;
using NVorbis;
using ProjectFrankenstein;

namespace CoOpSpRpG
{
    public class OggAudioTrackRev2 : IDisposable
    {
        VorbisReader reader;
        DynamicSoundEffectInstance effect;
        
        //Thread used for streaming the audio
        Thread thread;
        //Buffer which received samples are written to
        byte[] buffer;
        //Buffer of original sample data
        float[] nvBuffer;

        int blockAlign;
        bool exitThread;

        //Wait handles for thread synchronization
        EventWaitHandle threadRunHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        EventWaitHandle needBufferHandle = new EventWaitHandle(false, EventResetMode.ManualReset);


        //True if reached eof
        public bool eof = false;

        //Volume of the audio
        float _volume;

        //Volume of the audio
        public float volume
        {
            get { return _volume; }
            set 
            {
                _volume = value;
                // The effective volume is the track volume times the music setting, so 0.5 × 0.8
                // plays at 0.4.
                effect.Volume = value * CONFIG.musicVolume;
            }
        }

        //State of the soundtrack
        public SoundState State { get { return effect.State; } }

        //Bool value for looping audio
        public bool IsLooped { get; set; }

        public OggAudioTrackRev2(string fileName)
        {
            string pathName = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Music", fileName);

            //Checks if filename contains .ogg at the end
            if (!pathName.EndsWith(".ogg"))
            {
                pathName = pathName + ".ogg";
            }

            reader = new VorbisReader(pathName);
            effect = new DynamicSoundEffectInstance(reader.SampleRate, (AudioChannels)reader.Channels);

            //Half a second buffer
            buffer = new byte[effect.GetSampleSizeInBytes(TimeSpan.FromMilliseconds(500))];
            // One float per 16-bit output sample, so the float count is half the byte count. At
            // 44100 Hz stereo that is 88200 bytes and 44100 floats.
            nvBuffer = new float[buffer.Length / 2];
            blockAlign = reader.Channels * 2;
        }

        ~OggAudioTrackRev2()
        {
            Dispose(false);
        }

        //Dispose method that will be invoked at finalization and all object cleanup
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        //Dispose method that disposes respective audio objects
        protected void Dispose(bool isDisposing)
        {
            //Tells Thread to exit
            exitThread = true;
            threadRunHandle.Set(); // make sure thread isnt sleeping
            //Waits for thread to finish, so it never updates the disposed effect
            if (thread != null && Thread.CurrentThread != thread)
                thread.Join();
            if (effect != null)
                effect.Dispose();
        }

        //Starts playing the audio
        public void play()
        {
            // Stopping first rewinds the reader and detaches QueueBuffer, so the handler is never
            // subscribed twice.
            stop();
            eof = false;

            //Adds the "QueueBuffer" function to the queue for samples
            effect.BufferNeeded += QueueBuffer;

            //Sets the volume
            effect.Volume = _volume * CONFIG.musicVolume;

            //Plays the sound effect
            effect.Play(false);

            //Starts The Streaming thread
            StartThread();
        }

        //Pause the music
        public void pause()
        {
            // Only pause and resume lock on effect, so this orders them only against each other.
            lock (effect)
            {
                effect.Pause();
            }

        }

        //Resume the music
        public void resume()
        {
            lock (effect)
            {
                effect.Resume();
            }

        }

        public void stop()
        {
            // Dispose may already have disposed the effect.
            if(!effect.IsDisposed)
            {
                effect.Stop();
                //Removes the "QueueBuffer" function to the queue for samples
                effect.BufferNeeded -= QueueBuffer;
            }

            //Restarts the reader; one that has decoded nothing is at the start already, and seeking it
            //before its first read fails
            if (reader.SamplePosition > 0)
                reader.DecodedTime = new TimeSpan(0);

            //Tells Thread to exit
            exitThread = true;
            //Waits for thread to finish
            if (thread != null && Thread.CurrentThread != thread) {
                thread.Join();
                thread = null;
            }
        }

        //Start the thread that loads the audio into the buffer
        private void StartThread()
        {
            if (thread == null)
            {
                exitThread = false;
                thread = new Thread(StreamThread);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        internal void QueueBuffer(object sender, EventArgs args)
        {
            //Refills buffer 
            try
            {
                int i = reader.ReadSamples(nvBuffer, 0, nvBuffer.Length);
                //If nothing has been added to the buffer
                if (i == 0)
                {
                    eof = true;
                    effect.BufferNeeded -= QueueBuffer;
                    //Tells thread to exit
                    exitThread = true;
                    //Waits for thread to finish
                    if (thread != null && Thread.CurrentThread != thread) {
                        thread.Join();
                    }
                    return;
                }
                // Drops a trailing partial block so the submitted bytes never end mid-frame.
                i -= i % blockAlign;
                if (i > 0)
                {
                    for (int j = 0; j < i; j++)
                    {
                        // Scales the [-1, 1] float to short range and clamps before the cast, so
                        // 1.2 gives 32767 instead of wrapping to a negative value.
                        var y = (short)Math.Max(Math.Min((short.MaxValue) * nvBuffer[j],
                                                            short.MaxValue), short.MinValue);
                        // Writes the low byte first, then the high byte.
                        buffer[j * 2] = (byte)(y & 0xff);
                        buffer[j * 2 + 1] = (byte)((y >> 8) & 0xff);
                    }
                    effect.SubmitBuffer(buffer, 0, i * 2);

                }
            }
            catch
            {
                eof = true;
                effect.BufferNeeded -= QueueBuffer;
            }
        }


        //Streaming Thread
        private void StreamThread()
        {
            while(!exitThread)
            {
                effect.Update();

                // Once we're done reading and there's no pending buffers, stop.
                if(eof && effect.PendingBufferCount == 0)
                {
                    effect.Stop();
                    exitThread = true;
                }
                Thread.Sleep(67); // sleep for a frame at 15 FPS
            }
        }

    }
}
