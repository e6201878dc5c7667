/*
 * Holds the fixed table of AWS region codes and their display names, in two parallel read-only
 * lists. The static constructor first loads localized values into the English default name fields
 * and then builds the CloudRegion list from those fields. The code list is projected from the
 * region list in the same order. Both lists are set up once, when the type is first used, and are
 * then shared by every caller.
 */
using System.Collections.Generic;
using WelmeVio.Cloud;
using WelmeVio.Globalization;
using System.Linq;

namespace WelmeVio.BA.CloudCity.Destinations
{
    public class AmazonS3Regions
    {
        /// <summary>
        /// Each LocalizedSettingAttribute field starts with an English default. It may be replaced
        /// during LocalizedSettings.Load, and its value at the moment InitializeAwsRegions runs
        /// becomes the Name of the matching region. Field order does not matter, because only the
        /// order of the list in InitializeAwsRegions is exposed.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsRegionName_USEastNVirginia = "US East (N. Virginia)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_USEastOhio = "US East (Ohio)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_USWestNCalifornia = "US West (N. California)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_USWestOregon = "US West (Oregon)";

        /// <summary>
        /// The two Canada names map to ca-central-1 and ca-west-1.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsRegionName_CanadaCentral = "Canada (Central)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_CanadaWestCalgary = "Canada West (Calgary)";

        /// <summary>
        /// The Asia Pacific names cover the ap-northeast, ap-southeast, ap-south and ap-east codes.
        /// Osaka, for example, pairs with ap-northeast-3 and Hyderabad with ap-south-2.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificMumbai = "Asia Pacific (Mumbai)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificSeoul = "Asia Pacific (Seoul)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificSingapore = "Asia Pacific (Singapore)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificSydney = "Asia Pacific (Sydney)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificTokyo = "Asia Pacific (Tokyo)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificOsaka = "Asia Pacific (Osaka)";

        /// <summary>
        /// The EU names map to the eu-north, eu-central, eu-west and eu-south codes. Zurich, for
        /// example, is eu-central-2 and Spain is eu-south-2.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsRegionName_EUNorthStockholm = "EU (Stockholm)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_EUFrankfurt = "EU (Frankfurt)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_EUIreland = "EU (Ireland)";
        [LocalizedSettingAttribute]
        private static string lsRegionName_EULondon = "EU (London)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_EUSouthMilan = "EU South (Milan)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_EUParis = "EU (Paris)";

        [LocalizedSettingAttribute]
        private static string lsRegionName_SouthAmericaSaoPaulo = "South America (São Paulo)";

		/// <summary>
		/// The China North and North West names are used for cn-north-1 and cn-northwest-1.
		/// </summary>
		[LocalizedSettingAttribute]
        private static string lsRegionName_ChinaNorthBeijing = "China North (Beijing)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_ChinaNorthWestNingxia = "China North West (Ningxia)";

        [LocalizedSettingAttribute]
        private static string lsRegionName_IsraelTelAviv = "Israel (Tel Aviv)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_MexicoCentral = "Mexico (Central)";

		[LocalizedSettingAttribute]
        private static string lsRegionName_MiddleEastSouthBahrain = "Middle East (Bahrain)";

		[LocalizedSettingAttribute]
        private static string lsRegionName_AfricaCapeTown = "Africa (Cape Town)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificHongKong = "Asia Pacific (Hong Kong)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificHyderabad = "Asia Pacific (Hyderabad)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificJakarta = "Asia Pacific (Jakarta)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificMalaysia = "Asia Pacific (Malaysia)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificMelbourne = "Asia Pacific (Melbourne)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificNewZealand = "Asia Pacific (New Zealand)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificTaipei = "Asia Pacific (Taipei)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AsiaPacificThailand = "Asia Pacific (Thailand)";

		[LocalizedSettingAttribute]
        private static string lsRegionName_EUSouthSpain = "EU South (Spain)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_EUZurich = "EU (Zurich)";

		[LocalizedSettingAttribute]
        private static string lsRegionName_MiddleEastUAE = "Middle East (UAE)";

		/// <summary>
		/// The two GovCloud names are used for us-gov-east-1 and us-gov-west-1, the last two
		/// entries of the list.
		/// </summary>
		[LocalizedSettingAttribute]
        private static string lsRegionName_AWSGovCloudUSEast = "AWS GovCloud (US-East)";
		[LocalizedSettingAttribute]
        private static string lsRegionName_AWSGovCloudUSWest = "AWS GovCloud (US-West)";

        /// <summary>
        /// Filled only by InitializeAwsRegions. Because the static constructor runs before any
        /// static member is read, callers never see it null.
        /// </summary>
        private static IList<string> _regionCodes;
        /// <summary>
        /// Index i here always matches Regions[i].Code. For example, RegionCode[0] and
        /// Regions[0].Code are both "af-south-1".
        /// </summary>
        public static IList<string> RegionCode
        {
            get
            {
                return _regionCodes;
            }
        }

        /// <summary>
        /// Read-only wrapper around the list built in InitializeAwsRegions. Calling Add or Remove
        /// on it throws NotSupportedException.
        /// </summary>
        private static IList<CloudRegion> _regions;
        /// <summary>
        /// Entries appear in the order written in InitializeAwsRegions, and anything that lists
        /// regions shows them in that order.
        /// </summary>
        public static IList<CloudRegion> Regions
        {
            get
            {
                return _regions;
            }
        }

        /// <summary>
        /// Load must run before InitializeAwsRegions. If the order were reversed, each CloudRegion
        /// would capture the English defaults, and localized names loaded afterwards would not
        /// reach the already built list.
        /// </summary>
        static AmazonS3Regions()
        {
            LocalizedSettings.Load(typeof(AmazonS3Regions));

            InitializeAwsRegions();
        }

        /// <summary>
        /// _regions must be assigned before _regionCodes, because the codes are projected from it.
        /// The names are copied into the CloudRegion objects here, so later changes to the static
        /// fields do not alter the list.
        /// </summary>
        private static void InitializeAwsRegions()
        {
            // The 38 entries are grouped by code prefix but not strictly sorted: ap-southeast
            // comes before ap-south, and eu-north before eu-central. Keep this in mind when adding
            // a region, because the position sets both the display order and the index in
            // RegionCode.
            _regions = new List<CloudRegion>
            {
                new CloudRegion("af-south-1", lsRegionName_AfricaCapeTown),
                new CloudRegion("ap-east-1", lsRegionName_AsiaPacificHongKong),
                new CloudRegion("ap-east-2", lsRegionName_AsiaPacificTaipei),
                new CloudRegion("ap-northeast-1", lsRegionName_AsiaPacificTokyo),
                new CloudRegion("ap-northeast-2", lsRegionName_AsiaPacificSeoul),
                new CloudRegion("ap-northeast-3", lsRegionName_AsiaPacificOsaka),
                new CloudRegion("ap-southeast-1", lsRegionName_AsiaPacificSingapore),
                new CloudRegion("ap-southeast-2", lsRegionName_AsiaPacificSydney),
                new CloudRegion("ap-southeast-3", lsRegionName_AsiaPacificJakarta),
                new CloudRegion("ap-southeast-4", lsRegionName_AsiaPacificMelbourne),
                new CloudRegion("ap-southeast-5", lsRegionName_AsiaPacificMalaysia),
                new CloudRegion("ap-southeast-6", lsRegionName_AsiaPacificNewZealand),
                new CloudRegion("ap-southeast-7", lsRegionName_AsiaPacificThailand),
                new CloudRegion("ap-south-1", lsRegionName_AsiaPacificMumbai),
                new CloudRegion("ap-south-2", lsRegionName_AsiaPacificHyderabad),
                new CloudRegion("ca-central-1", lsRegionName_CanadaCentral),
                new CloudRegion("ca-west-1", lsRegionName_CanadaWestCalgary),
                new CloudRegion("cn-north-1", lsRegionName_ChinaNorthBeijing),
                new CloudRegion("cn-northwest-1", lsRegionName_ChinaNorthWestNingxia),
                new CloudRegion("eu-north-1", lsRegionName_EUNorthStockholm),
                new CloudRegion("eu-central-1", lsRegionName_EUFrankfurt),
                new CloudRegion("eu-central-2", lsRegionName_EUZurich),
                new CloudRegion("eu-west-1", lsRegionName_EUIreland),
                new CloudRegion("eu-west-2", lsRegionName_EULondon),
                new CloudRegion("eu-west-3", lsRegionName_EUParis),
                new CloudRegion("eu-south-1", lsRegionName_EUSouthMilan),
                new CloudRegion("eu-south-2", lsRegionName_EUSouthSpain),
                new CloudRegion("il-central-1", lsRegionName_IsraelTelAviv),
                new CloudRegion("me-central-1", lsRegionName_MiddleEastUAE),
                new CloudRegion("me-south-1", lsRegionName_MiddleEastSouthBahrain),
                new CloudRegion("mx-central-1", lsRegionName_MexicoCentral),
                new CloudRegion("sa-east-1", lsRegionName_SouthAmericaSaoPaulo),
                new CloudRegion("us-east-1", lsRegionName_USEastNVirginia),
                new CloudRegion("us-east-2", lsRegionName_USEastOhio),
                new CloudRegion("us-west-1", lsRegionName_USWestNCalifornia),
                new CloudRegion("us-west-2", lsRegionName_USWestOregon),
                new CloudRegion("us-gov-east-1", lsRegionName_AWSGovCloudUSEast),
                new CloudRegion("us-gov-west-1", lsRegionName_AWSGovCloudUSWest)
            }.AsReadOnly();

            // ToList copies the codes into a separate list, so RegionCode stays in step with
            // Regions only because both are built here, once, in the same order.
            _regionCodes = _regions.Select(region => region.Code).ToList().AsReadOnly();
        }
    }
}
