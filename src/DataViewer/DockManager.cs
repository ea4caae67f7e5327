using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace DataViewer
{
    /// <summary>
    /// The loaded dock layout: its hubs, each hub's ports with their printed labels, the rule that
    /// says how a recorded hub is matched, and the table that tells apart hubs sharing one VID/PID.
    /// Layouts are JSON files named after the dock file name, in the Docks folder beside the
    /// program. Only one layout is loaded at a time.
    /// </summary>
    public class DockManager
    {
        private record DockHub(string? Description, Dictionary<string, string> Ports);
        private record HubMapping(string Hub, string LocationPort, string? PhysicalDevLoc, string MapTo);
        private record DockLayout(string Name, string CheckRule, Dictionary<string, DockHub> Hubs, List<HubMapping> MappingTable);

        private static readonly JsonSerializerOptions mJsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private static DockManager? mInstance;
        private DockLayout? mLayout;

        private DockManager()
        {
        }

        public static DockManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new DockManager();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Reads Docks/&lt;dockFileName&gt;.json; false when the file is missing or unreadable, and
        /// then no layout stays loaded.
        /// </summary>
        public bool LoadDockData(string dockFileName)
        {
            mLayout = null;
            try
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Docks", dockFileName + ".json");
                mLayout = JsonSerializer.Deserialize<DockLayout>(File.ReadAllText(path), mJsonOptions);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LoadDockData: cannot load dock layout {dockFileName}: {ex.Message}");
            }
            return mLayout != null;
        }

        public string GetDockName => mLayout?.Name ?? "";

        /// <summary>
        /// "" gives the hub keys; a hub key gives that hub's port keys (port1, port2, ...).
        /// </summary>
        public List<string> GetNodes(string hub)
        {
            if (mLayout == null)
            {
                return new List<string>();
            }
            if (hub == "")
            {
                return mLayout.Hubs.Keys.ToList();
            }
            return mLayout.Hubs.TryGetValue(hub, out DockHub? dockHub) ? dockHub.Ports.Keys.ToList() : new List<string>();
        }

        public string? GetHubDescription(string hub)
        {
            return mLayout != null && mLayout.Hubs.TryGetValue(hub, out DockHub? dockHub) ? dockHub.Description : null;
        }

        /// <summary>
        /// The port's printed label, or "" for a port or hub the layout does not hold. The dock tree
        /// appends device names right after it, so the shipped labels end with a space.
        /// </summary>
        public string GetPortValue(string hub, string port)
        {
            if (mLayout != null && mLayout.Hubs.TryGetValue(hub, out DockHub? dockHub) && dockHub.Ports.TryGetValue(port, out string? label))
            {
                return label;
            }
            return "";
        }

        /// <summary>
        /// "port", "layer", or "" when the layout needs no mapping.
        /// </summary>
        public string GetCheckRule()
        {
            return mLayout?.CheckRule ?? "";
        }

        /// <summary>
        /// Maps a recorded hub key to the layout's hub key through the device's location port and,
        /// when physicalDevLoc is given (the "layer" rule), its physical location as well. Returns
        /// the hub unchanged where no entry fits.
        /// </summary>
        public string GetHubByMappingTable(string hub, string hwPort, string? physicalDevLoc)
        {
            HubMapping? entry = mLayout?.MappingTable.FirstOrDefault(m => m.Hub == hub && m.LocationPort == hwPort
                && (physicalDevLoc == null || m.PhysicalDevLoc == physicalDevLoc));
            return entry?.MapTo ?? hub;
        }
    }
}
