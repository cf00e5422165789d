/*
 * Keeps process-wide mutable state in static fields: a day stamp, whether the site is
 * user-defined, coordinates, province and city indices, and a 2×3 float array. Every property
 * reads or writes its backing field directly, with no validation or locking, so any code in the
 * process sees the last value written.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace asunshine_vs2008
{
    /// <summary>
    /// 负责存储全局变量
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 实名认证服务器
        /// </summary>
        public const string SITE_REGIST = "http://site.example/";

        /// <summary>
        /// 日照计算服务器
        /// </summary>
        public const string SITE_SUNSHINE = "http://site.example/sunshine/";

        /// <summary>
        /// Starts as "NONE" and keeps that value until DayStampStatic is assigned.
        /// </summary>
        private static string dayStamp = "NONE";

        /// <summary>
        /// webDayStamp
        /// </summary>
        public static string DayStampStatic
        {
            get { return dayStamp; }

            set { dayStamp = value; }

        }

        private static bool isUserDefine = false;

        public static bool IsUserDefineStatic
        {
            get { return isUserDefine; }

            set { isUserDefine = value; }

        }

        /// <summary>
        /// Starts at 0, so this value alone cannot tell an unset coordinate from a real zero.
        /// </summary>
        private static double longitude = 0D;

        public static double LongitudeStatic
        {
            get { return longitude; }

            set { longitude = value; }

        }

        private static double latitude = 0D;

        public static double LatitudeStatic
        {
            get { return latitude; }

            set { latitude = value; }

        }

        /// <summary>
        /// Starts at -1 until ProvinceStatic is assigned; CityStatic uses the same starting value.
        /// </summary>
        private static int province = -1;

        public static int ProvinceStatic
        {
            get { return province; }

            set { province = value; }

        }

        private static int city = -1;

        public static int CityStatic
        {
            get { return city; }

            set { city = value; }

        }

        /// <summary>
        /// farray 2*3
        /// </summary>
        public static float[,] farray = new float[2, 3];
        
    }


}
