using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace SELREREX.Web.UI.WebControls.Tests
{
    /// <summary>
    /// Starts the demo with the README's command (demo/start.sh: Mono's FastCGI server behind
    /// nginx) once for the tests that use it, and stops it after them.
    /// </summary>
    public class DemoSite : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/Default.aspx";

        public static readonly string Root = FindRoot();

        public DemoSite()
        {
            Assert.Equal(0, RunProcess("bash", "demo/start.sh"));
        }

        public void Dispose()
        {
            RunProcess("bash", "demo/stop.sh");
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "demo", "start.sh")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        public static int RunProcess(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.WorkingDirectory = Root;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Console.WriteLine(output);
                if (process.ExitCode != 0)
                {
                    throw new Exception(file + " " + arguments + " exited " + process.ExitCode + ":\n" + output);
                }
                return process.ExitCode;
            }
        }
    }

    [CollectionDefinition("demo site")]
    public class DemoSiteCollection : ICollectionFixture<DemoSite>
    {
    }

    /// <summary>
    /// One browser-less visitor of the demo page: it keeps the page's form fields and posts them
    /// back as a full postback, as the browser does for __doPostBack without partial rendering.
    /// </summary>
    public class DemoPage
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string url;

        public string Html { get; private set; }

        public DemoPage(string url = DemoSite.Url)
        {
            this.url = url;
            Html = client.GetStringAsync(url).Result;
        }

        /// <summary>The form fields of the page, as the browser would post them.</summary>
        public Dictionary<string, string> Fields()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
            {
                Match name = Regex.Match(m.Value, "name=\"([^\"]*)\"");
                Match value = Regex.Match(m.Value, "value=\"([^\"]*)\"");
                if (name.Success && !m.Value.Contains("type=\"submit\""))
                {
                    fields[HttpUtility.HtmlDecode(name.Groups[1].Value)] = value.Success ? HttpUtility.HtmlDecode(value.Groups[1].Value) : "";
                }
            }
            return fields;
        }

        /// <summary>Posts the page back as __doPostBack(target, argument) does.</summary>
        public void PostBack(string target, string argument, Dictionary<string, string> fields = null)
        {
            fields = fields ?? Fields();
            fields["__EVENTTARGET"] = target;
            fields["__EVENTARGUMENT"] = argument;
            HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
            Html = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, Html);
        }

        /// <summary>Clicks the link button of the row whose first cell reads text.</summary>
        public void Click(string firstCell, string buttonId, Dictionary<string, string> fields = null)
        {
            PostBack(RowId(firstCell).Replace('_', '$') + "$" + buttonId, "", fields);
        }

        /// <summary>The client id of the row whose first cell reads text, e.g. TreeGrid_r3.</summary>
        public string RowId(string firstCell)
        {
            Match m = Regex.Match(Html, "<tr id=\"(TreeGrid_r\\d+)\"[^>]*>(?:(?!</tr>).)*?>" + Regex.Escape(firstCell) + "</span></div>", RegexOptions.Singleline);
            Assert.True(m.Success, "no row " + firstCell);
            return m.Groups[1].Value;
        }

        /// <summary>The HTML of the row whose first cell reads text, or null.</summary>
        public string Row(string firstCell)
        {
            Match m = Regex.Match(Html, "<tr id=\"TreeGrid_r\\d+\"[^>]*>(?:(?!</tr>).)*?>" + Regex.Escape(firstCell) + "</span></div>.*?</tr>", RegexOptions.Singleline);
            return m.Success ? m.Value : null;
        }

        /// <summary>Whether the row is shown: rendered without display:none.</summary>
        public bool Shown(string firstCell)
        {
            string row = Row(firstCell);
            return row != null && !Regex.IsMatch(row, "^<tr[^>]*display:none");
        }

        /// <summary>The texts of a row's cells, tags taken out.</summary>
        public List<string> Cells(string firstCell)
        {
            List<string> cells = new List<string>();
            foreach (Match m in Regex.Matches(Row(firstCell), "<td[^>]*>(.*?)</td>", RegexOptions.Singleline))
            {
                cells.Add(HttpUtility.HtmlDecode(Regex.Replace(m.Groups[1].Value, "<[^>]*>", "")).Trim());
            }
            return cells;
        }
    }
}
