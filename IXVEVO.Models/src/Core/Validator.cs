using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Contains various validators to do basic misuse parameters checking on
    /// method.
    /// </summary>
    public static class Validator
    {
        // ===========================================================
        // Constant Vales
        // ===========================================================
        private const string ARGUMENT_UNKNOWN = "ArgumentUnknown";

        // ===========================================================
        // Private classes
        // ===========================================================
        /// <summary>
        /// This class is for CodeAnalysis only.  Codeanalysis is able to detect if null checks 
        /// are being applied to objects before use.  This will cause the Codeanalysis to not bring 
        /// up the 'dereferencing null' issue if this attribute is used.
        /// </summary>
        private sealed class ValidatedNotNullAttribute : Attribute
        {
        }

        // ===========================================================
        // Public methods
        // ===========================================================

        /// <summary>
        /// Throws an <see cref="System.ArgumentNullException"/> if the specified parameter is null.
        /// </summary>
        /// <param name="parameter">Parameter to be checked for null value.</param>
        /// <param name="name">Name to be reported.</param>
        public static void ThrowIfNull([ValidatedNotNull] object parameter, string name)
        {
            if (parameter == null)
            {
                // A null, empty or whitespace name is reported as "ArgumentUnknown".
                throw new ArgumentNullException(string.IsNullOrWhiteSpace(name) ? ARGUMENT_UNKNOWN : name);
            }
        }

        /// <summary>
        /// Throws if the list provided is null or empty
        /// </summary>
        /// <typeparam name="T">Type of the list items</typeparam>
        /// <param name="parameter">List to be checked</param>
        /// <param name="name">Name to be reported.</param>
        public static void ThrowIfNullOrEmptyList<T>([ValidatedNotNull] IEnumerable<T> parameter, string name)
        {
            // A null list throws ArgumentNullException. An empty one throws ArgumentException
            // below.
            ThrowIfNull(parameter, name);

            if (parameter == null || !parameter.Any())
            {
                throw new ArgumentException(@"List cannot be empty:  ", string.IsNullOrWhiteSpace(name) ? ARGUMENT_UNKNOWN : name);
            }
        }

        /// <summary>
        /// Throws <see cref="System.ArgumentNullException"/> if the specified string parameter
        /// is null and <see cref="System.ArgumentException"/> if the string is empty.
        /// </summary>
        /// <param name="parameter">String parameter to be checked.</param>
        /// <param name="name">Name to be reported.</param>
        public static void ThrowIfNullOrEmpty([ValidatedNotNull] string parameter, string name)
        {
            ThrowIfNull(parameter, name);

            // Whitespace-only strings such as "  " are also rejected, not just "".
            if (string.IsNullOrWhiteSpace(parameter))
            {
                throw new ArgumentException(@"String cannot be empty:  ", string.IsNullOrWhiteSpace(name) ? ARGUMENT_UNKNOWN : name);
            }
        }

        /// <summary>
        /// Throws an argument exception if the GUID is empty
        /// </summary>
        /// <param name="parameter">Guid parameter to be checked.</param>
        /// <param name="name">Name to be reported.</param>
        public static void ThrowIfEmpty([ValidatedNotNull] Guid parameter, string name)
        {
            // Guid is a value type, so Guid.Empty is the only value rejected.
            if (parameter == Guid.Empty)
            {
                throw new ArgumentException(@"Guid cannot be empty:  ", string.IsNullOrWhiteSpace(name) ? ARGUMENT_UNKNOWN : name);
            }
        }

        /// <summary>
        /// Marks a parameter as intentionally unreferenced
        /// </summary>
        /// <param name="value">value</param>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "value")]
        public static void UnreferencedParameter(object value)
        {
        }

        /// <summary>
        /// Used to determine if a specified key exists in a dictionary implementing IDictionary.
        /// </summary>
        /// <typeparam name="TDictionaryType">Any object that implements IDictionary.</typeparam>
        /// <param name="key">key to detremine exists in dictionary</param>
        /// <param name="dictionary">dictionary to look for key within.</param>
        public static void ThrowIfKeyDoesNotExist<TDictionaryType>(string key, TDictionaryType dictionary)
            where TDictionaryType : IDictionary
        {
            // Any failure in these checks, including a null key or dictionary, is rethrown as a
            // plain ArgumentException that carries the original message.
            try
            {
                ThrowIfNullOrEmpty(key, "key");
                ThrowIfNull(dictionary, "dictionary");
            }
            catch (Exception argumentNullExcpeption)
            {
                throw new ArgumentException(argumentNullExcpeption.Message);
            }

            // IDictionary.Contains uses the dictionary's own key comparison.
            if (!dictionary.Contains(key))
            {
                throw new ArgumentException("Dictionary does not contain the following Key: " + key);
            }
        }

        /// <summary>
        /// Cast a value and if fails throw an exception
        /// </summary>
        /// <typeparam name="T">Type to cast to.  Implements class.</typeparam>
        /// <param name="value">value to cast</param>
        /// <returns>cast object</returns>
        [DebuggerStepThrough]
        public static T SafeCast<T>(this object value)
            where T : class
        {
            // A null value throws ArgumentNullException rather than InvalidCastException.
            ThrowIfNull(value, "value");
            // The "as" operator applies only reference and boxing conversions. User-defined
            // conversions are never used.
            var cast = value as T;

            if (cast == null)
            {
                // The debugger breaks first if one is attached. The exception is then thrown here.
                throw DebugUtilities.BreakOnException(new InvalidCastException(String.Format(CultureInfo.CurrentCulture, "Cast of {0} type to {1} failed.", (value == null) ? "null" : value.GetType().ToString(), typeof(T))));
            }

            return cast;
        }

        /// <summary>
        /// Throw an exception if the item specified is not found in the items otherwise do nothing
        /// </summary>
        /// <typeparam name="T">The type of the item</typeparam>
        /// <param name="item">The item to search for</param>
        /// <param name="items">the collection to be searched</param>
        /// <param name="message">The exception if not found</param>
        public static void ThrowIfNotFound<T>(T item, IEnumerable<T> items, string message)
        {
            // For a value-type T, a boxed item is never null, so this check only affects reference
            // types.
            ThrowIfNull(item, "item");
            ThrowIfNull(items, "items");
            ThrowIfNullOrEmpty(message, "message");

            // An existing IList is searched in place. Any other sequence is copied once. Matching
            // uses default equality.
            IList<T> list = (items as IList<T>) ?? items.ToList();
            if (!list.Contains(item))
            {
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Throws an exception if the condition is true
        /// </summary>
        /// <typeparam name="T">A class of exception that implements exception and has a constructor taking a string message</typeparam>
        /// <param name="condition">The condition to test</param>
        public static void ThrowIfCondition<T>(bool condition)
            where T : Exception
        {
            ThrowIfNull(condition, "condition");

            if (condition)
            {
                // T must have a public constructor that takes one string, or Activator throws
                // MissingMethodException instead.
                throw (T)Activator.CreateInstance(typeof(T), "The condition was false");
            }
        }

        /// <summary>
        /// This is used to check boxing data types that are suppose to be enums
        /// </summary>
        /// <param name="o">boxed data type</param>
        public static void ThrowIfNotEnum(object o)
        {
            // Null and non-enum values both end in a TypeInitializationException that wraps an
            // ArgumentException.
            string errorMessage = string.Empty;
            if (o == null)
            {
                errorMessage = "null";
            }
            else if (!o.GetType().IsEnum)
            {
                errorMessage = "Argument is not an enum";
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new TypeInitializationException(errorMessage, new ArgumentException("Argument is not an enum", errorMessage));
            }
        }
    }
}
