using System;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Provides Extension Methods for objects.
    /// </summary>
    public static class ObjectExtension
    {
        /// <summary>
        /// Determines if the passed object has a dispose method and if it does it calls
        /// the dispose method and set the flag to true otherwise it will return false.
        /// </summary>
        /// <param name="disposableObject">Any object that might implement IDisposable</param>
        /// <returns>true if object was disposable, false otherwise</returns>
        public static bool TryDisposeObject(this object disposableObject)
        {
            bool isDisposed = false;
            // A null or non-disposable object gives false without throwing.
            IDisposable toDispose = disposableObject as IDisposable;
            if (toDispose != null)
            {
                // An exception from Dispose propagates to the caller.
                toDispose.Dispose();
                isDisposed = true;
            }

            return isDisposed;
        }

        /// <summary>
        /// If object is disposable, calls dispose and sets the object to default(T)
        /// </summary>
        /// <typeparam name="T">Any object type that could be disposable</typeparam>
        /// <param name="disposableObject">The object to be disposed</param>
        public static void DisposeObject<T>(ref T disposableObject) where T : class
        {
            TryDisposeObject(disposableObject);

            // The caller's variable is set to null even when the object was not disposable. If
            // Dispose throws, it is not cleared.
            disposableObject = default(T);
        }
    }
}
