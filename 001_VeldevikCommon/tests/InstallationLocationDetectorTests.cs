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

            Assert.True(result.IsFailure);
            Assert.Equal("Unable to find existing installation location.", result.Error);
        }
    }
}
