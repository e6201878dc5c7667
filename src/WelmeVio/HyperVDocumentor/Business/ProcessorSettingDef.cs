/*
 * Holds processor settings as five independent values; each property reads and writes its own
 * private field, and nothing is derived or checked between them.
 */
using System.Xml.Serialization;
namespace WelmeVio.HyperVDocumentor.Business
{
    /// <summary>
    /// When this class is the root of an XmlSerializer document, its element is named
    /// ProcessorSetting rather than the class name.
    /// </summary>
    [XmlRoot(ElementName = "ProcessorSetting")]
    public class ProcessorSettingDef
    {
        #region Variables
        private int _numOfProcessors;
        /// <summary>
        /// The two percentages are plain ints; neither setter limits them to 0–100 or keeps the
        /// reserve below the limit.
        /// </summary>
        private int _virtualMachineReservePercent;
        private int _virtualMachineLimitPercent;
        private int _relativeWeight;
        /// <summary>
        /// Defaults to false, just as the ints default to 0, until a setter runs.
        /// </summary>
        private bool _limiteProcessorFunctionality;
        #endregion


        #region Properties
        public int NumOfProcessors
        {
            get
            {
                return _numOfProcessors;
            }
            set
            {
                _numOfProcessors = value;
            }
        }

        public int VirtualMachineReservePercent
        {
            get
            {
                return _virtualMachineReservePercent;
            }
            set
            {
                _virtualMachineReservePercent = value;
            }
        }

        public int VirtualMachineLimitPercent
        {
            get
            {
                return _virtualMachineLimitPercent;
            }
            set
            {
                _virtualMachineLimitPercent = value;
            }
        }

        public int RelativeWeight
        {
            get
            {
                return _relativeWeight;
            }
            set
            {
                _relativeWeight = value;
            }
        }

        public bool LimiteProcessorFunctionality
        {
            get
            {
                return _limiteProcessorFunctionality;
            }
            set
            {
                _limiteProcessorFunctionality = value;
            }
        }
    
        #endregion
    }
}
