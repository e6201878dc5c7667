/*
 * Builds the list of known patch registrations once, in the static constructor, and exposes it
 * read-only as All, which PatchManager treats as the full set of patch ids. The list holds three
 * test registrations only when the TestPatches flag under the base registry key is set; otherwise
 * it stays empty.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Patches
{
    public static class PatchCatalog
    {
        public static readonly IReadOnlyList<PatchRegistration> All;

        static PatchCatalog()
        {
            List<PatchRegistration> patches = new List<PatchRegistration>();

            // ReadBoolFlag returns null when the read fails, so comparing with true leaves test
            // patches out for an absent, false or unreadable flag.
            if (PatchManager.ReadBoolFlag(PatchManager.BaseKeyPath, "TestPatches") == true)
            {
                patches.Add(new PatchRegistration(
                    "BAFIX-TEST-001",
                    "Test revertible fix. Verifies enable/disable flow in Troubleshooting UI.",
                    "15.0.4",
                    new DateTime(2026, 6, 1),
                    isRevertible: true,
                    defaultEnabled: true));

                patches.Add(new PatchRegistration(
                    "BAFIX-TEST-002",
                    "Test non-revertible fix. Verifies 'Always active' status and 'Cannot be disabled.' label.",
                    "15.0.4",
                    new DateTime(2026, 6, 1),
                    isRevertible: false,
                    defaultEnabled: true));

                patches.Add(new PatchRegistration(
                    "BAFIX-TEST-003",
                    "Test revertible fix. Verifies enable/disable flow in Troubleshooting UI.",
                    "15.0.4",
                    new DateTime(2026, 6, 1),
                    isRevertible: true,
                    defaultEnabled: true));
            }

            All = patches.AsReadOnly();
        }
    }
}
