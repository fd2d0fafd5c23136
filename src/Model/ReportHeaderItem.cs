/*
 * One line of the report header, made of a display name, its value and two generated identifiers.
 */
namespace MCD200Report.Model
{
   public class ReportHeaderItem
   {
      public string Name { get; set; }

      public string Value { get; set; }

      public string GeneratedFieldName { get; set; }

      public string GeneratedValueName { get; set; }
   }
}
