// 日照计算服务器（Global.SITE_SUNSHINE）的小型替代品：按标准日的太阳轨迹和楼块的遮挡真正计算每个点的日照时间。
// 用法：SunshineServer.exe PORT CITYFILE，只在 http://127.0.0.1:PORT/sunshine/ 上监听，直到进程被停止。
// 请求：{"user": 本地用户信息, "sunshine": calJsonString 生成的 json}；回答：instruction、message、timeStamp、
// province、city、longitude、latitude、plan（base64），沿线日照时还有 line（base64），二进制都是大端序。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SunshineServer
{
    public static class Program
    {
        /// <summary>楼块：逆时针的外轮廓，从 bh 到 top 的棱柱</summary>
        private class Building
        {
            public double[][] points;
            public double bh;
            public double top;
        }

        public static void Main(string[] args)
        {
            string[] cityLines = File.ReadAllLines(args[1], Encoding.UTF8);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/sunshine/");
            listener.Start();
            Console.WriteLine("日照计算服务器在 http://127.0.0.1:" + args[0] + "/sunshine/ 上监听");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                JObject answer;
                try
                {
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        answer = Calculate(JObject.Parse(reader.ReadToEnd()), cityLines);
                    }
                }
                catch (Exception ex)
                {
                    answer = Answer("ERROR", "请求有误：" + ex.Message, -1, -1, 0, 0);
                }
                Console.WriteLine(answer["instruction"] + " " + answer["message"]);
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static JObject Answer(string instruction, string message, int province, int city, double longitude, double latitude)
        {
            return new JObject
            {
                ["instruction"] = instruction,
                ["message"] = message,
                ["timeStamp"] = DateTime.Now.ToString("yyyyMMdd"),
                ["province"] = province,
                ["city"] = city,
                ["longitude"] = longitude,
                ["latitude"] = latitude
            };
        }

        private static double Number(JToken token)
        {
            return double.Parse((string)token, CultureInfo.InvariantCulture);
        }

        /// <summary>省份序号按首次出现的顺序，城市序号按在本省内的顺序</summary>
        private static string[] FindCity(string[] cityLines, int province, int city)
        {
            List<string[]> rows = cityLines.Select(l => l.Split(',')).Where(r => r.Length >= 4).ToList();
            List<string> provinces = rows.Select(r => r[0]).Distinct().ToList();
            if (province < 0 || province >= provinces.Count)
            {
                return null;
            }
            List<string[]> cities = rows.Where(r => r[0] == provinces[province]).ToList();
            return city >= 0 && city < cities.Count ? cities[city] : null;
        }

        private static JObject Calculate(JObject request, string[] cityLines)
        {
            JObject sunshine = (JObject)request["sunshine"];
            JObject para = (JObject)sunshine["sunshinepara"];
            int province = (int)Number(para["province"]);
            int city = (int)Number(para["city"]);
            double longitude, latitude;
            if ((string)para["is_user_define_site"] == "true")
            {
                longitude = Number(para["longtitude"]);
                latitude = Number(para["latitude"]);
            }
            else
            {
                string[] row = FindCity(cityLines, province, city);
                if (row == null)
                {
                    return Answer("ERROR", "未知的城市：省份 " + province + "，城市 " + city, province, city, 0, 0);
                }
                longitude = double.Parse(row[2], CultureInfo.InvariantCulture);
                latitude = double.Parse(row[3], CultureInfo.InvariantCulture);
            }

            // 标准日的赤纬和有效日照时间带
            double declination, start, end;
            switch ((string)para["season"])
            {
                case "0": declination = -20.2; start = 8; end = 16; break;
                case "1": declination = -23.44; start = 9; end = 15; break;
                default: return Answer("ERROR", "未知的日照标准日：" + para["season"], province, city, longitude, latitude);
            }

            int leastTime = (int)Number(para["least_time"]);
            int minTime = (int)Number(para["min_time"]);
            double span = Number(para["least_span"]);
            double minAltitude = Math.Max(0, Number(para["min_angle"])) * Math.PI / 180;
            double shift = (string)para["ss_mode"] == "北京时间" ? 4.0 * (longitude - 120) / 60 : 0;
            double phi = latitude * Math.PI / 180, delta = declination * Math.PI / 180;

            // 每个时间步中间时刻的太阳方向（东、北、上），太阳太低时为 null
            List<double[]> suns = new List<double[]>();
            for (int k = 0; k < (int)((end - start) * 60) / leastTime; k++)
            {
                double solarHours = start + (k + 0.5) * leastTime / 60.0 + shift;
                double h = 15 * (solarHours - 12) * Math.PI / 180;
                double[] sun =
                {
                    -Math.Cos(delta) * Math.Sin(h),
                    Math.Cos(phi) * Math.Sin(delta) - Math.Sin(phi) * Math.Cos(delta) * Math.Cos(h),
                    Math.Sin(phi) * Math.Sin(delta) + Math.Cos(phi) * Math.Cos(delta) * Math.Cos(h)
                };
                suns.Add(Math.Asin(sun[2]) > minAltitude ? sun : null);
            }

            List<Building> buildings = sunshine["buildings"].Select(b => new Building
            {
                points = b["points"].Select(p => new[] { (double)p[0], (double)p[1] }).ToArray(),
                bh = (double)b["bh"],
                top = (double)b["bh"] + (double)b["lh"]
            }).ToList();

            // 平面网格，第 0 行在最下面，楼内的点为 -1
            JToken info = sunshine["site_info"];
            int xNum = (int)info["site_grid_x_num"], yNum = (int)info["site_grid_y_num"];
            double calHigh = Number(para["cal_high"]);
            double left = (double)info["site_ld_floor"][0], bottom = (double)info["site_ld_floor"][1];
            MemoryStream plan = new MemoryStream();
            BinaryWriter planWriter = new BinaryWriter(plan);
            planWriter.Write(IPAddress.HostToNetworkOrder(xNum * yNum));
            planWriter.Write(IPAddress.HostToNetworkOrder(xNum));
            planWriter.Write(IPAddress.HostToNetworkOrder(yNum));
            for (int i = 0; i < yNum; i++)
            {
                for (int j = 0; j < xNum; j++)
                {
                    double x = left + j * span, y = bottom + i * span;
                    int steps = buildings.Any(b => Inside(b.points, x, y)) ? -1 : SunnySteps(x, y, calHigh, null, suns, buildings, leastTime, minTime);
                    planWriter.Write(IPAddress.HostToNetworkOrder(steps));
                }
            }

            string userName = (string)request["user"]?["userName"];
            int today = (int?)request["user"]?["cadTodayCalculateTimes"] ?? 0;
            JObject answer = Answer("OK", "", province, city, longitude, latitude);
            answer["plan"] = Convert.ToBase64String(plan.ToArray());
            int linePoints = 0;
            if ((string)para["plan_and_line"] == "1")
            {
                // 沿每栋楼的每条边，等分的中点向墙外偏 0.1 米，高度为 bh
                MemoryStream line = new MemoryStream();
                BinaryWriter lineWriter = new BinaryWriter(line);
                foreach (Building b in buildings)
                {
                    for (int i = 0; i < b.points.Length; i++)
                    {
                        double[] p = b.points[i], q = b.points[(i + 1) % b.points.Length];
                        double ex = q[0] - p[0], ey = q[1] - p[1], length = Math.Sqrt(ex * ex + ey * ey);
                        double[] normal = { ey / length, -ex / length };
                        int parts = Math.Max(1, (int)Math.Floor(length / span));
                        for (int t = 0; t < parts; t++)
                        {
                            double x = p[0] + (t + 0.5) / parts * ex + 0.1 * normal[0];
                            double y = p[1] + (t + 0.5) / parts * ey + 0.1 * normal[1];
                            lineWriter.Write(IPAddress.HostToNetworkOrder(BitConverter.DoubleToInt64Bits(x)));
                            lineWriter.Write(IPAddress.HostToNetworkOrder(BitConverter.DoubleToInt64Bits(y)));
                            lineWriter.Write(IPAddress.HostToNetworkOrder(BitConverter.DoubleToInt64Bits(b.bh)));
                            lineWriter.Write(IPAddress.HostToNetworkOrder(SunnySteps(x, y, b.bh, normal, suns, buildings, leastTime, minTime)));
                            linePoints++;
                        }
                    }
                }
                byte[] count = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(linePoints));
                answer["line"] = Convert.ToBase64String(count.Concat(line.ToArray()).ToArray());
            }
            answer["message"] = "计算了 " + xNum * yNum + " 个网格点、" + linePoints + " 个沿线点、" + buildings.Count
                                + " 栋楼；用户 " + userName + " 今天第 " + (today + 1) + " 次计算。";
            return answer;
        }

        /// <summary>有日照的时间步数：太阳够高、在墙前面（normal 不为 null 时）且没有被楼块挡住；短于 min_time 分钟的连续日照不算</summary>
        private static int SunnySteps(double x, double y, double z, double[] normal, List<double[]> suns, List<Building> buildings, int leastTime, int minTime)
        {
            int total = 0, run = 0;
            for (int k = 0; k <= suns.Count; k++)
            {
                double[] sun = k < suns.Count ? suns[k] : null;
                if (sun != null && (normal == null || sun[0] * normal[0] + sun[1] * normal[1] > 0) && !Blocked(x, y, z, sun, buildings))
                {
                    run++;
                    continue;
                }
                if (run * leastTime >= minTime)
                {
                    total += run;
                }
                run = 0;
            }
            return total;
        }

        /// <summary>光线的地面投影与楼块轮廓的交点距离 s，进出之间光线高度为 z + s·tan(高度角)，碰到 [bh, top] 就被挡住</summary>
        private static bool Blocked(double x, double y, double z, double[] sun, List<Building> buildings)
        {
            double horizontal = Math.Sqrt(sun[0] * sun[0] + sun[1] * sun[1]);
            double dx = sun[0] / horizontal, dy = sun[1] / horizontal, tan = sun[2] / horizontal;
            foreach (Building b in buildings)
            {
                List<double> s = new List<double>();
                for (int i = 0; i < b.points.Length; i++)
                {
                    double[] p = b.points[i], q = b.points[(i + 1) % b.points.Length];
                    double ex = q[0] - p[0], ey = q[1] - p[1], wx = p[0] - x, wy = p[1] - y;
                    double den = dx * ey - dy * ex;
                    if (Math.Abs(den) < 1e-12)
                    {
                        continue;
                    }
                    double along = (wx * ey - wy * ex) / den, u = (wx * dy - wy * dx) / den;
                    if (along >= 0 && u >= 0 && u < 1)
                    {
                        s.Add(along);
                    }
                }
                s.Sort();
                if (s.Count % 2 == 1)
                {
                    s.Insert(0, 0);
                }
                for (int i = 0; i + 1 < s.Count; i += 2)
                {
                    if (z + s[i] * tan <= b.top && z + s[i + 1] * tan >= b.bh)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool Inside(double[][] polygon, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                if ((polygon[i][1] > y) != (polygon[j][1] > y)
                    && x < (polygon[j][0] - polygon[i][0]) * (y - polygon[i][1]) / (polygon[j][1] - polygon[i][1]) + polygon[i][0])
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
