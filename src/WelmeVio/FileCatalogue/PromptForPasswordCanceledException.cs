/*
 * An OperationCanceledException subtype for a cancelled password prompt; its serialization
 * constructor rebuilds it from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Core;
using WelmeVio.Data;

namespace WelmeVio.FileCatalogue
{
	[Serializable]
	public class PromptForPasswordCanceledException : OperationCanceledException
	{
		public PromptForPasswordCanceledException()
			: base()
		{
		}

		public PromptForPasswordCanceledException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}
	}
}
