/*
 * Turns a SQL query template and raw data-logger text into usable output. Query_Builder reads a
 * five-line template and a saved start time from files, fills the [date] and [time] placeholders
 * according to registry switches, and leaves the result in the public mySQL field. ConvertAll
 * repeatedly finds the next record marker in a buffer of logger text and picks a record layout
 * from the marker characters around it. It then extracts code, date, time, temperature and
 * humidity, and either inserts rows into SQL Server or collects them in a DataTable written to an
 * .xlsx file. Both methods use the shared regEdit helper and set its SubKey before reading
 * registry values, and ConvertAll reports its outcome as a status string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Mail;
using System.Data;

using System.Security.Cryptography;
using Microsoft.Win32;
using ClosedXML.Excel;

namespace CaldeRia
{
    /// <summary>
    /// Its only fields are regEdit and mySQL; each ConvertAll call works on its own local buffer,
    /// flags and table.
    /// </summary>
    public class RalvirioFunctions
    {
        /// <summary>
        /// Registry accessor shared by both methods; each method assigns SubKey itself before
        /// reading, so neither depends on the subkey left by an earlier call.
        /// </summary>
        ModifyRegistry regEdit = new ModifyRegistry();
        /// <summary>
        /// Output of Query_Builder. It is assigned only on a true return, so after a false return
        /// it still holds the previous query.
        /// </summary>
        public string mySQL;

        ////////////////////////////////////////////////////////////////////////
        
        //BUILD QUERY TEXT
        public bool Query_Builder(string FilePath, string CheckDate, int Step, string StartTime)
        {
            // The Query_Date and Query_Time switches are read from this subkey, so it must be set
            // before the registry reads below.
            regEdit.SubKey = "Software\\Microsoft\\Internet Explorer\\PageSetup";
            try
            {
                // Both files sit directly inside FilePath: Query.txt holds the SQL template and
                // QueryState.txt holds the saved start time on its first line.
                string SourceFile = FilePath + "\\Query.txt";
                string InfoFile = FilePath + "\\QueryState.txt";

                string RichQuery = "";

                // ReadAllLines throws when the template is missing; the outer catch turns that
                // into a false return and leaves mySQL untouched.
                string[] SQLQuery = System.IO.File.ReadAllLines(SourceFile);

                string CurrentTime = DateTime.Now.ToString("HH:mm");
                // Start time used when the state file is missing or unreadable, or has an empty
                // first line. It must keep the HH:mm shape because the [time] block slices it by
                // position.
                string myTime = "00:05";

                bool isDate = false;
                bool isTime = false;

                // Any failure in this block is swallowed, keeping whichever flags were already set
                // and the default start time. For example, if the Query_Date read throws,
                // Query_Time is never read and isTime stays false.
                try
                {
                    // The switch values are compared after ToLower, so "Yes" or "YES" also turn
                    // the placeholder on.
                    if (regEdit.Read("Query_Date").ToLower() == "yes")
                        isDate = true;

                    if (regEdit.Read("Query_Time").ToLower() == "yes")
                        isTime = true;

                    string[] SearchVariables = System.IO.File.ReadAllLines(InfoFile);
                    
                    
                    // An empty state file gives an empty array and index 0 throws; the empty catch
                    // keeps the default, and the null-or-empty check below covers a blank first
                    // line.
                    try
                    {
                        myTime = SearchVariables[0];
                    }
                    catch{}

                    if (string.IsNullOrEmpty(myTime))
                        myTime = "00:05";
                                    
                }
                catch { }
                
                
                // Only the first five template lines are used, each followed by a single space. A
                // template shorter than five lines throws here and the method returns false.
                for (int i = 0; i < 5; i++)
                {
                    RichQuery = RichQuery + SQLQuery[i] + " ";
                }

                // [date] is replaced only when the registry switch is on and a date was passed;
                // otherwise the placeholder stays in the query text.
                if (isDate & !string.IsNullOrEmpty(CheckDate))
                {
                    RichQuery = RichQuery.Replace("[date]", CheckDate);
                }
                
                // Builds the time condition from the saved start time. It must be two digits, a
                // separator and two digits, because any other shape throws in int.Parse or
                // Substring and the method returns false.
                if (isTime)
                {
                    TimeSpan MinTime = new TimeSpan(0, 1, 0);
                    TimeSpan NowTime = new TimeSpan(int.Parse(myTime.Substring(0, 2)), int.Parse(myTime.Substring(3, 2)), 0);
                    TimeSpan MaxTime = new TimeSpan(23, 59, 0);

                    // Worked cases: start "00:01" gives "time < '00:01'", start "23:59" gives
                    // "time >= '23:59'", and start "08:30" with the clock at 10:15 gives "time
                    // <'10:15' and time >='08:30'".
                    if (NowTime <= MinTime)
                        RichQuery = RichQuery.Replace("[time]", "time < '" + myTime + "' ");
                    else if (NowTime >= MaxTime)
                        RichQuery = RichQuery.Replace("[time]", "time >= '" + myTime + "' ");

                    else                  
                        RichQuery = RichQuery.Replace("[time]", "time <'" + CurrentTime + "' and time >='" + myTime + "' ");
                }
                            
                if (!string.IsNullOrEmpty(RichQuery))
                {
                    mySQL = RichQuery;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }            

        }//End of Query Generator Function
        
        /// ////////////////////////////////////////////////////////////////////////
        
        //TEXT CONVERT TO RECORD
        public string ConvertAll(string myCode, string AllLogsText, int StepTime, int Code_Characters, bool TimeMode, bool isWaited, bool isNewDbB, bool isMerge, string FileExcel, bool isSQL)
        {
            
            // Parses logger text one record at a time and returns a status string whose first word
            // (CancelConvert, CompleteCheck, CheckOldConvert, CheckNewConvert, CheckDataConvert or
            // Saved) tells the caller why parsing stopped. The non-Saved forms append myReceived
            // after '*' and MaxTable after '#', plus "@Silo" when isSiloReported is set.
            string myConnectionString = "";
            if (isSQL)
            {
                regEdit.SubKey = "Software\\Microsoft\\Internet Explorer\\PageSetup";

                string myDatabase = "";

                try
                {
                    // A failed or empty Database read falls back to the fixed catalog name below.
                    myDatabase = regEdit.Read("Database");
                }
                catch { }

                if (string.IsNullOrEmpty(myDatabase))
                    myDatabase = "Melnora";

                // Server, user name and password come from the Server_IP, DB_Username and
                // DB_Password registry values under the same subkey. Pooling is off, so each
                // per-record insert below opens a new physical connection.
                myConnectionString = "Data Source="
                    + regEdit.Read("Server_IP") + ";Initial Catalog=" + myDatabase
                    + ";Integrated Security=False; User ID=" + regEdit.Read("DB_Username") + ";Password="
                    + regEdit.Read("DB_Password") + ";Pooling=False";
            }
                        
            string myTime = "";      
            string myDate = "";
            string myReceived = "";
            string myLastTime = "";
            
            // In TimeMode each counted code is stored here so later records with that code are
            // skipped. It is indexed by RecordCounter, so a 1001st cached record throws, and the
            // outer catch ends parsing and moves to the save step.
            string[] Caches = new string[1000];

            bool isSiloReported = false;
            // Per-record mode flags; they are reset to false at the top of each loop pass and then
            // set again from the markers found in the remaining text.
            bool DeviceTime = false;
            bool isNewDb = false;
            bool isSysanix = false;
            bool isSilo = false;
            bool isExtraWireless = false;
            bool isNormalWireless = false;
                        
            string myTemp = "";
            string myDamp = "";
            string Temp_CorrectionValue = "";
            string Temp_CorrectionSign = "";
            string Damp_CorrectionValue = "";
            string Damp_CorrectionSign = "";
            string CodeNum = "";


            // RecordCounter counts stored records and also serves as the next free Caches slot.
            int MaxTable = 0;
            int RecordCounter = 0;

            // With the new-database option on, text containing none of the three record markers is
            // rejected at once. At this point myReceived is empty and MaxTable is 0, so the result
            // is "CancelConvert *#0".
            if (isNewDbB && !AllLogsText.Contains("*") && !AllLogsText.Contains("#")  && !AllLogsText.Contains("@"))                       
                return "CancelConvert *" + myReceived + "#" + MaxTable.ToString() + (isSiloReported ? "@Silo" : "");

            try
            {
                // Line breaks are removed so fixed-length records can be sliced across former line
                // boundaries. NOTSET must be removed before SET, otherwise removing SET first
                // would leave a stray "NOT" in the buffer.
                AllLogsText = AllLogsText.Replace("\r", "");
                AllLogsText = AllLogsText.Replace("\n", "");
                AllLogsText = AllLogsText.Replace("Start", "");
                AllLogsText = AllLogsText.Replace("NOTSET", "");
                AllLogsText = AllLogsText.Replace("SET", "");
                
                // The '|'-separated layout is assumed when a '|' appears after the first character
                // and an '@' appears anywhere; a '|' only at position 0 does not count.
                if (AllLogsText.IndexOf("|") > 0 && AllLogsText.IndexOf("@") >= 0)
                    isSysanix = true;

                // With the new-database option, the two-character @ tags and LOST are stripped so
                // they cannot be taken as record starts.
                if (isNewDbB)
                { 
                    AllLogsText = AllLogsText.Replace("@A", "");
                    AllLogsText = AllLogsText.Replace("@B", "");
                    AllLogsText = AllLogsText.Replace("@C", "");
                    AllLogsText = AllLogsText.Replace("@D", "");
                    AllLogsText = AllLogsText.Replace("@G", "");
                    AllLogsText = AllLogsText.Replace("@F", "");
                    AllLogsText = AllLogsText.Replace("@E", "");
                    AllLogsText = AllLogsText.Replace("@M", "");
                    AllLogsText = AllLogsText.Replace("@L", "");
                    AllLogsText = AllLogsText.Replace("LOST", "");
                }

                // For text not in the '|' layout, every '@' is removed. The '@' search in the loop
                // then finds nothing, so records there are anchored by '*', '#' or the '&'
                // fallbacks.
                if (!isSysanix)
                {
                    AllLogsText = AllLogsText.Replace("@", "");
                }

            }
            catch { }

            string myRecord = "";
            // Collects rows for the Excel output; rows are added in column order: code, Persian
            // date, time, temperature, humidity.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("DataLogger");
            dataTable.Columns.Add("Date");
            dataTable.Columns.Add("Time");
            dataTable.Columns.Add("Temperature");
            dataTable.Columns.Add("Humidity");

            try
            {

                // Each pass consumes one record, or a small chunk on failure, from the buffer;
                // text of 10 characters or fewer is treated as exhausted.
                while (AllLogsText.Length > 10)
                {
                    // Re-entry point after an AVE/MAX/MIN block is cut out. The cleaners and
                    // marker search run again on the shortened text without rechecking the loop
                    // condition.
                    getAgain:
                    try
                    {
                        // Doubled marker characters are removed before searching so they cannot be
                        // taken as record starts. "&&&" is handled before "&&" because replacing
                        // pairs first would leave a single '&' behind.
                        AllLogsText = AllLogsText.Replace("**", ""); //Code Cleaner

                        AllLogsText = AllLogsText.Replace("&&&", ""); //Code Cleaner
                        AllLogsText = AllLogsText.Replace("$$$", ""); //Wrong Code Cleaner
                        AllLogsText = AllLogsText.Replace("&&", ""); //Wrong Code Cleaner

                        AllLogsText = AllLogsText.Replace("##", ""); //Sensor Cleaner
                        AllLogsText = AllLogsText.Replace(">>", ""); //Wrong Code Cleaner

                        AllLogsText = AllLogsText.Replace("??", ""); //Silo X3 Cleaner
                        AllLogsText = AllLogsText.Replace("!!", ""); //Wrong Code Cleaner
                    }
                    catch { }

                    // isExtra is used here only as a plain false, resetting every per-record flag
                    // before this pass inspects the buffer.
                    bool isExtra = false;
                    isExtraWireless = isExtra;
                    DeviceTime = isExtra;
                    isNewDb = isExtra;
                    isSilo = isExtra;
                    isNormalWireless = isExtra;

                    // With the new-database option, any '*' selects the new-database layout and
                    // any '#' selects the wireless layout; both can be true at once.
                    if (isNewDbB && AllLogsText.IndexOf("*") >= 0)
                        isNewDb = true;

                    if (isNewDbB && AllLogsText.IndexOf("#") >= 0)
                        isExtraWireless = true;


                    // isExtra is set when the first '#' lies more than 20 characters before the
                    // first '*', e.g. '#' at 5 and '*' at 30 (25 < 30). With no '#' the left side
                    // is 19, so any '*' at index 20 or later also qualifies. With no '*' the right
                    // side is -1 and isExtra stays false.
                    if (AllLogsText.IndexOf("#") + 20 < AllLogsText.IndexOf("*"))
                        isExtra = true;

                    myRecord = "";
                    // Record start: the first '*' when a '*' record is next, otherwise the first
                    // '#' in wireless mode, otherwise the first '@'. isExtra lets a '#' record
                    // well ahead of the '*' one be parsed first.
                    int firstCodeat = AllLogsText.IndexOf("@");
                    if (isNewDb && !isExtra)
                        firstCodeat = AllLogsText.IndexOf("*");
                    else if (isExtraWireless)
                        firstCodeat = AllLogsText.IndexOf("#");

                    // With no start marker left, the call returns CompleteCheck here. This return
                    // skips the Excel write at the end, so rows gathered into dataTable during
                    // this call are not written on this path.
                    if (firstCodeat < 0)
                    {
                        return "CompleteCheck *" + myReceived + "#" + MaxTable.ToString() + (isSiloReported ? "@Silo" : "");

                    }

                    bool isMonoGreen = false;
                    bool isMonoRed = false;
                    bool isMonoDual = false;

                    try
                    {
                        // The character right after the start marker selects a fixed record
                        // length: '!' 62, '@' 52, '&' 42. Otherwise the length is 19 for '*'
                        // records, 23 for '#' records, 38 for the '|' layout and 40 by default.
                        // Substring throws when fewer characters remain, which sends control to
                        // the shorter variants in the catch.
                        if (AllLogsText.Substring(firstCodeat + 1, 1) == "!")
                        {
                            isMonoGreen = true;
                            myRecord = AllLogsText.Substring(firstCodeat, 62);
                        }
                        else if (AllLogsText.Substring(firstCodeat + 1, 1) == "@")
                        {
                            isMonoRed = true;
                            myRecord = AllLogsText.Substring(firstCodeat, 52);
                        }
                        else if (AllLogsText.Substring(firstCodeat + 1, 1) == "&")
                        {
                            isMonoDual = true;
                            myRecord = AllLogsText.Substring(firstCodeat, 42);
                        }
                        else if (isNewDb && !isExtra)
                            myRecord = AllLogsText.Substring(firstCodeat, 19);
                        else if (isExtraWireless)
                            myRecord = AllLogsText.Substring(firstCodeat, 23);
                        else if (isSysanix)
                            myRecord = AllLogsText.Substring(firstCodeat, 38);
                        else
                            myRecord = AllLogsText.Substring(firstCodeat, 40);

                    }
                    catch
                    {
                        try
                        {
                            // Second attempt: re-anchors on the first '&', prepending one if the
                            // buffer has none, and uses shorter lengths (58, 48, 37, 16, 23, 38)
                            // for the same record types.
                            isMonoDual = isMonoRed = isMonoGreen = false;
                            if (!AllLogsText.Contains("&"))
                                AllLogsText = "&" + AllLogsText;

                            firstCodeat = AllLogsText.IndexOf("&");
                            if (AllLogsText.Substring(firstCodeat + 1, 1) == "!")
                            {
                                isMonoGreen = true;
                                myRecord = AllLogsText.Substring(firstCodeat, 58);
                            }
                            else if (AllLogsText.Substring(firstCodeat + 1, 1) == "@")
                            {
                                isMonoRed = true;
                                myRecord = AllLogsText.Substring(firstCodeat, 48);
                            }
                            else if (AllLogsText.Substring(firstCodeat + 1, 1) == "&")
                            {
                                isMonoDual = true;
                                myRecord = AllLogsText.Substring(firstCodeat, 37);
                            }
                            else if (isNewDb)
                                myRecord = AllLogsText.Substring(firstCodeat, 16);
                            else if (isExtraWireless)
                                myRecord = AllLogsText.Substring(firstCodeat, 23);
                            else
                                myRecord = AllLogsText.Substring(firstCodeat, 38);


                        }
                        catch
                        {
                            
                            // Third attempt: near the end of the buffer the call returns a status
                            // word instead of parsing. For example, a '*' with fewer than 18
                            // characters from itself to the end returns CheckOldConvert.
                            if (isNewDb && AllLogsText.Length - AllLogsText.IndexOf("*") < 18)
                            {
                                return "CheckOldConvert *" + myReceived + "#" + MaxTable.ToString() + (isSiloReported ? "@Silo" : "");
                            }

                            // A '#' with fewer than 20 characters from itself to the end stops the
                            // call. If records were counted and output is Excel, the table is
                            // saved here and the Saved message returned; otherwise the result is
                            // CheckNewConvert.
                            if (isExtraWireless && AllLogsText.Length - AllLogsText.IndexOf("#") < 20)
                            {
                                if (RecordCounter > 0 && !isSQL)
                                {
                                    // The output name replaces the last three characters of
                                    // FileExcel with "xlsx", e.g. logs.txt becomes logs.xlsx.
                                    // While that name exists, "1" is inserted before the
                                    // extension: logs1.xlsx, then logs11.xlsx.
                                    string SaveFile = FileExcel.Substring(0, FileExcel.Length - 3) + "xlsx";
                                    while (System.IO.File.Exists(SaveFile))
                                    {
                                        SaveFile = SaveFile.Substring(0, SaveFile.Length - 5) + "1.xlsx";
                                    }


                                    WriteToExcelFile(dataTable, SaveFile);

                                    return "Saved " + RecordCounter.ToString() + " Records in " + SaveFile;
  
                                }
                                else
                                    return "CheckNewConvert *" + myReceived + "#" + MaxTable.ToString() + (isSiloReported ? "@Silo" : "");

                            }
                            
                            // Returns CheckDataConvert when fewer than 40 characters remain from
                            // the first '@'. With no '@' the index is -1, so this fires whenever
                            // the whole buffer is shorter than 39 characters.
                            if(AllLogsText.Length - AllLogsText.IndexOf("@") < 40){
                                return "CheckDataConvert *" + myReceived + "#" + MaxTable.ToString() + (isSiloReported ? "@Silo" : "");
                            }
                            
                            // Last resort: forces a 39-character '&' record at the buffer start,
                            // or with the new-database option an 18-character '*' record. The
                            // marker is prepended when the first character is not already that
                            // marker.
                            isNewDb = isMonoDual = isMonoRed = isMonoGreen = false;
                                        
                            if (AllLogsText.Substring(0, 1) != "&")
                                AllLogsText = "&" + AllLogsText;

                            firstCodeat = AllLogsText.IndexOf("&");
                            myRecord = AllLogsText.Substring(firstCodeat, 39);

                            if (isNewDbB)
                            {
                                if (AllLogsText.Substring(0, 1) != "*")
                                    AllLogsText = "*" + AllLogsText;

                                firstCodeat = AllLogsText.IndexOf("*");
                                myRecord = AllLogsText.Substring(firstCodeat, 18);
                                isNewDb = true;
                            }
                            
                        }

                    }

                    bool hasDeleted = false;

                    // Summary blocks tagged AVE, MAX or MIN are cut out rather than parsed. The
                    // text from the record start up to the tag and everything before the record
                    // start are removed, then the 8-character block starting at the tag. E.g. a
                    // record at 10 with AVE at offset 12 deletes 12 characters at 10, then the
                    // first 10, leaving AVE at index 0 for the 8-character removal.
                    if (myRecord.Contains("AVE"))
                    {
                        int myMarkAt = myRecord.IndexOf("AVE");
                        AllLogsText = AllLogsText.Remove(firstCodeat, myMarkAt);
                        AllLogsText = AllLogsText.Remove(0, firstCodeat);

                        myRecord = myRecord.Remove(0, myMarkAt);
                        myRecord = myRecord.Remove(0, 8);

                        myMarkAt = AllLogsText.IndexOf("AVE");
                        AllLogsText = AllLogsText.Remove(myMarkAt, 8);
                        hasDeleted = true;

                    }

                    // Same removal for MAX; the check runs on myRecord as already trimmed past any
                    // AVE block.
                    if (myRecord.Contains("MAX"))
                    {
                        int myMarkAt = myRecord.IndexOf("MAX");
                        AllLogsText = AllLogsText.Remove(firstCodeat, myMarkAt);
                        AllLogsText = AllLogsText.Remove(0, firstCodeat);

                        myRecord = myRecord.Remove(0, myMarkAt);
                        myRecord = myRecord.Remove(0, 8);

                        myMarkAt = AllLogsText.IndexOf("MAX");
                        AllLogsText = AllLogsText.Remove(myMarkAt, 8);
                        hasDeleted = true;

                    }

                    // Same removal for MIN, again on the already trimmed record text.
                    if (myRecord.Contains("MIN"))
                    {
                        int myMarkAt = myRecord.IndexOf("MIN");
                        AllLogsText = AllLogsText.Remove(firstCodeat, myMarkAt);
                        AllLogsText = AllLogsText.Remove(0, firstCodeat);

                        myRecord = myRecord.Remove(0, myMarkAt);
                        myRecord = myRecord.Remove(0, 8);

                        myMarkAt = AllLogsText.IndexOf("MIN");
                        AllLogsText = AllLogsText.Remove(myMarkAt, 8);
                        hasDeleted = true;

                    }
                    
                    
                    // Any removal restarts at the cleaning step so the record start is searched
                    // again in the shortened buffer.
                    if (hasDeleted)
                        goto getAgain;
                        
                    
                    // Measurement values are cleared for each record, but myCode, myDate and
                    // myTime are not. A record that does not set them carries over the previous
                    // record's values, and myCode starts as the caller's argument.
                    myDamp = "";
                    myTemp = "";
                    Temp_CorrectionValue = "";
                    Temp_CorrectionSign = "";
                    Damp_CorrectionValue = "";
                    Damp_CorrectionSign = "";
                    CodeNum = "";

                    
                    string[] dataCorrectionValue = new string[1];
                    string[] dataCorrectionSign = new string[1];
                    
                    //CS Checker

                    string[] dataSysanix = myRecord.Split('&');
                    // Each split puts the text after the first occurrence of a marker at index 1:
                    // '$' precedes the date, '!' the time, '@' the temperature, '#' the humidity
                    // and '&' the code block.
                    string[] dataDate = myRecord.Split('$');
                    string[] dataTime = myRecord.Split('!');
                    string[] dataTemp = myRecord.Split('@');
                    string[] dataDamp = myRecord.Split('#');

                    bool wrongCode = false;
                    // '*' records read the code as six characters after '*', temperature as four
                    // after '&', and humidity as four (or two if shorter) after '/'. If a marker
                    // is missing, fixed positions are used instead (code 1–6, temperature 7–12,
                    // humidity 13–16) and the record is flagged as silo. If even that fails,
                    // wrongCode is set.
                    if (isNewDb && !isExtra)
                    {
                        string[] dataSilo = myRecord.Split('*');
                        string[] tempSilo = myRecord.Split('&');
                        string[] dampSilo = myRecord.Split('/');
                        // Clearing isExtraWireless keeps '*' records out of the wireless parsing
                        // and saving branches below.
                        isExtraWireless = false;
                        try
                        {
                            myCode = dataSilo[1].Substring(0, 6);
                            myTemp = tempSilo[1].Substring(0, 4);
                            try
                            {
                                myDamp = dampSilo[1].Substring(0, 4);
                            }
                            catch
                            {
                                myDamp = dampSilo[1].Substring(0, 2);
                            }


                            
                        }
                        catch
                        {
                            try
                            {
                                myCode = myRecord.Substring(1, 6);
                                myTemp = myRecord.Substring(7, 6);
                                myDamp = myRecord.Substring(13, 4);
                                isSilo = true;
                            }
                            catch
                            {
                                wrongCode = true;
                            }   
                        }
                    }

                    // Silo temperatures starting with '.' are discarded (the empty value then
                    // throws and is caught). Otherwise the first character is skipped and the rest
                    // is parsed and rounded to an integer. Values above 50 are divided by 10 until
                    // they fit, and humidity is forced to "0"; e.g. "+235.0" gives 235, then 23.
                    if (isSilo)
                    {
                        try
                        {
                            if (myTemp.Substring(0, 1) == ".")
                            {
                                myTemp = "";
                                myDamp = "";
                            }

                            int MyTempi = Convert.ToInt32(double.Parse(myTemp.Substring(1, myTemp.Length - 1)));
                            if (MyTempi > 50)
                            {
                                while (MyTempi > 50)
                                {
                                    MyTempi = MyTempi / 10;
                                }

                                myTemp = MyTempi.ToString();
                                myDamp = "0";
                            }
                        }
                        catch { }
                    }
                    if (isExtraWireless && !isSilo)
                    {
                        if (wrongCode)
                        {
                            isNewDb = false;

                            int MyHashAt = AllLogsText.IndexOf("#");
                            if (MyHashAt > firstCodeat)
                                AllLogsText = AllLogsText.Remove(firstCodeat, 19);
                            firstCodeat = AllLogsText.IndexOf("#");
                            myRecord = AllLogsText.Substring(firstCodeat, 23);
                        }
                        // The wireless field is the text after '#'; with the usual 23-character
                        // record that includes the '#', it holds at most 22 characters.
                        string[] dataWireless = myRecord.Split('#');


                        // A 22-character field whose last character is not '$' is the normal
                        // wireless layout. Outside TimeMode, digits yyMMdd at 4–9 become
                        // 20yy/MM/dd and HHmmss at 10–15 become HH:mm:ss.
                        if (dataWireless[1].Length == 22
                            && dataWireless[1].Substring(21, 1) != "$")
                        {
                            isNormalWireless = true;
                            // Temperature offset 16 assumes a three-character code; a longer
                            // configured code shifts it, e.g. Code_Characters 5 gives 18.
                            int myInde = 16;

                            if (Code_Characters > 0)
                                myInde = 16 + (Code_Characters - 3);

                            if (!TimeMode)
                            {
                                myDate = "20" + dataWireless[1].Substring(4, 2) + "/" + dataWireless[1].Substring(6, 2) + "/" + dataWireless[1].Substring(8, 2);
                                myTime = dataWireless[1].Substring(10, 2) + ":" + dataWireless[1].Substring(12, 2) + ":" + dataWireless[1].Substring(14, 2);
                            }
                            
                            // Fields whose characters 1–2 are "00", with no configured code
                            // length, use a four-character code and take temperature from 17.
                            // Since 17+6 overruns a 22-character field, the five-character
                            // fallback is what is read, and the character after the code becomes
                            // CodeNum.
                            if (dataWireless[1].Substring(1, 2) == "00" && Code_Characters == 0)
                            {
                                myCode = dataWireless[1].Substring(0, 4);
                                try
                                {
                                    myTemp = dataWireless[1].Substring(17, 6);
                                }
                                catch
                                {
                                    myTemp = dataWireless[1].Substring(17, 5);
                                }

                                CodeNum = dataWireless[1].Substring(4, 1);
                            }
                            else if (Code_Characters > 0)
                            {
                                // With a configured code length N, the code is the first N
                                // characters, CodeNum is the next one, and temperature is six (or
                                // five) characters from 16+(N-3).
                                myCode = dataWireless[1].Substring(0, Code_Characters);
                                try
                                {
                                    myTemp = dataWireless[1].Substring(myInde, 6);
                                }
                                catch
                                {
                                    myTemp = dataWireless[1].Substring(myInde, 5);
                                }
                                CodeNum = dataWireless[1].Substring(Code_Characters, 1);
                            }
                            else
                            {
                                // Default: a three-character code, CodeNum at 3, and the six
                                // characters 16–21 as temperature.
                                myCode = dataWireless[1].Substring(0, 3);
                                try
                                {
                                    myTemp = dataWireless[1].Substring(16, 6);
                                }
                                catch
                                {
                                    myTemp = dataWireless[1].Substring(16, 5);
                                }
                                CodeNum = dataWireless[1].Substring(3, 1);
                            }
                                
                            // Wireless records carry no humidity of their own here; it is filled
                            // later by merging or defaulted to "0".
                            myDamp = "";
                        } 
                        else if (dataWireless[1].Length >= 20) 
                        {
                            if (!TimeMode)
                            {
                                myDate = "20" + dataWireless[1].Substring(3, 2) + "/" + dataWireless[1].Substring(5, 2) + "/" + dataWireless[1].Substring(7, 2);
                                myTime = dataWireless[1].Substring(9, 2) + ":" + dataWireless[1].Substring(11, 2) + ":" + dataWireless[1].Substring(13, 2);
                            }
                            
                            myCode = dataWireless[1].Substring(0, 3);
                            
                            try
                            {
                                myTemp = dataWireless[1].Substring(15, 6);
                            }
                            catch
                            {
                                myTemp = dataWireless[1].Substring(15, 5);
                            }


                            myDamp = "";
                        }
                        
                    }
                    /////////////////////////////////////////                    

                    
                    if (isMonoGreen)
                    {
                        try
                        {
                            dataCorrectionValue = myRecord.Split('^');
                            dataCorrectionSign = myRecord.Split('~');
                        }
                        catch
                        {
                            dataCorrectionValue = myRecord.Split('^');
                        }

                    }
                    
                    if (isMonoRed)
                    {
                        try
                        {
                            dataCorrectionValue = myRecord.Split('^');
                            dataCorrectionSign = myRecord.Split('*');
                        }
                        catch
                        {
                            dataCorrectionValue = myRecord.Split('^');
                        }

                    }

                    //Device Time Finder
                    if (TimeMode)
                    {
                        if (isWaited & !isMonoDual)
                        {

                            if (isNormalWireless)
                            {
                                //No Date Limitation

                            }
                            else
                            {
                                // The green type marker is a '!' right after the start, so its
                                // time is in the second '!' segment; other records use the first.
                                myDate = dataDate[1].Substring(0, 10);
                                if (isMonoGreen)
                                    myTime = dataTime[2].Substring(0, 5);
                                else
                                    myTime = dataTime[1].Substring(0, 5);
                            }


                        }
                        // Because myDate and myTime carry over between records, this clock
                        // fallback fills them only while they are still empty. Seconds are added
                        // when StepTime is between 1 and 59.
                        if (string.IsNullOrEmpty(myDate) || string.IsNullOrEmpty(myTime))
                        {
                            // ToShortDateString follows the current culture, and the Persian
                            // conversion below parses it back with Convert.ToDateTime under the
                            // same culture.
                            myDate = System.DateTime.Now.Date.ToShortDateString();
                            myTime = System.DateTime.Now.ToString("HH:mm");
                            if (StepTime > 0 && StepTime < 60)
                                myTime = System.DateTime.Now.ToString("HH:mm:ss");
                        }
                    }
                    else
                    {
                        // Dual records carry no timestamp, so the current date and HH:mm are used.
                        if (isMonoDual)
                        {
                            myDate = DateTime.Now.Date.ToShortDateString();
                            myTime = DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00");
                        }
                        else
                            if (isSysanix)
                            {
                                // In the '|' layout, part 0 holds a 10-character date from
                                // character 7 (with '.' turned into '/'), followed by the time,
                                // temperature and humidity parts.
                                dataSysanix = myRecord.Split('|');
                                myDate = dataSysanix[0].Substring(7, 10);
                                myDate = myDate.Replace(".", "/");
                                myTime = dataSysanix[1];
                                myTemp = dataSysanix[2];
                                myDamp = dataSysanix[3];
                            }
                            else
                                if (!isExtraWireless && !isNewDb && !isSysanix)
                                {
                                    // Plain records read a 10-character date after '$' and five
                                    // characters of time after '!', as in the TimeMode branch.
                                    myDate = dataDate[1].Substring(0, 10);
                                    if (isMonoGreen)
                                        myTime = dataTime[2].Substring(0, 5);
                                    else
                                        myTime = dataTime[1].Substring(0, 5);
                                }
                    }

                    // Plain records take six characters of humidity after '#', or three if fewer
                    // remain, or nothing when '#' is missing or too short.
                    if (!isMonoDual && !isNewDb && !isExtraWireless && !isSysanix)
                    {
                        try
                        {
                            myDamp = dataDamp[1].Substring(0, 6);
                        }
                        catch
                        {
                            try
                            {
                                myDamp = dataDamp[1].Substring(0, 3);
                            }
                            catch
                            {
                                myDamp = "";
                            }
                        }
                    }
                    
                    // Red records take the code from six characters starting one past the first
                    // '&'. Temperature comes from the second '@' segment, because the type marker
                    // '@' right after the start closes the first one. The correction value is the
                    // five characters after '^'.
                    if (isMonoRed)
                    {
                        //p2-m4500&h2-m35&4a050c000000d80b101a00050101260b$01010600008a9fd7
                        myCode = dataSysanix[1].Substring(1, 6);
                        myTemp = dataTemp[2].Substring(0, 5);
                        myDamp = dataDamp[1].Substring(0, 5);

                        Temp_CorrectionValue = dataCorrectionValue[1].Substring(0, 5);

                        try
                        {
                            Temp_CorrectionSign = dataCorrectionSign[1].Substring(0, 5);
                        }
                        catch
                        {
                            try
                            {
                                Temp_CorrectionSign = dataCorrectionSign[1].Substring(0, 3);
                            }
                            catch
                            {
                                Temp_CorrectionSign = "";
                            }
                        }

                    }
                    else if (isMonoGreen)
                    {
                        // Green records read temperature from the first '@' segment, since their
                        // type marker is '!', and take an 18-character correction value after '^'.
                        // The sign after '~' is taken at three, two or one characters, whichever
                        // fits.
                        myCode = dataSysanix[1].Substring(1, 6);
                        myTemp = dataTemp[1].Substring(0, 5);
                        myDamp = dataDamp[1].Substring(0, 5);

                        Temp_CorrectionValue = dataCorrectionValue[1].Substring(0, 18);

                        try
                        {
                            Temp_CorrectionSign = dataCorrectionSign[1].Substring(0, 3);
                        }
                        catch
                        {
                            try
                            {
                                Temp_CorrectionSign = dataCorrectionSign[1].Substring(0, 2);
                            }
                            catch
                            {
                                try
                                {
                                    Temp_CorrectionSign = dataCorrectionSign[1].Substring(0, 1);
                                }
                                catch
                                {
                                    Temp_CorrectionSign = "";
                                }
                            }

                        }

                    }

                    // Keeps only a leading optional minus, digits and an optional fraction:
                    // "-12.5x" gives "-12.5", while "+21.5" or " 21.5" give an empty match because
                    // '+' and spaces are not accepted at the start.
                    Regex r = new Regex(@"^-?\d+(?:\.\d+)?");

                    // Starting from an unsuccessful match means ToString() gives an empty string
                    // until a real value is matched.
                    Match Temp = r.Match("");
                    Match Damp = r.Match("");

                    Match Temp_Cor = r.Match("");
                    Match Damp_Cor = r.Match("");

                    Match Temp_Cor_Sign = r.Match("");
                    Match Damp_Cor_Sign = r.Match("");

                    string Data = "";

                    bool hasBeenSaved = false;
                    // myDate is converted to the Persian calendar as yyyy/MM/dd; if it cannot be
                    // parsed, the Persian date stays empty and the record still proceeds.
                    PersianCalendar MyCalendar = new PersianCalendar();

                    string myShamsiDate = "";

                    // Records whose code is empty or already in Caches are skipped. Caches only
                    // fills in TimeMode, so outside it repeated codes are processed again.
                    if (!Caches.Contains(myCode) && !string.IsNullOrEmpty(myCode))
                    {


                        try
                        {
                            try
                            {
                                myShamsiDate =
                                        MyCalendar.GetYear(Convert.ToDateTime(myDate)).ToString() + "/" +
                                        MyCalendar.GetMonth(Convert.ToDateTime(myDate)).ToString("00") + "/" +
                                        MyCalendar.GetDayOfMonth(Convert.ToDateTime(myDate)).ToString("00");
                            }
                            catch { }

                           
                            try
                            {
                                // A '/' inside the temperature text is read as a zero, e.g. "2/.5"
                                // becomes "20.5".
                                myTemp = myTemp.Replace("/", "0");
                            }
                            catch { }

                            // Non-wireless readings go through the numeric regex. Humidity is
                            // clamped so 99 or more becomes 98.9 and 1 or less becomes 1.05; an
                            // empty humidity fails the parse and is left as is.
                            if (!isExtraWireless)
                            {
                                if (!isSilo)
                                    Temp = r.Match(myTemp);
                                
                                Damp = r.Match(myDamp);
                                try
                                {
                                    if (double.Parse(Damp.ToString()) >= 99)
                                        Damp = r.Match("98.9");
                                    if (double.Parse(Damp.ToString()) <= 1)
                                        Damp = r.Match("1.05");
                                }                                 
                                catch { }
                            }

                            // In the '|' layout, times are snapped to a minute ending in 0 or 5,
                            // relative to the last stored time. Last 10:20 and current 10:23 give
                            // 10:25. Last 10:25 and current 10:27 share "10:2" and give 10:25,
                            // which equals myLastTime and is not stored. Last 10:25 and current
                            // 10:31 give 10:30.
                            if (isSysanix)
                            {
                                if (!string.IsNullOrEmpty(myLastTime) && myLastTime.Substring(4, 1) == "0")
                                    myTime = myTime.Substring(0, 4) + "5";
                                else if (!string.IsNullOrEmpty(myLastTime) && myLastTime.Substring(0, 4) == myTime.Substring(0, 4))
                                    myTime = myTime.Substring(0, 4) + "5";
                                else
                                    myTime = myTime.Substring(0, 4) + "0";

                                hasBeenSaved = true;
                                Data = "insert into tbllogs(Localdate,date,time,code,temp,damp) values('" + myDate + "','" + myShamsiDate + "','" + myTime + "','" + myCode + "','" + Temp.ToString() + "','" + Damp.ToString() + "')";
                                myTemp = Temp.ToString();
                            }
                            else if (isExtraWireless)
                            {
                                // Wireless humidity defaults to "0" until a merge supplies one.
                                if (string.IsNullOrEmpty(myDamp))
                                    myDamp = "0";

                                if (isNormalWireless)
                                {
                                    // Merge mode pairs a signed temperature record with the next
                                    // '#' record of the same code, whose value at the same offset
                                    // is taken as humidity. Offset 17 counts the leading '#', so
                                    // it points at the temperature's first character; a
                                    // five-character code gives 19.
                                    if (isMerge)
                                    {
                                        int myInde = 17;

                                        if (Code_Characters > 0)
                                            myInde = 17 + (Code_Characters - 3);

                                        if (myRecord.Substring(myInde, 1) == "+" || myRecord.Substring(myInde, 1) == "-")
                                        {
                                            // The look-ahead window starts 10 characters past the
                                            // current record's start and spans at most 100
                                            // characters; its first '#' is the candidate partner.
                                            string NextText = "";
                                            if (AllLogsText.Length > 120)
                                                NextText = AllLogsText.Substring(firstCodeat + 10, 100);
                                            else
                                                NextText = AllLogsText.Substring(firstCodeat + 10);

                                            int NextCodeAt = NextText.IndexOf("#");
                                            myRecord = NextText.Substring(NextCodeAt, 23);
                                            string NextCode = myRecord.Substring(1, Code_Characters);
                                            if (Code_Characters == 0)
                                                NextCode = myRecord.Substring(1, 3);

                                            // On a code match, the text before the current record
                                            // and 22 of its characters are removed. Humidity is
                                            // five characters at the offset, or two if fewer
                                            // remain, and the advance step later removes 20 more
                                            // from the buffer start. A different code keeps
                                            // humidity at "0".
                                            if (NextCode == myCode)
                                            {
                                                AllLogsText = AllLogsText.Remove(0, firstCodeat);
                                                firstCodeat = 0;
                                                AllLogsText = AllLogsText.Remove(firstCodeat, 22);
                                                try
                                                {
                                                    myDamp = myRecord.Substring(myInde, 5);
                                                }
                                                catch
                                                {
                                                    myDamp = myRecord.Substring(myInde, 2);
                                                }
                                            }
                                            else
                                                myDamp = "0";

                                            hasBeenSaved = true;
                                            Data = "insert into tbllogs(Localdate,date,time,code,temp,damp) values('" + myDate + "','" + myShamsiDate + "','" + myTime + "','" + myCode + "','" + myTemp + "','" + myDamp + "')";
                                        }
                                        else
                                            DeviceTime = true;

                                        // Clearing isNormalWireless sends merged rows through the
                                        // myDamp check and the extra-wireless advance lengths
                                        // below.
                                        isNormalWireless = false;
                                    }
                                    else
                                    {
                                        // Without merge the code gets the character read after it
                                        // as a suffix, e.g. code 123 and CodeNum 4 give 123-4.
                                        myCode = myCode + "-" + CodeNum;
                                        Data = "insert into tbllogs(Localdate,date,time,code,temp,damp) values('" + myDate + "','" + myShamsiDate + "','" + myTime + "','" + myCode + "','" + myTemp + "','" + myDamp + "')";
                                    }

                                }
                                else
                                { 
                                
                                    // Same merge logic for the shorter wireless layout. Without
                                    // merge, the humidity ("0" unless set) goes through the regex
                                    // and the record is marked for storing.
                                    if (isMerge)
                                    {
                                        int myInde = 17;

                                        if (Code_Characters > 0)
                                            myInde = 17 + (Code_Characters - 3);

                                        if (myRecord.Substring(myInde, 1) == "+" || myRecord.Substring(myInde, 1) == "-")
                                        {
                                            string NextText = "";
                                            if (AllLogsText.Length > 120)
                                                NextText = AllLogsText.Substring(firstCodeat + 10, 100);
                                            else
                                                NextText = AllLogsText.Substring(firstCodeat + 10);

                                            int NextCodeAt = NextText.IndexOf("#");
                                            myRecord = NextText.Substring(NextCodeAt, 23);
                                            string NextCode = myRecord.Substring(1, Code_Characters);
                                            if (Code_Characters == 0)
                                                NextCode = myRecord.Substring(1, 3);

                                            if (NextCode == myCode)
                                            {
                                                AllLogsText = AllLogsText.Remove(0, firstCodeat);
                                                firstCodeat = 0;
                                                AllLogsText = AllLogsText.Remove(firstCodeat, 22);
                                                try
                                                {
                                                    myDamp = myRecord.Substring(myInde, 5);
                                                }
                                                catch
                                                {
                                                    myDamp = myRecord.Substring(myInde, 2);
                                                }
                                            }
                                            else
                                                myDamp = "0";

                                            hasBeenSaved = true;
                                            Data = "insert into tbllogs(Localdate,date,time,code,temp,damp) values('" + myDate + "','" + myShamsiDate + "','" + myTime + "','" + myCode + "','" + myTemp + "','" + myDamp + "')";
                                        }
                                        else
                                            DeviceTime = true;

                                        isNormalWireless = false;
                                    }
                                    else
                                    {
                                        hasBeenSaved = true;
                                        Damp = r.Match(myDamp);
                                        Data = "insert into tbllogs(Localdate,date,time,code,temp,damp) values('" + myDate + "','" + myShamsiDate + "','" + myTime + "','" + myCode + "','" + myTemp + "','" + Damp.ToString() + "')";
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // A failure while preparing the record leaves a message in myReceived
                            // only while more than 100 characters remain; later status returns
                            // echo it after '*'.
                            if (AllLogsText.Length > 100)
                                myReceived = myCode + ": Saving Data Error at " + DateTime.Now.ToString("HH:mm:ss");
                        }


                    }

                    // In TimeMode a record is only cached and counted. Otherwise it is stored
                    // unless its time equals the last stored time, which drops repeated
                    // timestamps.
                    if (hasBeenSaved && !string.IsNullOrEmpty(myCode))
                    {
                        if (TimeMode)
                            Caches[RecordCounter] = myCode;
                        else
                        {
                            if (myTime != myLastTime)
                            {
                                myLastTime = myTime;

                                try
                                {
                                
                                    // Rows are written only when the humidity contains a decimal
                                    // point: the regex result for normal wireless, the raw text
                                    // otherwise. RecordCounter still counts records rejected by
                                    // this check.
                                    if (isNormalWireless)
                                    {
                                        if (Damp.ToString().Contains("."))
                                        {
                                            // Each row opens its own connection with the
                                            // registry-built string. The Persian date is passed by
                                            // ref to regEdit.DateToString, which may rewrite it
                                            // before it is bound, and all values are bound as
                                            // parameters.
                                            if (isSQL)
                                            {
                                                SqlConnection myConnection = new SqlConnection(myConnectionString);
                                                myConnection.Open();

                                                regEdit.DateToString(ref myShamsiDate);
                                                string myInsert = "insert into tbllogs(Localdate,date,time,code,temp, damp) values(@Localdate,@date,@time,@code,@temp,@damp)";
                                                SqlCommand myCommand = new SqlCommand(myInsert, myConnection);
                                                myCommand.Parameters.AddWithValue("@Localdate", myDate);
                                                myCommand.Parameters.AddWithValue("@date", myShamsiDate ?? "");
                                                myCommand.Parameters.AddWithValue("@time", myTime);
                                                myCommand.Parameters.AddWithValue("@code", myCode);
                                                myCommand.Parameters.AddWithValue("@temp", myTemp);
                                                myCommand.Parameters.AddWithValue("@damp", Damp.ToString());
                                                myCommand.ExecuteNonQuery();

                                                myConnection.Close();
                                            }
                                            else
                                                dataTable.Rows.Add(myCode, myShamsiDate, myTime, myTemp, Damp.ToString());
                                        }

                                    }
                                    else
                                    {
                                    
                                        if (myDamp.Contains("."))
                                        {
                                            if (isSQL)
                                            {
                                                SqlConnection myConnection = new SqlConnection(myConnectionString);
                                                myConnection.Open();

                                                regEdit.DateToString(ref myShamsiDate);
                                                string myInsert = "insert into tbllogs(Localdate,date,time,code,temp, damp) values(@Localdate,@date,@time,@code,@temp,@damp)";
                                                SqlCommand myCommand = new SqlCommand(myInsert, myConnection);
                                                myCommand.Parameters.AddWithValue("@Localdate", myDate);
                                                myCommand.Parameters.AddWithValue("@date", myShamsiDate ?? "");
                                                myCommand.Parameters.AddWithValue("@time", myTime);
                                                myCommand.Parameters.AddWithValue("@code", myCode);
                                                myCommand.Parameters.AddWithValue("@temp", myTemp);
                                                myCommand.Parameters.AddWithValue("@damp", myDamp);
                                                myCommand.ExecuteNonQuery();

                                                myConnection.Close();
                                            }
                                            else
                                                dataTable.Rows.Add(myCode, myShamsiDate, myTime, myTemp, myDamp);

                                        }

                                    } 
                                }
                                catch
                                {
                                    // A failed connection or insert decrements the counter, so the
                                    // increment below leaves it unchanged.
                                    RecordCounter--;
                                }
                            }

                        }

                        RecordCounter++;
                    }


                    // Advances past the processed record by a length per type. DeviceTime removes
                    // 5, red 48, green 58, a stored '*' record 16 (else 2 plus the text before
                    // it), and normal wireless 23. Other wireless removes 20 or 22, the '|' layout
                    // 38, and anything else 15.
                    try
                    {
                        if (DeviceTime)
                            AllLogsText = AllLogsText.Remove(firstCodeat, 5);
                        else if (isMonoRed)
                            AllLogsText = AllLogsText.Remove(firstCodeat, 48);
                        else if (isMonoGreen)
                            AllLogsText = AllLogsText.Remove(firstCodeat, 58);
                        else if (isNewDb)
                        {
                            if (hasBeenSaved)
                                AllLogsText = AllLogsText.Remove(firstCodeat, 16);
                            else
                            {
                                AllLogsText = AllLogsText.Remove(firstCodeat, 2);
                                AllLogsText = AllLogsText.Remove(0, firstCodeat);
                            }
                        }
                        else if (isNormalWireless)
                            AllLogsText = AllLogsText.Remove(firstCodeat, 23);
                        else if (isExtraWireless)
                        {
                            if (isMerge)
                            {
                                if (hasBeenSaved)
                                    AllLogsText = AllLogsText.Remove(firstCodeat, 20);
                                else
                                {
                                    AllLogsText = AllLogsText.Remove(firstCodeat, 5);
                                    AllLogsText = AllLogsText.Remove(0, firstCodeat);
                                }
                            }
                            else
                                AllLogsText = AllLogsText.Remove(firstCodeat, 22);
                        }
                        else if (isSysanix)
                            AllLogsText = AllLogsText.Remove(firstCodeat, 38);
                        else
                            AllLogsText = AllLogsText.Remove(firstCodeat, 15);


                    }
                    catch
                    {
                        // If the chosen length overruns the buffer, only 10 characters are
                        // dropped. If even that fails, the exception ends the loop through the
                        // outer catch and the save step runs.
                        AllLogsText = AllLogsText.Remove(firstCodeat, 10);
                    }

                    // A remainder under 10 characters is cleared, which ends the loop.
                    if (AllLogsText.Length < 10)
                        AllLogsText = "";
                    
                }
                 

            }
            catch { }

            // Excel output uses the same naming rule as the early save: the extension is swapped
            // to xlsx and "1" is inserted until the name is free.
            if (!isSQL)
            {
                string SaveFile = FileExcel.Substring(0, FileExcel.Length - 3) + "xlsx";
                while (System.IO.File.Exists(SaveFile))
                {
                    SaveFile = SaveFile.Substring(0, SaveFile.Length - 5) + "1.xlsx";
                }


                WriteToExcelFile(dataTable, SaveFile);

                return "Saved " + RecordCounter.ToString() + " Records in " + SaveFile;
            }
            else
                return "Saved " + RecordCounter.ToString() + "Records in SQL Database ";
        }       

        /// <summary>
        /// Writes the table to a single worksheet named "Sysanix", with the DataTable's column
        /// names as headers, and saves it to filePath; the using block disposes the workbook after
        /// saving.
        /// </summary>
        private void WriteToExcelFile(DataTable dataTable, string filePath)
        {
            using (var wb = new XLWorkbook())
            {
                wb.Worksheets.Add(dataTable, "Sysanix");
                wb.SaveAs(filePath);
            }
        }//End of function


    }
}
