using System;
using Microsoft.Win32;

namespace CaldeRia
{
    public class ModifyRegistry
    {
        //Registry path under HKEY_CURRENT_USER that Read looks in
        public string SubKey = "";

        //READ A VALUE, null when the key or the value is absent
        public string Read(string KeyName)
        {
            // OpenSubKey gives null for a missing key, which becomes a null result rather than an
            // exception.
            using (RegistryKey myKey = Registry.CurrentUser.OpenSubKey(SubKey))
            {
                if (myKey == null)
                    return null;

                object myValue = myKey.GetValue(KeyName);
                // Values that are not strings come back through ToString.
                return myValue == null ? null : myValue.ToString();
            }
        }//End of Read

        //REWRITE year/month/day AS yyyy/MM/dd, null when it is not such a date
        public void DateToString(ref string date)
        {
            try
            {
                // A null date throws here, and the catch turns that into null.
                string[] myParts = date.Split('/');
                if (myParts.Length != 3)
                {
                    date = null;
                    return;
                }

                int myYear = int.Parse(myParts[0]);
                int myMonth = int.Parse(myParts[1]);
                int myDay = int.Parse(myParts[2]);

                // Only ranges are checked, so day 31 passes in any month.
                if (myMonth < 1 || myMonth > 12 || myDay < 1 || myDay > 31)
                    date = null;
                else
                    date = myYear.ToString("0000") + "/" + myMonth.ToString("00") + "/" + myDay.ToString("00");
            }
            catch
            {
                date = null;
            }
        }//End of DateToString
    }
}
