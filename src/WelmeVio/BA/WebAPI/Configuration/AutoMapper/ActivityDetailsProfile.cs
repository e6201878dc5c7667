/*
 * Turns four status objects (volume backup, cloud backup, crypto guard, restore progress) into the
 * matching activity-detail models for the web API. Every map sets a fixed UISelector string equal
 * to its destination type's name and overrides only a few members. AutoMapper fills any member not
 * listed here by matching names. The maps take effect once this profile is added to the AutoMapper
 * configuration.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AutoMapper;
using WelmeVio.BA.CloudCity;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.Restore.Progress;
using WelmeVio.Globalization;
using WelmeVio.Lazarus.LazarusEngine;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    ///////////////////////////////////////////////////////////////////////////////
    public class ActivityDetailsProfile : Profile
    {
        ///////////////////////////////////////////////////////////////////////////
        public ActivityDetailsProfile()
            : base()
        {
            // The Operation enum is turned into localized display text rather than copied as a raw
            // enum value.
            CreateMap<LazarusEngineStatus, VolumeBackupActivityDetails>()
            .ForMember(
                   dest => dest.UISelector,
                   mcfg =>
                   {
                       // The fixed string is the destination type's own name, so a client can pick
                       // the view for each activity.
                       mcfg.UseValue("VolumeBackupActivityDetails");
                   })
            .ForMember(
                   dest => dest.Operation,
                   mcfg =>
                   {
                       // The text depends on the current localization, so the same status can map
                       // to different strings.
                       mcfg.ResolveUsing(
                           src => LocalizedEnums.ToString(src.Operation));
                   });

            // The transfer counters sit in a nested TransferStats object, so each one is read out
            // by hand.
            CreateMap<CloudCityEngineStatus, CloudBackupActivityDetails>()
            .ForMember(
                   dest => dest.UISelector,
                   mcfg =>
                   {
                       mcfg.UseValue("CloudBackupActivityDetails");
                   })
            .ForMember(
                   dest => dest.CurrentFilePaths,
                   mcfg =>
                   {
                       // The source paths are copied into a new List of string before being
                       // assigned to the destination.
                       mcfg.ResolveUsing(
                           src => src.CurrentFilePaths.ToList<string>());
                   })
           .ForMember(
                   dest => dest.TotalFiles,
                   mcfg =>
                   {
                       // The four counters below all read TransferStats, so that object must be
                       // set on the source.
                       mcfg.ResolveUsing(
                           src => src.TransferStats.TotalFiles );
                   })
           .ForMember(
                   dest => dest.TransferredFiles,
                   mcfg =>
                   {
                       mcfg.ResolveUsing(
                           src => src.TransferStats.TransferredFiles);
                   })
           .ForMember(
                   dest => dest.TotalSize,
                   mcfg =>
                   {
                       mcfg.ResolveUsing(
                           src => src.TransferStats.TotalSize);
                   })
           .ForMember(
                   dest => dest.TransferredSize,
                   mcfg =>
                   {
                       mcfg.ResolveUsing(
                           src => src.TransferStats.TransferredSize);
                   });

            // Operation comes from LastAction here, not from a member named Operation.
            CreateMap<CryptoSafeGuardStatus, CryptoSafeGuardActivityDetails>()
            .ForMember(
                   dest => dest.UISelector,
                   mcfg =>
                   {
                       mcfg.UseValue("CryptoSafeGuardActivityDetails");
                   })
            .ForMember(
                   dest => dest.Operation,
                   mcfg =>
                   {
                       mcfg.ResolveUsing(
                           src => LocalizedEnums.ToString(src.LastAction));
                   })
            .ForMember(
                   dest => dest.LogMessages,
                   mcfg =>
                   {
                       // LogMessages is filled from LogTextForNextGen, because the names differ
                       // and name matching would not link them.
                       mcfg.ResolveUsing(
                           src => src.LogTextForNextGen);
                   });

            //////////////
            CreateMap<RestoreProgress, RecoverActivityDetails>()
            .ForMember(
                dest => dest.UISelector,
                mcfg =>
                {
                    mcfg.UseValue("RecoverActivityDetails");
                })
            .ForMember(
                dest => dest.EndTime,
                mcfg =>
                {
                    // The source calls this value FinishTime, so it is mapped to EndTime by hand.
                    mcfg.ResolveUsing(
                        src => src.FinishTime);
                })
            .ForMember(
                dest => dest.CurrentFile,
                mcfg =>
                {
                    // Path.GetFileName keeps only the part after the last directory separator, for
                    // example "C:\data\a.txt" becomes "a.txt".
                    mcfg.ResolveUsing(
                        src => System.IO.Path.GetFileName(src.CurrentFile));
                });
            ////////
        }

        ///////////////////////////////////////////////////////////////////////////
    }
    ///////////////////////////////////////////////////////////////////////////////
}
