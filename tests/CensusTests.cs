/*
 * Checks the Census data provider and preferences against the rows CensusDatabase writes. Each XML
 * result is flattened to a short string and compared with the values those rows give.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MqDashBoard.Tests
{
    [Collection("Census")]
    public class CensusTests
    {
        private readonly IDashBoardDataProvider _data = DashBoardFactory.CreateDashBoardDataProvider(DashBoardProvider.Census);

        private static string Items(XElement data)
        {
            // Gives one "Field=Value" entry per Item, or just the Value when the Item has no
            // Field, separated by spaces.
            return string.Join(" ", data.Elements("Item").Select(i => (i.Element("Field") == null ? "" : i.Element("Field").Value + "=") + i.Element("Value").Value));
        }

        [Fact]
        public void GetPercentageRoundsAndGivesZeroForAZeroTotal()
        {
            // Query 1 has 9 rows and query 2 has 7, so 7/9 = 77.8% rounds to 78. Query 3 matches
            // no rows, and a zero total gives 0 instead of a division error.
            Assert.Equal("78", Items(_data.GetPercentage("Sales", 1, "Sales", 2)));
            Assert.Equal("0", Items(_data.GetPercentage("Sales", 3, "Sales", 2)));
        }

        [Fact]
        public void GetCountGroupByTopKeepsTheLargestGroupsAndSumsTheRest()
        {
            // Grouped on field 1 (Region), the counts are North 4, South 2, West 2 and East 1. The
            // top 2 are North and South, and the other 2 + 1 = 3 rows become "Other" only when the
            // last argument is true. South and West tie at 2, and the expected string holds South.
            Assert.Equal("North=4 South=2 Other=3", Items(_data.GetCountGroupByTop("Sales", 1, 1, 2, true)));
            Assert.Equal("North=4 South=2", Items(_data.GetCountGroupByTop("Sales", 1, 1, 2, false)));
            Assert.Equal("East=1 North=4 South=2 West=2", Items(_data.GetCountGroupBy("Sales", 1, 1)));
        }

        [Fact]
        public void GetCountAndGetDataRunTheSavedQueryOfTheProjectOrOfTheView()
        {
            Assert.Equal("9", Items(_data.GetCount("Sales", 1)));
            // "ViewID1" stands for view 1, which belongs to the Sales project; its query 2 counts
            // 7 rows. The prefix is matched in any letter case, as "VIEWID1" shows.
            Assert.Equal("7", Items(_data.GetCount("ViewID1", 2)));
            Assert.Equal("North=10 North=20 North=30 North=40 South=5 South=50 East=60 West=70 West=1", Items(_data.GetData("VIEWID1", 1)));
        }

        [Fact]
        public void PreferencesListAvailableWidgetsAndKeepTheUsersLayout()
        {
            IDashBoardPreferences preferences = DashBoardFactory.CreateDashBoardPreferences(DashBoardProvider.Census);
            // Widget 3 is missing because its view 99 is not in Views, while widget 1's view 0
            // does not exclude it.
            Assert.Equal(new[] { "1", "2", "4" }, preferences.GetAvailableWidgets().Elements("UserWidget").Select(w => w.Element("ID").Value));

            preferences.SetSettingsString("column1=1&column2=3,2&column3=4");
            Assert.Equal("column1=1&column2=3,2&column3=4", preferences.GetSettingsString());

            XElement installed = preferences.GetInstalledWidgets();
            // Widget 3 is in the settings but not available, so it is left out, yet it still takes
            // column 2's first place and pushes widget 2 to position 2. Widget 4's NULL secondary
            // query reads as 0.
            Assert.Equal(new[] { "1 1 1 Widget.ascx 0", "2 2 2 Widget.ascx 3", "4 3 1 Widget.ascx 0" }, installed.Elements("UserWidget").Select(w =>
                string.Join(" ", new[] { "ID", "Column", "Position", "Path", "SecondaryQueryID" }.Select(n => w.Element(n).Value))));
        }
    }
}
