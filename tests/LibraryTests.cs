/*
 * Tests the dashboard library's parts that need no database. They check how DashBoardLayout places
 * widgets and round-trips its settings string, how DashBoardQueryHelper turns a DataSet into XML,
 * and which class the factory returns for each provider.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MqDashBoard.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Builds a widget catalogue whose IDs run 1, 2, 3… in argument order, each with the given
        /// height.
        /// </summary>
        private static XElement Available(params int[] heights)
        {
            return new XElement("UserWidgets", heights.Select((height, i) =>
                new XElement("UserWidget", new XElement("ID", i + 1), new XElement("Height", height))));
        }

        private static string Place(DashBoardLayout layout)
        {
            // Lists each installed widget as "ID:Column.Position" in the layout's order.
            return string.Join(" ", layout.InstalledWidgets.Select(w => w.WidgetID + ":" + w.Column + "." + w.Position));
        }

        [Fact]
        public void AddWidgetsPutsWidgetOneFirstInColumnOneAndTheRestInTheShortestColumn()
        {
            DashBoardLayout layout = new DashBoardLayout();
            layout.AddWidgets("2,1,3,4,5", Available(300, 100, 200, 50, 10));
            // Widget 1 goes first to column 1 at position 0, even though it comes second in the
            // list. The rest each go to the shortest column, taking the first on a tie. Widget 2
            // (100) goes to column 2, since the totals are 300/0/0. Widget 3 (200) goes to column
            // 3, with totals 300/100/0. Widget 4 (50) goes to column 2, with totals 300/100/200.
            // Widget 5 goes to column 2 again, with totals 300/150/200.
            Assert.Equal("1:1.0 2:2.1 3:3.1 4:2.2 5:2.3", Place(layout));

            // Heights of widgets read back from a settings string are refreshed before placing.
            layout = new DashBoardLayout("column1=2&column2=&column3=");
            layout.AddWidgets("3", Available(10, 300, 100));
            // Column 1 counts widget 2's refreshed height of 300, so widget 3 goes to column 2,
            // the first empty one.
            Assert.Equal("2:1.1 3:2.1", Place(layout));
        }

        [Fact]
        public void SettingsStringRoundTripsAndRemoveDropsEveryCopy()
        {
            DashBoardLayout layout = new DashBoardLayout("column1=1,4&column2=3,5&column3=2,3");
            // Positions read from a settings string start at 1, and a widget listed in two columns
            // is kept in both.
            Assert.Equal("1:1.1 4:1.2 3:2.1 5:2.2 2:3.1 3:3.2", Place(layout));
            Assert.Equal("column1=1,4&column2=3,5&column3=2,3", layout.GetSettingsString());

            layout.RemoveWidgets("3,,5");
            // The empty entry in "3,,5" is ignored, and emptied columns keep their "columnN=" key.
            Assert.Equal("column1=1,4&column2=&column3=2", layout.GetSettingsString());
            // An empty settings string gives three empty columns.
            Assert.Equal("column1=&column2=&column3=", new DashBoardLayout("").GetSettingsString());
        }

        [Fact]
        public void GetXMLFromDataSetKeepsOneAndTwoColumnRows()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Field");
            table.Columns.Add("Value", typeof(int));
            table.Rows.Add("North", 4);
            table.Rows.Add(" ", 2);
            DataTable single = new DataTable();
            single.Columns.Add("Value", typeof(int));
            single.Rows.Add(9);
            DataTable wide = new DataTable();
            wide.Columns.Add("A");
            wide.Columns.Add("B");
            wide.Columns.Add("C");
            wide.Rows.Add("x", "y", "z");

            // The first column of a two-column table becomes Field and the second becomes Value,
            // written first. The row whose Field is a single space is left out.
            Assert.Equal("<Data><Item><Value>4</Value><Field>North</Field></Item></Data>",
                DashBoardQueryHelper.GetXMLFromDataSet(new DataSet { Tables = { table } }).ToString(SaveOptions.DisableFormatting));
            Assert.Equal("<Data><Item><Value>9</Value></Item></Data>",
                DashBoardQueryHelper.GetXMLFromDataSet(new DataSet { Tables = { single } }).ToString(SaveOptions.DisableFormatting));
            // A table with three columns produces an empty Data element.
            Assert.Empty(DashBoardQueryHelper.GetXMLFromDataSet(new DataSet { Tables = { wide } }).Elements());
        }

        [Fact]
        public void FactoryGivesEachProvidersClassAndRefusesUnsupportedOnes()
        {
            // XML provides only preferences, while Census and SQL provide data. A provider asked
            // for the other role throws NotSupportedException.
            Assert.IsType<DashBoardPreferencesXML>(DashBoardFactory.CreateDashBoardPreferences(DashBoardProvider.XML));
            Assert.IsType<DashBoardDataProviderCensus>(DashBoardFactory.CreateDashBoardDataProvider(DashBoardProvider.Census));
            Assert.IsType<DashBoardDataProviderSQL>(DashBoardFactory.CreateDashBoardDataProvider(DashBoardProvider.SQL));
            Assert.Throws<NotSupportedException>(() => DashBoardFactory.CreateDashBoardPreferences(DashBoardProvider.SQL));
            Assert.Throws<NotSupportedException>(() => DashBoardFactory.CreateDashBoardDataProvider(DashBoardProvider.XML));
        }
    }
}
