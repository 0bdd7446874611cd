/*
 * Defines the queries behind dashboard widgets, each returning its result as an XElement. Every
 * method takes a project name and query ID. GetPercentage pairs a subset query with a total query,
 * which may come from different projects.
 */
namespace MqDashBoard
{
    public interface IDashBoardDataProvider
    {
        System.Xml.Linq.XElement GetPercentage(string TotalProjectName, int TotalQueryID, string SubsetProjectName, int SubsetQueryID);
        System.Xml.Linq.XElement GetCountGroupBy(string ProjectName, int QueryID, int GroupByFieldID);
        System.Xml.Linq.XElement GetCountGroupByTop(string ProjectName, int QueryID, int GroupByFieldID, int TopRecordsLimit, bool ShowOtherColumn);
        System.Xml.Linq.XElement GetCount(string ProjectName, int QueryID);
        System.Xml.Linq.XElement GetData(string ProjectName, int QueryID);
    }
}
