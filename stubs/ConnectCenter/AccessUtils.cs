// Stand-in for the host program's AccessUtils library: not the real one, only what ShellyConnector uses.
using System;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        public static DataTable GenerateUserInformationTable()
        {
            var table = new DataTable("UserInformation");
            table.Columns.Add("EnrollNumber", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Password", typeof(string));
            table.Columns.Add("Enabled", typeof(bool));
            table.Columns.Add("Privilege", typeof(int));
            table.Columns.Add("RFIDCardnumber", typeof(string));
            table.Columns.Add("NumberOfFingers", typeof(int));
            table.Columns.Add("Templates", typeof(byte[]));
            table.Columns.Add("CardCustomID", typeof(int));
            table.Columns.Add("ScheduleGroup", typeof(int));
            table.Columns.Add("FaceTemplates", typeof(byte[]));
            return table;
        }
    }
}
