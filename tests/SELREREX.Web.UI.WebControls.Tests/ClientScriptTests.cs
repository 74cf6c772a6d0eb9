using Xunit;

namespace SELREREX.Web.UI.WebControls.Tests
{
    /// <summary>
    /// TreeGrid.js in Debian's headless Chromium, on the demo page as it is.
    /// </summary>
    [Collection("demo site")]
    public class ClientScriptTests
    {
        [Fact]
        public void ExpandAndCollapseRunInTheBrowserAndTheStateSurvivesThePostback()
        {
            Browser.Run("expand-collapse.js");
        }

        [Fact]
        public void PopulateOnDemandRunsThroughAClientCallbackAndTheNodesStayForThePostback()
        {
            Browser.Run("populate.js");
        }
    }
}
