/*
 * Extension helpers on DTOs that carry a MachineId string. They recognise or set the reserved ids
 * "all" and "allsites", and they convert a DTO or a Machine into a MachineId value.
 */
using WelmeVio.Functional;

namespace WelmeVio.BA.WebServices.Api
{
    public static class MachineIdExtensions
    {
        private static readonly string broadcastMachineId = "all";
        private static readonly string broadcastAllSitesId = "allsites";

        /// <summary>
        /// This is an exact, case-sensitive match, so "All" is not taken as the reserved id.
        /// </summary>
        public static bool HasBroadcastMachineId(this IHasMachineId x)
        {
            return x.MachineId == broadcastMachineId;
        }

        public static void SetBroadcastMachineId(this IHasMachineId x)
        {
            x.MachineId = broadcastMachineId;
        }

        public static bool HasBroadcastAllSitesId(this IHasMachineId x)
        {
            return x.MachineId == broadcastAllSitesId;
        }

        public static MachineId GetMachineId(this IHasMachineId x)
        {
            return MachineId.FromDto(x);
        }

		public static MachineId GetMachineId(this Machine x)
		{
			return MachineId.FromMachine(x);
		}

    }
}
