/*
 * Holds process-wide settings in static fields, most reached through plain get/set properties with
 * no checks or locking, so any caller can read or overwrite them and values last for the process
 * lifetime.
 */
namespace asunshine
{
    public static class Global
    {
        public const string SITE_REGIST = "http://vendor-portal.example/";
        public const string SITE_SUNSHINE = "http://vendor-portal.example/sunshine/";
        /// <summary>
        /// Starts as the literal "NONE" until something assigns a day stamp.
        /// </summary>
        private static string dayStamp = "NONE";

        public static string DayStampStatic
        {
            get{ return dayStamp; }
            set{ dayStamp = value; }
        }

        private static bool isUserDefine = false;

        public static bool IsUserDefineStatic
        {
            get { return isUserDefine; }
            set { isUserDefine = value; }
        }

        /// <summary>
        /// Longitude and latitude default to 0, a valid coordinate, so an unset position cannot be
        /// told apart from a real one.
        /// </summary>
        private static double longitude = 0;

        public static double LongitudeStatic
        {
            get { return longitude; }
            set { longitude = value; }
        }

        private static double latitude = 0;

        public static double LatitudeStatic
        {
            get { return latitude; }
            set { latitude = value; }
        }

        /// <summary>
        /// Province and city both start at -1; their setters accept any int without range checks.
        /// </summary>
        private static int province = -1;

        public static int ProvinceStatic
        {
            get { return province; }
            set { province = value;}
        }

        private static int city = -1;

        public static int CityStatic
        {
            get { return city; }
            set { city = value; }
        }

        /// <summary>
        /// Public field holding two rows of three floats, all zero initially; callers can change
        /// elements or replace the whole array.
        /// </summary>
        public static float[,] farray = new float[2, 3];

    }
}
