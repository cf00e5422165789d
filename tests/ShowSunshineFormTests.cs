/*
 * Checks how the result window turns a big-endian result file into its bitmap and how it handles a
 * missing or short file.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace asunshine_vs2008.Tests
{
    /// <summary>显示结果的窗口：每个小时一种颜色，楼内黑色，第 0 行在下面</summary>
    public class ShowSunshineFormTests
    {
        [Fact]
        public void CellsAreColouredByHourWithBuildingsBlackAndRowZeroAtTheBottom()
        {
            string path = Cad.TempFile();
            // 时间间隔 60 分钟：步数就是小时数
            File.WriteAllBytes(path, Cad.BigEndian(6, 3, 2, 1, -1, 3, 0, 8, 2));

            Bitmap bitmap;
            using (ShowSunshineForm form = new ShowSunshineForm(path, 1, 60))
            {
                // Each cell is showMultiple pixels square, so the 3 by 2 grid gives a 3m by 2m
                // bitmap.
                int m = form.showMultiple;
                bitmap = form.sunshineBitmap;
                Assert.Equal((3 * m, 2 * m), (bitmap.Width, bitmap.Height));
                // The bottom-left pixel is row 0, column 0 (1 hour, red); y = m still lies in row
                // 0, so (2m, m) shows its 3 hours in green. The top row gives 0 white, 8 grey and
                // 2 yellow.
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bitmap.GetPixel(0, 2 * m - 1).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(m, 2 * m - 1).ToArgb());
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), bitmap.GetPixel(2 * m, m).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), bitmap.GetPixel(m, 0).ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), bitmap.GetPixel(2 * m, 0).ToArgb());
            }
            // 窗口释放时位图也释放了
            Assert.Throws<ArgumentException>(() => bitmap.Width);
        }

        [Fact]
        public void AMissingOrShortResultFileThrowsAndTheFileIsClosed()
        {
            string path = Cad.TempFile();
            Assert.Throws<FileNotFoundException>(() => new ShowSunshineForm(path, 1, 60));

            File.WriteAllBytes(path, Cad.BigEndian(6, 3, 2, 1));
            // A header with a single cell value ends the stream before all six cells are read.
            Assert.Throws<EndOfStreamException>(() => new ShowSunshineForm(path, 1, 60));
            // Opening with FileShare.None succeeds only if the failed constructor released the
            // file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        }
    }
}
