using System.Collections.Generic;
using MCD200Report.Model;
using Xunit;

namespace MCD200Report.Tests
{
    public class SeriesDataTests
    {
        [Fact]
        public void VisibleWindowFollowsBoundariesAndNewData()
        {
            var series = new SeriesData();
            series.XValues.AddRange(new[] { 0, 1, 2, 3 });
            series.YValues.AddRange(new object[] { 1f, 2f, null, 4f });
            series.LeftBoundary = 1;
            series.RightBoundary = 2;

            Assert.Equal(new[] { 1, 2 }, series.XValues);
            Assert.Equal(new object[] { 2f, null }, series.YValues);

            series.XValues = new List<int> { 10, 11, 12, 13 };
            series.YValues = new List<object> { 5f, 6f, 7f, 8f };

            Assert.Equal(new[] { 11, 12 }, series.XValues);
            Assert.Equal(new object[] { 6f, 7f }, series.YValues);
        }
    }
}
