using Xunit;

namespace SELREREX.Web.UI.WebControls.Tests
{
    /// <summary>
    /// Runs a scenario of tests/browser in Debian's headless Chromium; the scenario exits non-zero
    /// and says what it saw when a check fails.
    /// </summary>
    public static class Browser
    {
        public static void Run(string scenario)
        {
            Assert.Equal(0, DemoSite.RunProcess("node", "tests/browser/" + scenario));
        }
    }
}
