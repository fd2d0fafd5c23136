/*
 * Gathers application-wide settings into nested classes by area: archive parsing, the graph
 * editor, reporting, main view layout and dialog timing. Every value is a compile-time constant
 * except the default series styles, which are a property that builds new objects on each read.
 */
namespace MCD200Report.Common
{
    using System;

    using MCD200Report.Model;

    using Color = System.Windows.Media.Color;

    public class AppConstants
    {
        public const string ApplicationTitle = "График АКМЕ МСД200";
        public const string HelpFileName = "MCD200REPORT.chm";

        /// <summary>
        /// Settings for reading archive files; the error template matches an "E", whitespace, then
        /// a hex byte such as 0x1F, and captures that "0x.." code as group 1.
        /// </summary>
        public class ArchiveFile
        {
            /// <summary>
            /// Custom DateTime format string with a four-digit year, two-digit month and two-digit
            /// day joined by underscores.
            /// </summary>
            public const string FileNameMask = "yyyy_MM_dd";

            /// <summary>
            /// Разделитель строк архивного файла, используется для выполнения 
            /// различных операция со строками (например, Split)
            /// </summary>
            public const string FileLineSplitLetter = ";";

            /// <summary>
            /// Шаблон печати для обнаружения в строке параметров записи об ошибке
            /// </summary>
            public const string ChannelErrorValueTemplate = @"E\s+(0x[0-9a-fA-F]{2})";

            /// <summary>
            /// Matches exactly 32 hex digits between two '#' characters; the pattern is not
            /// anchored, so it can match inside a longer line.
            /// </summary>
            public const string DigitalSignatureTemplate = @"#[0-9a-fA-F]{32}#";


            /// <summary>
            /// Archive uses this as the initial capacity of its channel list, which does not stop
            /// more channels from being added.
            /// </summary>
            public const int MaxChannelsCount = 64;
        }

        public class GraphEditor
        {
            public const byte MaxVisibleChannelsCount = 6;

            /// <summary>
            /// A fresh six-entry array, matching MaxVisibleChannelsCount, is built on every read,
            /// so callers can alter entries without changing the defaults; each ChannelSeries
            /// constructor waits on the WPF dispatcher.
            /// </summary>
            public static ChannelSeries[] ChannelDefaultSeriesStyle
            {
                get
                {
                    return new []
                               {
                                   new ChannelSeries
                                   {
                                       Color = Color.FromRgb(204, 008, 012),
                                       LineWidth = 1
                                   },
                                   new ChannelSeries
                                   {
                                       Color = Color.FromRgb(001, 051, 114),
                                       LineWidth = 1
                                   },
                                   new ChannelSeries
                                   {
                                       Color = Color.FromRgb(254, 242, 000),
                                       LineWidth = 1
                                   },
                                   new ChannelSeries
                                   {
                                       Color = Color.FromRgb(102, 177, 050),
                                       LineWidth = 1
                                   },
                                   new ChannelSeries
                                   {
                                       Color = Color.FromRgb(242, 162, 005),
                                       LineWidth = 1
                                   },
                                   new ChannelSeries
                                   {
                                       Color = Color.FromRgb(137, 017, 078),
                                       LineWidth = 1
                                   }
                               };
                }
            }
        }

        public class Reporting
        {
            /// <summary>
            /// A relative path; the report wizard resolves it against the application folder.
            /// </summary>
            public const string ReportTemplatePath = @"Report\MCD200ReportTemplate.xml";
            public const string ReportName = "MCD200Report";
            public const int MaxHeaderCount = 10;
        }

        public class MainView
        {
            public const Int32 DEFAULT_LEFT_PANEL_WIDTH = 200;
            public const Int32 DEFAULT_ANALYTICS_PANEL_HEIGHT = 270;
        }

        public class Common
        {
            public const Int32 PROGRESS_DIALOG_DELAY = 350;
        }
    }
}
