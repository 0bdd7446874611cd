/*
 * Holds the dashboard's column layout: a list of widgets, each with a widget ID, column, position
 * in that column and height, plus a column count that defaults to 3. The layout round-trips
 * through a settings string such as column1=4,2&column2=&column3=7. Parsing that string rebuilds
 * columns and positions but leaves heights at 0. AddWidgets therefore reloads each installed
 * widget's height from the available-widgets XML before placing new widgets, each in the column
 * whose heights currently add up to the least.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

namespace MqDashBoard
{
    /// <summary>
    /// Column and Position are counted from 1 by the layout code, except that widget 1 is put at
    /// position 0 by AddWidgets.
    /// </summary>
    public class InstalledWidget
    {
        public int WidgetID { get; set; }
        public int Column { get; set; }
        public int Position { get; set; }
        public int Height { get; set; }



        public InstalledWidget()
        {

        }

        public InstalledWidget(int WidgetID, int Column, int Position, int Height = 0)
        {
            this.WidgetID = WidgetID;
            this.Column = Column;
            this.Position = Position;
            this.Height = Height;
        }

    }

    public class DashBoardLayout
    {
        /// <summary>
        /// The number of columns to display on the Dashboard
        /// </summary>
        public int ColumnCount { get; set; }

        /// <summary>
        /// List of the the installed widgets and their positions / columns
        /// </summary>
        public List<InstalledWidget> InstalledWidgets { get; set; }



        public DashBoardLayout()
        {
            ColumnCount = 3;
            Clear();
        }

        /// <summary>
        /// Starts from an empty three-column layout and fills it from the string. Parsed widgets
        /// keep the default height of 0.
        /// </summary>
        public DashBoardLayout(String SettingsString)
        {
            ColumnCount = 3;
            Clear();
            PopulateFromSettingsString(SettingsString);
        }


        /// <summary>
        /// Clears Installed Widgets
        /// </summary>
        public void Clear()
        {
            InstalledWidgets = new List<InstalledWidget>();
        }


        /// <summary>
        /// Removes the widgets from the installed widgets list
        /// </summary>
        /// <param name="WidgetIDs"></param>
        public void RemoveWidgets(string WidgetIDs)
        {
            //Split into array of Widget IDs
            string[] ArrayWidgetIDs = WidgetIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); 
            // Each comma-separated piece must be an integer, or Int32.Parse throws. Empty pieces,
            // as in 3,,5, are dropped.
            RemoveWidgets(ArrayWidgetIDs.Select(x => Int32.Parse(x)).ToList());
        }

        public void RemoveWidgets(List<int> WidgetIDs)
        {
            foreach (int widgetID in WidgetIDs)
            {
                // RemoveAll drops every entry with that ID, so duplicates go too. IDs that are not
                // installed are ignored.
                InstalledWidgets.RemoveAll(w => w.WidgetID == widgetID);
            }
        }

        public void AddWidgets(string WidgetIDs, XElement AvailableWidgets)
        {           
            //Split into array of Widget IDs
            string[] ArrayWidgetIDs = WidgetIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            AddWidgets(ArrayWidgetIDs.Select(x => Int32.Parse(x)).ToList(), AvailableWidgets);
        }



        public void AddWidgets(List<int> WidgetIDs, XElement AvailableWidgets)
        {
            XElement WidgetNode;

            //Update the heights of each currently installed widget
            foreach (InstalledWidget installedWidget in InstalledWidgets)
            {
                // Heights are reloaded because entries parsed from a settings string have height
                // 0. Each installed ID must match exactly one UserWidget. No match leaves
                // WidgetNode null and reading Height throws; more than one match makes
                // SingleOrDefault throw.
                WidgetNode = AvailableWidgets.Descendants("UserWidget").SingleOrDefault(w => Int32.Parse(w.Element("ID").Value) == installedWidget.WidgetID);
                installedWidget.Height = Int32.Parse(WidgetNode.Element("Height").Value);
            }


            //Special case to always add the information widget to the left hand side
            if (WidgetIDs.Contains(1))
            {
                // Widget 1 always goes to column 1 at position 0, ahead of positions counted from
                // 1, so it sorts first in that column. It is then removed from the passed list,
                // which changes the caller's list, so the loop below does not add it a second
                // time.
                WidgetNode = AvailableWidgets.Descendants("UserWidget").SingleOrDefault(w => Int32.Parse(w.Element("ID").Value) == 1);
                InstalledWidgets.Add(new InstalledWidget(1, 1, 0, Int32.Parse(WidgetNode.Element("Height").Value)));
                WidgetIDs.Remove(1);
            }
            foreach (int widgetID in WidgetIDs)
            {
                WidgetNode = AvailableWidgets.Descendants("UserWidget").SingleOrDefault(w => Int32.Parse(w.Element("ID").Value) == widgetID);

                // Column heights are worked out again for each new widget, so each one takes into
                // account the widgets placed before it. A column with no widgets sums to 0.
                Dictionary<int, int> ColumnHeights = new Dictionary<int, int>();

                //Find which of the columns are the shortest
                for (int iColumnID = 1; iColumnID <= this.ColumnCount; iColumnID++)
                {
                    int iWidgetColumnHeight = InstalledWidgets.Where(c => c.Column == iColumnID).Sum(c => c.Height);
                    ColumnHeights.Add(iColumnID, iWidgetColumnHeight);
                }


                //Sort by shortest to longest columns
                int iShortestColumnID = ColumnHeights.OrderBy(c => c.Value).First().Key;

                //Widget takes up 1 column
                int iPosition = InstalledWidgets.Where(w => w.Column == iShortestColumnID).Count() + 1;
                // Example: column sums of 300, 200 and 250 put the widget in column 2; with two
                // widgets already there, it gets position 3.
                InstalledWidgets.Add(new InstalledWidget(widgetID, iShortestColumnID, iPosition, Int32.Parse(WidgetNode.Element("Height").Value)));

            }
        }

        /// <summary>
        /// Gets the settings string in the form
        /// column1=WidgetID,WidgetID...&column2=WidgetID,WidgetID&column3=WidgetID,WidgetID
        /// </summary>
        /// <returns></returns>
        public string GetSettingsString()
        {
            // Every column from 1 to ColumnCount is written, even when empty, with its widgets
            // ordered by Position. Widgets whose Column lies outside that range are left out.
            // Example: widgets 4 and 2 at positions 1 and 2 in column 1, nothing in column 2 and
            // widget 7 in column 3 give column1=4,2&column2=&column3=7.
            string sSettingsString = "";
            IOrderedEnumerable<InstalledWidget> widgetList;
            int iColumnPosition;
            for (int iColumnID = 1; iColumnID <= this.ColumnCount; iColumnID++)
            {
                if (iColumnID > 1)
                {
                    sSettingsString += "&";
                }

                sSettingsString += "column" + iColumnID + "=";
                widgetList = InstalledWidgets.Where(w => w.Column == iColumnID).OrderBy(w => w.Position);
                iColumnPosition = 0;

                foreach (InstalledWidget widget in widgetList)
                {
                    iColumnPosition++;
                    sSettingsString += widget.WidgetID;
                    // Commas go only between IDs, so the last ID in a column has none. Count()
                    // runs the query again on each pass.
                    if (iColumnPosition != widgetList.Count())
                    {
                        sSettingsString += ",";
                    }
                }
            }

            return sSettingsString;
        }

        /// <summary>
        /// Regenerates the installed widget list from a settings string in format
        /// column1=WidgetID,WidgetID...&column2=WidgetID,WidgetID&column3=WidgetID,WidgetID
        /// </summary>
        /// <param name="SettingsString"></param>
        public void PopulateFromSettingsString(string SettingsString)
        {

            //Split the columns up
            string[] arrColumns = SettingsString.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            //for each column, split into widget ids
            int iColumnID;
            string sWidgetIDs;
            int iColumnPosition;
            // Parsed widgets are appended to the current list rather than replacing it, which is
            // why the constructor calls Clear first.
            foreach (String Column in arrColumns)
            {
                // The column number is the single character just before the last '=', so
                // column3=7,8 gives column 3 with widgets 7 and 8 at positions 1 and 2. Pieces
                // without '=' are skipped, and a non-digit before '=' makes Int32.Parse throw.
                iColumnID = Column.LastIndexOf("=");
                if (iColumnID >= 0)
                {
                    sWidgetIDs = Column.Substring(iColumnID + 1);
                    iColumnID = Int32.Parse(Column.Substring(iColumnID - 1, 1));

                    String[] arrWidgets = sWidgetIDs.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
                    iColumnPosition = 1;
                    foreach (String Widget in arrWidgets)
                    {
                        InstalledWidget newWidget = new InstalledWidget();
                        newWidget.WidgetID = Int32.Parse(Widget);
                        newWidget.Column = iColumnID;
                        newWidget.Position = iColumnPosition;
                        InstalledWidgets.Add(newWidget);
                        iColumnPosition++;
                    }
                }
            }
        }
    }
}
