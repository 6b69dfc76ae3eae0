// A stand-in for System.Web.UI.DataVisualization.Charting, not the chart library: it holds only what
// ChartController sets and draws a plain PNG with System.Drawing: the titles, then each point of each
// series as a column, a bar or a pie slice sized by its Y value and labelled with its AxisLabel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace System.Web.UI.DataVisualization.Charting
{
    /// <summary>
    /// These enums hold only the members in use; the library's enums have many more.
    /// </summary>
    public enum SeriesChartType { Column, Bar, Pie }
    public enum ChartDashStyle { Solid }
    public enum GradientStyle { TopBottom }
    public enum ChartColorPalette { BrightPastel }
    public enum RenderType { BinaryStreaming }
    public enum BorderSkinStyle { Emboss }
    public enum AntiAliasingStyles { All }
    public enum TextAntiAliasingQuality { Normal }
    public enum Docking { Bottom }
    public enum LegendStyle { Row }

    public class Chart : IDisposable
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public Color BackColor { get; set; }
        public ChartDashStyle BorderlineDashStyle { get; set; }
        public Color BackSecondaryColor { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public int BorderlineWidth { get; set; }
        public ChartColorPalette Palette { get; set; }
        public Color BorderlineColor { get; set; }
        public RenderType RenderType { get; set; }
        public BorderSkin BorderSkin { get; } = new BorderSkin();
        public AntiAliasingStyles AntiAliasing { get; set; }
        public TextAntiAliasingQuality TextAntiAliasingQuality { get; set; }
        public List<Title> Titles { get; } = new List<Title>();
        public List<Legend> Legends { get; } = new List<Legend>();
        public List<Series> Series { get; } = new List<Series>();
        public List<ChartArea> ChartAreas { get; } = new List<ChartArea>();

        // Releases the fonts it was given.
        public void Dispose()
        {
            var fonts = Titles.Select(t => t.Font).Concat(Legends.Select(l => l.Font))
                .Concat(ChartAreas.SelectMany(a => new[] { a.AxisX.LabelStyle.Font, a.AxisY.LabelStyle.Font }));
            foreach (var font in fonts)
                font?.Dispose();
        }

        /// <summary>
        /// Draws only the titles and the points. Legends, axes, grids, borders, border skin,
        /// gradients, palette and anti-aliasing settings are kept but not drawn, unlike the
        /// library, which renders them.
        /// </summary>
        public void SaveImage(Stream stream)
        {
            using (var bitmap = new Bitmap(Width, Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            {
                graphics.Clear(BackColor);
                var top = 5f;
                foreach (var title in Titles)
                {
                    graphics.DrawString(title.Text, title.Font, new SolidBrush(title.ForeColor), 10, top);
                    top += title.Font.Height + 5;
                }
                var plot = new RectangleF(60, top, Width - 80, Height - top - 25);
                foreach (var series in Series)
                {
                    var points = series.Points;
                    var brush = new SolidBrush(series.Color);
                    // Columns and bars are scaled to the largest Y of their own series alone, with
                    // no axis scale, interval or labels drawn. For example, Y values 2 and 4 give
                    // columns of half and full plot height.
                    var max = Math.Max(points.Select(p => p.YValues[0]).DefaultIfEmpty().Max(), double.Epsilon);
                    var sum = Math.Max(points.Sum(p => p.YValues[0]), double.Epsilon);
                    var angle = -90f;
                    for (var i = 0; i < points.Count; i++)
                    {
                        var share = (float)(points[i].YValues[0] / max);
                        var label = points[i].AxisLabel;
                        if (series.ChartType == SeriesChartType.Pie)
                        {
                            var pie = new RectangleF(plot.X + (plot.Width - plot.Height) / 2, plot.Y, plot.Height, plot.Height);
                            var sweep = (float)(points[i].YValues[0] / sum * 360);
                            graphics.FillPie(brush, pie.X, pie.Y, pie.Width, pie.Height, angle, sweep);
                            graphics.DrawPie(Pens.White, pie, angle, sweep);
                            var middle = (angle + sweep / 2) * Math.PI / 180;
                            graphics.DrawString(label, font, Brushes.Black, pie.X + pie.Width / 2 * (1 + 0.6f * (float)Math.Cos(middle)),
                                pie.Y + pie.Height / 2 * (1 + 0.6f * (float)Math.Sin(middle)));
                            angle += sweep;
                        }
                        else if (series.ChartType == SeriesChartType.Bar)
                        {
                            var slot = plot.Height / points.Count;
                            graphics.FillRectangle(brush, plot.X, plot.Y + slot * i + slot / 4, plot.Width * share, slot / 2);
                            graphics.DrawString(label, font, Brushes.Black, 5, plot.Y + slot * i + slot / 2 - 6);
                        }
                        else
                        {
                            var slot = plot.Width / points.Count;
                            graphics.FillRectangle(brush, plot.X + slot * i + slot / 4, plot.Bottom - plot.Height * share, slot / 2, plot.Height * share);
                            graphics.DrawString(label, font, Brushes.Black, plot.X + slot * i + slot / 4, plot.Bottom + 5);
                        }
                    }
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
        }
    }

    public class BorderSkin
    {
        public BorderSkinStyle SkinStyle { get; set; }
    }

    public class Title
    {
        public string Text { get; set; }
        public Color ShadowColor { get; set; }
        public Font Font { get; set; }
        public int ShadowOffset { get; set; }
        public Color ForeColor { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
        public Docking Docking { get; set; }
        public StringAlignment Alignment { get; set; }
        public Color BackColor { get; set; }
        public Font Font { get; set; }
        public LegendStyle LegendStyle { get; set; }
    }

    public class Series
    {
        public string Name { get; set; }
        /// <summary>
        /// Stored but never read: no point values are drawn, whereas the library prints them as
        /// labels when this is true.
        /// </summary>
        public bool IsValueShownAsLabel { get; set; }
        public Color Color { get; set; }
        public SeriesChartType ChartType { get; set; }
        public int BorderWidth { get; set; }
        public string ChartArea { get; set; }
        public List<DataPoint> Points { get; } = new List<DataPoint>();

        // Custom properties such as DrawingStyle are taken; the stand-in draws every series in one plain style.
        public string this[string name]
        {
            set { }
        }
    }

    public class DataPoint
    {
        public string AxisLabel { get; set; }
        public double[] YValues { get; set; }
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public Color BackColor { get; set; }
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
    }

    public class Axis
    {
        public bool IsLabelAutoFit { get; set; }
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public Color LineColor { get; set; }
        public Grid MajorGrid { get; } = new Grid();
        public double Interval { get; set; }
    }

    public class LabelStyle
    {
        public Font Font { get; set; }
    }

    public class Grid
    {
        public Color LineColor { get; set; }
    }
}
