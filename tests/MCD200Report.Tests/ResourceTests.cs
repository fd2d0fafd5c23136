/*
 * Reads the generated Resource class by reflection, whose static non-public string properties name
 * every key, and checks each key through a ResourceManager in Russian and English.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using MCD200Report.Model;
using Xunit;

namespace MCD200Report.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void EveryResourceKeyHasRussianAndEnglishText()
        {
            var resource = typeof(Project).Assembly.GetType("MCD200Report.Resources.Resource");
            var manager = new ResourceManager(resource.FullName, resource.Assembly);
            var keys = resource.GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToList();

            // The key count is fixed, so adding or removing a resource fails here until the count
            // is updated.
            Assert.Equal(71, keys.Count);
            foreach (var culture in new[] { new CultureInfo("ru-RU"), new CultureInfo("en") })
            {
                Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(manager.GetString(key, culture)), key));
                // File dialogs take these as filters: a description, then its pattern.
                Assert.Matches(@"^[^|]+\|\*\.msd$", manager.GetString("MessageProjectFile", culture));
                Assert.Matches(@"^[^|]+\|\*\.csv$", manager.GetString("MessageArchiveFile", culture));
            }
            Assert.Equal("Cancel", manager.GetString("CancelContent", new CultureInfo("en")));
            // The Russian wrong-data message needs a {0} placeholder for the value that gets
            // formatted into it.
            Assert.Contains("{0}", manager.GetString("ArchiveValidationMessageWrongData", new CultureInfo("ru-RU")));
        }
    }
}
