using Xunit;

namespace FakeFriend.Tests
{
    public class JobTests
    {
        [Fact]
        public void LoadWritesEverySectionWithItsDefaults()
        {
            using (var host = new Host())
            {
                string config = host.Config;
                foreach (string section in new[] { "[General]", "[Behaviour]", "[Bot 1]", "[Bot 2]", "[Bot 3]", "[Bot 4]" })
                {
                    Assert.Contains(section, config);
                }
                Assert.Contains("Enabled = true", config);
                Assert.Contains("Leash distance = 60", config);
                Assert.Contains("Panel key = F6", config);
            }
        }
    }
}
