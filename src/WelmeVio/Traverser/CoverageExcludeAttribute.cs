/// <summary>
/// Marker attribute with no members, applied to the overlay struct in Converters.
/// </summary>
public class CoverageExcludeAttribute : System.Attribute {
	public CoverageExcludeAttribute ()
	{
	}
}
