using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Settings;
using WelmeVio.Logging;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Process-wide registry of destination builders, keyed by type; several builders may share one
    /// type.
    /// </summary>
    public class BackupDestinationFactory
    {
        private static readonly BackupDestinationFactory _instance;

        // For thread safe dictionary implementation - key is the DestinationType
        // and value is a list of delegates that provide
        // methods that create a destination of that type of destination.
        private ConcurrentDictionary<DestinationType, IList<Func<BackupDestinationConstructionContext, BackupDestination>>> _factoryMethods;

        static BackupDestinationFactory()
        {
            _instance = new BackupDestinationFactory();
        }

        private BackupDestinationFactory()
        {
            _factoryMethods =
                new ConcurrentDictionary<DestinationType, IList<Func<BackupDestinationConstructionContext, BackupDestination>>>();
        }

        public static BackupDestinationFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Add new factory method for a deriving class destination implementation of BackupDestination
        /// </summary>
        /// <typeparam name="T">A deriving class of BackupDestination</typeparam>
        /// <typeparam name="C">A deriving class of BackupDestinationConstructionContext</typeparam>
        /// <param name="backupDestinationType">The destination type to be added - should also work for multiple types handled by one factory method too though</param>
        /// <param name="backupDestinationFactory">Factory method to create an object of deriving implementation</param>
        public void RegisterBackupDestinationFactoryMethod<T, C>(
            DestinationType backupDestinationType,
            Func<C, T> backupDestinationFactory)
            where T : BackupDestination
            where C : BackupDestinationConstructionContext
        {
            if (backupDestinationFactory == null)
            {
                throw new ArgumentNullException("backupDestinationFactory");
            }

            // The first registration for a type creates its list; later ones are added to it in
            // registration order.
            _factoryMethods.AddOrUpdate(
                backupDestinationType,
                destinationType => this.NewFactoryMethodsList(backupDestinationFactory),
                (destinationType, list) => AddFactoryMethodToList(destinationType, list, backupDestinationFactory));
        }

        private IList<Func<BackupDestinationConstructionContext, BackupDestination>> AddFactoryMethodToList<T, C>(
            DestinationType backupDestinationType, 
            IList<Func<BackupDestinationConstructionContext, BackupDestination>> list, 
            Func<C, T> factoryMethod)
            where T : BackupDestination
            where C : BackupDestinationConstructionContext
        {
            // The plain List is changed without a lock; the concurrent dictionary only guards the
            // key lookup.
            list.Add(context => factoryMethod(context as C));
            return list;
        }


        private IList<Func<BackupDestinationConstructionContext, BackupDestination>> NewFactoryMethodsList<T, C>(
            Func<C, T> factoryMethod)
            where T : BackupDestination
            where C : BackupDestinationConstructionContext
        {
            var result = new List<Func<BackupDestinationConstructionContext, BackupDestination>>();
            // The "as C" cast passes null to the builder when the context is not of its expected
            // subtype.
            result.Add(context => factoryMethod(context as C));
            return result;
        }

        /// <summary>
        /// Create BackupDestination from a destination construction context.
        /// The registered factory methods for the type are tried in turn until one
        /// returns a destination of the requested type.
        /// </summary>
        /// <typeparam name="T">A deriving class of BackupDestination</typeparam>
        /// <typeparam name="C">A deriving class of BackupDestinationConstructionContext</typeparam>
        /// <param name="backupDestinationType">The destination type requested for construction</param>
        /// <param name="context">The context with required information to create the destination object</param>
        /// <returns>A destination of the requested BackupDestinationType</returns>
        public T CreateBackupDestination<T, C>(DestinationType backupDestinationType,
            C context) where T : BackupDestination 
            where C : BackupDestinationConstructionContext
        {
            // Returns null when no builder is registered for the type or none produces a T.
            var bkdest = default(T);

            IList<Func<BackupDestinationConstructionContext, BackupDestination>> builders = null;
            if (_factoryMethods.TryGetValue(backupDestinationType, out builders))
            {
                if (builders == null)
                {
                    builders = new List<Func<BackupDestinationConstructionContext, BackupDestination>>();
                }

                // Builders run in registration order, and the first result that casts to T wins.
                foreach (var builder in builders)
                {
                    bkdest = builder(context) as T;
                    if (bkdest != null)
                    {
                        break;
                    }
                }
            }

            return bkdest;
        }
    }
}
