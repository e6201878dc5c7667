using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Lists a folder: the ASCII type, the data connection, then LIST or NLST. With parsers the
	/// lines are read into items; without them only the raw lines are kept.
	/// </summary>
	internal class ListFtpCommandSequence : FtpCommandSequence
	{
		private FtpListingParserList m_parsers;
		private StringList m_lines = new StringList();
		private FtpItemInfoList m_items = new FtpItemInfoList();

		public ListFtpCommandSequence(ListFtpCommand listCommand, IProvideFtpCommands commandProvider)
			: this(listCommand, commandProvider, null)
		{
		}

		public ListFtpCommandSequence(ListFtpCommand listCommand, IProvideFtpCommands commandProvider, FtpListingParserList parsers)
			: base(new BaseFtpCommand[] {
				CheckProvider(commandProvider).GetTypeCommand(true),
				commandProvider.GetDataCommand(),
				listCommand
			})
		{
			if (listCommand == null)
				throw new ArgumentNullException("listCommand");

			m_parsers = parsers;
		}

		protected ListFtpCommandSequence(ListFtpCommandSequence template) : base(template)
		{
			m_parsers = template.m_parsers;
		}

		private static IProvideFtpCommands CheckProvider(IProvideFtpCommands commandProvider)
		{
			if (commandProvider == null)
				throw new ArgumentNullException("commandProvider");

			return commandProvider;
		}

		/// <summary>
		/// The listing's lines as the server sent them.
		/// </summary>
		public StringList Lines
		{
			get { return m_lines; }
		}

		/// <summary>
		/// The listing's items (empty when the sequence was made without parsers).
		/// </summary>
		public FtpItemInfoList Items
		{
			get { return m_items; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new ListFtpCommandSequence(this);
		}

		protected override bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
		{
			ListFtpCommand listCommand = command as ListFtpCommand;
			if (listCommand != null)
			{
				m_lines = listCommand.Lines;

				if (m_parsers != null)
					m_items = m_parsers.Parse(m_lines);
			}

			return base.OnCommandCompleted(command, reply);
		}
	}

	/// <summary>
	/// Deletes a folder with everything it holds: lists it, deletes its files, deletes its
	/// subfolders the same way, then removes it.
	/// </summary>
	internal class DeleteFolderFtpCommandSequence : FtpCommandSequence
	{
		private string m_folder;
		private IProvideFtpCommands m_commandProvider;
		private FtpListingParserList m_parsers;

		public DeleteFolderFtpCommandSequence(string folder, IProvideFtpCommands commandProvider, FtpListingParserList parsers)
			: base(new BaseFtpCommand[] { new ListFtpCommandSequence(new ListFtpCommand(CheckFolder(folder), false), commandProvider, parsers) })
		{
			m_folder = folder.TrimEnd('/');
			m_commandProvider = commandProvider;
			m_parsers = parsers;
		}

		protected DeleteFolderFtpCommandSequence(DeleteFolderFtpCommandSequence template) : base(template)
		{
			m_folder = template.m_folder;
			m_commandProvider = template.m_commandProvider;
			m_parsers = template.m_parsers;
		}

		private static string CheckFolder(string folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			if (folder.Length == 0)
				throw new ArgumentException("The folder name cannot be empty.", "folder");

			return folder;
		}

		public override BaseFtpCommand GetCopy()
		{
			return new DeleteFolderFtpCommandSequence(this);
		}

		protected override bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
		{
			ListFtpCommandSequence listing = command as ListFtpCommandSequence;
			if (listing != null)
			{
				foreach (FtpItemInfo item in listing.Items)
				{
					string path = m_folder + "/" + item.Name;

					if (item.Type == FtpItemType.Folder)
						AddCommand(new DeleteFolderFtpCommandSequence(path, m_commandProvider, m_parsers));
					else
						AddCommand(new DeleteFileFtpCommand(path));
				}

				AddCommand(new RemoveFolderFtpCommand(m_folder));
			}

			return base.OnCommandCompleted(command, reply);
		}
	}
}
