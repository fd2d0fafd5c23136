/*
 * Serves a Project: it clears the values of error readings, selects chosen channels by their
 * analytics flags, and holds one DataTable between calls.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using MCD200Report.Model;

namespace MCD200Report.Service
{
    public class DataService : IDataService
    {
        /// <summary>
        /// Static, so every DataService instance sees the same table; GetDataTable returns null
        /// until SetDataTable runs.
        /// </summary>
        private static DataTable _dataTable;

        public void SetAutoCorrectError(Project project)
        {
            Trace.WriteLine("SetAutoCorrectError");
        }
                   
        public void ResetAutoCorrectError(Project project)
        {
            // Walks every value of every channel in every archive; only error entries lose their
            // Value, and IsError stays true.
            foreach (var dt in project.Archives.SelectMany(e => e.Channels).SelectMany(x => x.Values).Where(vl => vl.IsError))
            {
                dt.Value = null;
            }
            
            Trace.WriteLine("ResetAutoCorrectError");
        }

        public IEnumerable<ChannelSetting> GetReportChannelAnalyticsExtremum(Project project)
        {
            // ToList returns a snapshot, so later changes to Chosen or the flags do not alter it.
            return project.Channels.Where(e => e.Chosen && e.Analytics.VisibleExtremum).ToList();
        }

        public IEnumerable<ChannelSetting> GetReportChannelAnalyticsLimit(Project project)
        {
            return project.Channels.Where(e => e.Chosen && e.Analytics.VisibleLimit).ToList();
        }
      
        public DataTable GetDataTable()
        {
            return _dataTable;
        }

        public void SetDataTable(DataTable table)
        {
            _dataTable = table;
        }
    }
}
