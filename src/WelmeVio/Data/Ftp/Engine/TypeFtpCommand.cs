/*
 * Handles the TYPE command from a representation type plus an option, and validates both enums at
 * construction. ToString maps them to protocol letters. A success reply copies both values into
 * the command channel's DataFormat, so later data handling sees the representation the server
 * accepted.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class TypeFtpCommand : FtpCommand
	{
		private RepresentationType m_format;
		private RepresentationTypeOption m_option;

		public TypeFtpCommand(RepresentationType format, RepresentationTypeOption option)
		{
			if (!Enum.IsDefined(typeof(RepresentationType), format))
				throw new ArgumentException("Invalid encoding format.", "format");
			if (!Enum.IsDefined(typeof(RepresentationTypeOption), option))
				throw new ArgumentException("Invalid encoding format option.", "option");
			m_format = format;
			m_option = option;
		}

		public TypeFtpCommand(RepresentationType format) : this(format, RepresentationTypeOption.Default)
		{
		}

		protected TypeFtpCommand(TypeFtpCommand template) : base(template)
		{
			m_format = template.m_format;
			m_option = template.m_option;
		}

		public RepresentationType Format
		{
			get { return m_format; }
		}

		public RepresentationTypeOption Option
		{
			get { return m_option; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new TypeFtpCommand(this);
		}

		public override string ToString()
		{
			string command = "TYPE ";

			// The option letter is appended only for Ascii. For example, Ascii with NonPrint gives
			// "TYPE A N", and Ascii with Default gives "TYPE A". Binary always gives "TYPE I"
			// whatever the option is. Values with no case throw FtpInternalException.
			switch (m_format)
			{
				case RepresentationType.Ascii:
					command += m_format == RepresentationType.Ascii ? "A" : "E";
					switch (m_option)
					{
						case RepresentationTypeOption.Default:
							break;
						case RepresentationTypeOption.NonPrint:
							command += " N";
							break;
						case RepresentationTypeOption.TelnetFormatEffectors:
							command += " T";
							break;
						case RepresentationTypeOption.CarriageControl:
							command += " C";
							break;
						default:
							throw new FtpInternalException("Invalid property values");
					}
					break;
				case RepresentationType.Binary:
					command += "I";
					break;
				default:
					throw new FtpInternalException("Invalid property values");
			}
			return command;
		}

		/// <summary>
		/// Both fields are written after the base handler accepts the reply, so the shared format
		/// is never updated on an error.
		/// </summary>
		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply (commandChannel, reply);
			commandChannel.DataFormat.RepresentationType = m_format;
			commandChannel.DataFormat.RepresentationTypeOption = m_option;
		}
	}
}
