/*
 * Wraps a mutex named "CcssVMClientMutex" that every thread or process opening that name shares,
 * so callers bracket shared work with WaitOne and then Release.
 */
using System.Threading;

namespace GalroRia.CcssVm.HttpHelper
{
    class FileMutex
    {
        private int timeout;
        private Mutex mutex;

        public FileMutex()
        {
            timeout = 15; //Timeout in seconds
            if (timeout < 1) 
            { 
                timeout = 0; 
            }
            
            // Converts seconds to the milliseconds that Mutex.WaitOne expects: 15 becomes 15000. A
            // zero result leaves mutex null and turns WaitOne and Release into no-ops.
            timeout *= 1000;
            if (timeout == 0)
            {
                mutex = null;
            }
            else
            {
                mutex = new Mutex(false, "CcssVMClientMutex");
            }
        }

        public bool WaitOne()
        {
            if (timeout == 0)
            {
                return true;
            }

            // Returns false if another owner still holds the mutex after the timeout. Call Release
            // only after a true result, because ReleaseMutex throws when the calling thread does
            // not own the mutex.
            return mutex.WaitOne(timeout, false);
        }

        public void Release()
        {
            if(timeout > 0)
            {
                mutex.ReleaseMutex();
            }
        }

    }
}
