using rage.ToolLib;
using Xunit;

namespace Tests.Rage
{
    public class HashTests
    {
        [Fact]
        public void Smoke()
        {
            Assert.NotEqual(0u, new Hash { Value = "a" }.Key);
        }
    }
}
