namespace WelmeVio.BA.Restore.Reporting
{
	/// <summary>
	/// Restore report component interface
	/// </summary>
	public interface IReportComponent
	{
		/// <summary>
		/// Gets or sets the width of the first column in characters 
		/// </summary>
		/// <value>Value of column width</value>
		int Column1Width {get; set;}
		/// <summary>
		/// Gets or sets the width of the second column in characters 
		/// </summary>
		/// <value>Value of column width</value>
		int Column2Width {get; set;}
		/// <summary>
		/// Gets or sets the restore result.
		/// </summary>
		/// <value>The result.</value>
		Images.ResultImagesType Result {get; set;}
		/// <summary>
		/// Gets or sets the component category.
		/// </summary>
		/// <value>The category.</value>
		string Category {get;set;}
	}
}
