using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelmeVio.HyperVDocumentor.Business
{
    /// <summary>
    /// Models BIOS settings under a root element named BiosSetting: a flag for NumLock at boot and
    /// an ordered list of boot devices.
    /// </summary>
    [XmlRoot(ElementName="BiosSetting")]
    public class BiosSettingDef
    {
        /// <summary>
        /// The boot list is created here and is never replaced, because the property has no setter.
        /// </summary>
        public BiosSettingDef()
        {
            _bootOrder = new List<BootDeviceDef>();
        }

        private bool _numLockOnBoot;
        private readonly List<BootDeviceDef> _bootOrder;

        [XmlElement(ElementName="NumLockOnBoot")]
        public bool NumLockOnBoot
        {
            get
            {
                return _numLockOnBoot;
            }
            set
            {
                _numLockOnBoot = value;
            }
        }

        /// <summary>
        /// Each entry is written as a Boot element inside BootOrder.
        /// </summary>
        [XmlArrayItem("Boot", Type = typeof(BootDeviceDef))]
        public List<BootDeviceDef> BootOrder
        {
            get
            {
                return _bootOrder;
            }
        }
    }

    /// <summary>
    /// Stores a boot device's name with an explicit order number. Nothing here keeps that number in
    /// step with the device's position in BootOrder.
    /// </summary>
    public class BootDeviceDef
    {
        private string _bootDeviceName;
        private int _bootDeviceOrder;

        public int BootDeviceOrder
        {
            get { return _bootDeviceOrder; }
            set { _bootDeviceOrder = value; }
        }

        public string BootDeviceName
        {
            get { return _bootDeviceName; }
            set { _bootDeviceName = value; }
        }
    }
}
