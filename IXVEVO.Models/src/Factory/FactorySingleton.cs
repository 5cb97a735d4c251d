namespace IXVEVO.Models.Factory
{
    using Core;
    using Interfaces;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// FactorySingleton
    /// </summary>
    public abstract class FactorySingleton
    {
        /// <summary>
        /// The factories
        /// </summary>
        protected Dictionary<Type, IFactory> _factories;

        /// <summary>
        /// Gets the factory.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static IFactory GetFactory(Type type)
        {
            // Make sure the singleton has been constructed by checking the instance
            Validator.ThrowIfCondition<NullReferenceException>(_instance == null);

            // Return the appropriate factory, or null when none is registered for the type
            IFactory factory;
            return _instance._factories.TryGetValue(type, out factory) ? factory : null;
        }

        /// <summary>
        /// The instance
        /// </summary>
        protected static FactorySingleton _instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="FactorySingleton"/> class.
        /// </summary>
        public FactorySingleton()
        {
            // Initialize the data store.
            _factories = new Dictionary<Type, IFactory>();
        }

        /// <summary>
        /// Registers the factory.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="factory">The factory.</param>
        protected void RegisterFactory(Type type, IFactory factory)
        {
            // Null type or factory is rejected; a type that is already registered makes
            // Dictionary.Add throw ArgumentException.
            Validator.ThrowIfNull(type, nameof(type));
            // Each type maps to exactly one factory.
            Validator.ThrowIfNull(factory, nameof(factory));

            // Add the factory
            _factories.Add(type, factory);
        }
    }
}
