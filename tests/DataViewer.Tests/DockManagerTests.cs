using DataViewer;

// DataManager and DockManager are shared instances, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataViewer.Tests;

public class DockManagerTests
{
    private const string UsbHub = "VID_2109&PID_2822";
    private readonly DockManager mDockManager = DockManager.Instance;

    [Fact]
    public void ShippedLayoutLoadsWithHubsPortKeysAndLabels()
    {
        Assert.True(mDockManager.LoadDockData("SD4839P"));

        Assert.Equal("SD4839P/AD2030U3", mDockManager.GetDockName);
        Assert.Equal(new[] { "VID_2109&PID_0822", UsbHub + "#1", UsbHub + "#2" }, mDockManager.GetNodes(""));
        Assert.Equal(new[] { "port1", "port2", "port3" }, mDockManager.GetNodes("VID_2109&PID_0822"));
        Assert.Equal("USB 3.2 hub", mDockManager.GetHubDescription("VID_2109&PID_0822"));
        Assert.Equal("(USB-A rear 3) ", mDockManager.GetPortValue(UsbHub + "#2", "port1"));
        Assert.Equal("layer", mDockManager.GetCheckRule());
    }

    [Fact]
    public void MissingLayoutIsRefusedAndLeavesNoneLoaded()
    {
        Assert.True(mDockManager.LoadDockData("SD4839P"));

        Assert.False(mDockManager.LoadDockData("SD4840P_SD4845P-AB"));

        Assert.Empty(mDockManager.GetNodes(""));
        Assert.Equal("", mDockManager.GetCheckRule());
        // The dynamic dock tree labels ports as "portN: " and relies on the empty value here.
        Assert.Equal("", mDockManager.GetPortValue("VID_2109&PID_0822", "port3"));
        Assert.Equal(UsbHub, mDockManager.GetHubByMappingTable(UsbHub, "Port_#0001.Hub_#0006", null));
    }

    [Fact]
    public void MappingTableTellsApartHubsOfOneVidPid()
    {
        Assert.True(mDockManager.LoadDockData("SD4839P"));
        const string lowerHubPort1 = "PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(3)#USB(4)#USB(3)#USB(1)";
        const string upperHubPort1 = "PCIROOT(0)#PCI(1400)#USBROOT(0)#USB(3)#USB(4)#USB(1)";

        // "port" rule: the location port alone picks the hub.
        Assert.Equal(UsbHub + "#2", mDockManager.GetHubByMappingTable(UsbHub, "Port_#0001.Hub_#0006", null));
        Assert.Equal(UsbHub + "#1", mDockManager.GetHubByMappingTable(UsbHub, "Port_#0001.Hub_#0005", null));
        // "layer" rule: the physical location must fit as well.
        Assert.Equal(UsbHub + "#2", mDockManager.GetHubByMappingTable(UsbHub, "Port_#0001.Hub_#0006", lowerHubPort1));
        Assert.Equal(UsbHub, mDockManager.GetHubByMappingTable(UsbHub, "Port_#0001.Hub_#0006", upperHubPort1));
        // No entry: the hub comes back unchanged.
        Assert.Equal(UsbHub, mDockManager.GetHubByMappingTable(UsbHub, "Port_#0004.Hub_#0009", null));
        Assert.Equal("VID_2109&PID_0822", mDockManager.GetHubByMappingTable("VID_2109&PID_0822", "Port_#0003.Hub_#0004", null));
    }
}
