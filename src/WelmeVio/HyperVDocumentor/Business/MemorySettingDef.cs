/*
 * Holds the one integer that GuestVmConfig.SelfPopulate reads from the MemorySetting.Memory key.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    public class MemorySettingDef
    {
        private int _memory;

        public int Memory
        {
            get { return _memory; }
            set { _memory = value; }
        }
    }
}
