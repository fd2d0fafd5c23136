/*
 * Holds one archive's metadata, its per-channel data and an error flag with its message; the
 * channel list is created empty in the constructor and can only be replaced from inside the class.
 */
namespace MCD200Report.Model
{
    using System;
    using System.Collections.Generic;

    using MCD200Report.Common;

    public class Archive
    {
        public Archive()
        {
            this.Channels = new List<ChannelData>(AppConstants.ArchiveFile.MaxChannelsCount);
        }

        public bool Incorrect { get; set; }

        public string ErrorMsg { get; set; }

        public string Name { get; set; }

        public DateTime Date { get; set; }

        public string PathFileName { get; set; }

        public List<ChannelData> Channels { get; private set; }

        public DateTime? BeginDt { get; set; }

        public DateTime? EndDt { get; set; }
    }
}
