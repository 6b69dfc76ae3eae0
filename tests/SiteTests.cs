/*
 * Tests drive the running site over HTTP at a fixed loopback address and check the HTML and PNG it
 * returns. WebClient posts forms to Result/Save and Result/Remove and reads the page each post
 * returns. Every row a test saves starts with that test's own random id prefix, so its assertions
 * do not depend on other data in the database. Tests that save rows remove them at the end. Remove
 * first loads the home page to pick up the anti-forgery token from both the hidden field and the
 * cookie, and then posts the token with the id.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ChartApplication.Tests
{
    // Goes over HTTP to the site as ./start runs it.
    public class SiteTests
    {
        private const string Site = "http://127.0.0.1:8080/";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own prefix of "t" plus
        /// eight hex digits. Tests append a, b, n or x to it when they need several ids.
        /// </summary>
        private readonly string _id = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static string Get(string path)
        {
            using (var web = new WebClient())
                return web.DownloadString(Site + path);
        }

        private static string Save(string id, string gpa)
        {
            using (var web = new WebClient())
                return Encoding.UTF8.GetString(web.UploadValues(Site + "Result/Save", new NameValueCollection { { "ID", id }, { "GPA", gpa } }));
        }

        private static string Remove(string id, bool withToken = true)
        {
            using (var web = new WebClient())
            {
                var form = new NameValueCollection { { "id", id } };
                if (withToken)
                {
                    form["__RequestVerificationToken"] = Regex.Match(web.DownloadString(Site), "Token\" type=\"hidden\" value=\"([^\"]*)").Groups[1].Value;
                    web.Headers["Cookie"] = Regex.Match(web.ResponseHeaders["Set-Cookie"], "__RequestVerificationToken=[^;]*").Value;
                }
                return Encoding.UTF8.GetString(web.UploadValues(Site + "Result/Remove", form));
            }
        }

        private static string Row(string id, string gpa)
        {
            // Matches only the start of a row (the id cell, then the GPA cell), so it finds the
            // row whatever cells follow.
            return "<tr><td>" + id + "</td><td>" + gpa + "</td>";
        }

        [Fact]
        public void IndexPagesLinkToTheResultsAndTheChart()
        {
            var index = Get("Result/Index");
            Assert.Contains("href=\"/\"", index);
            Assert.Contains("href=\"/Chart/Index\"", index);
            var chart = Get("Chart/Index?chartType=Pie");
            Assert.Contains("src=\"/Chart/CreateChart?chartType=Pie\"", chart);
            Assert.Contains("href=\"/Chart/Index?chartType=Bar\"", chart);
        }

        [Fact]
        public void SavingAddsAResultAndSavingItsIdAgainChangesItsGpa()
        {
            Save(_id + "b", "3.5");
            var page = Save(_id + "a", "2.5");
            // The index of row a must be between 0 and the index of row b: row a has to be on the
            // page, and ahead of b, even though b was saved first.
            Assert.InRange(page.IndexOf(Row(_id + "a", "2.5")), 0, page.IndexOf(Row(_id + "b", "3.5")));
            Save(_id + "a", "3.9");
            page = Get("");
            Assert.Contains(Row(_id + "a", "3.9"), page);
            Assert.DoesNotContain(Row(_id + "a", "2.5"), page);
            Remove(_id + "a");
            Remove(_id + "b");
        }

        [Fact]
        public void SavingWithoutIdOrGpaShowsTheErrorsAndSavesNothing()
        {
            var page = Save(_id, "");
            Assert.Contains("The GPA field is required.", page);
            Assert.Contains("Invlid", page);
            Assert.DoesNotContain("<td>" + _id + "</td>", page);
            Assert.Contains("The ID field is required.", Save("", "3.0"));
        }

        [Fact]
        public void SaveWithAnIdOpensThatResult()
        {
            Save(_id, "3.1");
            var page = Get("Result/Save/" + _id);
            Assert.Contains("value=\"" + _id + "\"", page);
            Assert.Contains("value=\"3.1\"", page);
            Remove(_id);
        }

        [Fact]
        public void RemoveDeletesThatResultOnly()
        {
            Save(_id + "a", "2.0");
            Save(_id + "b", "3.0");
            // A GET to Result/Remove and a post without the token must both end in an error
            // status, which WebClient raises as WebException. Removing an unknown id (x) must
            // still return the page with b intact.
            Assert.Throws<WebException>(() => Get("Result/Remove/" + _id + "a"));
            Assert.Throws<WebException>(() => Remove(_id + "a", false));
            var page = Remove(_id + "a");
            Assert.DoesNotContain(Row(_id + "a", "2.0"), page);
            Assert.Contains(Row(_id + "b", "3.0"), page);
            Assert.Contains(Row(_id + "b", "3.0"), Remove(_id + "x"));
            Remove(_id + "b");
        }

        [Fact]
        public void ChartIsAPngWithOnePointPerResult()
        {
            Save(_id, "4.0");
            Save(_id + "n", "n/a");
            // Counts rows whose cell of digits and dots is followed directly by a button cell. The
            // n/a result saved above is therefore expected to add no column.
            var results = Regex.Matches(Get(""), "<td>[0-9.]+</td><td><button").Count;
            foreach (var chartType in new[] { "Column", "Bar", "Pie" })
            {
                using (var web = new WebClient())
                using (var chart = new Bitmap(new MemoryStream(web.DownloadData(Site + "Chart/CreateChart?chartType=" + chartType))))
                {
                    Assert.Equal("image/png", web.ResponseHeaders["Content-Type"]);
                    // Bar and Pie are checked only for their content type. Only Column gets the
                    // pixel count.
                    if (chartType != "Column")
                        continue;
                    var columns = 0;
                    var seriesColor = Color.FromArgb(198, 99, 99).ToArgb();
                    // Scans pixel row 273 and counts each place where the series colour starts
                    // after some other colour, which is the left edge of each column crossing that
                    // height. For example, two separate columns give two edges.
                    for (var x = 1; x < chart.Width; x++)
                        if (chart.GetPixel(x, 273).ToArgb() == seriesColor && chart.GetPixel(x - 1, 273).ToArgb() != seriesColor)
                            columns++;
                    Assert.Equal(results, columns);
                }
            }
            Remove(_id);
            Remove(_id + "n");
        }
    }
}
