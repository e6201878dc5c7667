/*
 * Pairs a status description with an operational flag; the constructor sets both and the
 * properties allow later changes.
 */
using System;

namespace WelmeVio.DB
{
	[Serializable]
	public class DatabaseStatus
	{
		private string description;
		private bool isOperational;

		public string Description
		{
			get { return description; }
			set { description = value; }
		}
		public bool IsOperational
		{
			get { return isOperational; }
			set { isOperational = value; }
		}

		public DatabaseStatus(string statusDescription, bool isOperational)
		{
			description = statusDescription;
			this.isOperational = isOperational;
		}
	}
}
