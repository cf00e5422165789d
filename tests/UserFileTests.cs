/*
 * Checks the local user file, Base64 of UTF-8 JSON holding the user name, the password field, a
 * day stamp and today's and total calculation counts. getUPTTM creates the file with defaults and
 * resets today's count on a new day. calTimesPlusOne and setUP update the file.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace asunshine_vs2008.Tests
{
    /// <summary>本地的用户和计算次数文件</summary>
    public class UserFileTests
    {
        private static JObject ReadFile()
        {
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(AsunshineTools.base64SettingFilePath))));
        }

        [Fact]
        public void CountsAreKeptWithTheUserAndTodaysCountStartsAnewOnAnotherDay()
        {
            AsunshineTools.base64SettingFilePath = Cad.TempFile();

            // On a fresh path, getUPTTM writes the default record and returns the same JSON.
            JObject fresh = JObject.Parse(AsunshineTools.getUPTTM());
            Assert.Equal(("anonymous", 0, 0), ((string)fresh["userName"], (int)fresh["cadTodayCalculateTimes"], (int)fresh["cadTotalCalculateTimes"]));
            Assert.Equal(fresh.ToString(), ReadFile().ToString());

            AsunshineTools.calTimesPlusOne();
            AsunshineTools.setUP("zhang", "e10adc3949ba59abbe56e057f20f883e");
            JObject user = ReadFile();
            Assert.Equal(("zhang", "e10adc3949ba59abbe56e057f20f883e", 1, 1),
                ((string)user["userName"], (string)user["userPassRawMD5"], (int)user["cadTodayCalculateTimes"], (int)user["cadTotalCalculateTimes"]));

            // Backdating the day stamp makes the next read treat it as a new day: today's count
            // drops to 0 while the total of 1 is kept, and the next increment gives 1 and 2 and
            // stamps today.
            user["yymmdd"] = "000101";
            File.WriteAllText(AsunshineTools.base64SettingFilePath, Convert.ToBase64String(Encoding.UTF8.GetBytes(user.ToString())));
            Assert.Equal(0, (int)JObject.Parse(AsunshineTools.getUPTTM())["cadTodayCalculateTimes"]);
            AsunshineTools.calTimesPlusOne();
            Assert.Equal((1, 2, DateTime.Now.ToString("yyMMdd")),
                ((int)ReadFile()["cadTodayCalculateTimes"], (int)ReadFile()["cadTotalCalculateTimes"], (string)ReadFile()["yymmdd"]));
        }
    }
}
