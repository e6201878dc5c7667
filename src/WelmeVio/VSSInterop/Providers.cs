/*
 * Classifies VSS provider GUIDs. It holds fixed well-known Microsoft provider IDs and four
 * hard-coded third-party IDs that count as conflicting with Hyper-V. That conflict set is extended
 * by the list CustomProviders loads from the machine settings.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public static class Providers
    {
        // well-known providers
        public static readonly Guid MicrosoftSystem = new Guid( "{b5946137-7b9f-4925-af80-51abd60b20d5}" );
        public static readonly Guid MicrosoftFileshare = new Guid( "{89300202-3cec-4981-9171-19f59559e0f2}" );
        public static readonly Guid MicrosoftCSV = new Guid( "{400a2ff4-5eb1-44b0-8a05-1fcac0bcf9ff}" );
        public static readonly Guid MicrosoftHyperVIC = new Guid( "{74600e39-7dc5-4567-a03b-f091d6c7b092}" );

        // Hyper-V conflicts with
        public static readonly Guid StorageCraft = new Guid( "{24602736-bed9-4619-91b0-243447c6409c}" );
        public static readonly Guid Acronis = new Guid( "{f5dbcc43-b847-494e-8083-f030501da611}" );
        public static readonly Guid Symantec = new Guid( "{262b716e-bb23-41b5-aaef-e2c15e767167}" );
        public static readonly Guid EaseUS = new Guid( "{5d46d1e1-2958-46fb-a72d-c30272fa045b}" );

        // settings-stored well-known conflicting providers
        public static bool IsConflicting( Guid guid )
        {
            // Tests the four fixed GUIDs first, so CustomProviders.Instance and its settings file
            // are only touched for any other GUID.
            return guid == StorageCraft || guid == Acronis || guid == Symantec || guid == EaseUS
                || CustomProviders.Instance.IsConflicting( guid );
        }

        public static bool IsConflictingOrHyperVIC( Guid guid )
        {
            // Also flags MicrosoftHyperVIC, which IsConflicting alone returns false for.
            return guid == MicrosoftHyperVIC || IsConflicting( guid );
        }
    }
}
