/*
 * Turns a DashBoardProvider choice into a new concrete preferences or data-provider object behind
 * the matching interface. The two methods support different backends. Preferences accept Census
 * and XML but throw NotSupportedException for SQL. Data providers accept Census and SQL but throw
 * for XML.
 */
using System;

namespace MqDashBoard
{
    public enum DashBoardProvider {Census, XML, SQL};

    public class DashBoardFactory
    {
        public static IDashBoardPreferences CreateDashBoardPreferences(DashBoardProvider dashBoardProvider)
        {
            switch (dashBoardProvider)
            {
                case DashBoardProvider.Census: 
                    return new DashBoardPreferencesCensus();
                case DashBoardProvider.SQL:
                    throw new NotSupportedException();
                case DashBoardProvider.XML:
                    return new DashBoardPreferencesXML();
                // An unnamed value such as (DashBoardProvider)7 lands here and yields XML
                // preferences instead of an error.
                default:
                    return new DashBoardPreferencesXML();
            }
        }



        public static IDashBoardDataProvider CreateDashBoardDataProvider(DashBoardProvider dashBoardProvider)
        {
            switch (dashBoardProvider)
            {
                case DashBoardProvider.Census:
                    return new DashBoardDataProviderCensus();
                case DashBoardProvider.SQL:
                    return new DashBoardDataProviderSQL();
                case DashBoardProvider.XML:
                    throw new NotSupportedException();
                // Unnamed enum values fall back to Census data here.
                default:
                    return new DashBoardDataProviderCensus();
            }
        }
    }
}
