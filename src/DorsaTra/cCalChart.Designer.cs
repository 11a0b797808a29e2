namespace DorsaTra
{
    partial class cCalChart
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea3 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend3 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series serieCalPoints = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series serieError = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Title title3 = new System.Windows.Forms.DataVisualization.Charting.Title();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.SuspendLayout();
            // 
            // chart1
            // 
            this.chart1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalRight;
            chartArea3.AxisX.LabelAutoFitMaxFontSize = 12;
            chartArea3.AxisX.LabelAutoFitMinFontSize = 10;
            chartArea3.AxisX.LabelStyle.Format = "0";
            chartArea3.AxisX.LabelStyle.Interval = 0D;
            chartArea3.AxisX.LineWidth = 2;
            chartArea3.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            chartArea3.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea3.AxisX.Title = "Vazão de referência [ccm]";
            chartArea3.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea3.AxisX2.Crossing = 0;
            chartArea3.AxisX2.LabelAutoFitMaxFontSize = 12;
            chartArea3.AxisX2.LabelAutoFitMinFontSize = 10;
            chartArea3.AxisX2.LineColor = System.Drawing.Color.LightGray;
            chartArea3.AxisX2.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea3.AxisY.Crossing = 0;
            chartArea3.AxisY.LabelAutoFitMaxFontSize = 12;
            chartArea3.AxisY.LabelAutoFitMinFontSize = 10;
            chartArea3.AxisY.LineWidth = 2;
            chartArea3.AxisY.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            chartArea3.AxisY.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea3.AxisY.Title = "Vazão da MTD [ccm]";
            chartArea3.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea3.AxisY2.Crossing = 0;
            chartArea3.AxisY2.Interval = 2;
            chartArea3.AxisY2.LabelAutoFitMaxFontSize = 12;
            chartArea3.AxisY2.LabelAutoFitMinFontSize = 10;
            chartArea3.AxisY2.LineColor = System.Drawing.Color.Red;
            chartArea3.AxisY2.LineWidth = 2;
            chartArea3.AxisY2.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            chartArea3.AxisY2.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dot;
            chartArea3.AxisY2.Maximum = 10D;
            chartArea3.AxisY2.Minimum = -10D;
            chartArea3.AxisY2.Title = "Erro [%] V. M.";
            chartArea3.AxisY2.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea3.AxisY2.TitleForeColor = System.Drawing.Color.Red;
            chartArea3.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea3);
            this.chart1.Dock = System.Windows.Forms.DockStyle.Fill;
            legend3.Alignment = System.Drawing.StringAlignment.Far;
            legend3.DockedToChartArea = "ChartArea1";
            legend3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            legend3.IsTextAutoFit = false;
            legend3.Name = "Legend1";
            this.chart1.Legends.Add(legend3);
            this.chart1.Location = new System.Drawing.Point(0, 0);
            this.chart1.Name = "chart1";
            serieCalPoints.BorderColor = System.Drawing.Color.Blue;
            serieCalPoints.ChartArea = "ChartArea1";
            serieCalPoints.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            serieCalPoints.Color = System.Drawing.Color.Blue;
            serieCalPoints.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            serieCalPoints.Legend = "Legend1";
            serieCalPoints.LegendText = "Curva de calibração";
            serieCalPoints.MarkerBorderColor = System.Drawing.Color.Blue;
            serieCalPoints.MarkerColor = System.Drawing.Color.Blue;
            serieCalPoints.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Diamond;
            serieCalPoints.Name = "serieCalPoints";
            serieError.ChartArea = "ChartArea1";
            serieError.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            serieError.Color = System.Drawing.Color.Red;
            serieError.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            serieError.Legend = "Legend1";
            serieError.LegendText = "Erro % do V. M.";
            serieError.MarkerBorderColor = System.Drawing.Color.Red;
            serieError.MarkerColor = System.Drawing.Color.Red;
            serieError.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Star6;
            serieError.Name = "serieError";
            serieError.YAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Secondary;
            this.chart1.Series.Add(serieCalPoints);
            this.chart1.Series.Add(serieError);
            this.chart1.Size = new System.Drawing.Size(1381, 600);
            this.chart1.TabIndex = 0;
            this.chart1.Text = "chart1";
            title3.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            title3.Name = "Title1";
            title3.Text = "Curva de calibração";
            this.chart1.Titles.Add(title3);
            // 
            // cCalChart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1381, 600);
            this.Controls.Add(this.chart1);
            this.Name = "cCalChart";
            this.Text = "Curva de calibração";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.cCalChart_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
    }
}
