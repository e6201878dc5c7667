using System;
using System.Collections.Generic;

using WelmeVio.Text.CStyleExpressions;


namespace WelmeVio.BA.WinImage
{
	[Serializable]
	public class GetVirtualMachinesParser : AbstractParser
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="os"></param>
		public GetVirtualMachinesParser(OperatingSystem os) : base(os)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="os"></param>
		/// <param name="culture"></param>
		public GetVirtualMachinesParser(OperatingSystem os, string culture) : base(os, culture)
		{
		}

		/// <summary>
		/// Return the virtual machines listed in the log
		/// </summary>
		/// <param name="log"></param>
		/// <returns></returns>
		public VirtualMachine[] ParseLog(string log)
		{			
			CStyleMatch m = null;
			
			// try to match the english copyright message to determine an appropriate match for 
			// the current wbadmin culture
			try
            {
                this.TryToMatchStringsAgainstCopyrightMessage(log);
            }
            catch (MissingWbadminLanguageFileException)
            {
                return new VirtualMachine[0];
            }

			if (GetVirtualMachinesParser.strings != null)
			{
			    Console.Out.WriteLine(log);
			    CStyleMatch[] matches = this.Matches(GetVirtualMachinesParser.strings.virtualMachine, log);
			    List<VirtualMachine> virtualMachines = new List<VirtualMachine>();
			    VirtualMachine ver;
			    for (int i = 0; i < matches.Length; i++)
			    {
				    m = matches[i];
                    
                    // regardless of whether the backup wwas performed locally, or remotely 
                    // a unique id will never be output in this step
				    if (m.Parameters.Length < 4)
				    {
					    ver = new VirtualMachine(m.Parameters[0], m.Parameters[1], m.Parameters[2], 0);
				    }
                    else if (m.Parameters.Length < 6)
				    {
                        ver = new VirtualMachine(m.Parameters[1], m.Parameters[2], m.Parameters[3], 0);
                    }
                    else
                    {
                        continue;
				    }

				    virtualMachines.Add(ver);
			    }

			    return virtualMachines.ToArray();
			}

			return new VirtualMachine[0];
		}
	}
}
