/*
 * Holds the state of one project: its archives, channel settings, report settings, axis tick
 * counts and error limit, plus layout state for two expander panels and an export image. The
 * constructor fills in the defaults. The lists and report settings have private setters, so
 * callers change their contents rather than replace them.
 */
using System.Collections.Generic;
using System.Drawing;
using MCD200Report.Common;

namespace MCD200Report.Model
{
   public class Project
   {
      /// <summary>
      /// The default tick counts are 5 for the X axis and 10 for the Y axis; the
      /// UseUserNumberTicksAxe flags are stored separately.
      /// </summary>
      private int _numberTicksAxeX = 5;
      private int _numberTicksAxeY = 10;

      public Project()
      {
         MaxNumbersError = 5;
         Name = "Новый";
         Archives = new List<Archive>();
         Reporting = new ReportSetting();
         // This only presets the list's capacity to the maximum channel count; the list starts
         // empty and can still grow past that count.
         Channels = new List<ChannelSetting>(AppConstants.ArchiveFile.MaxChannelsCount);
      }

      public ExpanderSettings LeftTab { get; set; }

      public ExpanderSettings BottomTab { get; set; }

      public List<Archive> Archives { get; private set; }

      public List<ChannelSetting> Channels { get; private set; }

      public ReportSetting Reporting { get; private set; }

      public bool AutoCorrect { get; set; }

      public bool UseUserNumberTicksAxeX { get; set; }

      public bool UseUserNumberTicksAxeY { get; set; }

      public int MaxNumbersError { get; set; }

      public int NumberTicksAxeX
      {
         get
         {
            return _numberTicksAxeX;
         }
         set
         {
            _numberTicksAxeX = value;
         }
      }

      public int NumberTicksAxeY
      {
         get
         {
            return _numberTicksAxeY;
         }
         set
         {
            _numberTicksAxeY = value;
         }
      }

      public string Name { get; set; }

      public string FileNamePath { get; set; }

      public Bitmap ExportImage { get; set; }
   }
}
