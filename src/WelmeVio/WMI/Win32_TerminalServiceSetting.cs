/*
 * Reads and changes the terminal services connection setting through the dynamic WMI base class,
 * using dynamic calls on itself. Changes go through SetAllowTSConnections, which reads the current
 * value first and calls the WMI method only when it differs.
 */
using WelmeVio.IO;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Management;

namespace WelmeVio.WMI
{
    public class Win32_TerminalServiceSetting : WMIDynamicObject<Win32_TerminalServiceSetting>
    {
        public Win32_TerminalServiceSetting()
            : base(WMIHelper.WMIScope_Local_TerminalServices, WMIHelper.WMIClass_Win32_TerminalServiceSetting)
        {

        }



        public bool AllowTSConnections
        {
            get
            {
                dynamic _this = this;
                object rawValue = _this.WMI_AllowTSConnections;
                // Convert.ToUInt32 maps a null value to 0, so a missing value reads as false. Any
                // value other than 1 also reads as false.
                uint numericValue = Convert.ToUInt32(rawValue);
                return (numericValue == 1);
            }
        }

        public void SetAllowTSConnections(bool AllowTSConnections, bool ModifyFirewallException)
        {
            // The WMI method is called only when the requested value differs from the current one.
            if (GetAllowTSConnections() != AllowTSConnections)
            {
                dynamic _this = this;
                // Both flags are sent as 1 or 0, passed by name.
                _this.WMI_SetAllowTSConnections(AllowTSConnections: (AllowTSConnections ? 1 : 0), ModifyFirewallException: (ModifyFirewallException ? 1 : 0));
            }
        }

        public bool GetAllowTSConnections()
        {
            dynamic _this = this;
            // The call goes through dynamic dispatch on the public property, so binding and the
            // conversion back to bool happen at run time.
            return _this.AllowTSConnections;
        }

    }
}
