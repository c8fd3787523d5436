using Xunit;

namespace Privates.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Builds()
        {
            Assert.True(true);
        }
    }
}
