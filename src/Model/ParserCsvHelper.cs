/*
 * Turns archive CSV text into channel model objects: a date from the file name, channel settings
 * from the header line, and timestamped readings from each data line. ParseHeader creates settings
 * numbered by column position, or checks existing ones against the header. ParseData looks
 * channels up by that same 1-based column number, after reading column 0 as the time of day. Both
 * stop at a trailing field that matches the signature pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MCD200Report.Common;

namespace MCD200Report.Model
{
    public class ParserCsvHelper
    {        
        private static readonly Regex ErrorValueRegex = new Regex(AppConstants.ArchiveFile.ChannelErrorValueTemplate, RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex SignatureRegex = new Regex(AppConstants.ArchiveFile.DigitalSignatureTemplate, RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// ParseExact with the invariant culture throws FormatException unless the whole name fits
        /// the mask.
        /// </summary>
        public static DateTime ParseFileName(string fileName)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;                      
            return DateTime.ParseExact(fileName, AppConstants.ArchiveFile.FileNameMask, culture);           
        }
        
        public static void ParseHeader(string line, IEnumerable<ChannelSetting> channels)
        {
            List<string> chNames = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        
            if (chNames.Count > 0)
            {
                // Column 0 is the time column, so dropping it makes index i the field for channel
                // number i + 1, matching ParseData's column index.
                chNames.RemoveAt(0);
            }

            IList<ChannelSetting> chData = channels as IList<ChannelSetting> ?? channels.ToList();

            if (!chData.Any())
            {
                if (chNames.Count > 0)
                {
                    // добавление
                    for (int i = 0; i < chNames.Count; i++)
                    {
                        // A last field matching SignatureRegex ends the header scan and never becomes a
                        // channel.
                        if (i == chNames.Count - 1)
                        {
                            if (SignatureRegex.Match(chNames.Last()).Success)
                            {
                                return;
                            }                           
                        }
                        // Numbers come from position: for header fields T, A, B the new settings
                        // are A as "1" and B as "2".
                        var chan = new ChannelSetting { Number = (i + 1).ToString(), Name = chNames[i] };
                        chData.Add(chan);
                       
                    }
                }
            }
            else
            {
                // Only validates: every stored name must appear in the header and extra header
                // columns are accepted. Intersect returns distinct names, so duplicate stored
                // names also make the counts differ and throw.
                List<string> chDataNames = chData.Select(s => s.Name).ToList();
                var chNameResult = chNames.Intersect(chDataNames).ToList();

                if (chDataNames.Count != chNameResult.Count)
                {
                    throw new ApplicationException(Resources.Resource.ArchiveValidationMessageWrongChannels);
                }
            }
        }

        public static void ParseData(string line, DateTime dt, IEnumerable<ChannelData> channels)
        {
            string[] data = line.Split(new[] { AppConstants.ArchiveFile.FileLineSplitLetter }, StringSplitOptions.RemoveEmptyEntries);

            if (data.Length == 0)
            {
                return;
            }

            // значения времени в формате  HH:mm:ss        
            DateTime time = dt.Add(TimeSpan.Parse(data[0]));

            // Every value on this line shares the timestamp dt plus the time of day from column 0.
            for (int i = 1; i < data.Length; i++)
            {
                if (i == data.Length - 1)
                {
                    if (SignatureRegex.Match(data.Last()).Success)
                    {
                        return;
                    }                    
                }              

                // First throws InvalidOperationException when no channel has this column's number.
                var channel = channels.First(x => x.Number.Equals(i.ToString()));
                var raw = data[i];
                int value;
                float floating;

                // Integers are tried first: "12" stores int 12, and "3,5" fails as an int, becomes
                // "3.5" and stores float 3.5. Anything else is kept as an error entry whose
                // description is the raw text.
                if (int.TryParse(raw, out value))
                {
                    channel.Values.Add(new ChannelValue { TimeStamp = time, Value = value, ValueType = typeof(int) });
                }
                else if (float.TryParse(raw.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out floating))
                {
                    channel.Values.Add(new ChannelValue { TimeStamp = time, Value = floating, ValueType = typeof(float) });
                }
                else
                {
                    channel.Values.Add(new ChannelValue { TimeStamp = time, IsError = true, ErrorCode = 0, ErrorDescription = raw });
                }
            }           
        }

        /// <summary>
        /// Runs once, after the whole file has been read by ParseData; no reading is added.
        /// </summary>
        public static void SetZeroInErrorChannels(IEnumerable<ChannelData> channels)
        {
            foreach (var channel in channels.Where(ch => ch.Values.Any()))
            {
                /*проверка, если все значеения ошибочны, то явно добавляем в последний элемент                     канала значение 0,  иначе данный канал всегда будет == 0!*/                
                if (channel.Values.All(val => val.IsError))
                {
                    // Only the last value changes, so a channel with three error readings keeps
                    // two errors and ends with a normal int 0.
                    var last = channel.Values.Last();
                    last.IsError = false;
                    last.Value = 0;
                    last.ValueType = typeof(int);
                }
            }
        }
    }
}
