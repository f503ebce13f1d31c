/*
 * Defines a fixed set of named Xamarin.Forms colors, grouped into a main palette, a reports accent
 * palette and a graph palette. Each color is parsed once from a hex string by Color.FromHex when
 * the static class is first used. Views read the fields directly, and nothing here computes or
 * selects a color.
 */
namespace ActionCenter.Views
{
	#region Using directives

	using Xamarin.Forms;

	#endregion

	#region Public class TALBEVIAColors : Contains the final MarketingName - Hex Code pairs.

	/// <summary>
	/// The colors are public static fields that are not readonly, so an assignment from anywhere
	/// changes the color every later reader sees.
	/// </summary>
	public static class TALBEVIAColors
	{
		// Main Palette
		public static Color MainLogoBlue = Color.FromHex("#00338D");
		public static Color MainLogoYellow = Color.FromHex("#FCD900");
		public static Color WebLightBlue = Color.FromHex("#DAE3EA");
		public static Color WebDarkBlue = Color.FromHex("#51626F");
		public static Color WebGray = Color.FromHex("#E0E1DD");

		// Reports Accent Palette
		public static Color Reports_WaterBlue = Color.FromHex("#0098DB");
		/// <summary>
		/// Each reports accent uses the same hex code as the graph color of the same name; for
		/// example, Reports_ElectricYellow and Graph_ElectricYellow are both #FADC41. The fields
		/// are still separate, so changing one palette's entry leaves the other unchanged.
		/// </summary>
		public static Color Reports_ElectricYellow = Color.FromHex("#FADC41");
		public static Color Reports_GasGreen = Color.FromHex("#48A23F");
		public static Color Reports_SewerPurple = Color.FromHex("#80379B");
		public static Color Reports_TrashGray = Color.FromHex("#7E7F74");

		// Graph Palette
		public static Color Graph_PaleGreen = Color.FromHex("#D0DEBB");
		public static Color Graph_Other2Green = Color.FromHex("#78D64B");
		public static Color Graph_GasGreen = Color.FromHex("#48A23F");
		public static Color Graph_CentralServiceGreen = Color.FromHex("#00843D");
		public static Color Graph_PestControlGreen = Color.FromHex("#275D38");
		public static Color Graph_PaleYellow = Color.FromHex("#F5E1A4");
		public static Color Graph_ElectricYellow = Color.FromHex("#FADC41");
		public static Color Graph_HeatingYellow = Color.FromHex("#F2A900");
		public static Color Graph_Orange = Color.FromHex("#FF6900");
		public static Color Graph_PercentBaseChangeOrange = Color.FromHex("#9E5330");
		public static Color Graph_Other1PaleGray = Color.FromHex("#E5E1E6");
		public static Color Graph_InternetGray = Color.FromHex("#B2A8A2");
		public static Color Graph_TelephoneGray = Color.FromHex("#9EA2A2");
		public static Color Graph_BoilerGray = Color.FromHex("#BABBB1");
		public static Color Graph_TrashGray = Color.FromHex("#7E7F74");
		public static Color Graph_CableMaroon = Color.FromHex("#672146");
		public static Color Graph_EmergencyRed = Color.FromHex("#DA291C");
		public static Color Graph_Other4Purple = Color.FromHex("#A20067");
		public static Color Graph_SewerPurple = Color.FromHex("#80379B");
		public static Color Graph_DeepPurple = Color.FromHex("#563D82");
		public static Color Graph_CoolingPaleBlue = Color.FromHex("#C6DAE7");
		public static Color Graph_SkyBlue = Color.FromHex("#8BB8E8");
		public static Color Graph_WaterBlue = Color.FromHex("#0098DB");
		public static Color Graph_PropaneBlue = Color.FromHex("#0047BB");
		public static Color Graph_OtherDarkBlue = Color.FromHex("#171C8F");
	}

	#endregion
}
