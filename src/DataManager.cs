/*
 * Reads a diagnostic SQLite database of system, device, monitor and power snapshots and turns its
 * rows into label/value lists for display. One shared instance holds the only connection.
 * OpenDatabase must run before any query, and each query method then reuses mConnection: it builds
 * a parameterized command, reads one row or many, and maps columns to DataViewer.DeviceInfo or
 * DataViewer.SystemInfo entries with a fixed label per column. Timestamps travel as fourteen-digit
 * yyyyMMddHHmmss strings. Helper queries find neighbouring timestamps or intervals that bound the
 * row queries, and getFormatTimestamp, getEDIDFormat and the status mappers reshape raw values
 * into display text. Every query method except OpenDatabase catches its own errors, logs them to
 * the console, shows a message box and returns whatever it had built so far.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using System.Windows;

public class DataManager
{
    /// <summary>
    /// The one connection used by every query. It is null before OpenDatabase and after
    /// CloseDatabase, so the query methods expect OpenDatabase to have run first.
    /// </summary>
    private SQLiteConnection mConnection;
    /// <summary>
    /// Backing field for Instance. It is created on first access and then reused, so every caller
    /// shares the same connection and the same open database.
    /// </summary>
    private static DataManager mInstance;
    private int MINIMUM_SUPPORTED_VERSION = 5;

    /// <summary>
    /// Private so that callers cannot create a second instance with its own connection; the only
    /// instance comes from the Instance property.
    /// </summary>
    private DataManager()
    {
    }

    public static DataManager Instance
    {
        get
        {
            // The instance is built on the first read of Instance. Later reads return that same
            // object, along with whatever connection OpenDatabase left on it.
            if (mInstance == null)
            {
                mInstance = new DataManager();
            }
            return mInstance;
        }
    }

    // Open the database connection
    public void OpenDatabase(string databasePath)
    {
        // The connection stays open until CloseDatabase; opening again closes the earlier
        // connection first.
        CloseDatabase();
        // The path is placed straight into the connection string. Version=3 selects the SQLite 3
        // file format that System.Data.SQLite expects.
        mConnection = new SQLiteConnection("Data Source=" + databasePath + ";Version=3;");
        mConnection.Open();

        using (var cmd = new SQLiteCommand("PRAGMA journal_mode=WAL;", mConnection))
        {
            cmd.ExecuteNonQuery();
        }

        // Get the user_version
        using (var cmd = new SQLiteCommand("PRAGMA user_version;", mConnection))
        {
            long user_version = (long)cmd.ExecuteScalar();

            // With MINIMUM_SUPPORTED_VERSION at 5, versions 3 and 4 get the warning and loading
            // continues, while versions 2 and below get the warning and then leave early.
            if (user_version < MINIMUM_SUPPORTED_VERSION)
            {
                // Warn that the database version is too low
                MessageBox.Show("Database version is " + user_version + ",which is too low that monitor info might be wrong.\nPlease upgrade your DockWorks to 1.4.1 above.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                // Leaving here skips the closing GetLatestSystemTimestamp call, but the connection
                // stays open, so IsDatabaseOpen still returns true afterward.
                if (user_version <= 2)
                {
                    // The timestamp query after this block runs only for versions above 2. Its
                    // returned value is not stored, so its visible effect is a message box if the
                    // SystemInfo query fails.
                    return; // quit loading this database.
                }
            }
        }
        // Get the highest timestamp in the database
        GetLatestSystemTimestamp("");
    }

    // Close the database connection
    private void CloseDatabase()
    {
        // Close releases the file handle before the field is cleared. Clearing it lets
        // IsDatabaseOpen and a later OpenDatabase see that no connection is held.
        if (mConnection != null)
        {
            mConnection.Close();
            mConnection = null;
        }
    }

    // Check if the database is open
    public bool IsDatabaseOpen()
    {
        // Both checks are needed. A connection object can exist in a closed state, and the null
        // test keeps the State access from throwing before OpenDatabase has run.
        return mConnection != null && mConnection.State == System.Data.ConnectionState.Open;
    }

    /// <summary>
    /// Returns the newest DeviceInfo timestamp as stored. An empty table makes MAX return NULL,
    /// which the null-or-empty test turns into "", and a failed query also leaves "".
    /// </summary>
    public string GetLatestDeviceTimestamp()
    {
        string latestDeviceTimestampQuery = "SELECT MAX(timestamp) FROM DeviceInfo";
        var resultLatestTimestamp = "";
        try
        {
            using (var cmd = new SQLiteCommand(latestDeviceTimestampQuery, mConnection))
            {
                // ExecuteScalar gives DBNull for the NULL that MAX yields on an empty table.
                // DBNull converts to an empty string, so the IsNullOrEmpty test catches both a
                // null result and an empty table.
                var rawValue = cmd.ExecuteScalar();
                var timestamp = rawValue?.ToString();
                if (string.IsNullOrEmpty(timestamp))
                {
                    resultLatestTimestamp = "";
                }
                else
                {
                    resultLatestTimestamp = timestamp;
                }
            }
        }
        catch (Exception ex)
        {
            // The error is shown and swallowed, so callers cannot tell a failure from an empty
            // table; both return "".
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return resultLatestTimestamp;
    }

    /// <summary>
    /// Builds a two-item interval in the form [end, start]. Item 0 is the given timestamp, and item
    /// 1 is the newest SystemInfo timestamp strictly earlier than it, or "0" when there is none.
    /// GetDeviceInfoListByTime reads the items in that reversed order.
    /// </summary>
    private List<string> GetLatestTimeInterval(string givenTimestamp)
    {
        var resultList = new List<string>();
        //time interval
        resultList.Add(givenTimestamp);
        // Query for latest system timestamp
        string selectLatestSystemQuery = "SELECT MAX(timestamp) FROM SystemInfo WHERE timestamp < @GivenTimestamp";
        try
        {
            using (var selectLatestSystemQueryCmd = new SQLiteCommand(selectLatestSystemQuery, mConnection))
            {
                // The parameter is bound as text, so the < comparison works on the stored
                // timestamps only because all of them share the fixed-width fourteen-digit form.
                selectLatestSystemQueryCmd.Parameters.AddWithValue("@GivenTimestamp", givenTimestamp);
                var rawValue = selectLatestSystemQueryCmd.ExecuteScalar();
                var timestamp = rawValue?.ToString();
                
                if (string.IsNullOrEmpty(timestamp))
                {
                    // "0" is lower than any fourteen-digit timestamp, so a start of "0" opens the
                    // interval back to the earliest row.
                    resultList.Add("0");
                }
                else
                {
                    resultList.Add(timestamp);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        // If the query throws, the list holds only the given timestamp. A caller that reads index
        // 1 then gets an ArgumentOutOfRangeException.
        return resultList;
    }

    // return start and end timestamp
    private List<string> GetTimeIntervalwithinOneDay(string givenTimestamp)
    {
        // Returns [given, start], where start is the earlier of the first SystemInfo and the first
        // DeviceInfo timestamps at or after exactly 24 hours before the given one.
        var resultList = new List<string>();
        // Add given timestamp to the list
        resultList.Add(givenTimestamp);
        
        // Parse given timestamp to DateTime
        DateTime givenDateTime = DateTime.ParseExact(givenTimestamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        // ParseExact needs all fourteen digits. A shorter or non-numeric string throws a
        // FormatException here, outside the try block, so that exception reaches the caller.
        DateTime oneDayBeforeDateTime = givenDateTime.AddDays(-1);
        string oneDayBeforeTimestamp = oneDayBeforeDateTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

        // Query for checking one day before existence in both systemInfo and DeviceInfo
        string selectOneDayTimestampQueryinSystemInfo = "SELECT MIN(timestamp) FROM SystemInfo WHERE timestamp >= @OneDayBeforeTimestamp";
        // Both tables are searched from the same lower bound, so the start of the interval is
        // whichever table has data closest after the 24-hour mark.
        string selectOneDayTimestampQueryinDeviceInfo = "SELECT MIN(timestamp) FROM DeviceInfo WHERE timestamp >= @OneDayBeforeTimestamp";

        string resultSystemTimestamp = "";
        string resultDeviceTimestamp = "";

        // The using var declarations dispose both commands when the try block ends, whether it
        // ends normally or through an exception.
        try
        {
            // Check one day before existence in SystemInfo
            using var selectOneDayTimestampinSystemInfoQueryCmd = new SQLiteCommand(selectOneDayTimestampQueryinSystemInfo, mConnection);
            selectOneDayTimestampinSystemInfoQueryCmd.Parameters.AddWithValue("@OneDayBeforeTimestamp", oneDayBeforeTimestamp);
            // If no row qualifies, MIN returns NULL and this string becomes "". ParseExact below
            // then throws, the catch shows the error, and the list keeps only the given timestamp.
            resultSystemTimestamp = selectOneDayTimestampinSystemInfoQueryCmd.ExecuteScalar().ToString();

            // Check one day before existence in DeviceInfo
            using var selectOneDayTimestampinDeviceInfoQueryCmd = new SQLiteCommand(selectOneDayTimestampQueryinDeviceInfo, mConnection);
            selectOneDayTimestampinDeviceInfoQueryCmd.Parameters.AddWithValue("@OneDayBeforeTimestamp", oneDayBeforeTimestamp);
            resultDeviceTimestamp = selectOneDayTimestampinDeviceInfoQueryCmd.ExecuteScalar().ToString();

            // Both results are parsed so that they are compared as dates, not as text.
            DateTime systemDateTime = DateTime.ParseExact(resultSystemTimestamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            DateTime deviceDateTime = DateTime.ParseExact(resultDeviceTimestamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        
            // Compare returns zero or less when the SystemInfo time is the same or earlier, so a
            // tie chooses the SystemInfo value. Either branch adds the earlier of the two.
            if (DateTime.Compare(systemDateTime, deviceDateTime) <= 0)
            {
                resultList.Add(resultSystemTimestamp);
            }
            else
            {
                resultList.Add(resultDeviceTimestamp);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return resultList;
    }

    /// <summary>
    /// Returns the newest SystemInfo timestamp at or before targetTime. If no row qualifies, or
    /// targetTime is empty, it returns the newest timestamp in the whole table. It returns "0" only
    /// when the table is empty or the query fails.
    /// </summary>
    public string GetLatestSystemTimestamp(string targetTime = "")
    {
        string result = "0";
        try
        {
            // An empty target skips the bounded query and goes straight to the overall MAX below.
            if (!string.IsNullOrEmpty(targetTime))
            {
                // Ge informaiton according the given timestamp
                string sql = "SELECT MAX(timestamp) FROM SystemInfo WHERE timestamp <= @GivenTimestamp";
                using (var cmd = new SQLiteCommand(sql, mConnection))
                {
                    cmd.Parameters.AddWithValue("@GivenTimestamp", targetTime);

                    var rawValue = cmd.ExecuteScalar();
                    // The bounded MAX gives DBNull when every row is later than the target.
                    // Control then falls through to the unbounded query, so a target that comes
                    // before all data still yields the newest timestamp rather than "0".
                    if (rawValue != null && rawValue != DBNull.Value)
                    {
                        return rawValue.ToString();
                    }
                }
            }

            // target the latest database info
            using (var cmd = new SQLiteCommand("SELECT MAX(timestamp) FROM SystemInfo", mConnection))
            {
                // MAX over an empty SystemInfo table gives DBNull, which leaves result at its
                // initial "0".
                var rawValue = cmd.ExecuteScalar();
                if (rawValue != null && rawValue != DBNull.Value)
                {
                    result = rawValue.ToString();
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        return result;
    }

    /// <summary>
    /// Returns the newest PowerInfo timestamp, optionally bounded by targetTime (inclusive). The
    /// two branches report "nothing found" differently: the unbounded one yields "" because the
    /// DBNull from MAX converts to an empty string, while the bounded one yields "0".
    /// </summary>
    public string GetLatestPowerInfoTimestamp(string targetTime = "")
    {
        string latestPowerTimestamp = "";
        if(string.IsNullOrEmpty(targetTime))
        {
            string latestPowerTimestampQuery = "SELECT MAX(timestamp) FROM PowerInfo";
            try
            {
                using (var selectLatestPowerCmd = new SQLiteCommand(latestPowerTimestampQuery, mConnection))
                {
                    // ExecuteScalar returns DBNull rather than null for an empty table, so
                    // ToString here gives "" and does not throw.
                    latestPowerTimestamp = selectLatestPowerCmd.ExecuteScalar().ToString();
                } 
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
                MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        else{
            // The target is compared as text against the stored fourteen-digit timestamps, with <=
            // keeping an exact match.
            string timestampCheck = "SELECT MAX(timestamp) FROM PowerInfo WHERE timestamp <= @GivenTimestamp";
            try
            {
                using (var selectLatestPowerCmd = new SQLiteCommand(timestampCheck, mConnection))
                {
                    selectLatestPowerCmd.Parameters.AddWithValue("@GivenTimestamp", targetTime);
                    var rawValue = selectLatestPowerCmd.ExecuteScalar();
                    var timestamp = rawValue?.ToString();
                    if (string.IsNullOrEmpty(timestamp))
                    {
                        // This "0" matches what GetLatestTimeInterval and GetLatestSystemTimestamp
                        // return when no row qualifies.
                        latestPowerTimestamp = "0";
                    }
                    else
                    {
                        latestPowerTimestamp = timestamp;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
                MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        return latestPowerTimestamp;
    }

    /// <summary>
    /// Builds the label list for the newest DeviceInfo row of the given device type whose timestamp
    /// is at or after latestTimestamp. If no row qualifies, the list stays empty.
    /// </summary>
    public List<DataViewer.DeviceInfo> GetLatestDeviceInfo(string targetDevice, string latestTimestamp)
    {
        var dataTable = new List<DataViewer.DeviceInfo>();
        // DESC with LIMIT 1 keeps only the newest matching row. The >= bound only excludes rows
        // older than the given snapshot.
        string selectQuery = "SELECT * FROM DeviceInfo WHERE device_type = @DeviceType AND timestamp >= @Timestamp ORDER BY timestamp DESC LIMIT 1";
        try
        {
            using (var cmd = new SQLiteCommand(selectQuery, mConnection))
            {
                cmd.Parameters.AddWithValue("@DeviceType", targetDevice);
                cmd.Parameters.AddWithValue("@Timestamp", latestTimestamp);
                using (var reader = cmd.ExecuteReader())
                {
                    // Only one row can come back, so if replaces a loop. The labels below appear
                    // in a fixed order, thirteen entries in total.
                    if (reader.Read())
                    {
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Dock ID", Description = reader["dock_id"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Connection Status", Description = reader["connected"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Connected Target", Description = reader["connected_target"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Description", Description = reader["description"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Port", Description = reader["port"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Vendor ID", Description = reader["vid"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Product ID", Description = reader["pid"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Hub Path", Description = reader["hub_instance_id"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Port Number", Description = reader["port_number"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Distinct ID", Description = reader["distinct_id"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Manufacturer", Description = reader["manufacturer"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "EDID", Description = reader["edid"].ToString() });
                        // getFormatTimestamp throws on a timestamp that is not fourteen digits.
                        // The catch below then returns the list with the twelve entries already
                        // added.
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Timestamp", Description = getFormatTimestamp(reader["timestamp"].ToString(), false) });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return dataTable;
    }

    /// <summary>
    /// Returns one label list per DeviceInfo row of the given type whose timestamp lies between the
    /// previous SystemInfo snapshot and givenTimestamp, both inclusive, oldest first.
    /// </summary>
    public List<List<DataViewer.DeviceInfo>> GetDeviceInfoListByTime(string targetDevice, string givenTimestamp)
    {
        var dataTables = new List<List<DataViewer.DeviceInfo>>();
        // latest timeinterval
        List<string> resultLatestTimeInterval = GetLatestTimeInterval(givenTimestamp);

        // The inner select filters and the outer one orders ascending. The result is the same set
        // of rows as a single select with ORDER BY.
        string selectQuery = @"
            SELECT * 
            FROM (
            SELECT *
            FROM DeviceInfo 
            WHERE device_type = @DeviceType 
            AND timestamp >= @TimestampStart 
            AND timestamp <= @TimestampEnd 
            ) 
            ORDER BY timestamp ASC";
        try
        {
            using (var cmd = new SQLiteCommand(selectQuery, mConnection))
            {
                cmd.Parameters.AddWithValue("@DeviceType", targetDevice);
                // Index 1 is the start and index 0 the end, because GetLatestTimeInterval puts the
                // given timestamp first. When no earlier snapshot exists, the start is "0" and the
                // range reaches back to the first row.
                cmd.Parameters.AddWithValue("@TimestampStart", resultLatestTimeInterval[1]);
                cmd.Parameters.AddWithValue("@TimestampEnd", resultLatestTimeInterval[0]);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A new list is made for each row, so each row keeps its own sixteen
                        // entries. This method adds Name, Location Port and Physical Device
                        // Location, which GetLatestDeviceInfo does not.
                        var tempDataTable = new List<DataViewer.DeviceInfo>();
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Dock ID", Description = reader["dock_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Connection Status", Description = reader["connected"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Connected Target", Description = reader["connected_target"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Name", Description = reader["name"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Description", Description = reader["description"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Port", Description = reader["port"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Vendor ID", Description = reader["vid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Product ID", Description = reader["pid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Hub Path", Description = reader["hub_instance_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Port Number", Description = reader["port_number"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Distinct ID", Description = reader["distinct_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Location Port", Description = reader["location_port"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Manufacturer", Description = reader["manufacturer"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "EDID", Description = reader["edid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Physical Device Location", Description = reader["physical_dev_loc"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Timestamp", Description = getFormatTimestamp(reader["timestamp"].ToString(), false)});
                        dataTables.Add(tempDataTable);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return dataTables;
    }

    /// <summary>
    /// Looks up a DeviceInfo row whose timestamp and EDID both match exactly. The result is
    /// thirteen label entries, or an empty list when nothing matches.
    /// </summary>
    public List<DataViewer.DeviceInfo> GetMonitorDeviceInfoByEDID(string givenTimestamp, string givenEdid)
    {
        var tempDataTable = new List<DataViewer.DeviceInfo>();
        // Exact equality on timestamp means the caller must pass a timestamp as stored, not one
        // reformatted by getFormatTimestamp.
        string selectInfoDeviceQuery = "SELECT * FROM DeviceInfo WHERE timestamp = @timestamp AND edid = @edid LIMIT 1";
        try
        {
            using (var cmd = new SQLiteCommand(selectInfoDeviceQuery, mConnection))
            {
                cmd.Parameters.AddWithValue("@timestamp", givenTimestamp);
                cmd.Parameters.AddWithValue("@edid", givenEdid);
                using (var reader = cmd.ExecuteReader())
                {
                    // LIMIT 1 means this loop runs at most once, so the list never holds more than
                    // one row's entries.
                    while (reader.Read())
                    {
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Dock ID", Description = reader["dock_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Connection Status", Description = reader["connected"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Name", Description = reader["name"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Description", Description = reader["description"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Port", Description = reader["port"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Vendor ID", Description = reader["vid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Product ID", Description = reader["pid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Hub Path", Description = reader["hub_instance_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Port Number", Description = reader["port_number"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Distinct ID", Description = reader["distinct_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Manufacturer", Description = reader["manufacturer"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "EDID", Description = reader["edid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Timestamp", Description = getFormatTimestamp(reader["timestamp"].ToString() ,false) });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return tempDataTable;
    }

    /// <summary>
    /// Returns the decoded EDID fields of the newest MonitorInfo row for the given EDID. Only the
    /// EDID selects the row, so givenTimestamp has no effect on the result. With the default empty
    /// EDID, only rows whose edid column is an empty string can match.
    /// </summary>
    public List<DataViewer.DeviceInfo> GetSpecifiedMonitorInfo(string givenTimestamp, string givenEDID = "")
    {
        // no input, return empty dataTable
        var dataTable = new List<DataViewer.DeviceInfo>();

        // Check the whole table
        string selectQuery = @"
        SELECT *
        FROM MonitorInfo
        WHERE edid = @Edid
        ORDER BY timestamp DESC
        LIMIT 1";

        try
        {
            // Because of ORDER BY timestamp DESC with LIMIT 1, the newest row for the EDID wins
            // when the same monitor was recorded more than once.
            using (var cmd = new SQLiteCommand(selectQuery, mConnection))
            {
                cmd.Parameters.AddWithValue("@Edid", givenEDID);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The raw EDID is regrouped into spaced byte pairs with line breaks. An
                        // odd-length value makes getEDIDFormat throw, and this method then returns
                        // an empty list through the catch.
                        string edidFormat = getEDIDFormat(reader["edid"].ToString());
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "EDID", Description = edidFormat });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Manufacturer ID", Description = reader["manufacturer_id"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Product ID", Description = reader["product_id"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Serial Number", Description = reader["serial_number"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Week of Manufacture", Description = reader["week_of_manufacture"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Year of Manufacture", Description = reader["year_of_manufacture"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "EDID Version", Description = reader["edid_ver"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Video Input Definition", Description = reader["video_input_def"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Display Size and Aspect Ratio", Description = reader["display_size_and_aspect_ratio"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Display Gamma", Description = reader["display_gamma"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Supported Video Modes", Description = reader["supported_video_modes"].ToString() });
                        dataTable.Add(new DataViewer.DeviceInfo { Field = "Monitor Name", Description = reader["monitor_name"].ToString() });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return dataTable;
    }

    /// <summary>
    /// Finds the single DeviceInfo row that matches all seven values exactly: timestamp, connection
    /// state, hub path, port number, device type, name and description. If any value differs from
    /// what was stored, the result is an empty list.
    /// </summary>
    public List<DataViewer.DeviceInfo> GetSpecifiedTypeDeviceInfoByPortNumber(string givenTimestamp,
        string hubInstance, string portNumber, string targetDevice, string name, string desc, string connection)
    {
        // 当没有输入前返回空白dataTable
        var tempDataTable = new List<DataViewer.DeviceInfo>();
        // 根据当前输入的日期时间进行信息展示
        string changeDeviceInfoQuery = "SELECT * FROM DeviceInfo WHERE timestamp = @timestamp AND connected = @connection  AND hub_instance_id = @hubInstance AND port_number = @portNumber AND device_type = @deviceType AND name = @name AND description = @desc LIMIT 1";
        // The parameters below are bound by name, so the order in which they are added does not
        // have to follow their order in the query text.
        try
        {
            using (var cmd = new SQLiteCommand(changeDeviceInfoQuery, mConnection))
            {
                cmd.Parameters.AddWithValue("@deviceType", targetDevice);
                cmd.Parameters.AddWithValue("@timestamp", givenTimestamp);
                cmd.Parameters.AddWithValue("@hubInstance", hubInstance);
                cmd.Parameters.AddWithValue("@portNumber", portNumber);
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@desc", desc);
                cmd.Parameters.AddWithValue("@connection", connection);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Dock ID", Description = reader["dock_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Connection Status", Description = reader["connected"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Connected Target", Description = reader["connected_target"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Name", Description = reader["name"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Description", Description = reader["description"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Port", Description = reader["port"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Vendor ID", Description = reader["vid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Product ID", Description = reader["pid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Hub Path", Description = reader["hub_instance_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Port Number", Description = reader["port_number"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Distinct ID", Description = reader["distinct_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Manufacturer", Description = reader["manufacturer"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "EDID", Description = reader["edid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Timestamp", Description = getFormatTimestamp(reader["timestamp"].ToString() ,false) });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return tempDataTable;
    }

    /// <summary>
    /// Same kind of exact-match lookup as GetSpecifiedTypeDeviceInfoByPortNumber, but the device
    /// type is fixed and name and description are not filtered. The result is thirteen entries
    /// without Connected Target, or an empty list.
    /// </summary>
    public List<DataViewer.DeviceInfo> GetSpecifiedEthernetInfoByConnection(string givenTimestamp,
        string hubInstance, string portNumber, string connection)
    {
        var tempDataTable = new List<DataViewer.DeviceInfo>();
        string changeDeviceInfoQuery = "SELECT * FROM DeviceInfo WHERE timestamp = @timestamp AND device_type = @deviceType AND hub_instance_id = @hubInstance AND port_number = @portNumber AND connected = @connection LIMIT 1";
        try
        {
            using (var cmd = new SQLiteCommand(changeDeviceInfoQuery, mConnection))
            {
                cmd.Parameters.AddWithValue("@timestamp", givenTimestamp);
                cmd.Parameters.AddWithValue("@hubInstance", hubInstance);
                cmd.Parameters.AddWithValue("@portNumber", portNumber);
                cmd.Parameters.AddWithValue("@connection", connection);
                // The device type is fixed to "Net" here instead of coming from a caller argument.
                cmd.Parameters.AddWithValue("deviceType", "Net");
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Dock ID", Description = reader["dock_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Connection Status", Description = reader["connected"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Name", Description = reader["name"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Description", Description = reader["description"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Port", Description = reader["port"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Vendor ID", Description = reader["vid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Product ID", Description = reader["pid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Hub Path", Description = reader["hub_instance_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Port Number", Description = reader["port_number"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Distinct ID", Description = reader["distinct_id"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Manufacturer", Description = reader["manufacturer"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "EDID", Description = reader["edid"].ToString() });
                        tempDataTable.Add(new DataViewer.DeviceInfo { Field = "Timestamp", Description = getFormatTimestamp(reader["timestamp"].ToString() ,false) });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return tempDataTable;
    }

    /// <summary>
    /// Returns every DeviceInfo row of any device type between startTime and endTime, both
    /// inclusive, oldest first, with fifteen labelled entries per row.
    /// </summary>
    public List<List<DataViewer.DeviceInfo>> GetRecordListByTime(string startTime, string endTime)
    {
        var tempDataTable = new List<List<DataViewer.DeviceInfo>>();
        // Only the listed columns are selected, so any column added to the reads below must also
        // be added to this list.
        var sqlString= @"
        SELECT dock_id, connected, name, device_type, port, hub_instance_id, port_number, edid, timestamp, description, connected_target, location_port, type, sys_content_val, physical_dev_loc
        FROM DeviceInfo
        WHERE timestamp >= @StartTime AND timestamp <= @EndTime
        ORDER BY timestamp ASC";
        try
        {
            using (var cmd = new SQLiteCommand(sqlString, mConnection))
            {
                cmd.Parameters.AddWithValue("@StartTime", startTime);
                cmd.Parameters.AddWithValue("@EndTime", endTime);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var tempSubList = new List<DataViewer.DeviceInfo>();
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Dock ID", Description = reader["dock_id"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Connection Status", Description = reader["connected"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Name", Description = reader["name"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Device Type", Description = reader["device_type"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Hub Path", Description = reader["hub_instance_id"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Port Number", Description = reader["port_number"].ToString() });
                        // The true flag puts the time on a second line, which is the only place in
                        // this class where that layout is requested.
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Timestamp", Description = getFormatTimestamp(reader["timestamp"].ToString() ,true) });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Port", Description = reader["port"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "EDID", Description = reader["edid"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Description", Description = reader["description"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Connected Target", Description = reader["connected_target"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Location Port", Description = reader["location_port"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Event Type", Description = reader["type"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Systm Content", Description = reader["sys_content_val"].ToString() });
                        tempSubList.Add(new DataViewer.DeviceInfo { Field = "Physical Device Location", Description = reader["physical_dev_loc"].ToString() });
                        tempDataTable.Add(tempSubList);                      
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return tempDataTable;
    }

    /// <summary>
    /// Returns fourteen labelled SystemInfo fields plus a formatted timestamp for the row whose
    /// timestamp equals targetTime. If no row matches, the list stays empty.
    /// </summary>
    public List<DataViewer.SystemInfo> GetSystemInfoByTime(string targetTime)
    {
        var dataTable = new List<DataViewer.SystemInfo>();
        // In SQLite, == is the same operator as =. The match is an exact comparison, so targetTime
        // must be a stored value, such as one from GetLatestSystemTimestamp.
        string selectQuery = "SELECT * FROM SystemInfo WHERE timestamp == @TargetTimestamp";
        try
        {
            using (var cmd = new SQLiteCommand(selectQuery, mConnection))
            {
                cmd.Parameters.AddWithValue("@TargetTimestamp", targetTime);
                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first matching row is read, even if several rows share the
                    // timestamp.
                    if (reader.Read())
                    {
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Computer Name", Description = reader["computer_name"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "OS Type", Description = reader["os_type"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "OS Version", Description = reader["os_version"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Processor", Description = reader["processor_info"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Model Name", Description = reader["computer_model_name"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "BIOS Version", Description = reader["bios_verion"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "BIOS NVM Version", Description = reader["bios_nvm_ver"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "GPU Driver Provider", Description = reader["gpu_driver_provider"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "GPU Description", Description = reader["gpu_des"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "GPU Driver Version", Description = reader["gpu_driver_ver"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "2nd GPU Driver Provider", Description = reader["gpu_driver_provider_2"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "2nd GPU Description", Description = reader["gpu_des_2"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "2nd GPU Driver Version", Description = reader["gpu_driver_ver_2"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Display Link Version", Description = reader["display_link_ver"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Timestamp", Description = getFormatTimestamp(reader["timestamp"].ToString() ,false) });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return dataTable;
    }

    /// <summary>
    /// Returns the four battery fields of the PowerInfo row whose timestamp equals targetTime. The
    /// stored timestamp is appended unformatted, so it appears as fourteen digits.
    /// </summary>
    public List<DataViewer.SystemInfo> GetPowerInfoByTime(string targetTime)
    {
        var dataTable = new List<DataViewer.SystemInfo>();
        string selectQuery = @"
        SELECT battery_flag, battery_life_percent, battery_life_time, battery_full_life_time, timestamp
        FROM PowerInfo 
        WHERE timestamp == @TargetTimestamp";
        try
        {
            using (var cmd = new SQLiteCommand(selectQuery, mConnection))
            {
                cmd.Parameters.AddWithValue("@TargetTimestamp", targetTime);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Battery Flag", Description = reader["battery_flag"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Battery Life Percent", Description = reader["battery_life_percent"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Battery Life Time", Description = reader["battery_life_time"].ToString() });
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Battery Full Life Time", Description = reader["battery_full_life_time"].ToString() });
                        // This timestamp goes straight from the reader, not through
                        // getFormatTimestamp, so a malformed value cannot make this row fail.
                        dataTable.Add(new DataViewer.SystemInfo { Field = "Timestamp of Battery", Description = reader["timestamp"].ToString()});
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return dataTable;
    }

    /// <summary>
    /// For each of four fixed (type, description) pairs, finds the newest DeviceInfo event at or
    /// before targetTime and adds one entry: a readable label with the stored value. A pair with no
    /// event before the target adds nothing, so the list holds zero to four entries.
    /// </summary>
    public List<DataViewer.SystemInfo> GetPowerSettingsByTime(string targetTime)
    {
        // Each string is a SQL row value literal. It is spliced into the query text below, where
        // the (type, description) = (…) comparison matches both columns at once.
        string[] powerSettings = { "('POWER_TYPE_EVENT', 'EFFECTIVE_POWER_MODE')", "('POWER_TYPE_EVENT', 'SYSTEM_POWER_CONDITION')", "('POWER_TYPE_EVENT', 'POWER_SAVING_STATUS')", "('MONITOR_STATUS_EVENT', 'MONITOR_DISPLAY_STATE')" };
        var dataTable = new List<DataViewer.SystemInfo>();
        foreach (var setting in powerSettings)
        {
            // The query is rebuilt for each pair because the pair is part of the SQL text. Only
            // the time bound is a bound parameter.
            string selectQuery = @"
                SELECT description, sys_content_val
                FROM DeviceInfo
                WHERE timestamp <= @TargetTime
                AND (type, description) = " + setting + @"
                ORDER BY timestamp DESC
                LIMIT 1";
            // The try block sits inside the loop, so a failure on one pair shows its message box
            // and the loop moves on to the remaining pairs.
            try
            {
                using var cmd = new SQLiteCommand(selectQuery, mConnection);
                cmd.Parameters.AddWithValue("@TargetTime", targetTime);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The stored description is one of the four names in powerSettings, so
                        // getSettingStatusString maps each one to its readable label.
                        String field = getSettingStatusString(reader["description"].ToString());
                        dataTable.Add(new DataViewer.SystemInfo { Field = field, Description = reader["sys_content_val"].ToString() });
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
                MessageBox.Show("An error occurred:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        return dataTable;
    }

    /// <summary>
    /// Turns a stored yyyyMMddHHmmss string into year/month/day and hour:minute:second text, with a
    /// space or, when secondLine is true, a newline between date and time. Any other input makes
    /// ParseExact throw, and this method does not catch it.
    /// </summary>
    public string getFormatTimestamp(string timestamp, bool secondLine = false)
    {
        // InvariantCulture makes parsing independent of the user's locale. The format is exact, so
        // every part must be present and leading zeros are required.
        DateTime dateTime = DateTime.ParseExact(timestamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        if (secondLine)
        {
            // No culture is passed to ToString, so "/" and ":" become the current culture's date
            // and time separators.
            return dateTime.ToString("yyyy/MM/dd\nHH:mm:ss");
        }
        else
        {
            return dateTime.ToString("yyyy/MM/dd HH:mm:ss");
        }
    }

    /// <summary>
    /// Splits a hex EDID string into space-separated two-character groups and adds a line break
    /// after every twelfth group. A 256-character EDID gives 128 groups, which means ten full lines
    /// of twelve followed by a last line of eight.
    /// </summary>
    public string getEDIDFormat(string strEdid)
    {
        StringBuilder formattedString = new StringBuilder();

        // 按照每两个字符一组切分字符串，并添加空格
        for (int i = 0; i < strEdid.Length; i += 2)
        {
            // Substring needs two characters from index i. An odd-length string fails on the last
            // single character with an ArgumentOutOfRangeException, which reaches the caller.
            formattedString.Append(strEdid.Substring(i, 2));
            formattedString.Append(" "); // 添加空格

            // 每十二组切换一次行
            if ((i / 2 + 1) % 12 == 0)
            {
                // The test runs after the space is appended, so each full line ends with a
                // trailing space before the line break. An empty input gives an empty string.
                formattedString.AppendLine();
            }
        }
        // 输出格式化后的字符串
        return formattedString.ToString();

    }

    /// <summary>
    /// Maps a stored monitor state to display text. Enum.TryParse accepts either the member name or
    /// its number, so "1" and "PowerMonitorOff" both give "The display is off". Anything
    /// unparseable is returned unchanged.
    /// </summary>
    public string getMonitorStatus(string statusString)
    {
        // TryParse is case-sensitive here. It also succeeds on numbers that no member defines: "7"
        // parses, falls to default and comes back as "7".
        if (Enum.TryParse(statusString, out MonitorStatus statusMonitor))
        {
            switch (statusMonitor)
            {
                case MonitorStatus.PowerMonitorOn:
                    return "The display is on";
                case MonitorStatus.PowerMonitorOff:
                    return "The display is off";
                case MonitorStatus.PowerMonitorDim:
                    return "The display is dimmed";
                default:
                    return statusString;
            }
        }
        else
        {
            return statusString;
        }
    }

    /// <summary>
    /// Maps a stored host event, given by name or by number 0 to 4, to a short description. For
    /// example, "3" gives "Wake up from sleep/hibernate". Unknown or unparseable values pass
    /// through unchanged.
    /// </summary>
    public string getHostActivity(string statusString)
    {
        if (Enum.TryParse(statusString, out HostActivity host))
        {
            switch (host)
            {
                case HostActivity.SYSTEM_BOOT_TIME:
                    return "System boot";
                case HostActivity.SYSTEM_SHUTDOWN:
                    return "System shutdown/restart";
                case HostActivity.ENDSESSION_LOGOFF:
                    return "User log off";
                case HostActivity.PBT_APMRESUMESUSPEND:
                    return "Wake up from sleep/hibernate";
                case HostActivity.PBT_APMSUSPEND:
                    return "Sleep/hibernate";
                default:
                    return statusString;
            }
        }
        else
        {
            return statusString;
        }
    }

    /// <summary>
    /// Turns the four power setting names queried in GetPowerSettingsByTime into display labels.
    /// Any other string, including a different capitalization, is returned unchanged.
    /// </summary>
    public string getSettingStatusString(String statusString)
    {
        switch (statusString)
        {
            case "EFFECTIVE_POWER_MODE":
                return "Effective Power Mode";
            case "POWER_SAVING_STATUS":
                return "Power Savings Status";
            case "SYSTEM_POWER_CONDITION":
                return "System Power Condition";
            case "MONITOR_DISPLAY_STATE":
                return "Monitor Display State";
            default:
                return statusString;
        }
    }

    /// <summary>
    /// The numeric values matter because getHostActivity also parses stored numbers. Renumbering a
    /// member would change how existing numeric records are described.
    /// </summary>
    public enum HostActivity
    {
        SYSTEM_BOOT_TIME = 0,
        SYSTEM_SHUTDOWN = 1,
        ENDSESSION_LOGOFF = 2,
        PBT_APMRESUMESUSPEND = 3,
        PBT_APMSUSPEND = 4,
    }

    /// <summary>
    /// The numbers 0 to 2 are what getMonitorStatus matches when the stored status is numeric, so
    /// they must stay in step with the stored data.
    /// </summary>
    public enum MonitorStatus
    {
        PowerMonitorOn = 0,
        PowerMonitorOff = 1,
        PowerMonitorDim = 2,
    }
}
