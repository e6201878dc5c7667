/*
 * Maps an API RecoverySelection to backup selection objects. The base map picks the concrete
 * object through CreateRecoverySelection from the selection type, and the two derived maps include
 * that base, so they share that construction. The file map then adds one selection per inclusion
 * path, and the VSS map fills Selections through CustomVssSelectionsResolver.
 */
using System;
using AutoMapper;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;


namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class RecoverySelectionProfile : Profile
    {
        public RecoverySelectionProfile()
        {
            CreateSelectionMap();
        }

        private void CreateSelectionMap()
        {
            // The object built here is the destination that the derived maps below fill in.
            CreateMap<RecoverySelection, BackupSelectionsBase>()
                .ConstructUsing(src => CreateRecoverySelection(src.SelectionType));

            CreateMap<RecoverySelection, FileSelections>()
                .IncludeBase<RecoverySelection, BackupSelectionsBase>()
                .AfterMap((source, dest, resolutionContext) =>
                {
                    // The flag is true only for the Folders type. It is passed as the third
                    // FileSelection argument, which separates folder inclusions from file
                    // inclusions.
                    Boolean isSelectingFiles = source.SelectionType == RecoverySelectionType.Folders;

                    if ((source.SelectionType == RecoverySelectionType.Files) || isSelectingFiles)
                    {
                        foreach (string inc in source.Inclusions)
                        {
                            // Every inclusion string becomes one selection, with true as the
                            // second argument.
                            FileSelection selected = new FileSelection(new PathInfo(inc), true, isSelectingFiles);

                            dest.AddSelection(selected);
                        }
                    }
                });

            CreateMap<RecoverySelection, VssSelections>()
                .IncludeBase<RecoverySelection, BackupSelectionsBase>()
                .ForMember(dest => dest.Selections, opt => opt.MapFrom<CustomVssSelectionsResolver>());

        }

        /// <summary>
        /// Files and Folders both produce FileSelections and VSS produces VssSelections; any other
        /// type leaves the result null.
        /// </summary>
        private BackupSelectionsBase CreateRecoverySelection(RecoverySelectionType selectionType)
        {
            BackupSelectionsBase result = null;
            switch (selectionType)
            {
                case RecoverySelectionType.Files:
                case RecoverySelectionType.Folders:
                    {
                        result = new FileSelections();
                        break;
                    }
                case RecoverySelectionType.VSS:
                    {
                        result = new VssSelections();
                        break;
                    }
            }

            return result;
        }
    }
}
