/*
 * Builds a printable report for a project from a C1Report template and exposes it as a
 * FixedDocumentSequence for preview, print and save. The template is filled from the project's
 * reporting settings, channel archives and rendered chart images. Each build loads a fresh
 * template into _rep, then FormatReport lays out the header, chart, extremum tables, limit tables
 * and the first table page in that order, passing a running vertical position from one step to the
 * next. FormatReport sizes the table's first page into TableChellsCount and stores the final
 * position in _top, which GetReportNew uses to add the remaining table pages to the same report
 * when the grid is enabled. Preview rebuilds run on a worker task when the settings area reports a
 * change, and print and save repeat the load, format and extend sequence before output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using C1.C1Report;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using MCD200Report.Model;
using MCD200Report.Service;
using MCD200Report.UIService;
using MCD200Report.ViewModel.Base;
using Bitmap = System.Drawing.Bitmap;
using Font = System.Drawing.Font;
using Graphics = System.Drawing.Graphics;
using RotateFlipType = System.Drawing.RotateFlipType;

namespace MCD200Report.ViewModel.Dialogs
{
    /// <summary>
    /// Holds the view state for the report wizard dialog: the preview document, the settings area,
    /// the busy flag, the page-count warning, and the print and save commands.
    /// </summary>
    public class ReportWizardViewModel : BaseViewModel
    {
        private readonly Project _project;
        private readonly IDataService _dataService;
        /// <summary>
        /// Inclusive index range walked over the joined value list by Counter and BuildTable. Each
        /// index from (int)XMin up to XMax is read directly, so both must lie inside the list that
        /// GetChannelValues returns.
        /// </summary>
        public double XMin;
        public double XMax;
        /// <summary>
        /// Rows that fit on the table's first page. FormatReport sets it before BuildTable runs,
        /// and BuildTable and Counter read it as the first page's row limit. Later pages use a
        /// fixed 67.
        /// </summary>
        private int TableChellsCount;
        /// <summary>
        /// Page total shown in the warning message and written over the "[Pages]" token in Field3.
        /// It is set from the document's page count, then raised by the overflow pages when the
        /// table is built.
        /// </summary>
        private int PageCounts;
        /// <summary>
        /// Filler entries inserted per day of step between two archives in GetChannelValues.
        /// </summary>
        private static readonly int GapWidth = 36;
        /// <summary>
        /// Plain auto-properties do not notify, so FormatReport raises change events for these two
        /// by hand after setting them.
        /// </summary>
        public string WarningMessage { get; set; }
        public bool Visibles { get; set; }
        /// <summary>
        /// Running vertical position left by the last FormatReport. GetReportNew starts the
        /// all-pages table pass from it.
        /// </summary>
        double _top;
        /// <summary>
        /// Current report instance, replaced by every GetReport call. FormatReport, GetReportNew,
        /// printing and saving all work on whichever instance it holds at the time.
        /// </summary>
        C1Report _rep;

        public ReportWizardViewModel(Project project, IDataService dataService)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (dataService == null)
            {
                throw new ArgumentNullException("dataService");
            }
            _project = project;
            _dataService = dataService;

            // The settings area edits the same Reporting and Channels objects this class reads, so
            // a change event only needs a rebuild, not a copy of values.
            SettingsArea = new ReportSettingsAreaViewModel(_project.Reporting, _project.Channels);
            SettingsArea.SettingsChanged += ReportSettingsVmSettingsChanged;
            // Clearing the flag on the shared project settings keeps BuildTable from adding rows
            // during this first synchronous layout, so the initial preview opens without the
            // table.
            project.Reporting.GridEnabled = false;
            // GetReport must run before FormatReport, because FormatReport reads _rep directly for
            // the page count.
            GetReport();
            FormatReport(_rep);
            ReportDocuments = _rep.FixedDocumentSequence;
        }

        private void ReportSettingsVmSettingsChanged(object sender, EventArgs e)
        {
            // Every settings change reloads the template and reformats it on a worker task.
            OnReport();
        }

        /// <summary>
        /// Loads the template from the application folder into a new C1Report and stores it in _rep
        /// as well as returning it. Fields added by an earlier layout are dropped, since each call
        /// starts from a fresh instance.
        /// </summary>
        private C1Report GetReport()
        {
            _rep = new C1.C1Report.C1Report();
            var path = Path.Combine(Common.AppEnviroment.ApplicationFolder, Common.AppConstants.Reporting.ReportTemplatePath);
            _rep.Load(path, Common.AppConstants.Reporting.ReportName);
            return _rep;
        }

        /// <summary>
        /// Adds the table pages after the first to the report FormatReport already laid out,
        /// starting from _top. It passes Pages 1 with allPages true, so rows from the second page
        /// onward are placed without a new title. This must follow FormatReport on the same _rep;
        /// with the grid disabled the report is returned as is.
        /// </summary>
        private C1Report GetReportNew()
        {
            if (_project.Reporting.GridEnabled)
            {
                _top = BuildTable(_rep, _top, 1, true);
            }    
            return _rep;
        }

        #region image

        /// <summary>
        /// Stacks the chart, legend and range images top to bottom in one bitmap as wide as the
        /// chart, then turns it a quarter turn. The height reserves 20 extra pixels beyond the
        /// three images: a 400-high chart with a 30-high legend and a 40-high range gives 490, and
        /// after Rotate270 the result is 490 wide and 875 high.
        /// </summary>
        Bitmap ChartImageSave
        {
            get
            {
                try
                {
                    using (Bitmap bmpChart = RenderChart())
                    using (Bitmap bmpLegend = RenderLegend())
                    using (Bitmap bmpRange = RenderRange())
                    {
                        int height = bmpChart.Height + bmpLegend.Height + bmpRange.Height + 20;
                        int width = bmpChart.Width;

                        // newMap is left undisposed because it is the returned picture. The three
                        // source bitmaps are disposed by the using blocks once drawn.
                        Bitmap newMap = new Bitmap(width, height);
                        // next get a graphics object from the new image
                        using (Graphics g = Graphics.FromImage(newMap))
                        {
                            // next draw the three images into it
                            g.DrawImageUnscaled(bmpChart, new System.Drawing.Point(0, 0));
                            g.DrawImageUnscaled(bmpLegend, new System.Drawing.Point(0, bmpChart.Height + 10));
                            g.DrawImageUnscaled(bmpRange, new System.Drawing.Point(0, bmpChart.Height + bmpLegend.Height + 10));
                        }

                        newMap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        return newMap;
                    }
                }
                catch
                {
                    // On any failure in rendering, loading or drawing, a blank 875 by 450 bitmap
                    // is returned so the chart field still receives a picture.
                    return new Bitmap(875, 450);
                }
            }
        }

        /// <summary>
        /// Renders the legend control to a PNG under the user's application-data folder and returns
        /// it read back as a bitmap. RenderRange and RenderChart follow the same steps for their
        /// controls.
        /// </summary>
        private Bitmap RenderLegend()
        {
            var path = Path.Combine(
                  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                  _project.Reporting.LegendImagePath);
            // The legend is first written to disk and then read back. The ".png" suffix is
            // stripped from the path before the call and a file with that suffix is then opened,
            // so SaveToPng has to add the extension itself. The on-screen size is read on the UI
            // thread, as layout may run on a worker.
            ChartAreaViewModel.SaveToPng(ChartAreaViewModel.Legend, Application.Current.Dispatcher.Invoke(() => new Size(ChartAreaViewModel.Legend.ActualWidth, ChartAreaViewModel.Legend.ActualHeight)), path.Replace(".png", ""));
            return ChartAreaViewModel.LoadImageCopy(path);
        }

        private Bitmap RenderRange()
        {
            var path = Path.Combine(
                  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                  _project.Reporting.RangeImagePath);
            ChartAreaViewModel.SaveToPng(ChartAreaViewModel.Range, Application.Current.Dispatcher.Invoke(() => new Size(ChartAreaViewModel.Range.ActualWidth, ChartAreaViewModel.Range.ActualHeight)), path.Replace(".png", ""));
            return ChartAreaViewModel.LoadImageCopy(path);
        }

        /// <summary>
        /// Unlike the legend and range, the chart image is scaled to a fixed 875 by 400 on reading.
        /// </summary>
        private Bitmap RenderChart()
        {
            var path = Path.Combine(
                  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                  _project.Reporting.ChartImagePath);
            ChartAreaViewModel.SaveToPng(ChartAreaViewModel.Chart, Application.Current.Dispatcher.Invoke(() => new Size(ChartAreaViewModel.Chart.ActualWidth, ChartAreaViewModel.Chart.ActualHeight)), path.Replace(".png", ""));
            using (var bmp = new Bitmap(path))
            {
                // A scaled copy is returned so the bitmap loaded from the file can be disposed,
                // which releases the lock GDI+ holds on the file while a Bitmap made from a path
                // is alive.
                return new Bitmap(bmp, 875, 400);
            }
        }

        #endregion

        /// <summary>
        /// Adds one field to the Detail section at the given position and size. The name is the
        /// field's key, so callers build names from prefixes, indexes and channel names to keep
        /// each field distinct within a layout. A border, when asked for, is solid black. The font
        /// is converted by cast to the report's font holder.
        /// </summary>
        private void BuildFields(FieldCollection baseFields, string fieldsName, string fieldsText, double top, double left, double width, double height, bool border, Font font, FieldAlignEnum align)
        {
            baseFields.Add(fieldsName, fieldsText, left, top, width, height);

            baseFields[fieldsName].Section = SectionTypeEnum.Detail;
            if (border)
            {
                baseFields[fieldsName].BorderColor = Brushes.Black.Color;
                baseFields[fieldsName].BorderStyle = BorderStyleEnum.Solid;
            }
            baseFields[fieldsName].Font = (C1.C1Report.Util.FontHolder)font;

            baseFields[fieldsName].Align = align;
        }

        /// <summary>
        /// Clears the template's Field4 and Field5 placeholders. When the header is enabled, it
        /// places one label and value row per header entry, starting at Field5's top and stepping
        /// by Field5's height. It returns the start position for the chart: a fixed 14000 when the
        /// header is enabled, whatever the entry count, otherwise 0.
        /// </summary>
        double BuildHead(C1Report rpt, double top)
        {
            rpt.Fields["Field4"].Text = null;
            rpt.Fields["Field5"].Text = null;
            if (_project.Reporting.HeaderEnabled)
            {
                top = rpt.Fields["Field5"].Top;
                for (int i = 0; i < _project.Reporting.Header.Count; i++)
                {
                    BuildFields(rpt.Fields, "Field5A" + i, _project.Reporting.Header[i].Name + ":", top, 0, rpt.Fields["Field5"].Width, rpt.Fields["Field5"].Height, false, (Font)rpt.Fields["Field5"].Font, FieldAlignEnum.JustTop);
                    // The value column starts at the label's measured WPF width scaled by 22, so a
                    // longer label pushes its value further right.
                    double leftCoord = (MeasureString(rpt.Fields["Field5A" + i].Text)).Width * 22;

                    BuildFields(rpt.Fields, "Field4A" + i, _project.Reporting.Header[i].Value, top, leftCoord, rpt.Fields["Field4"].Width, rpt.Fields["Field4"].Height, false, (Font)rpt.Fields["Field4"].Font, FieldAlignEnum.JustTop);
                    top += rpt.Fields["Field5"].Height;
                }
                return 14000;
            }
            return 0;
        }

        /// <summary>
        /// Measures the text plus the one extra character added by the format string in Arial
        /// Narrow at 14.25, in WPF device-independent units. The result depends on the current UI
        /// culture only through the FormattedText call.
        /// </summary>
        System.Windows.Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(
                string.Format("{0}?", candidate),
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(new System.Windows.Media.FontFamily("Arial Narrow"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                14.25,
                Brushes.Black);

            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Shows or hides the three chart fields with ChartEnabled. When enabled, it shifts them
        /// down by the running top and loads the combined image through ChartImageSave, which
        /// writes and reads image files.
        /// </summary>
        private double BuildChart(C1Report rpt, double top)
        {
            rpt.Fields["FldGrName"].Visible = _project.Reporting.ChartEnabled;
            rpt.Fields["FieldGrLine"].Visible = _project.Reporting.ChartEnabled;
            rpt.Fields["FldGrValue"].Visible = _project.Reporting.ChartEnabled;
            if (_project.Reporting.ChartEnabled)
            {
                // The shift adds to the template's own Top. This holds because each FormatReport
                // follows a fresh GetReport; formatting the same instance twice would move the
                // fields down again.
                rpt.Fields["FldGrName"].Top = rpt.Fields["FldGrName"].Top + top;
                rpt.Fields["FieldGrLine"].Top = rpt.Fields["FieldGrLine"].Top + top;
                rpt.Fields["FldGrValue"].Top = rpt.Fields["FldGrValue"].Top + top;
                rpt.Fields["FldGrName"].Text = _project.Reporting.ChartName;
                rpt.Fields["FldGrValue"].Picture = ChartImageSave;
                // The returned top is the chart title's new top, which already holds the running
                // top, plus a full 14000 band.
                top = rpt.Fields["FldGrName"].Top;
                top+= 14000;
            }
            return top;
        }

        /// <summary>
        /// For each chosen and visible subchannel, places a title and a 3 by 3 bordered grid. The
        /// rows are a header, the maximum and the minimum; the columns are label, time and value.
        /// The template fields' Top values are added to the running top as offsets, and each grid
        /// ends with 570 of spacing below.
        /// </summary>
        private double BuildExtremum(C1Report rpt, double top)
        {
            // Clearing the placeholder text keeps the template's own name field empty; the visible
            // titles are the added ExtremName fields.
            rpt.Fields["FldLogicName"].Text = null;
            if (_project.Reporting.AnalyticsExtremumEnabled)
            {
                foreach (var channel in _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible))
                {
                    var name = rpt.Fields["FldLogicName"];
                    var line1 = rpt.Fields["FldLogicLine1"];
                    var line2 = rpt.Fields["FldLogicLine2"];
                    double left = line1.Left;
                    top = top + name.Top;
                    BuildFields(rpt.Fields, "ExtremName" + channel.FullName, Resources.Resource.MessageExtremums + channel.FullName, top, name.Left, name.Width, name.Height, false, (System.Drawing.Font)name.Font, FieldAlignEnum.JustMiddle);
                    top = top + line1.Top;
                    string[] arrHead = {" ", "  " + Resources.Resource.MessageTime, "  " + Resources.Resource.MessageValue};
                    // Values are formatted with three decimals, so 12.3456 prints as 12.346.
                    string[] arrMax = {" " + Resources.Resource.MessageMaximum, "  " + channel.Extremum.XLabelAtMaxValue, "  " + channel.Extremum.MaxValue.ToString("0.000")};
                    string[] arrMin = {" " + Resources.Resource.MessageMinimum, "  " + channel.Extremum.XLabelAtMinValue, "  " + channel.Extremum.MinValue.ToString("0.000")};
                    for (int i = 0; i < 3; i++)
                    {
                        BuildFields(rpt.Fields, "Extrem" + i + channel.FullName, arrHead[i], top, left, line1.Width, line1.Height, true, (System.Drawing.Font)line1.Font, FieldAlignEnum.JustTop);
                        BuildFields(rpt.Fields, "Max" + i + channel.FullName, arrMax[i], top + line1.Height, left, line2.Width, line2.Height, true, (System.Drawing.Font)line2.Font, FieldAlignEnum.JustTop);
                        BuildFields(rpt.Fields, "Min" + i + channel.FullName, arrMin[i], top + line1.Height + line2.Height, left, line2.Width, line2.Height, true, (System.Drawing.Font)line2.Font, FieldAlignEnum.JustTop);
                        // Columns sit side by side at left, left plus the width and left plus
                        // twice the width of FldLogicLine1.
                        left += line1.Width;
                    }
                    top = top + line1.Height + line2.Height + 570;

                }
            }
            return top;
        }

        /// <summary>
        /// For each chosen and visible subchannel, places a title and one bordered row per
        /// out-of-range interval, showing its number, start label and end label. Output appears
        /// only when the shared out-of-range settings on AnalyticsAreaViewModel have non-empty Min
        /// and Max and different boundaries, and the channel has at least one range.
        /// </summary>
        private double BuildLimit(C1Report rpt, double top)
        {
            if (_project.Reporting.AnalyticsLimitEnabled)
            {
                foreach (var channel in _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible))
                {
                    if (channel != null && !string.IsNullOrEmpty(AnalyticsAreaViewModel._outOfRangeArea.Min) && !string.IsNullOrEmpty(AnalyticsAreaViewModel._outOfRangeArea.Max))
                    {
                        if (channel.OutOfRange.Ranges.Count > 0)
                        {
                            if (AnalyticsAreaViewModel._outOfRangeArea.LeftBoundary != AnalyticsAreaViewModel._outOfRangeArea.RightBoundary)
                            {
                             
                                var name = rpt.Fields["FldLogicName"];
                                var line1 = rpt.Fields["FldLogicLine1"];
                                top = top + name.Top;
                                BuildFields(rpt.Fields, "LimitName" + channel.FullName, Resources.Resource.MessageOutOfRange + channel.FullName, top, name.Left, name.Width, name.Height, false, (System.Drawing.Font)name.Font, FieldAlignEnum.JustMiddle);
                                top = top + line1.Top;

                                // The three widths add up to three times FldLogicLine1's width,
                                // the same total as the extremum grid: (w - 1000) + (w + 500) + (w
                                // + 500) = 3w.
                                var widths = new double[] { line1.Width - 1000, line1.Width + 500, line1.Width + 500 };
                                for (int i = 0; i < channel.OutOfRange.Ranges.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        // After the first row, left position, height and font come
                                        // from FldLogicLine2, while the column widths stay those
                                        // computed from FldLogicLine1.
                                        line1 = rpt.Fields["FldLogicLine2"];
                                    }
                                    // The name parts are joined as strings, not added, so row 2,
                                    // column 1 gives "LogickHead21" followed by the channel name.
                                    BuildFields(rpt.Fields, "LogickHead" + i + 0 + channel.FullName, "  " + channel.OutOfRange.Ranges[i].Number, top, line1.Left, widths[0], line1.Height, true, (Font)line1.Font, FieldAlignEnum.JustTop);
                                    BuildFields(rpt.Fields, "LogickHead" + i + 1 + channel.FullName, "  " + channel.OutOfRange.Ranges[i].XLabelAtStart, top, line1.Left + widths[0], widths[1], line1.Height, true, (Font)line1.Font, FieldAlignEnum.JustTop);
                                    BuildFields(rpt.Fields, "LogickHead" + i + 2 + channel.FullName, "  " + channel.OutOfRange.Ranges[i].XLabelAtEnd, top, line1.Left + widths[0] + widths[1], widths[2], line1.Height, true, (Font)line1.Font, FieldAlignEnum.JustTop);
                                    top = top + line1.Height;
                                }

                            }
                        }
                    }
                }


            }
            return top;

        }

        /// <summary>
        /// Counts table pages beyond the first, using the first chosen and visible subchannel with
        /// the same paging rule as BuildTable. The first page holds TableChellsCount + 1 rows and
        /// each later page 68. For example, with TableChellsCount 20 and 100 non-gap values, the
        /// counter passes 20 after 21 rows and 67 after 68 more, giving 2. A boundary counts as
        /// soon as a page fills, even if no rows follow. With no chosen and visible channel, it
        /// returns 0.
        /// </summary>
        private int Counter(C1Report rpt, double top, int Pages, bool allPages)
        {
            int rowsPerPage = 67;
            int overflowPages = 0;
            if (!_project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible).Any())
            {
                return 0;
            }
            ChannelSetting channel = _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible).First();
            {
                rowsPerPage = TableChellsCount;
                    int titleCounter = 0;    
                    var values = GetChannelValues(channel);

                    for (var j = (int)XMin; j <= XMax; j++)
                    {
                        var value = values[j];
                        // Gap fillers from GetChannelValues occupy indexes but are not counted as
                        // rows.
                        if (!value.IsGap)
                        {
                            titleCounter++;
                            if (titleCounter > rowsPerPage)
                            {
                                overflowPages++;
                                titleCounter = 0;
                                rowsPerPage = 67;
                            }

                            if (overflowPages > Pages && !allPages)
                            {
                                break;
                            }
                        }
                    }

            }
            return overflowPages;
        }

        /// <summary>
        /// Lays out the table with one row per non-gap reading and one column per channel. Time is
        /// shown only in the first channel's column set. Pages says which page index rows start at,
        /// and allPages set to true lays out every page instead of stopping after Pages.
        /// </summary>
        private double BuildTable(C1Report rpt, double top,  int Pages, bool allPages)
        {
            // The table title field follows GridEnabled whether or not rows are placed.
            rpt.Fields["FieldTable"].Visible = _project.Reporting.GridEnabled;
            int rowsPerPage = 67;

            // The template's table offset is added to the running top, so both passes measure from
            // the position FormatReport or _top supplies.
            top += rpt.Fields["FieldTable"].Top;
            var line1 = rpt.Fields["FieldTableLine1"];
            var line2 = rpt.Fields["FieldTableLine2"];

            // The table title is only placed in the first pass (allPages false). The later pass
            // appends rows without a new title.
            if (!allPages)
            {
                rpt.Fields["FieldTable"].Text = _project.Reporting.GridName;
                rpt.Fields["FieldTable"].Top = top;
                top += rpt.Fields["FieldTable"].Height;
            }

            // The time column is made wider by this gap, and the first value column starts just
            // after it.
            double gap = 500;

            //Задать интервал
            double left = line1.Left + line1.Width + gap;
            int chanCount = 0;
            if (_project.Reporting.GridEnabled)
            {
                foreach (var channel in _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible))
                {
                    // Counters restart for each channel and titleTop starts at the same top, so
                    // each channel's column lines up beside the previous one.
                    rowsPerPage = TableChellsCount;
                    int titleCounter = 0;
                    int pageCounter = 0;
                    double titleTop = top;
                    var values = GetChannelValues(channel);

                    for (var j = (int) XMin; j <= XMax; j++)
                    {
                        var value = values[j];
                        if (!value.IsGap)
                        {
                            // Rows on pages before Pages are counted but not placed. This is how
                            // the second pass (Pages 1) skips the first page that the first pass
                            // (Pages 0) already laid out.
                            if (pageCounter >= Pages)
                            {
                                // A titleCounter of 0 marks the start of a page chunk. A column
                                // header row is placed first, with the time header only for the
                                // first channel, then the first data row below it.
                                if (titleCounter == 0)
                                {
                                    if (chanCount == 0)
                                    {
                                        BuildFields(rpt.Fields, "FieldTableLine1" + pageCounter + channel.FullName, "  " + Resources.Resource.MessageTime, titleTop, line1.Left, line1.Width + gap, line1.Height, true, (Font) line1.Font, FieldAlignEnum.JustTop);
                                    }
                                    BuildFields(rpt.Fields, "FieldTableLine1A" + pageCounter + channel.FullName, "  " + channel.FullName, titleTop, left, line1.Width, line1.Height, true, (Font) line1.Font, FieldAlignEnum.JustTop);
                                    titleTop += line1.Height;
                                    // A null timestamp prints as an empty time cell.
                                    var date = (value.TimeStamp) != null ? ((DateTime)(value.TimeStamp)).ToString(Converters.AnnoLabelConverter.Mask) : "";

                                    if (chanCount == 0)
                                    {
                                        BuildFields(rpt.Fields, "FieldTableLine2" + pageCounter + channel.FullName + titleCounter, "  " + date, titleTop, line2.Left, line2.Width + gap, line2.Height, true, (Font)line2.Font, FieldAlignEnum.JustTop);
                                    }
                                    // Error readings show their error description in place of the
                                    // number.
                                    BuildFields(rpt.Fields, "FieldTableLine2A" + pageCounter + channel.FullName + titleCounter, "  " + (value.IsError ? value.ErrorDescription : value.Value.ToString()), titleTop, left, line2.Width, line2.Height, true, (Font) line2.Font, FieldAlignEnum.JustTop);
                                    titleTop += line2.Height;
                                }
                                else
                                {
                                    var date = (value.TimeStamp) != null ? ((DateTime)(value.TimeStamp)).ToString(Converters.AnnoLabelConverter.Mask) : "";
                                    if (chanCount == 0)
                                    {
                                        BuildFields(rpt.Fields, "FieldTableLine2" + pageCounter + channel.FullName + titleCounter, "  " + date, titleTop, line2.Left, line2.Width + gap, line2.Height, true, (Font)line2.Font, FieldAlignEnum.JustTop);
                                    }
                                    BuildFields(rpt.Fields, "FieldTableLine2A" + pageCounter + channel.FullName + titleCounter, "  " + 
                                        (value.IsError
                                            ? value.ErrorDescription
                                            : value.Value.ToString()), titleTop, left, line2.Width, line2.Height, true, (Font) line2.Font, FieldAlignEnum.JustTop);
                                    titleTop += line2.Height;
                                }
                            } 
                            // The row limit is exceeded after rowsPerPage + 1 rows, so the first
                            // page holds TableChellsCount + 1 rows and every later page 68 before
                            // the next header is placed.
                            titleCounter++;
                            if (titleCounter > rowsPerPage)
                            {
                                pageCounter++;
                                titleCounter = 0;
                                rowsPerPage = 67;
                            }

                            // In the first pass this stops as soon as page 1 begins, so only the
                            // first page's rows are placed there.
                            if (pageCounter > Pages && !allPages)
                            {
                                break;
                            }
                        }
                    }
                    left += line1.Width;
                    chanCount++;
                }
                // PageCounts is the rendered document's page count plus the overflow pages counted
                // on the first channel. In the second pass the "[Pages]" token has already been
                // replaced, so only PageCounts changes.
                var overflowPages = Counter(rpt, top, 1, true);
                PageCounts = rpt.C1Document.Pages.Count + overflowPages;
                rpt.Fields["Field3"].Text = rpt.Fields["Field3"].Text.Replace("[Pages]", PageCounts.ToString());
                Visibles = true;
            }
            else
            {
                Visibles = false;
            }
            return top;
        }

        /// <summary>
        /// Joins all archives in date order into one list for the channel. For each whole day
        /// missing between two archives, GapWidth (36) filler entries are inserted first. For
        /// example, a 3-day step adds 108 NaN entries marked as gaps. The first archive's
        /// difference is set to 1 so no fillers come before it.
        /// </summary>
        private List<ChannelValue> GetChannelValues(ChannelSetting channel)
        {
            // Archives are put in date order first, since the filler count is taken from the step
            // between neighbours.
            var archives = _project.Archives.OrderBy(x => x.Date).ToList();

            var differenceOfReadouts = new List<int> { 1 };
            for (var i = 1; i < archives.Count; i++)
            {
                var first = archives[i].Date;
                var second = archives[i - 1].Date;
                // TimeSpan.Days drops the partial day, so a step of 1 day 20 hours gives 1 and
                // adds no fillers, while a 2-day step adds 72.
                int difOfReadouts = (first - second).Days;
                differenceOfReadouts.Add(difOfReadouts);
            }

            var values = new List<ChannelValue>();
            for (var i = 0; i < archives.Count; i++)
            {
                if (differenceOfReadouts[i] > 1)
                {
                    int differenceOfPixels = differenceOfReadouts[i] * GapWidth;
                    for (int j = 0; j < differenceOfPixels; j++)
                    {
                        // Fillers are flagged both as gaps and as errors and have no timestamp.
                        // BuildTable and Counter skip them by IsGap.
                        values.Add(new ChannelValue { IsError = true, IsGap = true, Value = Single.NaN,TimeStamp = null});
                    }
                }
                // First throws InvalidOperationException if an archive holds no channel with this
                // Guid.
                values.AddRange(archives[i].Channels.First(x => x.Guid == channel.Guid).Values);
            }
            return values;
        }

        /// <summary>
        /// Lays out the whole first pass on the given report. The head, chart, extremum and limit
        /// steps each return the running top for the next. The table's first-page capacity is then
        /// sized from the space left before the next multiple of 14000, and the first table page is
        /// placed. The final top is kept in _top for GetReportNew.
        /// </summary>
        private void FormatReport(C1Report rpt)
        {
            rpt.Sections["Header"].Visible = _project.Reporting.NameEnabled;
            rpt.Fields["FldRptName"].Text = _project.Reporting.Name;
            rpt.Fields["FldGrName"].TextAngle = 90;

            double top = BuildHead(rpt, 0);
            top = BuildChart(rpt, top);
            top = BuildExtremum(rpt, top);
            top = BuildLimit(rpt, top);
           
            // Starting value for the warning. BuildTable replaces it with the total including
            // overflow pages when the grid is enabled.
            PageCounts = _rep.C1Document.Pages.Count;
            // rest is the distance to the next multiple of 14000. For example top 20000 gives
            // (1+1)*14000-20000 = 8000, and top 22000 gives 6000.
            var rest = ((int)(top / 14000) + 1) * 14000 - top;
            // Checks whether the table title, one header row and one data row fit in the space
            // that remains.
            if (rpt.Fields["FieldTable"].Top + rpt.Fields["FieldTable"].Height + rpt.Fields["FieldTableLine1"].Height + rpt.Fields["FieldTableLine2"].Height < rest)
            {
                // Rows that fit in the remaining space, less 3. For example, rest 8000 with a
                // table Top of 500, title height 400 and row height 300 gives 7100 / 300 = 23.67.
                // Convert.ToInt32 rounds that to 24, leaving 21.
                TableChellsCount = Convert.ToInt32((rest - rpt.Fields["FieldTable"].Top - rpt.Fields["FieldTable"].Height) /
                                                   rpt.Fields["FieldTableLine2"].Height) - 3;
            }
            else
            {
                // When not even the title and one row fit, the table moves to the next band, where
                // the rows that fit a whole band go on its first page.
                top+=rest;
                TableChellsCount = Convert.ToInt32((14000 - rpt.Fields["FieldTable"].Top - rpt.Fields["FieldTable"].Height) /
                                                   rpt.Fields["FieldTableLine2"].Height) - 3;
            }

            // The first pass places only the table's first page. The rest is added later by
            // GetReportNew.
            top = BuildTable(rpt, top, 0, false);
            _top = top;
            WarningMessage = Resources.Resource.WarningMessager + " " + PageCounts;
            // Raised by name because both properties are plain auto-properties.
            RaisePropertyChanged("WarningMessage");
            RaisePropertyChanged("Visibles");
        }

        /// <summary>
        /// After a 15-second wait on a worker, formats _rep, then on the UI thread adds the
        /// remaining table pages and shows the print dialog. Dispatcher.Invoke is synchronous, so
        /// the worker stays blocked until the dialog closes and printing ends.
        /// </summary>
        public void OnPrintReport(FixedDocumentSequence _reportDocumentsPrint)
        {
           IsBusy = true;
            System.Threading.Tasks.Task.Factory.StartNew(
                           () =>
                           {
                               System.Threading.Thread.Sleep(15000);
                               FormatReport(_rep);
                               Application.Current.Dispatcher.Invoke(new Action(() =>
                               {
                                   // The sequence passed in is replaced by the one from the fully
                                   // laid-out report, so printing covers every table page.
                                   _reportDocumentsPrint = GetReportNew().FixedDocumentSequence;
                                   // Busy is cleared before the dialog opens and set again only
                                   // while the document is sent to the printer.
                                   IsBusy = false;
                                var pdOut = new PrintDialog();
                                if (pdOut.ShowDialog() == true)
                                {
                                    IsBusy = true;
                                    // The format call produces the print job's name.
                                    pdOut.PrintDocument(_reportDocumentsPrint.DocumentPaginator, string.Format("{0} printing", "График FENMEREX МСД200"));
                                    IsBusy = false;
                                }
                               }));
                           }).ContinueWith(task =>
                           {
                               // A layout or print failure ends the busy state and is shown.
                               IsBusy = false;
                               HelperDialogsView.CallError(Resources.Resource.MessageErrorInPrintReport, task.Exception.InnerException, false);
                           }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }



        /// <summary>
        /// Loads a fresh template on the calling thread, then formats it on a worker task and hands
        /// the document to the view on the UI thread. Wait on the dispatcher operation keeps the
        /// worker task running until the preview has been assigned.
        /// </summary>
        public void OnReport()
        {
            IsBusy = true;
            GetReport();
           
            System.Threading.Tasks.Task.Factory.StartNew(
                            () =>
                            {
                                try
                                {
                                    FormatReport(_rep);
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                                          {
                                                                                              ReportDocuments =_rep.FixedDocumentSequence;
                                                                                              IsBusy = false;
                                    })).Wait();
                                }
                                catch (Exception)
                                {
                                    // Busy is cleared before the exception is rethrown, so a
                                    // failed layout does not leave the dialog in the busy state.
                                    IsBusy = false;
                                    throw;
                                }                               
                            });
        }

        private FixedDocumentSequence _reportDocuments;
        public FixedDocumentSequence ReportDocuments
        {
            get
            {
                return _reportDocuments;
            }
            // The private setter raises the change so the bound preview picks up each rebuilt
            // document.
            private set
            {
                _reportDocuments = value;
                RaisePropertyChanged("ReportDocuments");
            }
        }

        public ReportSettingsAreaViewModel SettingsArea { get; set; }

        private ICommand _printCommand;
        public ICommand PrintCommand
        {
            get
            {
                // The command is created once on first access and reused.
                return _printCommand ?? (_printCommand = new RelayCommand(PrintReport));
            }
        }

        /// <summary>
        /// Loads a fresh template into _rep and starts the background print. The catch here covers
        /// only this synchronous part; failures on the worker reach the continuation in
        /// OnPrintReport.
        /// </summary>
        private void PrintReport()
        {
            try
            {
                var printDocument = GetReport().FixedDocumentSequence;
                OnPrintReport(printDocument);
            }
            catch (Exception ex)
            {
                HelperDialogsView.CallError(Resources.Resource.MessageErrorInPrintReport, ex, false);
            }
        }

        private ICommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new RelayCommand(SaveReport));
            }
        }

        /// <summary>
        /// Asks for a target file and writes the report in a format chosen by extension. Both
        /// branches reload, format and extend the report in the same order as printing. Extensions
        /// other than the four listed write nothing.
        /// </summary>
        private void SaveReport()
        {
            try
            {
                // Busy is set before the dialog opens and cleared on both the success and error
                // paths.
                IsBusy = true;
                var dialog = GetSavereportFileDialog(string.Empty);
                if (dialog.ShowDialog() == true)
                {
                    string extension = Path.GetExtension(dialog.FileName);
                    switch (extension)
                    {
                        case ".pdf":
                            _rep = GetReport();
                            FormatReport(_rep);
                            _rep = GetReportNew();
                            // PDF output is rendered straight from the report; the image types go
                            // through the document's Export.
                            _rep.RenderToFile(dialog.FileName, FileFormatEnum.PDF);
                            break;

                        case ".bmp":
                        case ".jpg":
                        case ".png":
                            _rep = GetReport();
                            FormatReport(_rep);
                            _rep = GetReportNew();
                            _rep.C1Document.Export(dialog.FileName);
                            break;
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                HelperDialogsView.CallError(Resources.Resource.MessageErrorInSaveReport, ex, false);
            }
        }

        /// <summary>
        /// Builds a save dialog offering PDF and three image types, with PDF as the default and the
        /// project name as the default file name. A non-empty path replaces both the file name and
        /// the starting folder; SaveReport passes an empty string, so the project name is used.
        /// </summary>
        public FileDialog GetSavereportFileDialog(string initFilePath)
        {
            var dialog = new SaveFileDialog
            {
                AddExtension = true,
                FileName = _project.Name,
                DefaultExt = ".pdf",
                ValidateNames = true,
                Filter = "PDF Document|*.pdf|Bitmap Image|*.bmp|JPEG Image|*.jpg|Png Image|*.png"
            };

            if (!string.IsNullOrEmpty(initFilePath))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(initFilePath);
                dialog.FileName = initFilePath;
            }

            return dialog;
        }

        private bool _isBusy;
        /// <summary>
        /// Raises the change on every set, even when the value is unchanged, so the view always
        /// re-reads it.
        /// </summary>
        public bool IsBusy
        {
            get 
            { 
                return _isBusy; 
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");

            }
        }

    }


}
