/*
 * Checks how archive CSV lines and file names become channel readings. Each data line is split
 * into a time and one field per channel; ParseData appends one ChannelValue to each channel,
 * timestamped at the file's date plus that time. ChannelData then reports range and type from
 * these readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MCD200Report.Model;
using Xunit;

namespace MCD200Report.Tests
{
    public class ParsingTests
    {
        [Fact]
        public void DataLineBecomesReadingsAtFileDatePlusTime()
        {
            var channels = new List<ChannelData>
            {
                new ChannelData { Number = "1" }, new ChannelData { Number = "2" }, new ChannelData { Number = "3" }
            };

            // "12" becomes an int reading, "1,5" a float reading of 1.5 with a comma as decimal
            // separator, and "E 0x01" an error reading that keeps the field as its description.
            ParserCsvHelper.ParseData("13:05:00;12;1,5;E 0x01;#0123456789abcdef0123456789ABCDEF#",
                new DateTime(2015, 3, 7), channels);

            Assert.Equal(new DateTime(2015, 3, 7, 13, 5, 0), channels[0].Values[0].TimeStamp);
            Assert.Equal(12f, channels[0].Values[0].Value);
            Assert.Equal(typeof(int), channels[0].Values[0].ValueType);
            Assert.Equal(1.5f, channels[1].Values[0].Value);
            Assert.Equal(typeof(float), channels[1].Values[0].ValueType);
            Assert.True(channels[2].Values[0].IsError);
            Assert.Equal("E 0x01", channels[2].Values[0].ErrorDescription);
        }

        [Fact]
        public void ErrorReadingsKeepOneValueALineAndAnAllErrorChannelEndsAtZero()
        {
            var channels = new List<ChannelData> { new ChannelData { Number = "1" }, new ChannelData { Number = "2" } };

            ParserCsvHelper.ParseData("10:00:00;E 0x01;E 0x01", new DateTime(2015, 3, 7), channels);
            ParserCsvHelper.ParseData("10:01:00;7;E 0x02", new DateTime(2015, 3, 7), channels);
            // Channel 1 had a valid 7, so its first error stays a null error reading; channel 2
            // failed on both lines, so its last reading becomes a plain 0 while its first stays
            // null.
            ParserCsvHelper.SetZeroInErrorChannels(channels);

            Assert.Equal(new float?[] { null, 7 }, channels[0].Values.Select(v => v.Value));
            Assert.True(channels[0].Values[0].IsError);
            Assert.Equal(new DateTime(2015, 3, 7, 10, 1, 0), channels[1].Values.Last().TimeStamp);
            Assert.Equal(new float?[] { null, 0 }, channels[1].Values.Select(v => v.Value));
            Assert.False(channels[1].Values.Last().IsError);
        }

        [Fact]
        public void ArchiveFileNameIsItsDate()
        {
            Assert.Equal(new DateTime(2015, 3, 7), ParserCsvHelper.ParseFileName("2015_03_07"));
            // Only names in year_month_day form are read as a date; anything else throws.
            Assert.Throws<FormatException>(() => ParserCsvHelper.ParseFileName("report_03"));
        }

        [Fact]
        public void ChannelDataSkipsErrorReadings()
        {
            var data = new ChannelData();
            data.Values.Add(new ChannelValue { Value = 4, ValueType = typeof(int) });
            // The error reading's 100 and float type are ignored, so the max is 4 and the type
            // stays int.
            data.Values.Add(new ChannelValue { IsError = true, Value = 100, ValueType = typeof(float) });
            data.Values.Add(new ChannelValue { Value = -2, ValueType = typeof(int) });

            Assert.Equal(-2f, data.MinValue);
            Assert.Equal(4f, data.MaxValue);
            Assert.Equal(typeof(int), data.Type);
            // A channel with no readings reports NaN rather than throwing.
            Assert.True(float.IsNaN(new ChannelData().MinValue));
        }

        [Fact]
        public void ReadingCopyKeepsGapMark()
        {
            // Auto-correction works on copies; a gap copied as a reading would be drawn over.
            var copy = (ChannelValue)new ChannelValue { IsGap = true, IsError = true, ErrorDescription = "E" }.Clone();

            Assert.True(copy.IsGap);
            Assert.True(copy.IsError);
        }
    }
}
