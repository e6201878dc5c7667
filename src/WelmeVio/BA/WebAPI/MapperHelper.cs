/*
 * Holds the process-wide AutoMapper instance, built from every Profile type in the assemblies
 * registered through UpdateConfiguration or through reads of the Mapper property. The mapper is
 * created lazily under a one-slot semaphore and dropped whenever a new assembly registers, so the
 * next read rebuilds the configuration with the added profiles. Map calls pass optional context
 * objects into the mapping's Items, keyed by type name, where mapping code reads them back with
 * GetContextObject. Setup, run after the web host starts, forces the configuration to build and
 * warms the mapper and Json.NET with a few cached summaries and jobs.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using Newtonsoft.Json;

using AutoMapper;

using AMCfg = AutoMapper.Configuration;

using WelmeVio.Logging;
using WelmeVio.Config;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.Poller;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.WebAPI.Models.BackupSchemes;
using WelmeVio.BA.BackupDestinations;

using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.BA.WebAPI
{
    public class MapperHelper : IMapperHelper
    {
        // mapper configuration root contains config (list of profiles) for all the library consumers. Library consumers add their profile assemblies using
        // UpdateConfiguration method.
        private static readonly MapperHelper _instance;
        /// <summary>
        /// One-slot semaphore guarding _mapper and _profileAssemblies.
        /// </summary>
        private static SemaphoreSlim _mapperSemaphore;
        private IMapper _mapper;

        /// <summary>
        /// Order matters: the semaphore must exist before UpdateConfiguration waits on it. Called
        /// from here, the calling assembly is this one, so its own profiles are always registered.
        /// </summary>
        static MapperHelper()
        {
            _mapperSemaphore = new SemaphoreSlim(1, 1);
            _instance = new MapperHelper();
            _instance.UpdateConfiguration();
        }

        public static IMapperHelper Instance
        {
            get
            {
                return
                    _instance;
            }
        }

        /// <summary>
        /// Goes through the explicit IMapperHelper implementation, since Instance is typed as the
        /// interface.
        /// </summary>
        public static T Map<T>(Object source, params Object[] contextObjects)
        {
            return
                Instance.Map<T>(source, contextObjects);
            ;
        }

        public static void Setup()
        {
            EventLog.LogDebug(nameof(MapperHelper), "Setup: start");

            // the setup process warms up the compiled profiles

            EventLog.LogDebug(nameof(MapperHelper), string.Format("Setup: Automapper initialization is complete with {0} type maps.", Instance.Mapper.ConfigurationProvider.GetAllTypeMaps()?.Length));

            // Reading Instance.Mapper in the log line above builds the configuration; the history
            // cache is refreshed with WaitForRefreshToComplete so the samples taken below come
            // from loaded data.
            HistoryCache.Instance.RefreshMe(WelmeVio.BA.Poller.RefreshOptions.WaitForRefreshToComplete);

            // Warm-up mapping is on unless the InitializeAutomapperEarly setting turns it off.
            var initializeAutomapperEarly = ConfigHelper.GetPropertyAsBool("", "InitializeAutomapperEarly", true);

            // the auto mapper setup process is not capable of warming the mapping of Summary and BackupJob
            // to JSON so we need to do that manually
            if (initializeAutomapperEarly)
            {
                var stopWatch = new Stopwatch();

                // Take(2) limits each warm-up to two samples; with an empty cache nothing is
                // mapped and an empty list is serialized.
                var backupInfo = PreheatAutomapper<Models.Activity>(HistoryCache.Instance.GetSummaries().Take(2));
                PreheatJsonConverter(backupInfo);

                var backupJobs = PreheatAutomapper<Models.BackupJob>(JobCache.Instance.GetJobs().Take(2));
                PreheatJsonConverter(backupJobs);
            }

            EventLog.LogDebug(nameof(MapperHelper), "Setup: end");
        }

        private MapperHelper()
        {
        }

        /// <summary>
        /// Built on first read under the semaphore, with a second null check inside so concurrent
        /// readers do not build twice; UpdateConfiguration sets it back to null when a new assembly
        /// registers.
        /// </summary>
        public IMapper Mapper
        {
            get
            {
                if (_mapper == null)
                {
                    _mapperSemaphore.Wait();
                    try
                    {
                        if (_mapper == null)
                        {
                            // Registers the assembly that called this getter so its profiles go
                            // into the configuration built next.
                            var profileAssembly = Assembly.GetCallingAssembly();

                            bool contains;
                            if (!_profileAssemblies.TryGetValue(profileAssembly, out contains) || !contains)
                            {
                                _profileAssemblies[profileAssembly] = true;
                            }

                            _mapper = new Mapper(GetMapperConfiguration());
                        }
                    }
                    finally
                    {
                        _mapperSemaphore.Release();
                    }
                }

                return _mapper;
            }
        }

        /// <summary>
        /// Keys are the assemblies whose Profile types go into the configuration; the value is
        /// always set to true.
        /// </summary>
        private Dictionary<Assembly, bool> _profileAssemblies = new Dictionary<Assembly, bool>();


        #region IMapperHelper implementation

        /// <summary>
        /// A null source maps to default(T); a source whose runtime type is exactly T is returned
        /// as is, while a subclass of T still goes through the mapper.
        /// </summary>
        T IMapperHelper.Map<T>(object source, params object[] contextObjects)
        {
            if (source == null)
            {
                return default(T);
            }
            if (source.GetType() == typeof(T))
            {
                return (T)source;
            }

            CheckExecutionPlan(source.GetType(), typeof(T));

            var mappingOperationOptionsFunc = GetMappingOperationOptionsForContext(contextObjects);

            // The non-generic Map uses the source's runtime type, so a derived source is mapped
            // with its own type map.
            return (T) (object) Mapper.Map(source, source.GetType(), typeof(T), mappingOperationOptionsFunc);
        }

        /// <summary>
        /// Maps to toSpecificType and returns it as T; the assignability check runs before the
        /// identity shortcut, so T = string with toSpecificType = int throws InvalidCastException
        /// even for an int source.
        /// </summary>
        T IMapperHelper.Map<T>(object source, Type toSpecificType, params object[] contextObjects)
        {
            if (source == null)
            {
                return default(T);
            }
            if (!typeof(T).IsAssignableFrom(toSpecificType))
            {
                throw new System.InvalidCastException($"An object of type {source.GetType().Name} cannot be converted into {toSpecificType.Name} and returned as {typeof(T).Name}");
            }
            if (source.GetType() == toSpecificType)
            {
                return (T) source;
            }

            CheckExecutionPlan(source.GetType(), toSpecificType);

            var mappingOperationOptionsFunc = GetMappingOperationOptionsForContext(contextObjects);

            return (T)(object)Mapper.Map(source, source.GetType(), toSpecificType, mappingOperationOptionsFunc);
        }

        /// <summary>
        /// Only a new assembly drops the current mapper; repeated calls from the same assembly keep
        /// it, and the next Mapper read rebuilds with the added profiles.
        /// </summary>
        public void UpdateConfiguration()
        {
            _mapperSemaphore.Wait();
            try
            {
                var profileAssembly = Assembly.GetCallingAssembly();

                bool contains;
                if (!_profileAssemblies.TryGetValue(profileAssembly, out contains) || !contains)
                {
                    _mapper = null;
                    _profileAssemblies[profileAssembly] = true;
                }
            }
            finally
            {
                _mapperSemaphore.Release();
            }
        }

        /// <summary>
        /// Prefers a type map whose source type is exactly sourceType, then the first whose source
        /// is a base class or interface of it, in GetAllTypeMaps order; throws
        /// InvalidOperationException when neither exists.
        /// </summary>
        public Type GetMappingDestinationType(Type sourceType)
        {
            var typeMaps = Mapper.ConfigurationProvider.GetAllTypeMaps();
            var typeMap = typeMaps.FirstOrDefault(map => map.SourceType == sourceType);
            if (typeMap == null)
            {
                typeMap = typeMaps.FirstOrDefault(map => map.SourceType.IsAssignableFrom(sourceType));
            }

            if (typeMap == null || (typeMap.DestinationType == null))
            {
                throw new System.InvalidOperationException($"No mapping is defined for {sourceType.Name}");
            }

            return typeMap.DestinationType;
        }

        /// <summary>
        /// Same two-pass search as the other overload, but each candidate must also pass predicate,
        /// which gets the object, the map's source and destination types and the caller's context.
        /// </summary>
        public Type GetMappingDestinationType<T, C>(T sourceObject, System.Func<T, Type, Type, C, bool> predicate, C context)
        {
            var typeMaps = Mapper.ConfigurationProvider.GetAllTypeMaps();
            var sourceType = sourceObject.GetType();
            var typeMap = typeMaps.FirstOrDefault(map => (map.SourceType == sourceType) && predicate(sourceObject, map.SourceType, map.DestinationType, context));
            if (typeMap == null)
            {
                typeMap = typeMaps.FirstOrDefault(map => map.SourceType.IsAssignableFrom(sourceType) && predicate(sourceObject, map.SourceType, map.DestinationType, context));
            }

            if (typeMap == null || (typeMap.DestinationType == null))
            {
                throw new System.InvalidOperationException($"No mapping matching requested criteria is defined for {sourceType.Name}");
            }

            return typeMap.DestinationType;
        }

        #endregion

        /// <summary>
        /// Adds every concrete, closed Profile type from the registered assemblies; a new
        /// configuration is built on each call.
        /// </summary>
        private MapperConfiguration GetMapperConfiguration()
        {
            var mapperConfiguration = new MapperConfiguration(cfg => {
                // The profiles among the types that load: where a type's field is a class the
                // runtime lacks (Mono has no event log reader), the assembly lists the others.
                foreach (var profileType in _profileAssemblies.Keys.SelectMany(LoadableTypes).Where(t => typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
                {
                    cfg.AddProfile(profileType);
                }
            });

            return mapperConfiguration;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types holds null for each type that failed to load, so those are dropped and the
                // rest are still searched.
                return e.Types.Where(t => t != null);
            }
        }

        private void CheckExecutionPlan(Type sourceType, Type destinationType)
        {
        }

        /// <summary>
        /// With no context objects the options action does nothing; otherwise it copies them into
        /// the mapping's Items when Map runs.
        /// </summary>
        private System.Action<IMappingOperationOptions> GetMappingOperationOptionsForContext(params object[] contextObjects)
        {
            if ((contextObjects == null) || (contextObjects.Length == 0))
            {
                return new System.Action<IMappingOperationOptions>(options =>
                {
                    
                });
            }

            return new System.Action<IMappingOperationOptions>(options =>
            {
                SetMappingOperationContextObjects(options, contextObjects);
            });
        }

        private void SetMappingOperationContextObjects(IMappingOperationOptions options, params object[] contextObjects)
        {
            foreach (var contextObject in contextObjects)
            {
                // Keyed by runtime type name, the key GetContextObject looks up: two objects of
                // the same type leave only the last, and a null element throws
                // NullReferenceException.
                options.Items[contextObject.GetType().Name] = contextObject;
            }
        }

        /// <summary>
        /// Maps each sample with the shared mapper, logs the time per sample, and logs and skips
        /// any that fail, returning only the successful results.
        /// </summary>
        private static List<T> PreheatAutomapper<T>(IEnumerable<object> objects)
        {
            var sw = new Stopwatch();
            var results = new List<T>();

            foreach (var sample in objects)
            {
                try
                {
                    sw.Restart();
                    var typedObj = Instance.Mapper.Map<T>(sample);
                    EventLog.LogDebug(nameof(MapperHelper), $"Setup: sample {nameof(T)} mapping time = {sw.Elapsed.ToString(@"mm\:ss\.fff")}");

                    results.Add(typedObj);
                }
                catch (System.Exception e)
                {
                    EventLog.LogError(ErrorLevel.Error, nameof(MapperHelper), nameof(PreheatAutomapper), "", e);
                }
            }

            sw.Stop();
            return
                results;
        }

        /// <summary>
        /// Serializes the mapped samples with Json.NET so its per-type setup happens before the
        /// first request; the output is not kept.
        /// </summary>
        private static void PreheatJsonConverter<T>(IList<T> objects)
        {
            var sw = new Stopwatch();

            var serialized = JsonConvert.SerializeObject(objects);
            if (string.IsNullOrWhiteSpace(serialized))
            {
                EventLog.LogDebug(nameof(MapperHelper), "Ignore");
            }

            EventLog.LogDebug(nameof(MapperHelper), $"Setup: serialized sample {objects.GetType().Name} to JSON, time = {sw.Elapsed.ToString(@"mm\:ss\.fff")}");
            sw.Stop();
        }

    }
}
