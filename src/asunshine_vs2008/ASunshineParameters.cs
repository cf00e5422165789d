/*
 * Holds the settings for one sunshine calculation as plain public fields, with no methods and no
 * checks on what is stored. Fields with a web_ prefix sit beside matching fields without it
 * (province, city, longitude, latitude), and nothing in this class copies values between the two
 * sets.
 */
namespace asunshine_vs2008
{
    /// <summary>
    /// 日照计算参数设置类
    /// </summary>
    public class ASunshineParameters
    {
        public int version;

        /// <summary>
        /// Kept as a string, not a DateTime, so it stays null until something assigns it.
        /// </summary>
        public string last_set_time;

        /// <summary>
        /// 是否自定义了场地
        /// </summary>
        public bool is_user_define_site = false;

        /// <summary>
        /// 省份
        /// </summary>
        public int province;

        /// <summary>
        /// 城市
        /// </summary>
        public int city;

        /// <summary>
        /// 服务器返回的日期戳数据
        /// </summary>
        public string web_timeStamp;

        /// <summary>
        /// 服务器返回的指令
        /// </summary>
        public string web_instruction;

        /// <summary>
        /// 服务器返回的信息
        /// </summary>
        public string web_message;

        public int web_province;

        public int web_city;

        public double web_longitude;

        public double web_latitude;

        /// <summary>
        /// 经度
        /// </summary>
        public double longitude;

        /// <summary>
        /// 纬度
        /// </summary>
        public double latitude;

        public int season;

        /// <summary>
        /// 计算模式
        /// </summary>
        public string ss_mode;

        public int min_angle;

        public int min_time;

        public int least_span;

        public int least_time;

        /// <summary>
        /// Unlike the other string fields, which start as null, this one is initialised when the
        /// object is created.
        /// </summary>
        public string reserved_string_1 = "";

        /// <summary>
        /// Single-precision, unlike the coordinate fields, which are double.
        /// </summary>
        public float calHigh;

        public int planAndLine;

        public int reserved_int_1;

        public int reserved_int_2;

        public float reserved_float_1;

        public float reserved_float_2;

        public int totalMoveX;

        public int totalMoveY;

        public int left_down_x;

        public int left_down_y;

    }
}
