/*
 * Handles the STRU command for a file, record or page structure. The constructor rejects undefined
 * enum values. After a success reply, the choice is stored in the command channel's DataFormat, so
 * later transfers use the structure the server accepted.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class StructureFtpCommand : FtpCommand
	{
		private StructureType m_type;

		public StructureFtpCommand(StructureType type)
		{
			if (!Enum.IsDefined(typeof(StructureType), type))
				throw new ArgumentException("Invalid structure type.", "type");
			m_type = type;
		}

		protected StructureFtpCommand(StructureFtpCommand template) : base(template)
		{
			m_type = template.m_type;
		}

		public StructureType Type
		{
			get { return m_type; }
		}
		public override BaseFtpCommand GetCopy()
		{
			return new StructureFtpCommand(this);
		}

		public override string ToString()
		{
			string command = "STRU ";
			// File maps to "F", Record to "R" and Page to "P". Any other value throws instead of
			// sending bad text.
			switch (m_type)
			{
				case StructureType.File:
					command += "F"; // Default
					break;
				case StructureType.Record:
					command += "R";
					break;
				case StructureType.Page:
					command += "P";
					break;
				default:
					throw new FtpInternalException("Invalid structure type.");
			}
			return command;
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply (commandChannel, reply);
			// The shared format is set only after the base handler accepts the reply.
			commandChannel.DataFormat.StructureType = m_type;
		}
	}
}
