-- Stand-in for a database that the dock-monitoring service (another program) records on a PC: its four tables as DataManager reads them, and a short recording.
-- Make a file of it with: sqlite3 sample.db < stubs/recording.sql
PRAGMA user_version = 5;

CREATE TABLE SystemInfo (computer_name TEXT, os_type TEXT, os_version TEXT, processor_info TEXT, computer_model_name TEXT,
    bios_verion TEXT, bios_nvm_ver TEXT, gpu_driver_provider TEXT, gpu_des TEXT, gpu_driver_ver TEXT,
    gpu_driver_provider_2 TEXT, gpu_des_2 TEXT, gpu_driver_ver_2 TEXT, display_link_ver TEXT, timestamp TEXT);
CREATE TABLE PowerInfo (battery_flag INTEGER, battery_life_percent INTEGER, battery_life_time INTEGER,
    battery_full_life_time INTEGER, timestamp TEXT);
CREATE TABLE MonitorInfo (edid TEXT, manufacturer_id TEXT, product_id TEXT, serial_number TEXT, week_of_manufacture TEXT,
    year_of_manufacture TEXT, edid_ver TEXT, video_input_def TEXT, display_size_and_aspect_ratio TEXT, display_gamma TEXT,
    supported_video_modes TEXT, monitor_name TEXT, timestamp TEXT);
CREATE TABLE DeviceInfo (dock_id TEXT, connected TEXT, connected_target TEXT, name TEXT, description TEXT, port TEXT,
    vid TEXT, pid TEXT, hub_instance_id TEXT, port_number INTEGER, distinct_id TEXT, location_port TEXT, manufacturer TEXT,
    edid TEXT, physical_dev_loc TEXT, timestamp TEXT, device_type TEXT, type TEXT, sys_content_val TEXT);

INSERT INTO SystemInfo VALUES
    ('LAB-PC-01', 'Windows 11 Pro', '10.0.22631', 'x64 Family 6 Model 186, 10 cores', 'Notebook 14', '1.12.1', '0.4.2', 'GPU vendor A',
     'Integrated graphics', '31.0.101.4502', 'GPU vendor B', 'Discrete laptop GPU', '31.0.15.3713', '11.1.2757.0', '20261201085500'),
    ('LAB-PC-01', 'Windows 11 Pro', '10.0.22631', 'x64 Family 6 Model 186, 10 cores', 'Notebook 14', '1.13.0', '0.4.2', 'GPU vendor A',
     'Integrated graphics', '31.0.101.5186', 'GPU vendor B', 'Discrete laptop GPU', '31.0.15.3713', '11.1.2757.0', '20261201100000');

INSERT INTO PowerInfo VALUES (8, 87, 14820, 18000, '20261201100005');

INSERT INTO MonitorInfo VALUES ('00FFFFFFFFFFFF0012D75B7F010101011422010380351E782A00000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000090', 'DVW', '7F5B', '0123456', '20', '2024', '1.3', 'Digital, DisplayPort', '60 cm x 34 cm, 16:9', '2.20',
    '2560x1440@60Hz, 1920x1080@60Hz', 'DVW 27Q', '20261201100510');

INSERT INTO DeviceInfo VALUES
    ('', '', '', '', '0', '', '', '', '', '', '', '', '', '', '', '20261201100001', '', 'SYSTEM_INFO_EVENT', ''),
    ('SD4839P/AD2030U3', 'CONNECTED', 'DOCK', 'SD4839P/AD2030U3', 'USB Composite Device', 'USB-C 2', '2109', '0822', 'USB\ROOT_HUB30\4&1A2B3C4D&0&0', 2, 'USB\VID_2109&PID_0822\5&1F2E3D4C&0&2', 'Port_#0002.Hub_#0001', 'Dock maker', '', 'PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(3)', '20261201100500', '', 'DEVICE_PNP_EVENT', ''),
    ('SD4839P/AD2030U3', 'CONNECTED', 'DOCK', 'DVW 27Q', 'Generic PnP Monitor', 'DisplayPort 1', '12D7', '7F5B', 'DISPLAY\DVW7F5B\5&2A3B4C5D&0&UID4352', 1, 'DISPLAY\DVW7F5B\5&2A3B4C5D&0&UID4352#1', 'DisplayPort 1', 'DVW', '00FFFFFFFFFFFF0012D75B7F010101011422010380351E782A00000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000090', 'PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(3)#DISPLAY(1)', '20261201100510', 'Monitor', 'DEVICE_PNP_EVENT', ''),
    ('SD4839P/AD2030U3', 'CONNECTED', 'DOCK', 'USB Optical Mouse', 'HID-compliant mouse', 'USB-A (rear 2)', '1A2C', '0042', 'USB\VID_2109&PID_2822\6&2F1A3B4C&0&4', 2, 'HID\VID_1A2C&PID_0042\7&11AA22BB&0&0000', 'Port_#0002.Hub_#0005', 'Mouse maker', '', 'PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(3)#USB(4)#USB(2)', '20261201100520', 'Mouse', 'DEVICE_PNP_EVENT', ''),
    ('SD4839P/AD2030U3', 'CONNECTED', 'DOCK', 'USB Keyboard', 'HID Keyboard Device', 'USB-A (rear 3)', '1A2C', '0021', 'USB\VID_2109&PID_2822\7&1C2D3E4F&0&3', 1, 'HID\VID_1A2C&PID_0021\8&33CC44DD&0&0000', 'Port_#0001.Hub_#0006', 'Keyboard maker', '', 'PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(3)#USB(4)#USB(3)#USB(1)', '20261201100530', 'Keyboard', 'DEVICE_PNP_EVENT', ''),
    ('SD4839P/AD2030U3', 'CONNECTED', 'DOCK', 'USB GbE Adapter', 'USB 10/100/1000 LAN', 'Ethernet', '0BDA', '8153', 'USB\VID_2109&PID_0822\5&1F2E3D4C&0&2', 3, 'USB\VID_0BDA&PID_8153\000001', 'Port_#0003.Hub_#0004', 'LAN maker', '', 'PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(3)#USB(3)', '20261201100540', 'Net', 'DEVICE_PNP_EVENT', ''),
    ('SD4839P/AD2030U3', 'CONNECTED', 'HOST', 'Integrated Camera', 'USB Video Device', 'Internal', '5986', '1180', 'USB\ROOT_HUB30\4&1A2B3C4D&0&0', 5, 'USB\VID_5986&PID_1180&MI_00\6&55EE66FF&0&0000', 'Port_#0005.Hub_#0001', 'Camera maker', '', 'PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(5)', '20261201100600', 'Camera', 'DEVICE_PNP_EVENT', ''),
    ('SD4839P/AD2030U3', 'CONNECTED', 'HOST', '', 'Unknown USB Device (Device Descriptor Request Failed)', 'USB-A (left)', '0000', '0002', 'USB\ROOT_HUB30\4&1A2B3C4D&0&0', 1, 'USB\VID_0000&PID_0002\5&77AA88BB&0&1', 'Port_#0001.Hub_#0001', '(Standard USB Host Controller)', '', 'PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(1)', '20261201100630', 'Unknown', 'DEVICE_PNP_EVENT', ''),
    ('', '', '', '', 'EFFECTIVE_POWER_MODE', '', '', '', '', '', '', '', '', '', '', '20261201102000', '', 'POWER_TYPE_EVENT', 'Balanced'),
    ('', '', '', '', 'SYSTEM_POWER_CONDITION', '', '', '', '', '', '', '', '', '', '', '20261201102010', '', 'POWER_TYPE_EVENT', 'AC'),
    ('', '', '', '', 'POWER_SAVING_STATUS', '', '', '', '', '', '', '', '', '', '', '20261201102020', '', 'POWER_TYPE_EVENT', 'Off'),
    ('', '', '', '', 'MONITOR_DISPLAY_STATE', '', '', '', '', '', '', '', '', '', '', '20261201102100', '', 'MONITOR_STATUS_EVENT', '0'),
    ('', '', '', '', 'EFFECTIVE_POWER_MODE', '', '', '', '', '', '', '', '', '', '', '20261201102500', '', 'POWER_TYPE_EVENT', 'Best performance'),
    ('SD4839P/AD2030U3', 'DISCONNECTED', 'DOCK', 'USB Keyboard', 'HID Keyboard Device', 'USB-A (rear 3)', '1A2C', '0021', 'USB\VID_2109&PID_2822\7&1C2D3E4F&0&3', 1, 'HID\VID_1A2C&PID_0021\8&33CC44DD&0&0000', 'Port_#0001.Hub_#0006', 'Keyboard maker', '', 'PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(3)#USB(4)#USB(3)#USB(1)', '20261201103000', 'Keyboard', 'DEVICE_PNP_EVENT', '');
