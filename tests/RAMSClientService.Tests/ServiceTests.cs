using Xunit;

namespace RAMSClientService.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void StartsListensOnRemotingPortAndStops()
        {
            using (var run = new ServiceRun())
            {
                run.Start();
                Assert.True(run.Listening());
                run.Stop();
                Assert.True(run.WaitFor("RAMS service stopped"), run.Log);
            }
        }
    }
}
