/*
 * Keeps one shared AdvancedPsdLibraryModule, created on demand by GetInstance and torn down by
 * ShutDown. Both calls take the same static mutex, so creating and disposing the instance do not
 * interleave. Once ShutDown clears the field, the next GetInstance call builds a fresh module.
 */
using System;
using System.Threading;

namespace Dalrivex.GraphicsMill
{
    public partial class AdvancedPsdLibraryModule : LibraryModuleAbstract
    {
        private static AdvancedPsdLibraryModule s_pInstance = null;
        private static Mutex s_pInstanceMutex = new Mutex();

        public static void ShutDown()
        {
            LockGetInstance();
            try
            {
                if (s_pInstance != null)
                    ((IDisposable)s_pInstance).Dispose();
                // The field is cleared even when it was already null, so calling ShutDown more
                // than once is harmless.
                s_pInstance = null;
            }
            finally
            {
                UnlockGetInstance();
            }
        }

        internal static AdvancedPsdLibraryModule GetInstance()
        {
            LockGetInstance();

            if (s_pInstance == null)
                s_pInstance = new AdvancedPsdLibraryModule();

            UnlockGetInstance();

            return s_pInstance;
        }

        private static void LockGetInstance()
        {
            s_pInstanceMutex.WaitOne();
        }

        private static void UnlockGetInstance()
        {
            s_pInstanceMutex.ReleaseMutex();
        }

        public void DisposeModule()
        {
            GC.SuppressFinalize(this);
            Dispose(false);
        }
    }
}
