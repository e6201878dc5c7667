/*
 * Defines AutoMapper maps between the backup scheme domain types and their Web API model
 * counterparts, in both directions. The static constructor registers a named factory for each of
 * five scheme types with the shared BackupSchemeFactory. The model-to-domain maps for those same
 * five types then build their destination through that factory, so each scheme is constructed with
 * an EngineCapabilities object. That object comes from the mapping call's context when one was
 * supplied, or else from a per-type default. The other maps chain through IncludeBase so that each
 * derived pair reuses the member rules of its base pair.
 */
using System;
using System.Linq;
using AutoMapper;
using WelmeVio.BA.BackupSchemess;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed;
using WelmeVio.BA.BackupSchemes.Fixed.CryptoSafeGuard;
using WelmeVio.BA.CloudCity.Schemes;
using WelmeVio.BA.BackupEngines.CryptoSafeGuard;
using WelmeVio.Lazarus.LazarusEngine.BackupSchemes;
using WelmeVio.Lazarus.LazarusEngine;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    /// <summary>
    /// The instance constructor builds the maps, and the static constructor fills the factory that
    /// the ConstructUsing lambdas call. The runtime runs the static constructor before any instance
    /// exists, so the factory is populated before any map can be used.
    /// </summary>
    public class BackupSchemeProfile : Profile
    {
        // Register the factory method only once when the class is first accessed.
        static BackupSchemeProfile()
        {
            // Because these calls sit in the static constructor, creating several profile objects
            // does not register the same names with the singleton factory again.
            RegisterLocalDrivePeriodicFullIncrementalForLazarusFactoryMethod();
            RegisterNasForLazarusFactoryMethod();
            RegisterCloudBasicFactoryMethod();
            RegisterCloudGFSFactoryMethod();
            RegisterCryptoSafeGuardManualSchemeFactoryMethod();
        }

        public BackupSchemeProfile()
        {
            // Each Create method adds a domain-to-model map and its reverse. Derived pairs name
            // their base pair with IncludeBase, giving chains such as CloudGFS to FixedGFS to
            // GenericGFS to DailyBackupScheme to BackupScheme.
            CreateDailyScheduleMap();
            CreateBackupSchemeMap();
            CreateLocalDrivePeriodicFullIncrementalForLazarusMap();
            CreateNASBasicForLazarusMap();
            CreateFixedBasicMap();
            CreateDailyBackupSchemeMap();
            CreateCryptoSafeGuardManualSchemeMap();
            CreateGenericGFSMap();
            CreateFixedGFSMap();
            CreateCloudBasicMap();
            CreateCloudGFSMap();
            CreateArchiveMap();
        }

        private void CreateDailyScheduleMap()
        {
            // Domain times are TimeSpan values and go out as strings from TimeSpan.ToString, so 1
            // hour 30 minutes becomes "01:30:00".
            CreateMap<WelmeVio.BA.BackupSchemes.SchOptDailySchedule, WelmeVio.BA.WebAPI.Models.BackupSchemes.SchOptDailySchedule>()
                .ForMember(s => s.BackupTimes, m => m.ResolveUsing(src => src.BackupTimes.Select(t => t.ToString())));

            // Each entry is parsed separately and parsing never throws. A string that TryParse
            // rejects, such as "abc", becomes a zero TimeSpan (00:00:00) rather than failing the
            // mapping.
            CreateMap<WelmeVio.BA.WebAPI.Models.BackupSchemes.SchOptDailySchedule, WelmeVio.BA.BackupSchemes.SchOptDailySchedule>()
                .ForMember(s => s.BackupTimes, m => m.ResolveUsing(src => src.BackupTimes.Select(time => { TimeSpan t; if (TimeSpan.TryParse(time, out t)) return t; return new TimeSpan(); }).ToList()));
        }

        private void CreateLocalDrivePeriodicFullIncrementalForLazarusMap()
        {
            // Outbound needs no special construction; the member rules come from the FixedBasic
            // pair.
            CreateMap<LocalDrivePeriodicFullIncrementalForLazarus, Models.BackupSchemes.LocalDrivePeriodicFullIncrementalForLazarus>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.Fixed.FixedBasic, Models.BackupSchemes.FixedBasic>();
            
            // Inbound, the scheme is created through the factory with the model's UISelector and a
            // construction context. EngineCapabilities is read from the resolution context with
            // GetContextObject, and if that yields null a new plain EngineCapabilities is used.
            CreateMap<Models.BackupSchemes.LocalDrivePeriodicFullIncrementalForLazarus, LocalDrivePeriodicFullIncrementalForLazarus>()
                .IncludeBase<Models.BackupSchemes.FixedBasic, WelmeVio.BA.BackupSchemes.Fixed.FixedBasic>()
                .ConstructUsing((fromObj, resolutionContext) => BackupSchemeFactory.Instance.CreateBackupScheme<LocalDrivePeriodicFullIncrementalForLazarus,
                        BackupSchemeConstructionContext>(fromObj.UISelector,
                            new BackupSchemeConstructionContext { EngineCapabilities = resolutionContext.GetContextObject<EngineCapabilities>() ?? new EngineCapabilities() }));
        }

        private void CreateNASBasicForLazarusMap()
        {
            CreateMap<NASBasicForLazarus, Models.BackupSchemes.NASBasicForLazarus>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.Fixed.FixedBasic, Models.BackupSchemes.FixedBasic>();

            // This follows the same inbound pattern as the local drive scheme. The difference is
            // the fallback: when the mapping call supplies no capabilities, a
            // LazarusEngineCapabilities instance is used instead of the plain base type.
            CreateMap<Models.BackupSchemes.NASBasicForLazarus, NASBasicForLazarus>()
                .IncludeBase<Models.BackupSchemes.FixedBasic, WelmeVio.BA.BackupSchemes.Fixed.FixedBasic>()
                .ConstructUsing((fromObj, resolutionContext) => BackupSchemeFactory.Instance.CreateBackupScheme<NASBasicForLazarus,
                        BackupSchemeConstructionContext>(fromObj.UISelector,
                            new BackupSchemeConstructionContext { EngineCapabilities = resolutionContext.GetContextObject<EngineCapabilities>() ?? new LazarusEngineCapabilities() }));
        }

        private void CreateBackupSchemeMap()
        {
            // This is the root pair of every IncludeBase chain here, and both directions mark
            // every member of this pair as ignored.
            CreateMap<WelmeVio.BA.BackupSchemes.BackupScheme, Models.BackupScheme>().ForAllMembers(opt => opt.Ignore());
            CreateMap<Models.BackupScheme, WelmeVio.BA.BackupSchemes.BackupScheme>().ForAllMembers(opt => opt.Ignore());
        }

        private void CreateCloudBasicMap()
        {
            CreateMap<CloudBasic, Models.BackupSchemes.CloudBasic>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.Fixed.FixedBasic, Models.BackupSchemes.FixedBasic>();
            
            // Inbound CloudBasic objects are built through the factory with the model's
            // UISelector, falling back to a plain EngineCapabilities when the mapping call
            // supplies none.
            CreateMap<Models.BackupSchemes.CloudBasic, CloudBasic>()
                .IncludeBase<Models.BackupSchemes.FixedBasic, WelmeVio.BA.BackupSchemes.Fixed.FixedBasic>()
                .ConstructUsing((fromObj, resolutionContext) => BackupSchemeFactory.Instance.CreateBackupScheme<CloudBasic,
                        BackupSchemeConstructionContext>(fromObj.UISelector,
                            new BackupSchemeConstructionContext { EngineCapabilities = resolutionContext.GetContextObject<EngineCapabilities>() ?? new EngineCapabilities() }));
        }

        private void CreateFixedBasicMap()
        {
            // FixedBasic has no ConstructUsing, so AutoMapper constructs it in the default way.
            // Its derived pairs (local drive, NAS and cloud basic) each supply their own
            // construction.
            CreateMap<WelmeVio.BA.BackupSchemes.Fixed.FixedBasic, Models.BackupSchemes.FixedBasic>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.DailyBackupScheme, Models.BackupSchemes.DailyBackupScheme>();
            CreateMap<Models.BackupSchemes.FixedBasic, WelmeVio.BA.BackupSchemes.Fixed.FixedBasic>()
                .IncludeBase<Models.BackupSchemes.DailyBackupScheme, WelmeVio.BA.BackupSchemes.DailyBackupScheme>();
        }

        private void CreateDailyBackupSchemeMap()
        {
            // This is the middle link: DailyBackupScheme pairs take their rules from the
            // BackupScheme pair and pass them on to FixedBasic and GenericGFS.
            CreateMap<WelmeVio.BA.BackupSchemes.DailyBackupScheme, Models.BackupSchemes.DailyBackupScheme>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.BackupScheme, Models.BackupScheme>();
            CreateMap<Models.BackupSchemes.DailyBackupScheme, WelmeVio.BA.BackupSchemes.DailyBackupScheme>()
                .IncludeBase<Models.BackupScheme, WelmeVio.BA.BackupSchemes.BackupScheme>();
        }

        private void CreateCryptoSafeGuardManualSchemeMap()
        {
            // CryptoSafeGuardManualScheme includes BackupScheme directly, skipping the daily and
            // fixed links, so none of their member rules apply to it.
            CreateMap<WelmeVio.BA.BackupSchemes.Fixed.CryptoSafeGuard.CryptoSafeGuardManualScheme, Models.BackupSchemes.CryptoSafeGuardManualScheme>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.BackupScheme, Models.BackupScheme>();

            // When the mapping call supplies no capabilities, the inbound fallback is a
            // CryptoSafeGuardEngineCapabilities instance.
            CreateMap<Models.BackupSchemes.CryptoSafeGuardManualScheme, WelmeVio.BA.BackupSchemes.Fixed.CryptoSafeGuard.CryptoSafeGuardManualScheme>()
                .IncludeBase<Models.BackupScheme, WelmeVio.BA.BackupSchemes.BackupScheme>()
                .ConstructUsing((fromObj, resolutionContext) => BackupSchemeFactory.Instance.CreateBackupScheme<CryptoSafeGuardManualScheme,
                        BackupSchemeConstructionContext>(fromObj.UISelector,
                            new BackupSchemeConstructionContext { EngineCapabilities = resolutionContext.GetContextObject<EngineCapabilities>() ?? new CryptoSafeGuardEngineCapabilities() }));
        }

        private void CreateGenericGFSMap()
        {
            // GenericGFS has neither a factory registration nor a ConstructUsing; it is the base
            // of the fixed and cloud GFS pairs.
            CreateMap<WelmeVio.BA.BackupSchemes.GenericGFS, Models.BackupSchemes.GenericGFS>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.DailyBackupScheme, Models.BackupSchemes.DailyBackupScheme>();
            CreateMap<Models.BackupSchemes.GenericGFS, WelmeVio.BA.BackupSchemes.GenericGFS>()
                .IncludeBase<Models.BackupSchemes.DailyBackupScheme, WelmeVio.BA.BackupSchemes.DailyBackupScheme>();
        }

        private void CreateFixedGFSMap()
        {
            CreateMap<WelmeVio.BA.BackupSchemes.Fixed.FixedGFS, Models.BackupSchemes.FixedGFS>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.GenericGFS, Models.BackupSchemes.GenericGFS>();
            CreateMap<Models.BackupSchemes.FixedGFS, WelmeVio.BA.BackupSchemes.Fixed.FixedGFS>()
                .IncludeBase<Models.BackupSchemes.GenericGFS, WelmeVio.BA.BackupSchemes.GenericGFS>();
        }

        private void CreateCloudGFSMap()
        {
            CreateMap<CloudGFS, Models.BackupSchemes.CloudGFS>()
                .IncludeBase<WelmeVio.BA.BackupSchemes.Fixed.FixedGFS, Models.BackupSchemes.FixedGFS>();
            // Inbound CloudGFS uses the factory with a plain EngineCapabilities fallback. Its
            // FixedGFS and GenericGFS bases do not, so within this chain only the cloud variant
            // receives capabilities this way.
            CreateMap<Models.BackupSchemes.CloudGFS, CloudGFS>()
                .IncludeBase<Models.BackupSchemes.FixedGFS, WelmeVio.BA.BackupSchemes.Fixed.FixedGFS>()
                .ConstructUsing((fromObj, resolutionContext) => BackupSchemeFactory.Instance.CreateBackupScheme<CloudGFS,
                        BackupSchemeConstructionContext>(fromObj.UISelector,
                new BackupSchemeConstructionContext { EngineCapabilities = resolutionContext.GetContextObject<EngineCapabilities>() ?? new EngineCapabilities() }));
        }

        private void CreateArchiveMap()
        {
            // The archive day types and their nested individual-day type map by member name in
            // both directions, with no custom rules.
            CreateMap<WelmeVio.BA.BackupSchemes.SchOptArchiveDay, Models.BackupSchemes.SchOptArchiveDay>();
            CreateMap<Models.BackupSchemes.SchOptArchiveDay, WelmeVio.BA.BackupSchemes.SchOptArchiveDay>();
            CreateMap<WelmeVio.BA.BackupSchemes.SchOptArchiveDay.SchOptIndividualArchiveDay, Models.BackupSchemes.SchOptIndividualArchiveDay>();
            CreateMap<Models.BackupSchemes.SchOptIndividualArchiveDay, WelmeVio.BA.BackupSchemes.SchOptArchiveDay.SchOptIndividualArchiveDay>();
        }

        private static void RegisterLocalDrivePeriodicFullIncrementalForLazarusFactoryMethod()
        {
            // The string key equals the type name. The lambda defers to the private factory method
            // below, which forwards only the context's EngineCapabilities to the scheme
            // constructor.
            BackupSchemeFactory.Instance.RegisterBackupSchemeFactoryMethod<LocalDrivePeriodicFullIncrementalForLazarus,
                BackupSchemeConstructionContext>("LocalDrivePeriodicFullIncrementalForLazarus",
                    context => LocalDrivePeriodicFullIncrementalForLazarusSchemeFactory(context));
        }

        private static void RegisterNasForLazarusFactoryMethod()
        {
            BackupSchemeFactory.Instance.RegisterBackupSchemeFactoryMethod<NASBasicForLazarus, BackupSchemeConstructionContext>("NASBasicForLazarus",
                context => NASBasicForLazarusSchemeFactory(context));
        }

        private static void RegisterCloudBasicFactoryMethod()
        {
            BackupSchemeFactory.Instance.RegisterBackupSchemeFactoryMethod<CloudBasic, BackupSchemeConstructionContext>("CloudBasic",
                context => CloudBasicSchemeFactory(context));
        }

        private static void RegisterCloudGFSFactoryMethod()
        {
            BackupSchemeFactory.Instance.RegisterBackupSchemeFactoryMethod<CloudGFS, BackupSchemeConstructionContext>("CloudGFS",
                context => CloudGFSSchemeFactory(context));
        }

        private static void RegisterCryptoSafeGuardManualSchemeFactoryMethod()
        {
            BackupSchemeFactory.Instance.RegisterBackupSchemeFactoryMethod<CryptoSafeGuardManualScheme, BackupSchemeConstructionContext>("CryptoSafeGuardManualScheme",
                    context => CryptoSafeGuardManualSchemeFactory(context));
        }
        
        /// <summary>
        /// Each factory method reads only EngineCapabilities from the context. The ConstructUsing
        /// lambdas above always fill it, because their ?? fallback creates a new instance.
        /// </summary>
        private static LocalDrivePeriodicFullIncrementalForLazarus LocalDrivePeriodicFullIncrementalForLazarusSchemeFactory(BackupSchemeConstructionContext context)
        {
            return new LocalDrivePeriodicFullIncrementalForLazarus(context.EngineCapabilities);
        }

        private static NASBasicForLazarus NASBasicForLazarusSchemeFactory(BackupSchemeConstructionContext context)
        {
            return new NASBasicForLazarus(context.EngineCapabilities);
        }

        private static CloudBasic CloudBasicSchemeFactory(BackupSchemeConstructionContext context)
        {
            return new CloudBasic(context.EngineCapabilities);
        }

        private static CloudGFS CloudGFSSchemeFactory(BackupSchemeConstructionContext context)
        {
            return new CloudGFS(context.EngineCapabilities);
        }

        private static CryptoSafeGuardManualScheme CryptoSafeGuardManualSchemeFactory(BackupSchemeConstructionContext context)
        {
            return new CryptoSafeGuardManualScheme(context.EngineCapabilities);
        }
    }
}
