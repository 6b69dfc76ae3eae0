/*
 * Renders the stored results as a chart image. CreateChart pulls every result through the result
 * service and builds a styled Chart from the four helper factories. Each GPA that parses becomes
 * one labelled data point, and the picture is streamed back as PNG bytes. The series, legend and
 * chart area all use the name "Result Chart", and the series is bound to the area by that name.
 */
using ChartApplication.Models;
using ChartApplication.Services;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;
using System.Web.UI.DataVisualization.Charting;

namespace ChartApplication.Controllers
{
    public class ChartController : Controller
    {
        
        /// <summary>
        /// Obtained from TheService in the constructor, so each controller instance gets its own
        /// new service.
        /// </summary>
        private readonly IResultService _resultService;

        public ChartController()
        {
            _resultService = new TheService().ResultService;
        }
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// The chart type is model-bound from the request, for example chartType=Pie or
        /// chartType=Column, and applies to the single series.
        /// </summary>
        public FileResult CreateChart(SeriesChartType chartType)
        {
            var results = _resultService.GetResults();

            // Fixed 700 by 300 pixel canvas with an embossed border and a top-to-bottom gradient
            // from the pale blue back colour to white.
            var chart = new Chart
                            {
                                Width = 700,
                                Height = 300,
                                BackColor = System.Drawing.Color.FromArgb(211, 223, 240),
                                BorderlineDashStyle = ChartDashStyle.Solid,
                                BackSecondaryColor = System.Drawing.Color.White,
                                BackGradientStyle = GradientStyle.TopBottom,
                                BorderlineWidth = 1,
                                Palette = ChartColorPalette.BrightPastel,
                                BorderlineColor = System.Drawing.Color.FromArgb(26, 59, 105),
                                RenderType = RenderType.BinaryStreaming,
                                BorderSkin = { SkinStyle = BorderSkinStyle.Emboss },
                                AntiAliasing = AntiAliasingStyles.All,
                                TextAntiAliasingQuality = TextAntiAliasingQuality.Normal
                            };

            chart.Titles.Add(CreateTitle());
            chart.Legends.Add(CreateLegend());
            // An empty result list, or one where no GPA parses, yields a chart with no points
            // rather than an error.
            chart.Series.Add(CreateSeries(results, chartType));
            chart.ChartAreas.Add(CreateChartArea());

            var ms = new MemoryStream();
            // The image is rendered into memory, and the chart is disposed right after; the
            // buffered bytes stay readable through ToArray.
            chart.SaveImage(ms);
            chart.Dispose();
            return File(ms.ToArray(), "image/png");
        }
        
        /// <summary>
        /// NonAction keeps these public builder methods from being reachable as controller actions
        /// through routing.
        /// </summary>
        [NonAction]
        public Title CreateTitle()
        {
            return new Title
                       {
                           Text = "Result Chart",
                           ShadowColor = System.Drawing.Color.FromArgb(32, 0, 0, 0),
                           Font = new System.Drawing.Font("Trebuchet MS", 14, System.Drawing.FontStyle.Bold),
                           ShadowOffset = 3,
                           ForeColor = System.Drawing.Color.FromArgb(26, 59, 105)
                       };
        }

        [NonAction]
        public Legend CreateLegend()
        {
            return new Legend
                       {
                           Name = "Result Chart",
                           Docking = Docking.Bottom,
                           Alignment = System.Drawing.StringAlignment.Center,
                           BackColor = System.Drawing.Color.Transparent,
                           Font = new System.Drawing.Font(new System.Drawing.FontFamily("Trebuchet MS"), 9),
                           LegendStyle = LegendStyle.Row
                       };
        }
        
        [NonAction]
        public Series CreateSeries(IList<ResultModel> results, SeriesChartType chartType)
        {
            var series = new Series
                                 {
                                     Name = "Result Chart",
                                     IsValueShownAsLabel = false,
                                     Color = System.Drawing.Color.FromArgb(198, 99, 99),
                                     ChartType = chartType,
                                     BorderWidth = 2
                                 };

            // Custom series attributes: Cylinder shading affects bar and column types and SoftEdge
            // affects pie and doughnut types, so other chart types leave them unused.
            series["DrawingStyle"] = "Cylinder";
            series["PieDrawingStyle"] = "SoftEdge";

            foreach (var result in results)
            {
                double gpa;
                // GPA is stored as text, so each value is parsed with the current culture. A
                // result with ID "S1" and GPA "3.5" becomes a point labelled S1 at 3.5, while a
                // GPA that does not parse is skipped instead of failing the whole chart.
                if (!double.TryParse(result.GPA, out gpa))
                    continue;
                var point = new DataPoint
                                {
                                    AxisLabel = result.ID,
                                    YValues = new[] { gpa }
                                };
                series.Points.Add(point);
            }
            // Must match the name given in CreateChartArea so the series is drawn in that area.
            series.ChartArea = "Result Chart";

            return series;
        }

        [NonAction]
        public ChartArea CreateChartArea()
        {
            
            var chartArea = new ChartArea
                                {
                                    Name = "Result Chart",
                                    BackColor = System.Drawing.Color.Transparent
                                };
            // Auto-fit is turned off on both axes so the fixed 8 point label font set below is
            // kept rather than resized.
            chartArea.AxisX.IsLabelAutoFit = false;
            chartArea.AxisY.IsLabelAutoFit = false;
            chartArea.AxisX.LabelStyle.Font =
                new System.Drawing.Font("Verdana,Arial,Helvetica,sans-serif", 8F, System.Drawing.FontStyle.Regular);
            chartArea.AxisY.LabelStyle.Font =
                new System.Drawing.Font("Verdana,Arial,Helvetica,sans-serif", 8F, System.Drawing.FontStyle.Regular);
            // Axis lines and major grid lines share the same partly transparent grey.
            chartArea.AxisY.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
            chartArea.AxisX.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
            chartArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
            chartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
            // An X interval of 1 puts a label under every point, so every result ID is shown.
            chartArea.AxisX.Interval = 1;

            return chartArea;
        }
    }
}
