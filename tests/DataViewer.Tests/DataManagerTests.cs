/*
 * Runs the shared DataManager singleton against a new SQLite file for each test, built by
 * executing recording.sql from the test output folder plus any extra SQL appended to it. Each test
 * opens its file first, then chains calls: log rows supply the keys for detail lookups, and
 * snapshot timestamps found at or before a chosen time key the system and power queries. Warnings
 * and errors that DataManager reports are read back from captured console output.
 */
using System.Data.SQLite;
using System.Globalization;
using DataViewer;

namespace DataViewer.Tests;

/// <summary>
/// Each test opens a database built from stubs/recording.sql, through the shared DataManager, and
/// makes the calls that MainWindow makes for the job.
/// </summary>
public class DataManagerTests
{
    private const string Hub2822Lower = @"USB\VID_2109&PID_2822\7&1C2D3E4F&0&3";
    /// <summary>
    /// Every test gets this same instance, so each one opens its own database before any query.
    /// </summary>
    private readonly DataManager mDataManager = DataManager.Instance;

    /// <summary>
    /// xUnit builds a new class instance for each test, so the culture is set again before every
    /// one.
    /// </summary>
    public DataManagerTests()
    {
        // getFormatTimestamp takes its '/' and ':' from the current culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// The extra SQL runs after the script in the same batch, so it can delete rows or change
    /// user_version.
    /// </summary>
    private static string CreateDatabase(string extraSql = "")
    {
        string path = Path.Combine(Path.GetTempPath(), "recording-" + Guid.NewGuid().ToString("N") + ".db");
        // The connection closes at the end of this block, before the path is handed to
        // DataManager.
        using (var connection = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
        {
            connection.Open();
            // recording.sql has to be copied to the test output folder, or this read throws.
            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "recording.sql"));
            using var cmd = new SQLiteCommand(script + extraSql, connection);
            cmd.ExecuteNonQuery();
        }
        return path;
    }

    /// <summary>
    /// Single throws if the field is missing or repeated, so each detail list must hold exactly one
    /// row per field.
    /// </summary>
    private static string Value(List<DeviceInfo> rows, string field) => rows.Single(r => r.Field == field).Description;

    // The MessageBox stand-in writes what the viewer would show to the console.
    private static string CaptureMessages(Action action)
    {
        // Console output is process-wide, so the original writer is restored in finally even if
        // the action throws.
        TextWriter original = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(original);
        }
        return output.ToString();
    }

    [Fact]
    public void OpenRecordingGivesNewestDeviceEventForOpeningRange()
    {
        // The newest device event timestamp comes back raw, as 14 digits, unlike the formatted
        // timestamps in the row lists.
        mDataManager.OpenDatabase(CreateDatabase());

        Assert.True(mDataManager.IsDatabaseOpen());
        Assert.Equal("20261201103000", mDataManager.GetLatestDeviceTimestamp());
    }

    [Fact]
    public void EventLogOfRangeIsInTimeOrderWithBoundsIncluded()
    {
        mDataManager.OpenDatabase(CreateDatabase());

        // Both bounds are inclusive: the first and last rows fall exactly on them, and column 6 is
        // formatted with a newline between date and time.
        var rows = mDataManager.GetRecordListByTime("20261201100500", "20261201100530");

        Assert.Equal(new[] { "", "Monitor", "Mouse", "Keyboard" }, rows.Select(r => r[3].Description));
        Assert.All(rows, r => Assert.Equal("DEVICE_PNP_EVENT", r[12].Description));
        Assert.Equal("2026/12/01\n10:05:00", rows[0][6].Description);
        Assert.Equal("2026/12/01\n10:05:30", rows[3][6].Description);

        // A range whose start equals its end still returns the one row at that instant.
        var power = mDataManager.GetRecordListByTime("20261201102000", "20261201102000").Single();
        Assert.Equal(new[] { "POWER_TYPE_EVENT", "EFFECTIVE_POWER_MODE", "Balanced" },
            new[] { power[12].Description, power[9].Description, power[13].Description });
    }

    [Fact]
    public void DevicesAtChosenTimeCoverFromPreviousSnapshotUpToIt()
    {
        mDataManager.OpenDatabase(CreateDatabase());

        // One detail list comes back per event of the type in the range, here a connect followed
        // by a disconnect.
        var keyboard = mDataManager.GetDeviceInfoListByTime("Keyboard", "20261201103000");
        Assert.Equal(new[] { "CONNECTED", "DISCONNECTED" }, keyboard.Select(d => Value(d, "Connection Status")));
        Assert.Equal("Port_#0001.Hub_#0006", Value(keyboard[0], "Location Port"));
        Assert.Equal("2026/12/01 10:05:30", Value(keyboard[0], "Timestamp"));

        Assert.Single(mDataManager.GetDeviceInfoListByTime("Mouse", "20261201100520"));
        // One second earlier drops the mouse event at the later time, so the chosen time is an
        // inclusive upper bound.
        Assert.Empty(mDataManager.GetDeviceInfoListByTime("Mouse", "20261201100519"));
        // At the later snapshot itself the range reaches back to the earlier one only.
        Assert.Empty(mDataManager.GetDeviceInfoListByTime("Keyboard", "20261201100000"));
    }

    [Fact]
    public void HostDetailsAtChosenTime()
    {
        mDataManager.OpenDatabase(CreateDatabase());
        const string chosen = "20261201103000";

        // The lookup gives the newest system snapshot at or before the chosen time, and the detail
        // query takes that snapshot's own timestamp.
        string systemTimestamp = mDataManager.GetLatestSystemTimestamp(chosen);
        Assert.Equal("20261201100000", systemTimestamp);
        var system = mDataManager.GetSystemInfoByTime(systemTimestamp);
        Assert.Equal("LAB-PC-01", system.Single(r => r.Field == "Computer Name").Description);
        Assert.Equal("1.13.0", system.Single(r => r.Field == "BIOS Version").Description);
        Assert.Equal("2026/12/01 10:00:00", system.Single(r => r.Field == "Timestamp").Description);

        // Power works the same way: the snapshot timestamp found here keys the detail query.
        string powerTimestamp = mDataManager.GetLatestPowerInfoTimestamp(chosen);
        Assert.Equal("20261201100005", powerTimestamp);
        Assert.Equal("87", mDataManager.GetPowerInfoByTime(powerTimestamp).Single(r => r.Field == "Battery Life Percent").Description);

        // The newest value of each setting at or before the time, in the fixed setting order.
        var settings = mDataManager.GetPowerSettingsByTime(chosen);
        Assert.Equal(new[] { "Effective Power Mode", "System Power Condition", "Power Savings Status", "Monitor Display State" },
            settings.Select(s => s.Field));
        // The display state keeps its raw "0" here, though getMonitorStatus maps the same value to
        // a label.
        Assert.Equal(new[] { "Best performance", "AC", "Off", "0" }, settings.Select(s => s.Description));
        // A setting with no row yet is left out.
        Assert.Equal(new[] { "Effective Power Mode", "System Power Condition" },
            mDataManager.GetPowerSettingsByTime("20261201102015").Select(s => s.Field));
    }

    [Fact]
    public void ChosenMonitorNetworkAdapterAndOtherDeviceFromLogRows()
    {
        mDataManager.OpenDatabase(CreateDatabase());
        // The range covers every event, so the detail lookups below take their keys from real log
        // rows rather than literals.
        var log = mDataManager.GetRecordListByTime("20261201093000", "20261201103000");
        // Requires exactly one log row per device type and connection status.
        List<DeviceInfo> Row(string deviceType, string connection) =>
            log.Single(r => r[3].Description == deviceType && r[1].Description == connection);

        var monitorRow = Row("Monitor", "CONNECTED");
        // Column 8 carries the monitor's EDID, the key for both monitor queries.
        string edid = monitorRow[8].Description;
        var monitorDetail = mDataManager.GetSpecifiedMonitorInfo("20261201100510", edid);
        Assert.Equal("DVW 27Q", Value(monitorDetail, "Monitor Name"));
        // Carriage returns are stripped so the check holds whatever line ending the formatter
        // writes.
        Assert.StartsWith("00 FF FF FF FF FF FF 00 12 D7 5B 7F \n", Value(monitorDetail, "EDID").Replace("\r", ""));
        Assert.Equal("Generic PnP Monitor", Value(mDataManager.GetMonitorDeviceInfoByEDID("20261201100510", edid), "Description"));

        var netRow = Row("Net", "CONNECTED");
        // The adapter is matched on columns 4 and 5 of its row plus the connection status.
        var net = mDataManager.GetSpecifiedEthernetInfoByConnection("20261201100540", netRow[4].Description, netRow[5].Description, "CONNECTED");
        Assert.Equal("USB GbE Adapter", Value(net, "Name"));

        var keyboardRow = Row("Keyboard", "DISCONNECTED");
        Assert.Equal(Hub2822Lower, keyboardRow[4].Description);
        var keyboard = mDataManager.GetSpecifiedTypeDeviceInfoByPortNumber("20261201103000", keyboardRow[4].Description,
            keyboardRow[5].Description, "Keyboard", keyboardRow[2].Description, keyboardRow[9].Description, "DISCONNECTED");
        Assert.Equal("DISCONNECTED", Value(keyboard, "Connection Status"));
        // The same keys with the opposite status find nothing, so status is part of the match.
        Assert.Empty(mDataManager.GetSpecifiedTypeDeviceInfoByPortNumber("20261201103000", keyboardRow[4].Description,
            keyboardRow[5].Description, "Keyboard", keyboardRow[2].Description, keyboardRow[9].Description, "CONNECTED"));
    }

    [Fact]
    public void DatabaseBelowVersionFiveWarnsAndStillOpens()
    {
        Assert.DoesNotContain("Database version", CaptureMessages(() => mDataManager.OpenDatabase(CreateDatabase())));

        // Setting user_version to 4 raises the warning, yet the data still loads and answers
        // queries.
        string output = CaptureMessages(() => mDataManager.OpenDatabase(CreateDatabase("PRAGMA user_version = 4;")));

        Assert.Contains("Database version is 4", output);
        Assert.True(mDataManager.IsDatabaseOpen());
        Assert.Equal("20261201103000", mDataManager.GetLatestDeviceTimestamp());
    }

    [Fact]
    public void EmptyDatabaseGivesNoRangeAndEmptyResults()
    {
        // The tables remain, but every row is gone.
        mDataManager.OpenDatabase(CreateDatabase("DELETE FROM SystemInfo; DELETE FROM PowerInfo; DELETE FROM MonitorInfo; DELETE FROM DeviceInfo;"));

        // Empty results differ by call: the device and argument-free power lookups give "", while
        // the system lookup and the time-bounded power lookup give "0".
        Assert.Equal("", mDataManager.GetLatestDeviceTimestamp());
        Assert.Equal("0", mDataManager.GetLatestSystemTimestamp());
        Assert.Equal("", mDataManager.GetLatestPowerInfoTimestamp());
        Assert.Equal("0", mDataManager.GetLatestPowerInfoTimestamp("20261201103000"));
        Assert.Empty(mDataManager.GetRecordListByTime("0", "99999999999999"));
        Assert.Empty(mDataManager.GetDeviceInfoListByTime("Mouse", "20261201103000"));
        Assert.Empty(mDataManager.GetPowerSettingsByTime("20261201103000"));
    }

    [Fact]
    public void FileWithoutTablesWarnsThenReportsErrorsAndReturnsEmpty()
    {
        // No database is built at this path, so it holds no tables and reports version 0.
        string path = Path.Combine(Path.GetTempPath(), "blank-" + Guid.NewGuid().ToString("N") + ".db");

        // Version 0 stops loading after the warning, but the connection stays open.
        Assert.Contains("Database version is 0", CaptureMessages(() => mDataManager.OpenDatabase(path)));
        Assert.True(mDataManager.IsDatabaseOpen());

        string timestamp = "unset";
        // The query error is reported, not thrown, and the "unset" sentinel shows that the lookup
        // returned "".
        Assert.Contains("An error occurred", CaptureMessages(() => timestamp = mDataManager.GetLatestDeviceTimestamp()));
        Assert.Equal("", timestamp);
        Assert.Empty(mDataManager.GetRecordListByTime("0", "99999999999999"));
    }

    [Fact]
    public void TimeBeforeAnySnapshot()
    {
        mDataManager.OpenDatabase(CreateDatabase());
        const string early = "20261201080000";

        // The system lookup falls through to the newest snapshot; the power lookup gives "0".
        Assert.Equal("20261201100000", mDataManager.GetLatestSystemTimestamp(early));
        Assert.Equal("0", mDataManager.GetLatestPowerInfoTimestamp(early));
        // Passing the "0" result straight to the detail query gives an empty list, not an error.
        Assert.Empty(mDataManager.GetPowerInfoByTime("0"));
        Assert.Empty(mDataManager.GetPowerSettingsByTime(early));
        Assert.Empty(mDataManager.GetDeviceInfoListByTime("Mouse", early));
    }

    [Fact]
    public void EdidIsGroupedInPairsTwelveToALine()
    {
        // A 48-character hex string holding bytes 0 through 23.
        string edid = string.Concat(Enumerable.Range(0, 24).Select(i => i.ToString("X2")));

        // Each pair gets a trailing space and every twelfth pair ends a line, so 24 pairs give two
        // full lines and an empty tail.
        string[] lines = mDataManager.getEDIDFormat(edid).Replace("\r", "").Split('\n');

        Assert.Equal("00 01 02 03 04 05 06 07 08 09 0A 0B ", lines[0]);
        Assert.Equal("0C 0D 0E 0F 10 11 12 13 14 15 16 17 ", lines[1]);
        Assert.Equal("", lines[2]);
        // An odd-length input throws instead of returning a partial line.
        Assert.Throws<ArgumentOutOfRangeException>(() => mDataManager.getEDIDFormat("ABC"));
    }

    [Fact]
    public void StatusLabelsMapKnownValuesAndPassOthersThrough()
    {
        // Known codes map to a label whether given as a number or a name, and anything else comes
        // back unchanged.
        Assert.Equal("The display is on", mDataManager.getMonitorStatus("0"));
        Assert.Equal("The display is dimmed", mDataManager.getMonitorStatus("PowerMonitorDim"));
        Assert.Equal("7", mDataManager.getMonitorStatus("7"));
        Assert.Equal("unknown", mDataManager.getMonitorStatus("unknown"));

        // Host activity follows the same rule: "0" and the named resume code map, and "9" passes
        // through.
        Assert.Equal("System boot", mDataManager.getHostActivity("0"));
        Assert.Equal("Wake up from sleep/hibernate", mDataManager.getHostActivity("PBT_APMRESUMESUSPEND"));
        Assert.Equal("Sleep/hibernate", mDataManager.getHostActivity("4"));
        Assert.Equal("9", mDataManager.getHostActivity("9"));

        // Setting names map to display labels, and unknown names pass through unchanged.
        Assert.Equal("Power Savings Status", mDataManager.getSettingStatusString("POWER_SAVING_STATUS"));
        Assert.Equal("OTHER_SETTING", mDataManager.getSettingStatusString("OTHER_SETTING"));
    }
}
