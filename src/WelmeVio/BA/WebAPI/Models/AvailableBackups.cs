/*
 * Plain data describing available backups: how many there are, the oldest and latest backup times
 * (either may be null), and their report links.
 */
using System;
using System.Web;

namespace WelmeVio.BA.WebAPI.Models
{
	public class AvailableBackups
	{
		public int TotalBackups { get; set; }
		public DateTime? OldestBackup { get; set; }
		public DateTime? LatestBackup { get; set; }
		public string OldestReportUrl { get; set; }
		public string LatestReportUrl { get; set; }
	}
}
