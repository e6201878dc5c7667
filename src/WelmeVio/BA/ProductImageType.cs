/*
 * Names two product logo images; Logo48 is 0 and Logo32 is 1.
 */
namespace WelmeVio.BA {
  namespace Images {
    public enum ProductImageType {
	    Logo48,
	    Logo32,
    };
  }
}
