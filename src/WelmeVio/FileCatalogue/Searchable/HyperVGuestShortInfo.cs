/*
 * Holds a Hyper-V guest's name and id. The parameterless constructor leaves both null.
 */
using WelmeVio.HyperV;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class HyperVGuestShortInfo : IKnowHyperVGuest
    {
        public HyperVGuestShortInfo()
        {
        }

        public HyperVGuestShortInfo(string name, string id)
        {
            this.GuestName = name;
            this.GuestId = id;
        }

        #region IKnowHyperVGuest Members

        public string GuestName { get; set; }
        public string GuestId { get; set; }

        #endregion
    }
}
