/*
 * Float shared across threads: writers wait for the lock, but readers never do, and a read that
 * finds the lock busy returns the value the last successful read saw.
 */
using System;
using System.Threading;

namespace CoOpSpRpG
{
    public class ThreadFloat
    {
        float oldData;
        float _data;

        Object lockThis = new Object();
        public ThreadFloat(float init = 0)
        {
            oldData = init;
            data = init;
        }
        public float data
        {
            get
            {
                float result;
                // Each successful read refreshes oldData, which is the fallback for reads that
                // find the lock held.
                if (Monitor.TryEnter(lockThis))
                {
                    try
                    {
                        oldData = _data;
                        result = _data;
                    }
                    finally
                    {
                        Monitor.Exit(lockThis);
                    }
                }
                else
                    return oldData;

                return result;
            }
            set
            {
                lock (lockThis)
                {
                    this._data = value;
                }
            }
        }
    }
}
