/*
 * Builds a string DataTable for a flex grid from the project's archived channel readings: a time
 * column, one column per chosen and visible sub-channel, and a trailing filler column. Refresh, or
 * the first read of Table, rebuilds the table, adding columns before rows, and passes the result
 * to the data service. Rows cover indices LeftRange through RightRange of the timeline that
 * GetChannelValues builds, keeping only indices where AnnoLabelConverter has an X value. The grid
 * and table fields are static, so every instance shares the last grid that raised OnInitialized
 * and the last table built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight;
using C1.WPF.FlexGrid;
using System.Windows;
using MCD200Report.Model;
using System.Data;
using MCD200Report.Resources;
using MCD200Report.Service;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Converters;


namespace MCD200Report.ViewModel
{
    public class GridAreaViewModel : BaseFrameViewModel
    {
        private const string FloatMask = "0.###";
        private const string IntMask = "F0";
        private const string ErrorValue = "Er";
        private const string EmptyColumnName = "*";
        /// <summary>
        /// Number of placeholder values inserted for each day between two archives; see
        /// GetChannelValues.
        /// </summary>
        private static int GapWidth = 36;

        private static C1FlexGrid _grid;
        private static DataTable _table;
        private IDataService _data;

        private bool _visible;
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; RaisePropertyChanged("Visible"); }
        }

        public int LeftRange { get; set; }

        public int RightRange { get; set; }

        public GridAreaViewModel(Project project, IProjectService service, IDataService data) : base(project, service)
        { _data = data;}

        private DataTable BuildDataTable()
        {
            // _table is assigned before filling, so the Table getter called at the end of
            // FillTable returns this table instead of building again.
            _table = new DataTable();

            Visible = _project.Channels.SelectMany(ch => ch.SubChannels)
                .Any(ch => ch.Chosen && ch.Visible);

            BuildTableColumns(_table);
            FillTable(_table);

            return _table;
        }

        private List<ChannelValue> GetChannelValues(ChannelSetting channel)
        {
            var days = _project.Archives.OrderBy(x => x.Date).ToList();

            // The first archive has no predecessor, so it gets a gap of 1, which inserts nothing.
            var gapRanges = new List<int> { 1 };

            for (int i = 1; i < days.Count; i++)
            {
                var gap = (days[i].Date - days[i - 1].Date).Days;
                gapRanges.Add(gap);
            }


            var result = new List<ChannelValue>();

            for (int i = 0; i < days.Count; i++)
            {
                // Only gaps longer than one day insert placeholders: archives on day 1 and day 4
                // give a gap of 3, so 3 × 36 = 108 NaN error values come before the day-4
                // readings.
                if (gapRanges[i] > 1)
                {
                    var width = gapRanges[i] * GapWidth;
                    for (int j = 0; j < width; j++)
                    {
                        result.Add(new ChannelValue { IsError = true, Value = Single.NaN });
                    }
                }
                
                // First throws if an archive has no channel with this Guid.
                result.AddRange(days[i].Channels.First(x => x.Guid == channel.Guid).Values);
            }

            return result;
        }

        private void FillTable(DataTable table)
        {
            if (!AnnoLabelConverter.IsInitialized) return; 

            if (_project.Archives.Count == 0)
            {
                LeftRange = 0;
                RightRange = 0;
            }
            
            // The index count comes from the first top-level channel, and RightRange is clamped to
            // its last index; with no archives both ranges are reset, RightRange becomes -1 and no
            // rows are made.
            var baseChannel = GetChannelValues(_project.Channels.First());

            var totalColumns = baseChannel.Count;

            if (RightRange >= totalColumns)
            {
                RightRange = totalColumns - 1;
            }

            // A row is created only where the converter has an X value, so row count can be less
            // than the range width.
            for (int i = LeftRange; i <= RightRange; i++)
            {
                var val = AnnoLabelConverter.XValues[i];
                if (val != null)
                {
                    var row = table.NewRow();
                    table.Rows.Add(row);
                }
            }

            foreach (ChannelSetting ch in _project.Channels.SelectMany(c => c.SubChannels)
                .Where(c => c.Chosen && c.Visible))
            {
                // j walks the rows in step with the creation loop above because both skip the same
                // null X values; the two conditions must stay identical.
                var j = 0;
                List<ChannelData> channels = _project.Archives.SelectMany(a => a.Channels)
                                                      .Where(c => c.Guid == ch.Guid).ToList();

                List<ChannelValue> values = GetChannelValues(ch);

                // The first archive holding the channel decides the number format for all of its
                // rows; with no archives there are no rows to format.
                var type = channels.Select(c => c.Type).FirstOrDefault();

                var mask = type == typeof(float) ? FloatMask : IntMask;

                var chWord = Resource.Channel.ToLower();

                for (int i = LeftRange; i <= RightRange; i++)
                {
                    if (AnnoLabelConverter.XValues[i]!= null)
                    {
                        var value = values[i];
                        var xtime = AnnoLabelConverter.XValuesFormated[i];
                        // Must match the column name built in BuildTableColumns, or the row
                        // indexer throws for an unknown column.
                        var name = String.Format("{0} ({1} {2})", ch.Name, chWord, ch.Number);

                        var row = table.Rows[j];

                        row[Resource.MessageTime] = xtime;
                        // Error cells show the value's error description, including the gap
                        // placeholders; other values are formatted with the mask chosen above.
                        row[name] = value.IsError ? value.ErrorDescription : value.Value.Value.ToString(mask);
                    
                        j++; // index for next row
                    }
                }
            }

            _data.SetDataTable(Table);
        }
        
        private void BuildTableColumns(DataTable table)
        {
            var col = table.Columns.Add();

            var chWord = Resource.Channel.ToLower();

            col.ColumnName = Resource.MessageTime;
            col.DataType = typeof(String);

            foreach (ChannelSetting ch in _project.Channels.SelectMany(c => c.SubChannels)
                .Where(ch => ch.Chosen && ch.Visible))
            {
                col = table.Columns.Add();

                col.ColumnName = String.Format("{0} ({1} {2})", ch.Name, chWord, ch.Number);

                col.DataType = typeof(String);
            }

            // Filler column that RecalculateColumnWidth stretches to take the grid's spare width.
            col = table.Columns.Add();
            col.ColumnName = EmptyColumnName;
            col.DefaultValue = null;
            col.DataType = typeof(Object);
        }

        public DataTable Table
        {
            get { return _table??(_table = BuildDataTable()); }
        }

        public override void Refresh()
        {
            BuildDataTable();
            // Notifies bindings so they re-read Table, which now returns the rebuilt table.
            RaisePropertyChanged("Table");
            RecalculateColumnWidth();
        }

        private void RecalculateColumnWidth()
        {
            if (_grid != null)
            {
                var last = _grid.Columns.Last();
                // Star width gives this last column whatever space the other columns leave.
                last.Width = new GridLength(1, GridUnitType.Star);
                last.Header = " ";
            }
        }

        public void OnInitialized(Object sender, EventArgs e)
        {
            // The cast throws if the event comes from anything other than a C1FlexGrid.
            _grid = (C1FlexGrid)sender;
            RecalculateColumnWidth();
        }
    }
}
