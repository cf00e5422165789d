/*
 * Reads a big-endian grid file, paints each cell as a coloured square into a bitmap and shows that
 * bitmap in a fixed-size window. Moving the mouse over the drawing panel records the position and
 * repaints, and the panel then shows that cell's sunshine time as hours:minutes, or "室内" for
 * negative cells. The two buttons store the choice in isWriteToDwg and close the form.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace asunshine_vs2008
{
    /// <summary>
    /// 显示日照的窗口
    /// </summary>
    public class ShowSunshineForm : Form
    {
	
        private System.ComponentModel.IContainer components;

        private Panel panelDraw;

        private Panel panelButton;

        private Button buttonCancel;

        private Button buttonOK;

        public bool isWriteToDwg;

        /// <summary>
        /// One integer per cell, row by row with x varying fastest; multiplying by time gives
        /// minutes, and negative values mark indoor cells.
        /// </summary>
        public List<int> binGrids;

        public int site_grid_x_num;

        public int site_grid_y_num;

        public int totalPointCount;

        public int time;

        /// <summary>
        /// Index 0–8 is chosen by whole hours of sunshine, and index 9 (black) is used for negative
        /// cells.
        /// </summary>
        public SolidBrush[] brushs = new SolidBrush[10];

        public int mouseX = 10;

        public int mouseY = 10;

        public Bitmap sunshineBitmap;

        /// <summary>
        /// Pixels per grid cell, limited to the range 1–10.
        /// </summary>
        public int showMultiple = 1;

        public int UP_DOWN_MARGIN = 50;

        public int LEFT_RIGHT_MARGIN = 40;

        /// <summary>
        /// Offset that centres the bitmap within the screen after margins, for example (1840 −
        /// 200·9) / 2 = 20.
        /// </summary>
        public int winformXPosition;

        public int winformYPosition;

        /// <summary>
        /// 创建比例为site_grid_x_num:site_grid_y_num 的窗口，然后在这个窗口里绘制图
        /// </summary>
        public ShowSunshineForm(string binFilePath, int least_span, int least_time)
        {
            InitializeComponent();

            // least_time is the number of minutes each stored unit stands for.
            time = least_time;

            brushs[0] = new SolidBrush(Color.FromArgb(255, 255, 255, 255));

            brushs[1] = new SolidBrush(Color.FromArgb(255, 255, 0, 0));

            brushs[2] = new SolidBrush(Color.FromArgb(255, 255, 255, 0));

            brushs[3] = new SolidBrush(Color.FromArgb(255, 0, 255, 0));

            brushs[4] = new SolidBrush(Color.FromArgb(255, 0, 255, 255));

            brushs[5] = new SolidBrush(Color.FromArgb(255, 0, 0, 255));

            brushs[6] = new SolidBrush(Color.FromArgb(255, 255, 0, 255));

            brushs[7] = new SolidBrush(Color.FromArgb(255, 255, 255, 255));

            brushs[8] = new SolidBrush(Color.FromArgb(255, 128, 128, 128));

            brushs[9] = new SolidBrush(Color.FromArgb(255, 0, 0, 0));

            BinaryReaderBigEndian file;

            try
            {
                // If opening fails, the IOException is logged and rethrown, so the constructor
                // fails and no form is built.
                file = new BinaryReaderBigEndian(new FileStream(binFilePath, FileMode.Open));

            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot open file.");
                throw;
            }

            int aint;

            int index;

            try
            {
                // Layout: three Int32 values (cell count, x count, y count), then one Int32 per
                // cell.
                totalPointCount = file.ReadInt32();

                Console.WriteLine("Integer data: {0}", totalPointCount);

                site_grid_x_num = file.ReadInt32();

                Console.WriteLine("Double data: {0}", site_grid_x_num);

                site_grid_y_num = file.ReadInt32();

                Console.WriteLine("Double data: {0}", site_grid_y_num);

                binGrids = new List<int>(totalPointCount);

                for (index = 0; index < totalPointCount; index++)
                {
                    aint = file.ReadInt32();
                    binGrids.Add(aint);
                }

            }
            catch (IOException e)
            {

                Console.WriteLine(e.Message + "\n Cannot read from file.");

                // A short file raises EndOfStreamException, which is an IOException, so the stream
                // is closed here before rethrowing.
                file.Close();

                throw;
            }

            file.Close();

            //计算showMultiple
            Rectangle rt = Screen.PrimaryScreen.Bounds;

            int wanted_width = rt.Width - LEFT_RIGHT_MARGIN * 2;

            int wanted_height = rt.Height - UP_DOWN_MARGIN * 2;

            // Both grid counts must be nonzero. On a 1920×1080 screen the usable area is 1840×980,
            // so a 200×100 grid gives min(9, 9) = 9, and a 100×50 grid gives min(18, 19) = 18,
            // limited to 10.
            int multipleX = wanted_width / site_grid_x_num;

            int multipleY = wanted_height / site_grid_y_num;

            showMultiple = Math.Min(multipleX, multipleY);

            if (showMultiple < 1)
            {
                showMultiple = 1;
            }

            if (showMultiple > 10)
            {
                showMultiple = 10;
            }
            //计算showMultiple

            //绘制小窗口应该放置的起始位置点
            winformXPosition = (rt.Width - LEFT_RIGHT_MARGIN * 2 - site_grid_x_num * showMultiple) / 2;

            winformYPosition = (rt.Height - UP_DOWN_MARGIN * 2 - site_grid_y_num * showMultiple) / 2;
            //绘制小窗口应该放置的起始位置点



            sunshineBitmap = new Bitmap(site_grid_x_num * showMultiple, site_grid_y_num * showMultiple);

            Graphics graphics = Graphics.FromImage(sunshineBitmap);

            int sunMinutes;

            int brushIndex;

            int cellX;

            int height = site_grid_y_num * showMultiple;

            int rowY;

            for (index = 0; index < totalPointCount; index++)
            {
                // Example: a value of 25 with time 5 gives 125 minutes, so brush 2 (yellow). The
                // negative check runs after the division because −30/60 gives 0.
                sunMinutes = binGrids[index] * time;

                brushIndex = sunMinutes / 60;

                if (sunMinutes < 0)
                {
                    brushIndex = 9;//黑色
                }

                //up to down y
                cellX = index % site_grid_x_num * showMultiple;

                rowY = index / site_grid_x_num * showMultiple;

                int cellY = height - rowY - showMultiple;

                graphics.FillRectangle(brushs[brushIndex], cellX, cellY, showMultiple, showMultiple);

            }

            graphics.Dispose();

            //显示Panel

            panelDraw.Width = site_grid_x_num * showMultiple;

            panelDraw.Height = site_grid_y_num * showMultiple;

            // Centres the buttons as if they were 200 px wide, and clamps at 0 when the bitmap is
            // narrower.
            int btnLeftStart = (site_grid_x_num * showMultiple - 200) / 2;

            if (btnLeftStart < 0)
            {
                btnLeftStart = 0;
            }

            panelButton.Location = new Point(btnLeftStart, site_grid_y_num * showMultiple + 15);

            int formWidth = site_grid_x_num * showMultiple;

            // The form is at least 250 px wide; its height is the bitmap plus a 15 px gap plus 40
            // px for the buttons.
            if (formWidth < 250)
            {
                formWidth = 250;
            }

            int formHeight = site_grid_y_num * showMultiple + 15 + 40;

            this.Width = formWidth;

            this.Height = formHeight;

        }

        private void panelDraw_MouseMove(object sender, MouseEventArgs e)
        {
            mouseX = e.Location.X;

            mouseY = e.Location.Y;

            // Invalidate raises Paint, which redraws the bitmap and the label at the new position.
            panelDraw.Invalidate();

        }

        private void panelDraw_Paint(object sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;

            graphics.DrawImage(sunshineBitmap, 0, 0);

            string strText = "";

            // The label is only computed when the cursor is inside the bitmap; pixel 0 on either
            // axis is excluded by the strict comparisons.
            if (mouseX > 0 && mouseY > 0 && mouseX < site_grid_x_num * showMultiple && mouseY < site_grid_y_num * showMultiple)
            {
                // Reverses the flip: with a y count of 100 and multiple 9, mouseY 873 gives 100 −
                // 97 − 1 = row 2.
                int row = site_grid_y_num - mouseY / showMultiple - 1;

                int index = row * site_grid_x_num + mouseX / showMultiple;

                int sunMinutes = binGrids[index] * time;

                if (sunMinutes < 0)
                {
                    strText = "室内";
                }
                else
                {
                    int sunHours = sunMinutes / 60;

                    // Minutes are not zero-padded, so 125 minutes shows as "2:5".
                    strText = sunHours.ToString() +
                              ":" +
                              (sunMinutes % 60).ToString();
                }

            }

            // The font, brush and format are created on every paint and disposed at the end of it.
            Font font = new Font("Arial", 16);

            SolidBrush solidBrush = new SolidBrush(Color.Black);

            StringFormat format = new StringFormat();

            // The label is drawn right of the cursor unless that is within 60 px of the right
            // edge, in which case it moves left of the cursor.
            if (mouseX + 60 < site_grid_x_num * showMultiple)
            {
                graphics.DrawString(strText, font, solidBrush, mouseX + 8, mouseY, format);
            }
            else
            {
                graphics.DrawString(strText, font, solidBrush, mouseX - 60, mouseY, format);
            }

            font.Dispose();

            solidBrush.Dispose();

            format.Dispose();

        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            isWriteToDwg = true;

            Close();

        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            isWriteToDwg = false;

            Close();

        }

        /// <summary>
        /// Besides the designer components, this releases the bitmap and all ten colour brushes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                if (sunshineBitmap != null)
                {
                    sunshineBitmap.Dispose();
                }
                foreach (SolidBrush brush in brushs)
                {
                    brush.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panelDraw is a DrawPanel; the sizes and positions set here are replaced by the
        /// constructor once the grid has been read.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelDraw = new DrawPanel();
            this.panelButton = new System.Windows.Forms.Panel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.panelButton.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelDraw
            // 
            this.panelDraw.Location = new System.Drawing.Point(0, 1);
            this.panelDraw.Name = "panelDraw";
            this.panelDraw.Size = new System.Drawing.Size(283, 182);
            this.panelDraw.TabIndex = 0;
            this.panelDraw.Paint += new System.Windows.Forms.PaintEventHandler(this.panelDraw_Paint);
            this.panelDraw.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelDraw_MouseMove);
            // 
            // panelButton
            // 
            this.panelButton.Controls.Add(this.buttonCancel);
            this.panelButton.Controls.Add(this.buttonOK);
            this.panelButton.Location = new System.Drawing.Point(13, 188);
            this.panelButton.Name = "panelButton";
            this.panelButton.Size = new System.Drawing.Size(174, 36);
            this.panelButton.TabIndex = 1;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(96, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "不输出";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(3, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "输出到CAD";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // ShowSunshineForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.panelButton);
            this.Controls.Add(this.panelDraw);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ShowSunshineForm";
            this.Text = "显示日照计算结果";
            this.panelButton.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    }

}
