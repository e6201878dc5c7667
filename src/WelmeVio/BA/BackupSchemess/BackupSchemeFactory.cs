/*
 * Keeps one process-wide registry that maps a backup scheme name to an ordered list of
 * construction functions, and builds schemes from it. Registration wraps each typed function in
 * one that takes the base context and returns the base scheme. It then starts a new list for the
 * name or appends to the existing one. Creation walks the list in registration order and returns
 * the first result that casts to the requested type. It returns null when the name is unknown or
 * no function yields a matching scheme.
 */
using WelmeVio.BA.BackupSchemes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WelmeVio.BA.BackupSchemess
{
    public class BackupSchemeFactory
    {
        /// <summary>
        /// Created once by the static constructor and reached through Instance; the private
        /// constructor stops any other instance from being made.
        /// </summary>
        private static BackupSchemeFactory _instance;
        private ConcurrentDictionary<string, IList<Func<BackupSchemeConstructionContext, BackupScheme>>> _factoryMethods;

        static BackupSchemeFactory()
        {
            _instance = new BackupSchemeFactory();
        }

        private BackupSchemeFactory()
        {
            _factoryMethods = new ConcurrentDictionary<string, IList<Func<BackupSchemeConstructionContext, BackupScheme>>>();
        }

        public static BackupSchemeFactory Instance
        {
            get { return _instance; }
        }

        public void RegisterBackupSchemeFactoryMethod<T, C>(string backupSchemeName, Func<C, T> backupSchemeFactory)
            where T : WelmeVio.BA.BackupSchemes.BackupScheme
            where C : BackupSchemeConstructionContext
        {
            if (backupSchemeFactory == null)
            {
                throw new ArgumentNullException("backupSchemeFactory");
            }

            // The first registration for a name creates a one-item list and later ones append to
            // it, so the same function registered twice is kept twice and tried twice.
            _factoryMethods.AddOrUpdate(
                backupSchemeName,
                schemeName => NewFactoryMethodsList<T, C>(backupSchemeFactory),
                (schemeName, list) => AddFactoryMethodToList<T, C>(backupSchemeName, list, backupSchemeFactory));
        }

        /// <summary>
        /// Example: if "X" has functions returning SchemeA and then SchemeB, asking for SchemeB
        /// runs the first function, gets null from the cast, then runs the second and returns its
        /// result.
        /// </summary>
        public T CreateBackupScheme<T, C>(string backupSchemeName, C context)
            where T : WelmeVio.BA.BackupSchemes.BackupScheme
            where C : BackupSchemeConstructionContext
        {
            T createdScheme = null;

            IList<Func<BackupSchemeConstructionContext, BackupScheme>> backupSchemeFactoryList = null;
            if (_factoryMethods.TryGetValue(backupSchemeName, out backupSchemeFactoryList) && backupSchemeFactoryList != null)
            {
                foreach(Func<BackupSchemeConstructionContext, BackupScheme> factoryMethod in backupSchemeFactoryList)
                {
                    // A null result, or one that is not a T, leaves createdScheme null and the
                    // loop goes on, so every registered function may run before null is returned.
                    createdScheme = factoryMethod(context) as T;
                    if (createdScheme != null)
                    {
                        break;
                    }                    
                }
            }

            return createdScheme;
        }

        private IList<Func<BackupSchemeConstructionContext, BackupScheme>> AddFactoryMethodToList<T, C>(string backupSchemeName, IList<Func<BackupSchemeConstructionContext, BackupScheme>> list, Func<C, T> factoryMethod)
            where T : WelmeVio.BA.BackupSchemes.BackupScheme
            where C : BackupSchemeConstructionContext
        {
            // context as C yields null when the context passed in is not a C, so the wrapped
            // function then receives null rather than failing the cast.
            list.Add(new Func<BackupSchemeConstructionContext, BackupScheme>((context) => { return factoryMethod(context as C); }));
            return list;
        }

        private IList<Func<BackupSchemeConstructionContext, BackupScheme>> NewFactoryMethodsList<T, C>(Func<C, T> factoryMethod)
            where T : WelmeVio.BA.BackupSchemes.BackupScheme
            where C : BackupSchemeConstructionContext
        {
            var factoryMethodList = new List<Func<BackupSchemeConstructionContext, BackupScheme>>();
            factoryMethodList.Add(new Func<BackupSchemeConstructionContext, BackupScheme>((context) => { return factoryMethod(context as C); }));
            return factoryMethodList;
        }
    }
}
