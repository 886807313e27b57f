using Veldevik.Common.License;
using Xunit;

namespace Veldevik.Common.Tests
{
    public class InstallationLocationDetectorTests
    {
        [Fact]
        public void NoInstallationGivesFailedResult()
        {
            var result = InstallationLocationDetector.GetInstallationLocationForCurrentVersion();

            Assert.False(result.IsSuccess);
            Assert.Equal("Unable to find existing installation location.", result.Error);
        }
    }
}
