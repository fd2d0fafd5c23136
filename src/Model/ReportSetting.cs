/*
 * Holds what a report shows and its titles: the report name, header rows, and the chart and grid
 * sections, with default image file names. The constructor enables the name, header and chart and
 * fills four header rows. Each row gets two freshly generated identifiers. The grid and analytics
 * flags keep their default of false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MCD200Report.Model
{
   public class ReportSetting
   {
      public string ChartImagePath = "chart.png";
      public string LegendImagePath = "legend.png";
      public string RangeImagePath = "range.png";

      public ReportSetting()
      {
         #region Header
         HeaderEnabled = true;
         // Of the four default rows, only the date row gets a value: today's date in the current
         // culture's short format with a suffix appended. Every GenerateName call gives a new
         // string, so a row's field and value names differ from each other.
         Header = new List<ReportHeaderItem>()
         {
            new ReportHeaderItem() {Name = "Исполнитель",
                                    GeneratedFieldName = GenerateName(),
                                    GeneratedValueName = GenerateName()},

            new ReportHeaderItem() {Name = "Изделие",
                                    GeneratedFieldName = GenerateName(),
                                    GeneratedValueName = GenerateName()},

            new ReportHeaderItem() {Name = "Заказ №",
                                    GeneratedFieldName = GenerateName(),
                                    GeneratedValueName = GenerateName()},

            new ReportHeaderItem() {Name = "Дата",
                                    Value = DateTime.Now.ToShortDateString() + " г.",
                                    GeneratedFieldName = GenerateName(),
                                    GeneratedValueName = GenerateName()}

         };
         #endregion

         #region ReportSetting
         NameEnabled = true;
         Name = "Название отчета";
         #endregion

         #region Chart
         ChartEnabled = true;
         ChartName = "Название графика";
         #endregion

         #region Grid
         GridName = "Название таблицы";
         #endregion
      }

      public bool NameEnabled { get; set; }
      public string Name { get; set; }

      public bool HeaderEnabled { get; set; }

      public List<ReportHeaderItem> Header { get; private set; }

      public Bitmap ChartImage { get; set; }

      #region Chart

      public bool ChartEnabled { get; set; }

      public string ChartName { get; set; }

      public bool AnalyticsEnabled { get; set; }

      public bool AnalyticsExtremumEnabled { get; set; }

      public bool AnalyticsLimitEnabled { get; set; }

      #endregion

      #region Grid

      public bool GridEnabled { get; set; }

      public string GridName { get; set; }

      public string GridCountPage { get; set; }

      #endregion

      public static string GenerateName()
      {
         // The result is "Gen" plus the first four hex characters of a new GUID, for example
         // "Gen3f2a". That allows only 65,536 distinct names, so two calls can return the same
         // one.
         return string.Format("Gen{0}", Guid.NewGuid().ToString().Substring(0, 4));
      }
   }
}
