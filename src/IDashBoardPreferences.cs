/*
 * Widget lists come back as XML, and the settings string holds the user's saved dashboard layout.
 */
namespace MqDashBoard
{
    public interface IDashBoardPreferences
    {
        System.Xml.Linq.XElement GetAvailableWidgets();
        System.Xml.Linq.XElement GetInstalledWidgets();
        string GetSettingsString();
        void SetSettingsString(string SettingsString);
    }
}
