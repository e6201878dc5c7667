/*
 * Builds the SMNT command with a mount path. The main constructor rejects a null or empty path,
 * and the copy constructor carries the path into copies made by GetCopy.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class StructureMountFtpCommand : FtpCommand
	{
		private string m_mountPath = String.Empty;

		/// <summary>
		/// These checks guarantee that the command text has a path after "SMNT ".
		/// </summary>
		public StructureMountFtpCommand(string mountPath)
		{
			if (mountPath == null)
				throw new ArgumentNullException("mountPath");
			if (mountPath.Length == 0)
				throw new ArgumentException("The mount pathname cannot be empty.", "mountPath");
			m_mountPath = mountPath;
		}

		public StructureMountFtpCommand() : this(String.Empty)
		{
		}

		protected StructureMountFtpCommand(StructureMountFtpCommand template) : base(template)
		{
			m_mountPath = template.m_mountPath;
		}

		public string MountPath
		{
			get { return m_mountPath; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new StructureMountFtpCommand(this);
		}

		public override string ToString()
		{
			return "SMNT " + m_mountPath;
		}
	}
}
