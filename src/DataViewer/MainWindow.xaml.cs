/*
 * Shows what a recorded snapshot database holds about a PC's devices, system and power state at a
 * chosen moment. Opening a .db file fills the log diary with the records from the hour before the
 * newest device timestamp. Picking a diary row rebuilds the host category tree, the dock tree and
 * the detail grid for that row's time through refreshTreeData and updateInfoContent. DataManager
 * answers every data query and DockManager supplies dock layouts. Live mode repeats the diary
 * query on a background thread, sleeping 500 ms between passes. The steps share state: the
 * yyyyMMddHHmmss time strings, the mIsUpdating guard against reentrant selection events,
 * mIsDynamicDockTree, and hostName.Tag, which decides whether refreshes switch the grid back to
 * the system rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Header the dock tree carries when no dock layout is shown. updateInfoContent and
        /// refreshTreeData compare the header with it to tell an empty dock tree from a loaded or
        /// dynamic one, and clearDockTreeVisibility puts it back.
        /// </summary>
        private const String DOCK_TREE_DEFAULT_NAME = "Dock Model Name";
        /// <summary>
        /// Event type names, matched against the event-type column (index 12) of each record in
        /// updateLogDiary. Only DEVICE_PNP_EVENT, MONITOR_STATUS_EVENT, POWER_TYPE_EVENT and
        /// SYSTEM_INFO_EVENT get a detail text there; rows of other types show an empty detail.
        /// </summary>
        public const String DEVICE_PNP_EVENT = "DEVICE_PNP_EVENT";
        public const String SYSTEM_INFO_EVENT = "SYSTEM_INFO_EVENT";
        public const String MONITOR_DETAIL_EVENT = "MONITOR_DETAIL_EVENT";
        public const String STATE_SWITCH_EVENT = "STATE_SWITCH_EVENT";
        public const String POWER_LEVEL_EVENT = "POWER_LEVEL_EVENT";
        public const String POWER_TYPE_EVENT = "POWER_TYPE_EVENT";
        public const String MONITOR_STATUS_EVENT = "MONITOR_STATUS_EVENT";
        public const String OTHERS_EVENT = "OTHERS_EVENT";

        /// <summary>
        /// Power sub-event names. The first three are matched against the description column (index
        /// 9) of POWER_TYPE_EVENT records to choose the label put before the value in index 13.
        /// </summary>
        public const String EFFECTIVE_POWER_MODE = "EFFECTIVE_POWER_MODE";
        public const String POWER_SAVING_STATUS = "POWER_SAVING_STATUS";
        public const String SYSTEM_POWER_CONDITION = "SYSTEM_POWER_CONDITION";
        public const String MONITOR_DISPLAY_STATE = "MONITOR_DISPLAY_STATE";

        /// <summary>
        /// Maps each device-type key to a display header. refreshTreeData walks the keys, finding
        /// or creating one host-tree category per key and refreshing it, so a type absent from this
        /// table never gets a category. Those categories are headed by the keys themselves, not by
        /// these display strings.
        /// </summary>
        public static readonly Dictionary<string, string> DeviceMapper = new Dictionary<string, string>
        {
        { "AudioEndpoint", AUDIO_HEADER },
        { "Camera", CAMERAS_HEADER },
        { "Monitor", MONITORS_HEADER },
        { "Keyboard", KEYBOARD_HEADER },
        { "Mouse", MICE_HEADER  },
        { "Net", NETWORK_ADAPTER_HEADER },
        { "Image", IMAGE_HEADER },
        { "Biometric", BIOMETRIC_HEADER },
        { "Bluetooth", BT_HEADER },
        { "HIDClass", HID_HEADER },
        { "Battery", BATTERY_HEADER },
        { "CDROM", CDROM_HEADER },
        { "Computer", COMPUTER_HEADER },
        { "DiskDrive", DISKDRIVE_HEADER },
        { "Display", DISPLAY_ADAPTER_HEADER },
        { "Firmware", FW_HEADER },
        { "WPD", PORTABLE_HEADER },
        { "PrintQueue", PRINT_QUEUE_HEADER },
        { "Processor", PROCESSORS_HEADER },
        { "SecurityDevices", SECURITIES_HEADER },
        { "Sensor", SENSOR_HEADER },
        { "SmartCardReader", SMART_CARD_READER_HEADER },
        { "SoftwareComponent", SW_COMPONENT_HEADER },
        { "Generic software device", SW_DEVICE_HEADER },
        { "MEDIA", SOUND_VIDEO_GAME_CONTROLLER_HEADER },
        { "SCSIAdapter", STORAGE_CONTROLLER_HEADER },
        { "USB", USB_CONTROLLER_HEADER },
        { "USBDevice", USB_DEVICE_HEADER },
        { "Unknown", PROB_DEVICE_HEADER }
        };

        /// <summary>
        /// Device-type keys as stored in the records. IsDeviceType reflects over these public
        /// constants, so any constant added here counts as a device type in
        /// LogDiary_SelectionChanged. The values must stay equal to the DeviceMapper keys, because
        /// both key the same tree lookups.
        /// </summary>
        public static class DeviceTypes
        {
            public const String AUDIO = "AudioEndpoint";
            public const String CAMERA = "Camera";
            public const String MONITOR = "Monitor";
            public const String KEYBOARD = "Keyboard";
            public const String MICE = "Mouse";
            public const String NETWORK_ADAPTER = "Net";
            public const String IMAGE_DEVICE = "Image";
            public const String BIOMETRIC = "Biometric";
            public const String BT = "Bluetooth";
            public const String HID = "HIDClass";
            public const String BATTERY = "Battery";
            public const String COMPUTER = "Computer";
            public const String CD_ROM = "CDROM";
            public const String DISK_DRIVE = "DiskDrive";
            public const String DISPLAY_ADAPTER = "Display";
            public const String FW = "Firmware";
            public const String PORTABLE = "WPD";
            public const String PRINT_QUEUE = "PrintQueue";
            public const String PROCESSORS = "Processor";
            public const String SECURITIES = "SecurityDevices";
            public const String SENSOR = "Sensor";
            public const String SMARTCARD_READER = "SmartCardReader";
            public const String SW_COMPONENT = "SoftwareComponent";
            public const String SW_DEVICE = "Generic software device";
            public const String SOUND_VIDEO_GAME_CONTROLLER = "MEDIA";
            public const String STORAGE_CONTROLLER = "SCSIAdapter";
            public const String USB_CONTROLLER = "USB";
            public const String USB_DEVICE = "USBDevice";
            public const String PROBLEM_DEVICE = "Unknown";
        }

        /// <summary>
        /// Values of a record's Connected Target field. HOST devices become nodes under their host
        /// category, and DOCK devices are written into dock-tree port labels. Any other value,
        /// OTHERS included, falls through both branches in updateInfoContent and
        /// LogDiary_SelectionChanged.
        /// </summary>
        public static class ConnectTarget
        {
            public const String HOST = "HOST";
            public const String DOCK = "DOCK";
            public const String OTHERS = "OTHERS";
        }

        /// <summary>
        /// Stored connection strings are compared with these members' ToString() names, such as
        /// "CONNECTED" and "DISCONNECTED", so renaming a member changes which records it matches.
        /// Records in a state other than those two are neither added nor removed by the
        /// de-duplication in updateInfoContent.
        /// </summary>
        private enum ConnectionStatus
        {
            DISCONNECTED,
            CONNECTED,
            CONNECTED_DISABLED,
            CONNECTED_NO_CABLE,
            CONNECTED_CABLE_NO_INTERNET,
            CONNECTED_CABLE_W_INTERNET
        }

        public ObservableCollection<DeviceInfo> mDeviceInfos { get; set; }
        /// <summary>
        /// The grid is bound to this collection for the host. updateInfoContent refills it in
        /// place, so the binding, mInfoMap and createReport all keep seeing the same instance.
        /// </summary>
        public ObservableCollection<SystemInfo> mSystemInfos { get; set; }
        /// <summary>
        /// Maps SYSTEM_HEADER to the system rows and several device-type keys to the one shared
        /// device collection, so all those device keys resolve to the same instance.
        /// </summary>
        public Dictionary<String, object> mInfoMap { get; set; }

        /// <summary>
        /// Set while updateInfoContent rebuilds tree items. DeviceTree_SelectedItemChanged and
        /// refreshTreeData do nothing while it is set, because clearing and adding TreeViewItems
        /// can raise selection changes that would otherwise start a nested refresh.
        /// </summary>
        private bool mIsUpdating;
        /// <summary>
        /// True while the live polling thread runs; onBtnLiveClick flips it.
        /// </summary>
        private bool mIsLive;
        /// <summary>
        /// True when the dock tree is built from observed hub and port IDs because no layout file
        /// could be loaded. In that mode updateInfoContent adds hub and port nodes itself, and
        /// refreshTreeData empties the tree instead of reloading a layout.
        /// </summary>
        private bool mIsDynamicDockTree;
        private DataManager mDataManager;
        private DockManager mDockManager;
        private TextWriterTraceListener mLogListener;
        /// <summary>
        /// Key for the host/system entry. It is an instance field, not a constant, and is compared
        /// with Equals in DeviceTree_SelectedItemChanged and updateInfoContent.
        /// </summary>
        public String SYSTEM_HEADER = "OS System Name";
        /// <summary>
        /// These strings are the Field values of DeviceInfo and SystemInfo rows. Lookups such as
        /// FirstOrDefault(d =&gt; d.Field == NAME) depend on them equalling what DataManager
        /// returns. PID and PRODUCT_ID hold the same text, so a lookup by either one matches the
        /// same rows.
        /// </summary>
        public const String DOCK_ID = "Dock ID";
        public const String CONNECTION = "Connection Status";
        public const String CONNECTED_TARGET = "Connected Target";
        public const String NAME = "Name";
        public const String EVENT_TYPE = "Event Type";
        public const String DEVICE_TYPE = "Device Type";
        public const String DESCRIPTION = "Description";
        public const String SYS_CONTENT_VAL = "Systm Content";
        public const String PORT = "Port";
        public const String VID = "Vendor ID";
        public const String PID = "Product ID";
        public const String HUB_DISTINCT_ID = "Hub Path";
        public const String PORT_NUMBER = "Port Number";
        public const String LOCATION_PORT = "Location Port";
        public const String DISTINCT_ID = "Distinct ID";
        public const String MANUFACTURER = "Manufacturer";
        public const String EDID = "EDID";
        public const String PHYSICAL_DEV_LOC = "Physical Device Location";
        public const String TIMESTAMP = "Timestamp";
        public const String COMPUTER_NAME = "Computer Name";
        public const String OS_TYPE = "OS Type";
        public const String OS_VERSION = "OS Version";
        public const String PROCESSOR_INFO = "Processor";
        public const String COMPUTER_MODEL_NAME = "Model Name";
        public const String BIOS_VERSION = "BIOS Version";
        public const String BIOS_NVM_VERSION = "BIOS NVM Version";
        public const String GPU_DRIVER_PROVIDER = "GPU Driver Provider";
        public const String GPU_DES = "GPU Description";
        public const String GPU_DRIVER_VER = "GPU Driver Version";
        public const String GPU_DRIVER_PROVIDER_2 = "2nd GPU Driver Provider";
        public const String GPU_DES_2 = "2nd GPU Description";
        public const String GPU_DRIVER_VER_2 = "2nd GPU Driver Version";
        public const String DISPLAY_LINK_VER = "Display Link Version";

        // Monitor
        public const String MANUFACTURER_ID = "Manufacturer ID";
        public const String PRODUCT_ID = "Product ID";
        public const String SERIAL_NUMBER = "Serial Number";
        public const String WEEK_OF_MANUFACTURE = "Week of Manufacture";
        public const String YEAR_OF_MANUFACTURE = "Year of Manufacture";
        public const String EDID_VER = "EDID Version";
        public const String VIDEO_INPUT_DEF = "Video Input Definition";
        public const String DISPLAY_SIZE_AND_ASPECT_RATIO = "Display Size and Aspect Ratio";
        public const String DISPLAY_GAMMA = "Display Gamma";
        public const String SUPPORTED_VIDEO_MODES = "Supported Video Modes";
        public const String MONITOR_NAME = "Monitor Name";

        public const String BATTERY_FLAG = "Battery Flag";
        public const String BATTERY_LIFE_PERCENT = "Battery Life Percent";
        public const String BATTERY_LIFE_TIME = "Battery Life Time";
        public const String BATTERY_FULL_LIFE_TIME = "Battery Full Life Time";
        public const String REFERENCE = "Reference";

        public const String POWER_TIMESTAMP = "Timestamp of Battery";

        /// <summary>
        /// Display headers for device types, used as the values of DeviceMapper.
        /// </summary>
        public const string AUDIO_HEADER = "Audio inputs and outputs";
        public const string CAMERAS_HEADER = "Cameras";
        public const string MONITORS_HEADER = "Monitors";
        public const string KEYBOARD_HEADER = "Keyboards";
        public const string MICE_HEADER = "Mice and other pointing devices";
        public const string NETWORK_ADAPTER_HEADER = "Network adapters";
        public const string IMAGE_HEADER = "Imaging devices";
        public const string BIOMETRIC_HEADER = "Biometric";
        public const string BT_HEADER = "Bluetooth";
        public const string HID_HEADER = "Human Interface Devices";
        public const string BATTERY_HEADER = "Batteries";
        public const string COMPUTER_HEADER = "Computer";
        public const string DISKDRIVE_HEADER = "Disk drives";
        public const string DISPLAY_ADAPTER_HEADER = "Display";
        public const string FW_HEADER = "Firmware";
        public const string PORTABLE_HEADER = "WPD";
        public const string PRINT_QUEUE_HEADER = "PrintQueue";
        public const string PROCESSORS_HEADER = "Processor";
        public const string SECURITIES_HEADER = "SecurityDevices";
        public const string SENSOR_HEADER = "Sensor";
        public const string SW_COMPONENT_HEADER = "SoftwareComponent";
        public const string SW_DEVICE_HEADER = "Generic software device";
        public const string SOUND_VIDEO_GAME_CONTROLLER_HEADER = "MEDIA";
        public const string STORAGE_CONTROLLER_HEADER = "SCSIAdapter";
        public const string USB_CONTROLLER_HEADER = "USB";
        public const string USB_DEVICE_HEADER = "USBDevice";
        public const string CDROM_HEADER = "DVD/CD-ROM drives";
        public const string SMART_CARD_READER_HEADER = "Smart card readers";
        public const string PROB_DEVICE_HEADER = "Problem devices";

        /// <summary>
        /// Time strings in yyyyMMddHHmmss form. mSelectedPNPTime is the time of the selected diary
        /// row and is the base for tree refreshes. mTargetStartTime and mTargetEndTime bound the
        /// diary query. mCurrentDataTime keeps the base of the last system refresh.
        /// </summary>
        private String mSelectedPNPTime = "";
        private String mTargetEndTime = "";
        private String mTargetStartTime = "";
        private String mCurrentDataTime = "";

        /// <summary>
        /// Maps each device-type key to its host-tree category node and is filled by
        /// addHostTreeItem. updateInfoContent indexes it directly, so a key must be registered
        /// before its devices are refreshed, or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<String, TreeViewItem> mTreeViewItemDict = new Dictionary<string, TreeViewItem> ();
        /// <summary>
        /// Token source for the live polling thread. A cancelled source stays cancelled, so
        /// onBtnLiveClick creates a new one on every start, and MainWindow_Closed cancels whichever
        /// one is current.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Builds the placeholder grid rows, binds the grid to the system rows and opens a trace
        /// log under the user's application data folder.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            mDeviceInfos = new ObservableCollection<DeviceInfo>
            {
                new DeviceInfo { Field = DOCK_ID, Description = "" },
                new DeviceInfo { Field = CONNECTION, Description = "" },
                new DeviceInfo { Field = DESCRIPTION, Description = "" },
                new DeviceInfo { Field = PORT, Description = "" },
                new DeviceInfo { Field = VID, Description = "" },
                new DeviceInfo { Field = PID, Description = "" },
                new DeviceInfo { Field = DISTINCT_ID, Description = ""},
                new DeviceInfo { Field = MANUFACTURER, Description = "" },
                new DeviceInfo { Field = EDID, Description = "" },
                new DeviceInfo { Field = TIMESTAMP, Description = "" }
            };

            mSystemInfos = new ObservableCollection<SystemInfo>
            {
                new SystemInfo { Field = COMPUTER_NAME, Description = "" },
                new SystemInfo { Field = CONNECTION, Description = "" },
                new SystemInfo { Field = OS_TYPE, Description = "" },
                new SystemInfo { Field = BIOS_VERSION, Description = "" },
                new SystemInfo { Field = BIOS_NVM_VERSION, Description = "" },
                new SystemInfo { Field = GPU_DRIVER_PROVIDER, Description = "" },
                new SystemInfo { Field = GPU_DES, Description = "" },
                new SystemInfo { Field = GPU_DRIVER_VER, Description = "" },
                new SystemInfo { Field = GPU_DRIVER_PROVIDER_2, Description = "" },
                new SystemInfo { Field = GPU_DES_2, Description = "" },
                new SystemInfo { Field = GPU_DRIVER_VER_2, Description = "" },
                new SystemInfo { Field = DISPLAY_LINK_VER, Description = "" },
                new SystemInfo { Field = TIMESTAMP, Description = "" }
            };

            mInfoMap = new Dictionary<String, object >
            {
                { SYSTEM_HEADER , mSystemInfos},
                { "AudioEndpoint" , mDeviceInfos},
                { "Camera" , mDeviceInfos},
                { "Monitor" , mDeviceInfos },
                { "Keyboard", mDeviceInfos },
                { "Mouse", mDeviceInfos },
                { "Net", mDeviceInfos },
                { "Image", mDeviceInfos },
                { BIOMETRIC_HEADER , mDeviceInfos },
                { "HIDClass" , mDeviceInfos },
                { "Unknown", mDeviceInfos }
            };

            // Both managers are singletons, so these fields and the DockManager.Instance calls
            // elsewhere in the class refer to the same objects.
            mDataManager = DataManager.Instance;
            mDockManager = DockManager.Instance;

            // The grid starts on the system rows, which matches hostName.Tag being set to true in
            // initDataSet.
            InfoContentGrid.ItemsSource = mSystemInfos;

            String appFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Melvebex", "SystemSnapshot");
            Directory.CreateDirectory(appFolderPath);
            // File.Create truncates any log left by an earlier run. The stream is owned by
            // mLogListener and is closed through it in MainWindow_Closed.
            FileStream logFile = File.Create(Path.Combine(appFolderPath, "logcat.txt"));
            mLogListener = new TextWriterTraceListener(logFile);
            // Registering the listener sends every Trace.WriteLine in this class into the log
            // file.
            Trace.Listeners.Add(mLogListener);

            initDataSet();
        }

        private void initDataSet()
        {
            // A Tag of true means refreshes should point the grid back at the system rows. Live
            // mode sets it to false, and selecting the host node sets it to true again.
            hostName.Tag = true;
        }

        /// <summary>
        /// Reacts to a tree selection. Only nodes inside the host branch and the top-level system
        /// node update the grid here. Device nodes show their rows through Selected handlers
        /// attached when they were built, and dock-tree nodes are left alone.
        /// </summary>
        private void DeviceTree_SelectedItemChanged (object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if (e.NewValue is TreeViewItem selectedItem && !mIsUpdating)
            {
                // Without an open database DataManager has nothing to query, so the selection is
                // ignored.
                if (!mDataManager.IsDatabaseOpen())
                {
                    return;
                }

                String? selectedItemHeader = selectedItem.Header.ToString();
                // Selecting the host node itself, whose header is the computer name, is treated as
                // a request for the system entry.
                if (selectedItemHeader != null && selectedItemHeader == hostName.Header)
                {
                    hostName.Tag = true;
                    selectedItemHeader = SYSTEM_HEADER;     // host name
                }

                // Walks up the visual tree from the selected node. The first TreeViewItem ancestor
                // named hostName marks a host category or device, and one named dockTree marks a
                // dock node. Reaching the TreeView without either marks a top-level node.
                DependencyObject treeObject = selectedItem;
                while(treeObject != null)
                {
                    treeObject = VisualTreeHelper.GetParent(treeObject);

                    if (treeObject is TreeViewItem item)
                    {
                        if (item.Name == "hostName")    // level 2
                        {
                            // Only a system request reloads data. For a device, the node's
                            // Selected handler has already set the grid source, so only the
                            // displayed rows need refreshing.
                            if (selectedItemHeader.Equals(SYSTEM_HEADER))   // top level
                            {
                                updateInfoContent (selectedItemHeader, mSelectedPNPTime);
                            }
                            InfoContentGrid.Items.Refresh();
                            break;
                        }
                        else if (item.Name == "dockTree")   // dock device tree item
                        {
                            // Dock nodes keep whatever their own Selected handler put in the grid.
                            break;
                        }
                    }
                    else if (treeObject is TreeView)    // level 1 == SYSTEM_HEADER
                    {
                        // Top-level nodes other than the system entry, such as the dock and
                        // problem-device roots, change nothing.
                        if (!selectedItemHeader.Equals (SYSTEM_HEADER))
                        {
                            break;
                        }
                        updateInfoContent(selectedItemHeader, mSelectedPNPTime);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds what one key shows at a yyyyMMddHHmmss time base. For SYSTEM_HEADER it merges
        /// the system, power and power-setting rows into mSystemInfos. For a device type it loads
        /// that type's records and rebuilds its host category, the problem-device list or the dock
        /// port labels.
        /// </summary>
        private void updateInfoContent(string dataKey, string latestTimestampBase = "")
        {
            mIsUpdating = true;

            if (dataKey.Equals(SYSTEM_HEADER))
            {
                // When hostName.Tag is true the grid is switched back to the system rows before
                // they are reloaded; in live mode the current source stays.
                if (hostName.Tag.Equals(true))
                {
                    InfoContentGrid.ItemsSource = mSystemInfos;
                }

                // System rows and power rows each get their own latest timestamp from DataManager
                // relative to the base, while power settings are queried with the base itself.
                string latestPowerTimestamp = mDataManager.GetLatestPowerInfoTimestamp(latestTimestampBase);
                string latestSystemTimestamp = mDataManager.GetLatestSystemTimestamp(latestTimestampBase);

                mCurrentDataTime = latestTimestampBase;
                List<SystemInfo> systemInfo = mDataManager.GetSystemInfoByTime(latestSystemTimestamp);
                List<SystemInfo> powerInfo = mDataManager.GetPowerInfoByTime(latestPowerTimestamp);
                List<SystemInfo> settingsInfo = mDataManager.GetPowerSettingsByTime(latestTimestampBase);

                // Power rows and then setting rows are appended after the system rows, which fixes
                // their order in the grid.
                systemInfo.AddRange(powerInfo);
                systemInfo.AddRange(settingsInfo);

                // An empty result keeps the previous rows instead of blanking the grid.
                if (InfoContentGrid.ItemsSource != null && systemInfo != null && systemInfo.Count != 0)
                {
                    // Clearing and refilling the same ObservableCollection, rather than assigning
                    // a new list, keeps the grid binding intact.
                    mSystemInfos.Clear();

                    foreach (SystemInfo info in systemInfo)
                    {
                        mSystemInfos.Add(info);
                    }
                    SystemInfo? computerNameField = systemInfo.FirstOrDefault(d => d.Field == COMPUTER_NAME);
                    // The host node is relabelled with the recorded computer name. Without a
                    // Computer Name row the old header stays.
                    hostName.Header = computerNameField?.Description ?? hostName.Header;
                }
            }
            else if (InfoContentGrid.ItemsSource != null)
            {
                if (string.IsNullOrEmpty(latestTimestampBase))
                {
                    // Device queries need a concrete cut-off, so an empty base becomes the current
                    // local time in the same yyyyMMddHHmmss form.
                    latestTimestampBase = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                }

                // Keyed by distinct ID plus name, this holds the devices still connected at the
                // end of the record sequence.
                Dictionary<String, List<DeviceInfo>> validDevicesPerDistinctID = new Dictionary<String, List<DeviceInfo>>();
                List<List<DeviceInfo>> allDevices = mDataManager.GetDeviceInfoListByTime(dataKey, latestTimestampBase);
                // Problem devices also need this lookup to succeed, even though they are placed
                // under errDevices.
                TreeViewItem item = mTreeViewItemDict[dataKey];

                switch (dataKey)
                {
                    case DeviceTypes.MONITOR:
                        {
                            // Children are cleared only when records exist, so a type with no
                            // records at this time keeps the children it already had.
                            if (allDevices.Count > 0)
                            {
                                item.Items.Clear();
                            }

                            // Replays the records in the order returned. A CONNECTED record adds
                            // its key only if it is absent, so the first copy is kept, and a later
                            // DISCONNECTED record for the same key removes it. For A CONNECTED, A
                            // DISCONNECTED, B CONNECTED, only B survives. Records with any other
                            // status leave the dictionary unchanged.
                            foreach (List<DeviceInfo> device in allDevices)
                            {
                                DeviceInfo? connection = device.FirstOrDefault(d => d.Field == CONNECTION);
                                string? distinctID = device.FirstOrDefault(d => d.Field == DISTINCT_ID)?.Description;
                                string? name = device.FirstOrDefault(d => d.Field == NAME)?.Description;
                                // The name is part of the key, so two devices that share a
                                // distinct ID but differ in name are listed separately. A null
                                // part concatenates as an empty string.
                                string checkID = distinctID + name;
                                if (distinctID != null && connection.Description.Equals(MainWindow.ConnectionStatus.CONNECTED.ToString()))
                                {
                                    if (!validDevicesPerDistinctID.ContainsKey(checkID))
                                    {
                                        validDevicesPerDistinctID[checkID] = new List<DeviceInfo>(device);
                                    }
                                }
                                else if (validDevicesPerDistinctID.ContainsKey(checkID) &&
                                        connection.Description.Equals(MainWindow.ConnectionStatus.DISCONNECTED.ToString()))
                                {
                                    validDevicesPerDistinctID.Remove(checkID);
                                }
                            }

                            foreach (var devices in validDevicesPerDistinctID)
                            {
                                List<DeviceInfo> device = devices.Value;
                                // The category becomes visible once it holds a connected device;
                                // clearHostTreeVisibility collapses all categories before a
                                // selection-driven refresh.
                                if (item.Visibility != Visibility.Visible)
                                {
                                    item.Visibility = Visibility.Visible;
                                }

                                DeviceInfo name = device.FirstOrDefault(d => d.Field == NAME)!;
                                TreeViewItem monitor;
                                // Without a Name row the header falls back to the first field's
                                // description.
                                if (name != null)
                                    monitor = new TreeViewItem { Header = name.Description, Tag = device };
                                else
                                    monitor = new TreeViewItem { Header = device.First().Description, Tag = device };
                                // Record timestamps are stored as "yyyy/MM/dd HH:mm:ss" and
                                // converted to the compact yyyyMMddHHmmss key that the monitor
                                // detail query takes. An absent or differently formatted timestamp
                                // throws here.
                                DateTime timestamp = DateTime.ParseExact(device.FirstOrDefault(d => d.Field == TIMESTAMP)!.Description, "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                string exactTimestamp = timestamp.ToString("yyyyMMddHHmmss");
                                string? edidKey = device.FirstOrDefault(d => d.Field == EDID)!.Description;
                                if (edidKey == null) edidKey = "";
                                // The detail rows, keyed by timestamp and EDID, are fetched once
                                // while the node is built and captured by the Selected handler.
                                // Later selections show this snapshot without querying again.
                                List<DeviceInfo> monitorDetail = mDataManager.GetSpecifiedMonitorInfo(exactTimestamp, edidKey);

                                monitor.Selected += (sender, e) =>
                                {
                                    // The raw EDID row is left out of the display, and the detail
                                    // rows follow the device's own fields.
                                    List<DeviceInfo> showList = device.Where(d => d.Field != EDID).ToList();    // remove edid info

                                    InfoContentGrid.ItemsSource = showList.Concat(monitorDetail);
                                };

                                item.Items.Add(monitor);
                            }

                            break;
                        }
                        case DeviceTypes.PROBLEM_DEVICE:
                        {
                            // Re-queries with the same arguments as the query above, since dataKey
                            // already equals the problem-device key in this case.
                            allDevices = mDataManager.GetDeviceInfoListByTime(DeviceTypes.PROBLEM_DEVICE, latestTimestampBase);
                            if (allDevices.Count > 0)
                            {
                                // Problem devices go under errDevices rather than under their
                                // registered category.
                                errDevices.Items.Clear();
                            }
                            foreach (List<DeviceInfo> device in allDevices)
                            {
                                DeviceInfo info = device.FirstOrDefault(d => d.Field == CONNECTION)!;
                                // Unlike the other branches there is no de-duplication by ID.
                                // Every record that is not DISCONNECTED becomes its own node.
                                if (info.Description.Equals(ConnectionStatus.DISCONNECTED.ToString()))
                                {
                                    continue;
                                }

                                if (errDevices.Visibility != Visibility.Visible)
                                {
                                    errDevices.Visibility = Visibility.Visible;
                                }

                                DeviceInfo name = device.FirstOrDefault(d => d.Field == NAME)!;
                                TreeViewItem problemDevice;
                                // An empty name is shown as "Unknown Device".
                                if (name != null)
                                    problemDevice = new TreeViewItem { Header = string.IsNullOrEmpty(name.Description) ? "Unknown Device" : name.Description, Tag = device };
                                else
                                    problemDevice = new TreeViewItem { Header = device.First().Description, Tag = device };

                                problemDevice.Selected += (sender, e) =>
                                {
                                    InfoContentGrid.ItemsSource = device;
                                };
                                errDevices.Items.Add(problemDevice);
                            }
                            break;
                        }
                        default:
                        {
                            if (allDevices.Count > 0)
                            {
                                item.Items.Clear();
                            }

                            // Same replay rule as the monitor branch: the first CONNECTED record
                            // per key is kept until a DISCONNECTED record removes it.
                            foreach (List<DeviceInfo> device in allDevices)
                            {
                                DeviceInfo? connection = device.FirstOrDefault(d => d.Field == CONNECTION);
                                string? distinctID = device.FirstOrDefault(d => d.Field == DISTINCT_ID)?.Description;
                                string? name = device.FirstOrDefault(d => d.Field == NAME)?.Description;
                                string checkID = distinctID + name;
                                if (distinctID != null && connection.Description.Equals(MainWindow.ConnectionStatus.CONNECTED.ToString()))
                                {
                                    if (!validDevicesPerDistinctID.ContainsKey(checkID))
                                    {
                                        validDevicesPerDistinctID[checkID] = new List<DeviceInfo>(device);
                                    }
                                }
                                else if (validDevicesPerDistinctID.ContainsKey(checkID) &&
                                        connection.Description.Equals(MainWindow.ConnectionStatus.DISCONNECTED.ToString()))
                                {
                                    validDevicesPerDistinctID.Remove(checkID);
                                }
                            }

                            foreach (var devices in validDevicesPerDistinctID)
                            {
                                List<DeviceInfo> device = devices.Value;

                                string? distinctId = device.FirstOrDefault(d => d.Field == DISTINCT_ID)?.Description;

                                DeviceInfo name = device.FirstOrDefault(d => d.Field == NAME)!;

                                // The connected target decides where the device goes. HOST devices
                                // become category nodes, DOCK devices are written into dock port
                                // labels, and other targets are skipped.
                                string? deviceTarget = device.FirstOrDefault(d => d.Field == CONNECTED_TARGET)?.Description;
                                if (deviceTarget.Equals(ConnectTarget.HOST))
                                {
                                    if (item.Visibility != Visibility.Visible)
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }

                                    TreeViewItem connectedTarget;
                                    // Without a Name row the node header falls back to the
                                    // Description row, which may itself be absent and leave the
                                    // header null.
                                    if (name == null)
                                        connectedTarget = new TreeViewItem { Header = device.FirstOrDefault(d => d.Field == DESCRIPTION)?.Description, Tag = device };
                                    else
                                        connectedTarget = new TreeViewItem { Header = name.Description, Tag = device };

                                    // The handler captures this refresh's row list, so selecting
                                    // the node shows the rows as they were when it was built.
                                    connectedTarget.Selected += (sender, e) =>
                                    {
                                        InfoContentGrid.ItemsSource = device;
                                    };

                                    item.Items.Add(connectedTarget);
                                }
                                else if (deviceTarget.Equals(ConnectTarget.DOCK))
                                {
                                    string? hubInstance = device.FirstOrDefault(d => d.Field == HUB_DISTINCT_ID)?.Description;
                                    string? portNum = device.FirstOrDefault(d => d.Field == PORT_NUMBER)?.Description;
                                    string? physicalDevLoc = device.FirstOrDefault(d => d.Field == PHYSICAL_DEV_LOC)?.Description;
                                    string? locationPort = device.FirstOrDefault(d => d.Field == LOCATION_PORT)?.Description;
                                    string? deviceName = device.FirstOrDefault(d => d.Field == NAME)?.Description;

                                    string? dockId = device.FirstOrDefault(d => d.Field == DOCK_ID)?.Description;
                                    string? connectionStatus = device.FirstOrDefault(d => d.Field == CONNECTION)?.Description;

                                    Console.WriteLine("update device to dock tree: " + deviceName);
                                    Trace.WriteLine($"update device to dock tree: {deviceName}");
                                    //update device to dock tree

                                    if ((dockTree.Header.ToString() == DOCK_TREE_DEFAULT_NAME))
                                    {
                                        // A DOCK device tries to load a layout from its dock ID
                                        // only while no layout is shown. If no layout loads, the
                                        // tree switches to dynamic mode, headed by the dock ID.
                                        if (updateDockTree(dockId, connectionStatus, false) == false)
                                        {
                                            addDynamicDockTree(dockId, hubInstance, portNum, connectionStatus, false);
                                            mIsDynamicDockTree = true;
                                        }
                                    }


                                    // In dynamic mode the device's hub, reduced to its VID/PID
                                    // part where possible, and its port are added as nodes first,
                                    // so updateDeviceInDockTree has a port label to write into.
                                    if (mIsDynamicDockTree == true)
                                    {
                                        Console.WriteLine("regen the tree now: " + dockId);
                                        Trace.WriteLine($"regen the tree now: {deviceName}");
                                        String parsedHubInstance = parseHubInstance(hubInstance);
                                        string portLabel = "port" + portNum;
                                        addDynamicHubPortToDockTree(parsedHubInstance, portLabel);
                                    }
                                    // Appends the device name to the matching port label. A
                                    // returned port node gets a Selected handler that shows this
                                    // device's rows.
                                    TreeViewItem? deviceItem = updateDeviceInDockTree(hubInstance, portNum, deviceName, ConnectionStatus.CONNECTED.ToString(), locationPort, physicalDevLoc);

                                    if (deviceItem != null)
                                    {
                                        deviceItem.Selected += (sender, e) =>
                                        {
                                            InfoContentGrid.ItemsSource = device;
                                        };
                                    }
                                }
                            }
                            break;
                        }
                }
            }

            mIsUpdating = false;
        }

        /// <summary>
        /// Fills the diary with one row per record between two yyyyMMddHHmmss bounds. Records are
        /// read by position: 0 dock ID, 1 status, 2 name, 3 device type, 4 hub instance, 5 port
        /// number, 6 timestamp, 7 port, 8 EDID, 9 description, 10 target, 11 location port, 12
        /// event type, 13 event value, 14 physical device location. Every record therefore needs at
        /// least fifteen entries.
        /// </summary>
        private void updateLogDiary(String startTime, String endTime)
        {
            LogDiary.Items.Clear();

            Trace.WriteLine($"updateLogDiary: get record from [{startTime}] to [{endTime}]");

            List<List<DeviceInfo>> deviceInfos = mDataManager.GetRecordListByTime(startTime, endTime);
            foreach (List<DeviceInfo> devices in deviceInfos)
            {
                String detail = "";
                String eventType = devices[12].Description;
                String deviceType = devices[3].Description;

                // PNP rows get a two-word detail, "<type or dock ID> <status>".
                // LogDiary_SelectionChanged splits it on spaces and relies on that order.
                if (eventType.Equals(DEVICE_PNP_EVENT))
                {
                    // An empty device type marks the dock's own record. Its detail starts with the
                    // dock ID, and its type column gets the fixed dock marker that
                    // LogDiary_SelectionChanged recognises.
                    if (string.IsNullOrEmpty(deviceType))
                    {
                        detail = devices[0].Description + " " + devices[1].Description;
                        deviceType = string.IsNullOrEmpty(devices[3].Description) ? "MelvebexDock" : devices[3].Description;
                    }
                    else
                    {
                        detail = deviceType + " " + devices[1].Description;
                    }
                }
                else if (eventType.Equals(MONITOR_STATUS_EVENT))
                {
                    deviceType = "N/A";
                    // Monitor status and power rows have no device type. Their detail is built
                    // from the value in index 13, and DataManager turns monitor states into text.
                    detail = "State of Display: " + mDataManager.getMonitorStatus(devices[13].Description);
                }
                else if (eventType.Equals(POWER_TYPE_EVENT))
                {
                    deviceType = "N/A";
                    String powerEvent = devices[9].Description;
                    // Power sub-events other than the three below leave the detail empty.
                    if (powerEvent.Equals(MainWindow.SYSTEM_POWER_CONDITION))
                    {
                        detail = "Power source: " + devices[13].Description;
                    }
                    else if (powerEvent.Equals(MainWindow.EFFECTIVE_POWER_MODE))
                    {
                        detail = "Power Mode: " + devices[13].Description;
                    }
                    else if (powerEvent.Equals(MainWindow.POWER_SAVING_STATUS))
                    {
                        detail = "Power Saving:  " + devices[13].Description;
                    }
                }
                else if (eventType.Equals(SYSTEM_INFO_EVENT))
                {
                    deviceType = "N/A";
                    // System-info rows show the host activity that DataManager derives from the
                    // description column.
                    detail = "Host " + mDataManager.getHostActivity(devices[9].Description);
                }

                // Rows are anonymous objects that LogDiary_SelectionChanged reads back through
                // dynamic, so renaming a property here breaks that handler at run time, not at
                // compile time.
                LogDiary.Items.Add(new
                {
                    DeviceConnection = detail,
                    Timestamp = devices[6].Description,
                    HubInstance = devices[4].Description,
                    PortNumber = devices[5].Description,
                    Port = devices[7].Description,
                    EDID = devices[8].Description,
                    Name = devices[2].Description,
                    Desc = devices[9].Description,
                    DeviceType = deviceType,
                    DockId = devices[0].Description,
                    Target = devices[10].Description,
                    LocationPort = devices[11].Description,
                    EventType = devices[12].Description,
                    PhysicalDevLocation = devices[14].Description,
                });
            }
        }

        /// <summary>
        /// Opens a chosen database and loads the hour of records that ends at the newest device
        /// timestamp. For a newest timestamp at 14:30:00, the diary covers 13:30:00 to 14:30:00 of
        /// the same day. A database without device timestamps opens but leaves the diary as it was.
        /// Any exception, including a timestamp not in yyyyMMddHHmmss form, is logged rather than
        /// shown.
        /// </summary>
        private void onOpenFileClick (object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("onOpenFileClick");
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".db";
            dlg.Filter = "Database Files (*.db)|*.db";

            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = dlg.ShowDialog();

            // Get the selected file name and show its content.
            if (result == true)
            {
                try
                {
                    String openedFilePath = dlg.FileName;
                    mDataManager.OpenDatabase(openedFilePath);

                    mTargetEndTime = mDataManager.GetLatestDeviceTimestamp();
                    if (string.IsNullOrEmpty(mTargetEndTime))
                    {
                        return;
                    }
                    DateTime exactLatestTimestamp = DateTime.ParseExact(mTargetEndTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime exactEarliestTimestamp = exactLatestTimestamp.AddHours(-1);
                    mTargetStartTime = exactEarliestTimestamp.ToString("yyyyMMddHHmmss");

                    // The pickers show the same range the diary is loaded with.
                    StartDatetimeInput.Value = exactEarliestTimestamp;
                    EndDatetimeInput.Value = exactLatestTimestamp;
                    updateLogDiary(mTargetStartTime, mTargetEndTime);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Exception occurred while reading the database file: {ex.Message}");
                    // The message reaches the listener twice: once through Trace, and once
                    // directly with the stack trace. The flush writes it to disk at once.
                    mLogListener.WriteLine($"Exception occurred while reading the database file: {ex.Message}");
                    mLogListener.WriteLine(ex.StackTrace);
                    mLogListener.Flush();
                }
            }
        }

        private void onAboutClick (object sender, RoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.Show();
        }

        /// <summary>
        /// A dock menu item carries its dock file name in Tag. Loading it replaces any dynamic tree
        /// with that layout.
        /// </summary>
        private void onDockClick(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.MenuItem menuItem)
            {
                string dockFileName = menuItem.Tag.ToString();
                mDockManager.LoadDockData(dockFileName);
                mIsDynamicDockTree = false;
                // Here the header comes from DockManager's dock name, whereas updateDockTree
                // labels the tree with the file name.
                LoadAndExpandDockTree(mDockManager.GetDockName);
            }
        }

        /// <summary>
        /// Rebuilds the dock tree from DockManager's loaded layout: GetNodes("") gives the hubs and
        /// GetNodes(hub) gives their ports. A hub header reads "&lt;hub&gt; (&lt;description&gt;)"
        /// when a description exists. Port headers read "&lt;port&gt;: &lt;value&gt;", the form
        /// updateDeviceInDockTree matches by prefix and measures against. Hubs without ports are
        /// left out.
        /// </summary>
        private void LoadAndExpandDockTree(string dockName)
        {
            Trace.WriteLine($"LoadAndExpandDockTree: {dockName}");
            dockTree.Items.Clear();

            dockTree.Header = dockName;

            foreach (string hubInstance in DockManager.Instance.GetNodes(""))
            {
                var hubDesc = mDockManager.GetHubDescription(hubInstance);
                var hubHeader = hubDesc != null ? $"{hubInstance} ({hubDesc})" : hubInstance;
                var hubNode = new TreeViewItem { Header = hubHeader };

                foreach (string portNumber in DockManager.Instance.GetNodes(hubInstance))
                {
                    var portValue = DockManager.Instance.GetPortValue(hubInstance, portNumber);
                    var portNode = new TreeViewItem { Header = $"{portNumber}: {portValue}" };
                    hubNode.Items.Add(portNode);
                }

                if (hubNode.Items.Count > 0)
                {
                    dockTree.Items.Add(hubNode);
                }
            }
        }

        /// <summary>
        /// Brings every tree to its state at targetTime. The system rows come first, then the dock
        /// tree is reset, then each DeviceMapper key is registered as a host category and
        /// refreshed, and problem devices come last. The call is ignored while an update is
        /// running.
        /// </summary>
        private void refreshTreeData(string targetTime="")
        {
            Trace.WriteLine("refreshTreeData");
            if (mIsUpdating)
            {
                return;
            }

            if (hostName.Tag.Equals(true))
            {
                InfoContentGrid.ItemsSource = mSystemInfos;
            }

            updateInfoContent(SYSTEM_HEADER, targetTime);

            // The dock tree goes back to its bare ports, so the loop below labels only the dock
            // devices of this time, each once. A dynamic tree gets its hub and port nodes back
            // from the loop.
            if (mIsDynamicDockTree)
            {
                dockTree.Items.Clear();
            }
            else if (dockTree.Header.ToString() != DOCK_TREE_DEFAULT_NAME)
            {
                LoadAndExpandDockTree(dockTree.Header.ToString());
            }

            foreach (KeyValuePair<string, string> entry in DeviceMapper)
            {
                string dataKey = entry.Key;
                // Existing categories are found by header, which is the type key, and absent ones
                // are created collapsed by addHostTreeItem. This ensures every key is in
                // mTreeViewItemDict before updateInfoContent indexes it.
                var item = hostName.Items.Cast<TreeViewItem>().FirstOrDefault(item => item.Header.ToString() == dataKey);
                addHostTreeItem(item, dataKey);
                updateInfoContent(dataKey, targetTime);
            }
            // "Unknown" is also a DeviceMapper key, so problem devices are refreshed once in the
            // loop and again here.
            updateInfoContent(DeviceTypes.PROBLEM_DEVICE, targetTime);
        }

        /// <summary>
        /// Stores the picked end time in the diary's key format. This handler does not reload the
        /// diary; onIconClick does.
        /// </summary>
        private void onEndDatetimeInputChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (EndDatetimeInput.Value != null)
            {
                mTargetEndTime = EndDatetimeInput.Value.Value.ToString("yyyyMMddHHmmss");
                Trace.WriteLine("set tartget end time to: " + mTargetEndTime);
            }
        }

        /// <summary>
        /// Stores the picked start time in the same yyyyMMddHHmmss form, again without reloading.
        /// </summary>
        private void onStartDatetimeInputChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (StartDatetimeInput.Value != null)
            {
                mTargetStartTime = StartDatetimeInput.Value.Value.ToString("yyyyMMddHHmmss");
                Trace.WriteLine("set tartget start time to: " + mTargetStartTime);
            }
        }

        /// <summary>
        /// Reloads the diary for the picked range. The icon is disabled while live mode runs.
        /// </summary>
        private void onIconClick(object sender, RoutedEventArgs e)
        {
            updateLogDiary(mTargetStartTime, mTargetEndTime);
        }

        /// <summary>
        /// Toggles live mode. Starting needs an open database, disables the range pickers and the
        /// refresh icon, and starts a thread that reloads the diary with the hour ending at the
        /// newest device timestamp. Stopping cancels that thread and enables the controls again.
        /// </summary>
        private void onBtnLiveClick(object sender, RoutedEventArgs e)
        {
            if (!mDataManager.IsDatabaseOpen())
            {
                MessageBox.Show("No Database Connected!",
                                "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Trace.WriteLine("onBtnLiveClick, to: " + (!mIsLive));
            // The colour is changed on the resource object itself, so every element using
            // liveButtonDotColor follows it.
            SolidColorBrush liveDotColor = (SolidColorBrush)this.FindResource("liveButtonDotColor");
            if (!mIsLive)
            {
                LogDiary.Items.Clear();
                // Clearing the flag stops refreshes from switching the grid back to the system
                // rows while live mode runs.
                hostName.Tag = false;
                liveButton.Background = new SolidColorBrush(Colors.LightGray);
                liveDotColor.Color = Colors.Red;
                StartDatetimeInput.IsEnabled = false;
                EndDatetimeInput.IsEnabled = false;
                refreshIcon.IsEnabled = false;

                var cancellationToken = mCancellationTokenSource.Token;
                Thread periodicFunctionThread = new Thread(() =>
                {
                    while (true)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // access UI components in main thread
                        this.Dispatcher.Invoke(() =>
                        {
                            // The database read and the diary update run on the UI thread through
                            // Dispatcher.Invoke, which blocks the polling thread until they
                            // finish, so passes never overlap.
                            String latestDeviceTimestamp = mDataManager.GetLatestDeviceTimestamp();
                            // With no device timestamps yet, the pass does nothing and polling
                            // continues.
                            if (string.IsNullOrEmpty(latestDeviceTimestamp))
                            {
                                return;
                            }
                            DateTime exactLatestTimestamp = DateTime.ParseExact(latestDeviceTimestamp, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                            DateTime exactEarliestTimestamp = exactLatestTimestamp.AddHours(-1);
                            String earliestDeviceTimestamp = exactEarliestTimestamp.ToString("yyyyMMddHHmmss");

                            updateLogDiary(earliestDeviceTimestamp, latestDeviceTimestamp);
                        });

                        // The sleep starts after each update completes, so passes are 500 ms plus
                        // the update time apart.
                        Thread.Sleep (500); // ms
                    }
                });

                // The lambda captures the local variable, not its value. Reassigning it to the new
                // source's token before Start is therefore what the thread checks. The token read
                // above belongs to the old source, which may already be cancelled from the
                // previous stop.
                mCancellationTokenSource = new CancellationTokenSource();
                cancellationToken = mCancellationTokenSource.Token;

                periodicFunctionThread.Start();
                mIsLive = true;
            }
            else
            {
                // Cancelling lets the thread leave its loop at the next check, at most one pass
                // and one sleep later.
                mCancellationTokenSource.Cancel();
                mIsLive = false;
                liveButton.Background = new SolidColorBrush(Colors.Transparent);
                liveDotColor.Color = Colors.Gray;
                StartDatetimeInput.IsEnabled = true;
                EndDatetimeInput.IsEnabled = true;
                refreshIcon.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reconstructs the system at the moment of the chosen diary row. It hides the host
        /// categories, then loads or builds the dock tree for dock events. It refreshes all trees
        /// at the row's time, and fills the grid with the matching device's rows when the row names
        /// a device type.
        /// </summary>
        private void LogDiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Trace.WriteLine("LogDiary_SelectionChanged");
            dynamic? selectedItem = LogDiary.SelectedItem;
            if (selectedItem != null)
            {
                // The diary timestamp becomes the compact time key by removing line breaks,
                // slashes and colons.
                mSelectedPNPTime = selectedItem.Timestamp.Replace("\n", "").Replace("/", "").Replace(":", "");

                clearHostTreeVisibility();

                String target = selectedItem.Target;
                // For a dock's own row the first word of the detail is the dock ID; for other PNP
                // rows it is the device type.
                String[] deviceConnection = selectedItem.DeviceConnection.Split(' ');
                String dockId = "";
                if (selectedItem.DeviceType.Equals("MelvebexDock"))
                {
                    dockId = deviceConnection[0];
                }
                else
                {
                    dockId = selectedItem.DockId;
                }
                String deviceType = deviceConnection[0];
                // Detail strings built in updateLogDiary give PNP rows a second word, the status;
                // an event whose detail is empty has none and gets an empty status.
                String connectionStatus = deviceConnection.Length > 1 ? deviceConnection[1] : "";
                bool isDock = target.Equals(ConnectTarget.DOCK);

                // Dock-target devices and the dock's own rows both go through updateDockTree.
                // removeDock is true only for the dock's own row, so a DISCONNECTED row for the
                // dock clears the dock tree.
                if (isDock || selectedItem.DeviceType.Equals("MelvebexDock"))
                {
                    bool removeDock = selectedItem.DeviceType.Equals("MelvebexDock");

                    // Dynamic mode is reset first and set again only when no layout file loads for
                    // this dock.
                    mIsDynamicDockTree = false;

                    if (updateDockTree(dockId, connectionStatus, removeDock) == false)
                    {
                        addDynamicDockTree(dockId, selectedItem.HubInstance, selectedItem.PortNumber, connectionStatus, removeDock);
                        mIsDynamicDockTree = true;
                    }
                }
                else if (target.Equals(ConnectTarget.HOST))
                {
                    // The host device's category is registered before the full refresh looks it
                    // up.
                    TreeViewItem? hostItem = hostName.Items.Cast<TreeViewItem>().FirstOrDefault(item => item.Header.ToString() == deviceType);
                    addHostTreeItem(hostItem, deviceType);
                }

                // The full refresh runs after the dock tree is prepared, so DOCK devices connected
                // at this time are written into its ports.
                refreshTreeData(mSelectedPNPTime);

                // Rows whose first word is not a device-type key, such as dock, power and system
                // rows, leave the grid as the refresh set it.
                if (IsDeviceType(deviceType))
                {
                    List<DeviceInfo> updatedDevices;
                    // Monitors are looked up by the row's EDID and shown without the raw EDID row,
                    // followed by their detail rows.
                    if (deviceType.Equals(DeviceTypes.MONITOR, StringComparison.OrdinalIgnoreCase))
                    {
                        var monitorDetail = mDataManager.GetSpecifiedMonitorInfo(mSelectedPNPTime, selectedItem.EDID);
                        updatedDevices = mDataManager.GetMonitorDeviceInfoByEDID(mSelectedPNPTime, selectedItem.EDID);
                        List<DeviceInfo> clonedList = updatedDevices.Where(d => d.Field != EDID).ToList();  // remove edid info

                        clonedList.AddRange(monitorDetail);
                        InfoContentGrid.ItemsSource = clonedList;
                    }
                    else if (deviceType.Equals(DeviceTypes.NETWORK_ADAPTER, StringComparison.OrdinalIgnoreCase))
                    {
                        // Network adapters are located by hub, port and connection status rather
                        // than by name.
                        updatedDevices = mDataManager.GetSpecifiedEthernetInfoByConnection(mSelectedPNPTime, selectedItem.HubInstance, selectedItem.PortNumber, connectionStatus);
                        InfoContentGrid.ItemsSource = updatedDevices;
                    }
                    else
                    {
                        // Other types are located by hub, port, type, name, description and
                        // status.
                        updatedDevices = mDataManager.GetSpecifiedTypeDeviceInfoByPortNumber(
                            mSelectedPNPTime, selectedItem.HubInstance, selectedItem.PortNumber,
                                            deviceType, selectedItem.Name, selectedItem.Desc, connectionStatus);
                        InfoContentGrid.ItemsSource = updatedDevices;
                        // For a dock device's disconnect row, the device name is also removed from
                        // its port label.
                        if (target.Equals(ConnectTarget.DOCK) && connectionStatus == ConnectionStatus.DISCONNECTED.ToString())
                        {
                            updateDeviceInDockTree(selectedItem.HubInstance, selectedItem.PortNumber, selectedItem.Name, connectionStatus, selectedItem.LocationPort, selectedItem.PhysicalDevLocation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds a device's port node and edits its label. The hub key is the VID/PID part of the
        /// hub instance. DockManager's mapping table remaps it by hardware port when the layout's
        /// check rule is "port", and also by physical location when it is "layer". On connect the
        /// name is appended and the port node returned; on disconnect the name is removed and null
        /// returned, as it is when no port matches.
        /// </summary>
        private TreeViewItem? updateDeviceInDockTree(string selectedHub, string selectedPort, string selectedName, string connectionStatus, string hwPort, string physicalDevLoc)
        {
            Trace.WriteLine($"updateDeviceInDockTree: selectedHub={selectedHub}, selectedPort={selectedPort}");

            string checkRule = DockManager.Instance.GetCheckRule();
            String parsedHubInstance = parseHubInstance(selectedHub);
            string portNumber = "port" + selectedPort;

            if (parsedHubInstance == null)
            {
                return null;
            }
            if (checkRule == "port")
            {
                parsedHubInstance = mDockManager.GetHubByMappingTable(parsedHubInstance, hwPort, null);
            }
            else if (checkRule == "layer")
            {
                parsedHubInstance = mDockManager.GetHubByMappingTable(parsedHubInstance, hwPort, physicalDevLoc);
            }

            foreach (TreeViewItem hubNode in dockTree.Items)
            {
                // Hubs are matched by substring because loaded hub headers may carry a description
                // after the ID.
                if (hubNode.Header.ToString().Contains(parsedHubInstance))
                {
                    foreach (TreeViewItem portNode in hubNode.Items)
                    {
                        if (portNode.Header.ToString().StartsWith(portNumber + ":"))
                        {
                            // The bare label is what LoadAndExpandDockTree shows; a longer current
                            // label means devices were already appended. With port value "A",
                            // adding Mouse gives "port2: AMouse", and adding Pen then gives
                            // "port2: AMouse/ Pen".
                            string portNodeWithoutDevice = portNumber + ": " + mDockManager.GetPortValue(parsedHubInstance, portNumber);
                            string portNodeWithDevice = portNode.Header.ToString();
                            if (connectionStatus.Equals(ConnectionStatus.CONNECTED.ToString()))
                            {
                                if (portNodeWithDevice.Length > portNodeWithoutDevice.Length)
                                {
                                    portNode.Header = portNode.Header?.ToString() + "/ ";
                                }
                                portNode.Header = portNode.Header?.ToString() + selectedName;
                                return portNode;
                            }
                            else
                            {
                                // Removing Pen from "port2: AMouse/ Pen" deletes "/ Pen" with its
                                // separator and leaves "port2: AMouse". String.Replace removes
                                // every occurrence of that text in the label.
                                if (portNodeWithDevice.Contains("/ " + selectedName))
                                {
                                    selectedName = "/ " + selectedName;
                                }
                                // Disconnect does not return here, so the scan goes on over the
                                // remaining hubs and ports.
                                portNode.Header = portNodeWithDevice.Replace(selectedName, "");
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Registers a host category for a type key. When no node exists, it creates a collapsed
        /// node headed by the key; the node becomes visible only when updateInfoContent finds a
        /// connected device.
        /// </summary>
        private void addHostTreeItem (TreeViewItem? item, String itemType)
        {
            if (item == null)
            {
                item = new TreeViewItem { Header = itemType };
                item.Visibility = Visibility.Collapsed;
                hostName.Items.Add(item);
            }
            // Assignment overwrites any earlier entry, so the dictionary always points at the node
            // that is in the tree now.
            mTreeViewItemDict[itemType] = item;
        }

        /// <summary>
        /// Prepares the dock tree for a dock event and reports whether a layout was available. A
        /// DISCONNECTED event for the dock itself resets the tree and returns true. Otherwise the
        /// dock ID is mapped to a layout file name and loaded. A false result leaves the tree
        /// headed by that file name, and the callers then build a dynamic tree.
        /// </summary>
        private Boolean updateDockTree(String dockID, String connectionStatus, Boolean removeDock)
        {
            // Both operands of & are evaluated. The tree is reset only when the status is
            // DISCONNECTED and removeDock is true.
            if (connectionStatus.Equals(ConnectionStatus.DISCONNECTED.ToString()) & removeDock == true)
            {
                clearDockTreeVisibility();
            }
            else
            {
                String dockFileName = mapDockNameToDockFile(dockID);
                Boolean result = mDockManager.LoadDockData(dockFileName);


                // For the dock's own non-disconnect row the existing nodes are dropped even if no
                // layout loads, so a dynamic tree starts empty.
                if (removeDock == true)
                {
                    dockTree.Items.Clear();
                }

                if (result == true)
                {
                    LoadAndExpandDockTree(dockFileName);
                }
                else
                {
                    dockTree.Header = dockFileName;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reduces a hub instance path to its "VID_xxxx&amp;PID_xxxx" part so the same hub matches
        /// across instance paths. For "USB\VID_1A2B&amp;PID_3C4D\5&amp;ABC" the result is
        /// "VID_1A2B&amp;PID_3C4D". The pattern takes uppercase hex only; when it finds no match,
        /// the input comes back unchanged.
        /// </summary>
        private string? parseHubInstance(string hubInstance)
        {
            var match = Regex.Match(hubInstance, @"VID_[0-9A-F]{4}&PID_[0-9A-F]{4}");
            if (match.Success)
            {
                return match.Value;
            }
            return hubInstance;
        }

        /// <summary>
        /// Starts or trims the dynamic dock tree for a dock ID. A new ID replaces the header and
        /// empties the tree. For the dock's own DISCONNECTED event, the port node whose header
        /// equals "port&lt;number&gt;" is removed, and then the hub once it has no ports. Hub and
        /// port nodes for connected devices come from addDynamicHubPortToDockTree.
        /// </summary>
        private void addDynamicDockTree(string dockId, string hubInstance, string portNumber, string connectionStatus, bool removeDock)
        {
            string hubDisplayName = parseHubInstance(hubInstance);

            if (dockTree.Header.ToString() != dockId)
            {
                dockTree.Header = dockId;
                dockTree.Items.Clear();
            }

            string portLabel = "port" + portNumber;

            if (connectionStatus == ConnectionStatus.DISCONNECTED.ToString() && removeDock == true)
            {
                TreeViewItem? hubNode = dockTree.Items.Cast<TreeViewItem>().FirstOrDefault(item => item.Header.ToString() == hubDisplayName);
                if (hubNode != null)
                {
                    var portNode = hubNode.Items.Cast<TreeViewItem>().FirstOrDefault(item => item.Header.ToString() == portLabel);
                    if (portNode != null)
                    {
                        hubNode.Items.Remove(portNode);
                    }

                    if (!hubNode.Items.Cast<TreeViewItem>().Any())
                    {
                        dockTree.Items.Remove(hubNode);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Adds a hub node and a bare "port&lt;number&gt;: " node to the dynamic tree, reusing any
        /// that exist. An empty hub name adds nothing.
        /// </summary>
        private void addDynamicHubPortToDockTree(string hubDisplayName, string portLabel)
        {
            if (!string.IsNullOrEmpty(hubDisplayName))
            {
                // Hubs are matched by exact header, which here is the parsed VID/PID string.
                var hubNode = dockTree.Items.Cast<TreeViewItem>().FirstOrDefault(item => item.Header.ToString() == hubDisplayName);
                if (hubNode == null)
                {
                    hubNode = new TreeViewItem { Header = hubDisplayName };
                    dockTree.Items.Add(hubNode);
                }

                // Adds a port node only if no existing label starts with "<port label>:", so
                // repeated devices on one port share a node.
                if (!hubNode.Items.Cast<TreeViewItem>().Any(item => item.Header.ToString().StartsWith(portLabel + ":")))
                {
                    hubNode.Items.Add(new TreeViewItem { Header = portLabel + ": " });
                }
            }
            return;
        }

        private void InfoContentGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Translates dock IDs that name several models at once into the file name of their shared
        /// layout. An ID not in the table is used unchanged as the file name.
        /// </summary>
        private String mapDockNameToDockFile(String dockId)
        {
            var dockNameMapping = new Dictionary<String, String>
            {
                {"SD4839P/AD2030U3", "SD4839P"},
                {"SD4840P/SD4845P-A/B", "SD4840P_SD4845P-AB"},
                {"SD5700T/SD5750T-A/B", "SD5700T_SD5750T-AB"},
                {"SD5760T/SD5765T/AD2010T4", "SD5760T"},
                {"SD4780/SD4782/SD4785-E", "SD4780P_1"},
                {"SD4780/SD4782/SD4785-A/B", "SD4780P"},
                {"SD1750(MD120U4)", "MD120U4"},
                {"SD5600T-C/E", "SD5600T-CE"},
                {"SD5600T-B", "SD5600T_1"},
                {"SD5600T-A", "SD5600T"},
                {"SD4840P/SD4845P-C", "SD4840P-C"},
                {"SD3200U3/SD3210U3", "SD3200U3"},
            };

            if (dockNameMapping.ContainsKey(dockId))
            {
                return dockNameMapping[dockId];
            }
            return dockId;
        }

        //Save the content in to a file
        private void createReport(Object sender, RoutedEventArgs e)
        {
            // Writes a text report: the system rows under "(SYSTEM_HEADER)", then the host tree,
            // the dock tree and the problem devices, separated by blank lines. The file name
            // defaults to the current time in yyyyMMddHHmmss form followed by "_report".
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = System.DateTime.Now.ToString("yyyyMMddHHmmss") + "_report";
            saveFileDialog.DefaultExt = ".txt"; // Default file extension
            saveFileDialog.Filter = "Text documents (.txt)|*.txt"; // Filter files by extension
            saveFileDialog.Title = "Save report at...";

            // Show save file dialog box
            Nullable<bool> result = saveFileDialog.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // The writer replaces an existing file of that name, and the using block closes it
                // even if writing throws.
                using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName))
                {
                    writer.WriteLine("(SYSTEM_HEADER)");
                    // Iterate through each field and description in mSystemInfos
                    foreach (var systemInfo in mSystemInfos)
                    {
                        // Write the field and description to the text file
                        writer.WriteLine($"{systemInfo.Field}: {systemInfo.Description}");
                    }
                    writer.WriteLine();

                    // Iterate through each TreeViewItem in the TreeView
                    writeTreeViewItems(writer, hostName);
                    writer.WriteLine();

                    // Dock port nodes carry no device rows in Tag, so this section lists hubs by
                    // header and writes nothing for their ports.
                    writeTreeViewItems(writer, dockTree);
                    writer.WriteLine();

                    writeTreeViewItems(writer, errDevices);
                }
            }
        }

        // Helper method to write TreeViewItems and their descriptions to file
        private void writeTreeViewItems(StreamWriter writer, TreeViewItem parentItem)
        {
            // Recurses depth first. A node with children writes "(header)" and then its children;
            // a leaf writes its Tag rows as "Field: Description". Visibility is not checked, and a
            // leaf without a DeviceInfo list writes nothing.
            foreach (TreeViewItem item in parentItem.Items)
            {
                if (item.HasItems)
                {
                    writer.WriteLine($"({item.Header})");
                    writeTreeViewItems(writer, item);
                }
                else
                {
                    List<DeviceInfo>? deviceInfos = item.Tag as List<DeviceInfo>;
                    if (deviceInfos != null)
                    {
                        foreach(var deviceInfo in deviceInfos)
                        {
                            writer.WriteLine($"{deviceInfo.Field}: {deviceInfo.Description}");
                            // A blank line follows each non-empty Timestamp row, splitting
                            // consecutive devices in the output.
                            if (deviceInfo.Field.Equals(TIMESTAMP) && deviceInfo.Description.Length > 0)
                            {
                                writer.WriteLine();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reflects over DeviceTypes' public constants and compares their values exactly and
        /// case-sensitively: "Monitor" matches, while "Monitors" and "monitor" do not.
        /// </summary>
        private static Boolean IsDeviceType(String type)
        {
            return typeof(DeviceTypes).GetFields().Any(f => f.GetValue(null).ToString() == type);
        }

        /// <summary>
        /// Collapses every host category. The next refresh shows only the categories that still
        /// have connected devices.
        /// </summary>
        private void clearHostTreeVisibility ()
        {
            foreach (object item in hostName.Items)
            {
                TreeViewItem t = (TreeViewItem)item;
                t.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the dock tree to its default state, which updateInfoContent reads as no layout
        /// loaded.
        /// </summary>
        private void clearDockTreeVisibility ()
        {
            dockTree.Header = DOCK_TREE_DEFAULT_NAME;
            dockTree.Items.Clear();
        }

        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            // Stop live mode's polling thread, which would otherwise keep the process running.
            mCancellationTokenSource.Cancel();
            // Flush the trace listener and close it
            Trace.Flush();
            // Closing the listener also closes the log file stream it was created with.
            mLogListener.Close();
        }
    }
}
