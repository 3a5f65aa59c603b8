/*
 * Runs a loop that calls update over and over with the seconds that passed during the previous
 * pass, until alive turns false, then calls shutdown.
 */
using System.Threading;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Windows;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace CoOpSpRpG
{
    public static class STATECONTROLSERVER
    {
        public static bool alive;
        public static ulong budgetGain; //bytes [$PER SECOND].
        private static float dingTimer;

        public static void init()
        {
            
        }

        public static void threadProc()
        {
            float elapsed = 0;
            Stopwatch watch = new Stopwatch();
            watch.Start();
            while (alive)
            {
                update(elapsed);
                Thread.Sleep(0);
                // Measured after update returns, so the first update receives 0 and each later one
                // gets the length of the pass before it.
                elapsed = (float)watch.Elapsed.TotalSeconds;
                watch.Restart();
            }

            watch.Stop();
            // alive is read again, so shutdown is skipped if it was set back to true after the
            // loop ended.
            if (!alive)
                shutdown();
        }

        public static void shutdown()
        {
            
        }


        public static void update(float elapsed)
        {
            
        }
    }
}
