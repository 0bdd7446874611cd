/*
 * Converts the first table of a query result into a Data element holding one Item per usable row.
 */
using System;
using System.Linq;
using System.Data;
using System.Xml.Linq;

namespace MqDashBoard
{
    public static class DashBoardQueryHelper
    {
        public static XElement GetXMLFromDataSet(DataSet dataSet)
        {
            XElement XMLData = new XElement("Data");
            // A two-column row becomes an Item with Field from column 0 and Value from column 1,
            // and is skipped when column 0 is blank. A one-column row gives a Value only, and rows
            // of any other width are dropped.
            foreach (DataRow Row in dataSet.Tables[0].Rows)
            {
                if (Row.ItemArray.Count() == 2 && !string.IsNullOrWhiteSpace(Row[0].ToString()))
                {
                    XElement XMLItem = new XElement("Item", new XElement("Value", Row[1]), new XElement("Field", Row[0]));
                    XMLData.Add(XMLItem);
                }
                if (Row.ItemArray.Count() == 1)
                {
                    XElement XMLItem = new XElement("Item", new XElement("Value", Row[0]));
                    XMLData.Add(XMLItem);
                }
            }

            return XMLData;
        }

    }
}
