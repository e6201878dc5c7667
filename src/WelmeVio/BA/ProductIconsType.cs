namespace WelmeVio.BA {
	namespace Images {
		/// <summary>
		/// The icons are told apart only by ordinal: PrineRex is 0 and PrineRexReport is 1.
		/// </summary>
		public enum ProductIconsType {
			PrineRex,
			PrineRexReport
		}
	}
}
