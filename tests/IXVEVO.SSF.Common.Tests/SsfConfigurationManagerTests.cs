using IXVEVO.SSF.Common;
using Xunit;

namespace IXVEVO.SSF.Common.Tests
{
    public class SsfConfigurationManagerTests
    {
        [Fact]
        public void ReadsTheWebServiceAppSettings()
        {
            // Settings come back as strings, so five minutes is compared as "5".
            Assert.Equal("5", SsfConfigurationManager.AppSettings["ScanTimeoutMinutes"]);
        }
    }
}
