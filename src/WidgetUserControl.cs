/*
 * Base class for dashboard widget controls. It holds the widget's settings as string properties
 * and, when the control unloads, closes all MqCenCore connections through a new session object.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;



namespace MqDashBoard
{
    public class WidgetUserControl : System.Web.UI.UserControl
    {
        public String WidgetTitle
        {
            get; set;
        }

        public String WidgetSubTitle
        {
            get;
            set;
        }

        public String WidgetID
        {
            get;
            set;
        }

        /// <summary>
        /// The IDs are plain strings, so code that needs numbers has to parse them itself.
        /// </summary>
        public String WidgetQueryID
        {
            get;
            set;
        }

        public String WidgetSecondaryQueryID
        {
            get;
            set;
        }

        public String WidgetFieldID
        {
            get;
            set;
        }

        public String WidgetViewID
        {
            get;
            set;
        }
        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);

            // Base unload runs first, and the connections are closed after it.
            MqCenCore.MqCensusSessionCore SessionCore = new MqCenCore.MqCensusSessionCore();
            SessionCore.CloseAllConnections();
        }

    }
}
