/*
 * Checks that DataService.ResetAutoCorrectError walks a project's archives and channels and sets
 * only error readings back to null, leaving valid values as they were.
 */
using System.Linq;
using MCD200Report.Model;
using MCD200Report.Service;
using Xunit;

namespace MCD200Report.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void ResetAutoCorrectClearsOnlyErrorReadings()
        {
            var project = new Project();
            var archive = new Archive();
            var channel = new ChannelData();
            channel.Values.Add(new ChannelValue { Value = 3 });
            channel.Values.Add(new ChannelValue { Value = 3, IsError = true });
            archive.Channels.Add(channel);
            project.Archives.Add(archive);

            new DataService().ResetAutoCorrectError(project);

            // The valid 3 stays and the error reading's 3 is cleared.
            Assert.Equal(new float?[] { 3, null }, channel.Values.Select(v => v.Value));
        }
    }
}
