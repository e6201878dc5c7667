/*
 * Immutable description of one patch: its id, text, the version and date it was issued against,
 * whether it can be turned off, and its default when no override is set. The constructor rejects
 * empty ids and ids containing a dot; other values are stored unchecked.
 */
using System;

namespace WelmeVio.Patches
{
    public sealed class PatchRegistration
    {
        public string Id { get; }
        public string Description { get; }
        public string IssuedAgainstVersion { get; }
        public DateTime IssuedDate { get; }
        public bool IsRevertible { get; }
        public bool DefaultEnabled { get; }

        public PatchRegistration(
            string id,
            string description,
            string issuedAgainstVersion,
            DateTime issuedDate,
            bool isRevertible,
            bool defaultEnabled = true)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Patch id must not be null or empty.", "id");
            }
            // A dot would break PatchManager's mapping of override names back to ids, which cuts
            // each value name at its first dot.
            if (id.IndexOf('.') >= 0)
            {
                throw new ArgumentException(
                    "Patch id '" + id + "' must not contain '.' - use dashes (e.g. BAFIX-123).",
                    "id");
            }
            Id = id;
            Description = description;
            IssuedAgainstVersion = issuedAgainstVersion;
            IssuedDate = issuedDate;
            IsRevertible = isRevertible;
            DefaultEnabled = defaultEnabled;
        }
    }
}
