namespace asunshine_vs2008
{
    /// <summary>
    /// 沿线日照的一个计算点：坐标和有日照的时间步数
    /// </summary>
    class LineSunshine
    {
        public double x;

        public double y;

        public double z;

        /// <summary>
        /// A count of time steps, not minutes or hours.
        /// </summary>
        public int howManySun;
    }
}
