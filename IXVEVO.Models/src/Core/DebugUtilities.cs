using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Collection of debug utilities.
    /// </summary>
    public static class DebugUtilities
    {
        // ===========================================================
        // Public Utilities
        // ===========================================================

        /// <summary>
        /// Used only for logging functions names as a parameter
        /// </summary>
        /// <param name="callerName">The name of the calling function</param>
        /// <returns>The name of the function</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "We want use the compiler attribute instead of empty string.")]
        public static string Function([CallerMemberName] string callerName = "")
        {
            // The compiler fills in the calling member's name. An explicit argument replaces it.
            return callerName;
        }

        /// <summary>
        /// Provides an mechanism to throw exceptions while leaving the 
        /// development environment in the state at the time of exception.
        /// </summary>
        /// <param name="exception">Exception to throw</param>
        /// <param name="callerName">name of Method where exception occurred</param>
        /// <returns>Exception thrown</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "We want use the compiler attribute instead of empty string.")]
        public static Exception BreakOnException(Exception exception, [CallerMemberName] string callerName = "")
        {
            // These calls only mark the parameters as used and have no effect.
            Validator.UnreferencedParameter(exception);
            Validator.UnreferencedParameter(callerName);

            // The break happens only when a debugger is attached. Otherwise this does nothing, and
            // the exception is returned for the caller to throw, for example "throw
            // BreakOnException(ex)".
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            // The same instance is returned untouched, so its stack trace is filled in where the
            // caller throws it.
            return exception;
        }

        /// <summary>
        /// Launches a break message accepting a string error message
        /// </summary>
        /// <param name="errorMessage">Message sent to debugger</param>
        /// <param name="callerName">name of Method where exception occurred</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "We want use the compiler attribute instead of empty string.")]
        public static void BreakDevelopmentError(string errorMessage, [CallerMemberName] string callerName = "")
        {
            Validator.UnreferencedParameter(errorMessage);
            Validator.UnreferencedParameter(callerName);

            // Without a debugger this method does nothing at all, and the message is not recorded
            // anywhere.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
