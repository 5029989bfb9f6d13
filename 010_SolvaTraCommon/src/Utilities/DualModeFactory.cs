/*
 * Creates instances of TClass typed as TInterface, either by reflection through a public or
 * non-public constructor matching the arguments, or through a substitute factory installed with
 * Mock. The substitute sits in one static slot per type-argument pair and is guarded by a lock.
 * Mock replaces it and returns a scope whose disposal clears it, so a mock can be wrapped in a
 * using block.
 */
using System;
using System.Globalization;
using System.Reflection;


namespace SolvaTra.Common.Utilities
{
    public static class DualModeFactory<TInterface, TClass>
        where TInterface : class
        where TClass : class, TInterface
    {
        private static readonly object _syncObj = new object();
        private static Func<object[], TInterface> _mockFactoryFunction;

        public static TInterface Create(params object[] args)
        {
            TInterface instance;
            Func<object[], TInterface> factoryFunction = null;
            lock (_syncObj)
            {
                // The slot is copied under the lock and the factory is invoked outside it, so the
                // factory runs without holding the lock.
                factoryFunction = _mockFactoryFunction;
            }
            if (factoryFunction != null)
            {
                instance = factoryFunction(args);
            }
            else
            {
                // The arguments choose the constructor: Create("a", 5) needs a TClass constructor
                // taking a string and an int.
                instance = Activator.CreateInstance(typeof(TClass), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, (CultureInfo)null) as TInterface;
            }
            return instance;
        }

        public static IDisposable Mock(Func<object[], TInterface> action)
        {
            ArgChecker.AssertArgNotNull(action, "action");
            MockScope scope = null;
            lock (_syncObj)
            {
                // A later Mock call overwrites an earlier one, and disposing any returned scope
                // clears whichever factory is current at that moment.
                _mockFactoryFunction = action;
            }
            if (action != null)
            {
                scope = new MockScope();
            }
            return scope;
        }

        public static void Clear()
        {
            lock (_syncObj)
            {
                _mockFactoryFunction = null;
            }
        }

        private class MockScope : IDisposable
        {
            public void Dispose()
            {
                Clear();
            }
        }
    }
}
