/*
 * Sends a file to the format validators for its extension's MIME type and reports whether its
 * contents look valid. On first use it scans the executing assembly for IFileFormatValidator types
 * and matches them to MIME types through FileFormatValidatorAttribute. It resolves the instances
 * from the Ninject kernel and caches them per MIME type. Each MIME type has exactly one primary
 * validator, optionally followed by secondary validators with the same MIME prefix; they are tried
 * in order until one accepts the file. The cache is built once, from the first rule definition
 * passed in, and shared by all later calls.
 */
using System;
using WelmeVio.Ransomware.FileFormats.Validators.Attributes;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Facades.Logging;
using System.Threading;
using WelmeVio.DependencyInjection;
using WelmeVio.Ransomware.Reflection;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using Ninject;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace WelmeVio.Ransomware.FileFormats.Validators.Common
{
    public class FileValidator : IFileValidator
    {
        /// <summary>
        /// Treated as the sign that the MIME map has no specific entry for an extension.
        /// </summary>
        private const string DefaultMimeType = "application/octet-stream";

        private readonly IAssemblyWrapper assemblyWrapper;
        private readonly ILoggingFacade loggingFacade;
        private readonly object validatorCacheLock = new object();
        /// <summary>
        /// The manual-reset event stays signalled once set, so after the cache exists every caller
        /// passes WaitOne without blocking.
        /// </summary>
        private readonly EventWaitHandle validatorCacheInitialized = new ManualResetEvent(false);
        /// <summary>
        /// Written once, under validatorCacheLock, and only read afterwards.
        /// </summary>
        private Dictionary<string, List<IFileFormatValidator>> validatorCache;

        public FileValidator(IAssemblyWrapper assemblyWrapper, ILoggingFacade loggingFacade)
        {
            this.assemblyWrapper = assemblyWrapper;
            this.loggingFacade = loggingFacade;
        }

        public bool ValidateFileContents(IFileInfoAdapter file, int? maxFileSizeBytes, IRuleDefinition ruleDefinition, CancellationToken cancellationToken)
        {
            // The first call builds the cache from this rule definition's include extensions and
            // later rule definitions are ignored. Extensions that only later rules add therefore
            // have no validators and throw InvalidDataException further down.
            InitializeValidatorCache(ruleDefinition);
            validatorCacheInitialized.WaitOne();

            // Empty files are accepted before any MIME lookup, so a zero-length file never throws
            // for an unknown extension.
            if (@file.Length == 0)
            {
                loggingFacade.Log($"Skipping validation of '{@file.FullName}' as it has a length of 0 bytes");
                return true;
            }

            string mimeType = MimeTypes.MimeTypeMap.GetMimeType(file.Extension);

            // An extension the MIME map doesn't know is an error, not a pass.
            if (mimeType == DefaultMimeType)
            {
                throw new InvalidDataException($"No MIME mapping exists for '{@file.Name}'");
            }

            return ValidateFileContents(file, maxFileSizeBytes, mimeType, cancellationToken);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void InitializeValidatorCache(IRuleDefinition ruleDefinition)
        {
            // Double-checked locking: this unlocked check skips the lock on every call after the
            // first. The second check inside the lock stops a thread that waited on the lock from
            // rebuilding the cache.
            if (validatorCache != null)
            {
                return;
            }

            lock (validatorCacheLock)
            {
                if (validatorCache != null)
                {
                    return;
                }

                // Missing filters or extension lists give an empty cache, so every later lookup
                // throws for its MIME type.
                validatorCache = GetValidatorCache(ruleDefinition.Filters?.Extension?.IncludeExtensions ?? Enumerable.Empty<string>());
            }

            // If GetValidatorCache throws, the field stays null and the event stays unset, so the
            // next call builds the cache again.
            validatorCacheInitialized.Set();
        }

        /// <summary>
        /// Builds one validator list per distinct MIME type. Example: .jpg and .jpeg both map to
        /// image/jpeg, so the ContainsKey check skips the second and only one list is built. An
        /// extension with no registered primary validator makes the whole build throw.
        /// </summary>
        private Dictionary<string, List<IFileFormatValidator>> GetValidatorCache(IEnumerable<string> extensions)
        {
            var cache = new Dictionary<string, List<IFileFormatValidator>>();
            // Takes every type in the executing assembly that implements IFileFormatValidator;
            // only types whose attribute lists a matching MIME type are later selected and
            // instantiated.
            var validatorTypes = assemblyWrapper.GetExecutingAssembly().GetTypes()
                                                .Where(t => t.GetInterfaces().Contains(typeof(IFileFormatValidator)))
                                                .ToList();

            foreach (var extension in extensions)
            {
                var mimeType = MimeTypes.MimeTypeMap.GetMimeType(extension);
                if (cache.ContainsKey(mimeType))
                {
                    continue;
                }

                var fileFormatValidators = new List<IFileFormatValidator>();
                foreach (var validator in GetValidatorTypesForMimeType(mimeType, validatorTypes))
                {
                    // The kernel supplies each validator's constructor dependencies, and the
                    // resulting instance is reused for every later file.
                    fileFormatValidators.Add((IFileFormatValidator)NinjectKernel.Instance.Get(validator));
                }

                cache.Add(mimeType, fileFormatValidators);
            }

            return cache;
        }

        /// <summary>
        /// Tries the primary validator and then any secondaries, returning true at the first
        /// acceptance and false only when every one rejects the file. A log line marks each
        /// fallback that follows a rejection.
        /// </summary>
        private bool ValidateFileContents(IFileInfoAdapter file, int? maxFileSizeBytes, string mimeType, CancellationToken cancellationToken)
        {
            bool partialValidationAttempt = false;
            // A MIME type is missing here when its extension was not in the first rule
            // definition's include list.
            if (!validatorCache.TryGetValue(mimeType, out List<IFileFormatValidator> validators))
            {
                throw new InvalidDataException(
                $"Cannot validate file '{@file.FullName}' as no file format validator exists for MIME type '{mimeType}'");
            }

            foreach (var validator in validators)
            {
                if (partialValidationAttempt)
                {
                    loggingFacade.Log($"Failed file format validation for '{file.FullName}' based on MIME type '{mimeType}' - attempting with secondary validator {validator.GetType().Name}");
                }

                if (validator.ValidateFileFormat(file, maxFileSizeBytes, cancellationToken))
                {
                    return true;
                }

                partialValidationAttempt = true;
            }

            return false;
        }

        /// <summary>
        /// The primary type comes first so it is tried first; secondaries are appended only if the
        /// primary's attribute enables partial matching.
        /// </summary>
        private IEnumerable<Type> GetValidatorTypesForMimeType(string mimeType, IEnumerable<Type> validatorTypes)
        {
            // Materialized once because both lookups below enumerate it.
            validatorTypes = validatorTypes.ToList();
            var primaryValidatorType = GetPrimaryValidatorTypeForMimeType(mimeType, validatorTypes, out bool enablePartialMimeTypeMatch);
            var validatorTypesForMimeType = new List<Type> { primaryValidatorType };
            if (enablePartialMimeTypeMatch)
            {
                validatorTypesForMimeType.AddRange(GetSecondaryValidatorTypesForMimeType(mimeType, validatorTypes, primaryValidatorType));
            }

            return validatorTypesForMimeType;
        }

        /// <summary>
        /// Requires exactly one validator type whose attribute lists the MIME type verbatim; none
        /// or several throw InvalidDataException. The partial-match flag is taken from the
        /// attribute that matched.
        /// </summary>
        private Type GetPrimaryValidatorTypeForMimeType(string mimeType, IEnumerable<Type> validatorTypes, out bool enablePartialMimeTypeMatch)
        {
            var matches = new List<Type>();
            enablePartialMimeTypeMatch = false;
            foreach (var validatorType in validatorTypes)
            {
                var validatorAttribute = GetFileFormatValidatorAttributes(validatorType).FirstOrDefault(a => a.MimeTypes.Contains(mimeType));
                if (validatorAttribute != null)
                {
                    matches.Add(validatorType);
                    enablePartialMimeTypeMatch = validatorAttribute.EnablePartialMimeTypeMatch;
                }
            }

            if (!matches.Any())
            {
                throw new InvalidDataException($"No primary validator registered for MIME type '{mimeType}'");
            }

            if (matches.Count > 1)
            {
                throw new InvalidDataException($"Multiple primary validators registered for MIME type '{mimeType}': ({string.Join(", ", matches.Select(t => t.Name))})");
            }

            return matches[0];
        }

        /// <summary>
        /// Collects every other validator type that has any MIME type starting with the text before
        /// '/'. Example: for image/png the prefix is image, so validators registered for image/bmp,
        /// image/gif and image/jpeg become fallbacks after the PNG one.
        /// </summary>
        private IEnumerable<Type> GetSecondaryValidatorTypesForMimeType(string mimeType, IEnumerable<Type> validatorTypes, Type primaryValidator)
        {
            var matches = new List<Type>();
            string mimePrefix = mimeType.Split('/')[0];
            foreach (var validatorType in validatorTypes.Where(v => v != primaryValidator))
            {
                if (GetFileFormatValidatorAttributes(validatorType).Any(a => a.MimeTypes.Any(m => m.StartsWith(mimePrefix))))
                {
                    matches.Add(validatorType);
                }
            }

            return matches;
        }

        private IEnumerable<FileFormatValidatorAttribute> GetFileFormatValidatorAttributes(Type validatorType)
        {
            // Inherited attributes count as well, because inherit is true.
            return validatorType.GetCustomAttributes(typeof(FileFormatValidatorAttribute), true).Cast<FileFormatValidatorAttribute>();
        }
    }
}
