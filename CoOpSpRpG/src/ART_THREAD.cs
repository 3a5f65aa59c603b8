/*
 * Runs a background worker that repeatedly takes ships from a shared queue, calls setData on each,
 * and puts them back at the tail so they keep cycling. Failures are counted per ship and across
 * all ships, and successes lower both counts. init must run first to create the queue and start
 * the loop, and the alive and flushit flags steer the loop from outside.
 */
namespace CoOpSpRpG
{
    using System.Collections.Concurrent;
    using System.Threading;

    public static class ART_THREAD
    {
        #region Fields

        public static Thread artThread;

        public static bool alive;

        /// <summary>
        /// When set, the next pass swaps in an empty queue and clears the flag, dropping every
        /// queued ship.
        /// </summary>
        public static bool flushit;

        public static ConcurrentQueue<Ship> art;

        /// <summary>
        /// Shared across ships: up one per failed setData, down one per success, never below zero.
        /// </summary>
        private static int failCounter;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Enqueuing before this call fails because art is still null.
        /// </summary>
        public static void init()
        {
            art = new ConcurrentQueue<Ship>();
            artThread = new Thread(threadProc);
            alive = true;
            artThread.Start();
        }

        #endregion

        #region Methods

        private static void threadProc()
        {
            while (alive)
            {
                Thread.Sleep(1);
                if (flushit)
                {
                    art = new ConcurrentQueue<Ship>();
                    flushit = false;
                }
                else
                {
                    Ship myShip;
                    if (art.TryDequeue(out myShip))
                    {
                        if (CONFIG.debugArtThread)
                        {
                            // No try here, so any setData exception is left unhandled.
                            myShip.setData();
                        }
                        else
                        {
                            try
                            {
                                myShip.setData();
                                if (myShip.failCounter > 0)
                                {
                                    myShip.failCounter--;
                                }

                                if (failCounter > 0)
                                {
                                    failCounter--;
                                }
                            }
                            catch
                            {
                                myShip.dataChangedT = true;
                                myShip.failCounter++;
                                failCounter++;
                            }
                        }

                        // For example, a ship whose count goes 0→1→2→3→4 without a success is
                        // dropped, as is any space junk.
                        if (!myShip.spaceJunk && myShip.failCounter < 4)
                        {
                            art.Enqueue(myShip);
                        }

                        if (failCounter > 6)
                        {
                            SCREEN_MANAGER.debug1 = "Asset sync error";
                        }
                    }
                }
            }
        }

        #endregion
    }
}
