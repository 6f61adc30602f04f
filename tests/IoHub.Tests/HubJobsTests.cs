/*
 * The I/O hub tool's jobs run through DeviceManager, the hub classes and DeviceVM's reconnect step,
 * joined as the program joins them (one AsyncTaskRunner with the four categories, discovery pointed
 * at the stand-in through the settings file), against the hub stand-in on loopback addresses.
 */
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using IoHubStandIn;
using Syraren.Applications.IOHubEthernetConfig.Model;
using Syraren.Applications.IOHubEthernetConfig.Model.Events;
using Syraren.Applications.IOHubEthernetConfig.Model.Hub;
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.Applications.IOHubEthernetConfig.Model.Utils;
using Syraren.Applications.IOHubEthernetConfig.ViewModel;
using Syraren.IoHub.EthernetComms;
using Syraren.Utilities.WeakEvents;
using Xunit;

namespace IoHub.Tests;

public class HubJobsTests : IDisposable
{
    /// <summary>
    /// Bounds every wait on a refresh or a polled condition, so a hub that never answers fails the
    /// test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(10);
    private static readonly byte[] MAC_A = [0x00, 0x50, 0xC2, 0x10, 0x00, 0x01];
    private static readonly byte[] MAC_B = [0x00, 0x50, 0xC2, 0x10, 0x00, 0x02];

    private readonly HubStandIn m_standIn = new(IPAddress.Loopback);
    private readonly List<IDisposable> m_toDispose = [];
    /// <summary>
    /// Set by OnRefreshEnd. Refresh resets it first, so a signal left over from an earlier refresh
    /// cannot satisfy the next wait.
    /// </summary>
    private readonly ManualResetEventSlim m_refreshEnded = new();
    /// <summary>
    /// Collects what the runner's exception handler receives; the lock wraps each add to the list.
    /// </summary>
    private readonly List<Exception> m_runnerErrors = [];

    public void Dispose()
    {
        m_toDispose.ForEach(d => d.Dispose());
        m_standIn.Dispose();
    }

    private void OnRefreshEnd(object? sender, EventArgs e) => m_refreshEnded.Set();

    /// <summary>
    /// Builds the manager as the application does, points discovery at the stand-in through the
    /// settings file and runs one refresh to its end.
    /// </summary>
    private IDeviceManager Discover()
    {
        // Exceptions from runner tasks go into m_runnerErrors rather than surfacing in the test,
        // so a test must assert that list is empty to catch them.
        var runner = new AsyncTaskRunner(
            [TaskCategory.NETWORK, TaskCategory.BACKGROUND, TaskCategory.UI, TaskCategory.APPLICATION],
            new ExceptionHandler(e => { lock (m_runnerErrors) m_runnerErrors.Add(e); }));
        var manager = new DeviceManager(runner);
        m_toDispose.Add(manager);

        // The settings file is deleted right after Apply, so Apply has to read it during the call.
        var settings = Path.Combine(Path.GetTempPath(), $"iohub-{Guid.NewGuid():N}.ini");
        File.WriteAllText(settings,
            $"[Discovery]\nAddress = {m_standIn.DiscoveryEndPoint.Address}\nPort = {m_standIn.DiscoveryEndPoint.Port}\n");
        DiscoverySetting.Apply(manager, settings);
        File.Delete(settings);

        // The handler is added before the first Refresh, or the end of that refresh would go
        // unseen.
        manager.DevicesRefreshEnd.AddHandler(OnRefreshEnd);
        Refresh(manager);
        return manager;
    }

    private void Refresh(IDeviceManager manager)
    {
        m_refreshEnded.Reset();
        manager.Refresh();
        // Wait returns false on timeout, which fails the assertion.
        Assert.True(m_refreshEnded.Wait(TIMEOUT));
    }

    private static void WaitFor(Func<bool> condition)
    {
        var until = DateTime.UtcNow + TIMEOUT;
        // Polls every 20 ms. Once the deadline has passed, the next false check fails the test.
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "condition not met in time");
            Thread.Sleep(20);
        }
    }

    [Fact]
    public void Discovery_ReadsEachHubsMacAndName_SortedByName()
    {
        m_standIn.AddHub(new SimulatedHub("Press", 11, MAC_B, 2));
        m_standIn.AddHub(new SimulatedHub("Conveyor", 12, MAC_A, 1));
        // This hub's product name differs from the others, and the test expects it left out of the
        // list.
        m_standIn.AddHub(new SimulatedHub("Other", 11, [1, 2, 3, 4, 5, 6], 3, productName: "Some Drive"));

        var devices = Discover().Devices;

        // Conveyor is added second but listed first, because the list is sorted by hub name; the
        // MACs follow that order.
        Assert.Equal(["Conveyor", "Press"], devices.Select(d => d.Info.HubName));
        Assert.Equal(["00:50:C2:10:00:01", "00:50:C2:10:00:02"], devices.Select(d => d.Info.MacAddress));
        Assert.All(devices, d => Assert.Equal("127.0.0.1", d.Info.IpAddress));
        Assert.Empty(m_runnerErrors);
    }

    [Fact]
    public void Discovery_PicksHubModelByProductCode()
    {
        m_standIn.AddHub(new SimulatedHub("A", 11, MAC_A, 1));
        m_standIn.AddHub(new SimulatedHub("B", 12, MAC_B, 2));
        // Product codes 11, 12 and 13 map to Hub4R, Hub2R and Hub4E, and names A, B, C keep them
        // in that order.
        m_standIn.AddHub(new SimulatedHub("C", 13, [0, 0x50, 0xC2, 0x10, 0, 3], 3));

        var hubs = Discover().Devices.Select(d => d.Hub).ToList();

        Assert.IsType<Hub4R>(hubs[0]);
        Assert.IsType<Hub2R>(hubs[1]);
        Assert.IsType<Hub4E>(hubs[2]);
        // The switch turns the two named assemblies into numbers. The third entry only proves that
        // its name is neither of them.
        Assert.Equal([104, 106, 102], hubs.Select(h => h.Assembly.Name switch
        {
            "Assembly 4-R" => 104, "Assembly 2-R" => 106, _ => 102,
        }));
    }

    [Fact]
    public async Task ConnectSelectAndDisconnect()
    {
        m_standIn.AddHub(new SimulatedHub("A", 11, MAC_A, 1));
        m_standIn.AddHub(new SimulatedHub("B", 12, MAC_B, 2));
        var manager = Discover();

        // Index 1 is hub B, because the list is sorted by name.
        Assert.True(await manager.ConnectToDevice(1));
        Assert.Equal(1, manager.SelectedDeviceIndex);
        Assert.True(manager.Devices[1].Hub.IsConnected);

        // Selecting another hub by MAC drops the first connection.
        Assert.True(await manager.ConnectToDeviceFromMac("00:50:C2:10:00:01"));
        // MAC ending 01 is hub A at index 0, and B is no longer connected.
        Assert.Equal(0, manager.SelectedDeviceIndex);
        Assert.False(manager.Devices[1].Hub.IsConnected);
        Assert.True(manager.GetSelectedDevice(out var selected));
        // The name is read from the hub over the new connection, not from the list.
        Assert.Equal("A", await selected!.Value.hub.GetDeviceName());

        Assert.True(await manager.DisconnectFromDevice());
        Assert.Equal(IDeviceManager.NO_SELECTION_INDEX, manager.SelectedDeviceIndex);
        Assert.False(manager.Devices[0].Hub.IsConnected);
        // A MAC not in the list returns false rather than throwing.
        Assert.False(await manager.ConnectToDeviceFromMac("00:00:00:00:00:09"));
    }

    [Fact]
    public async Task NetworkSettings_ChangeAddressAndDhcp_ThenReconnectByMac()
    {
        // AddHub returns the simulated hub, so the test can read the address the hub itself now
        // holds.
        var device = m_standIn.AddHub(new SimulatedHub("A", 11, MAC_A, 1));
        var manager = Discover();
        Assert.True(await manager.ConnectToDevice(0));
        var hub = manager.Devices[0].Hub;

        // The assertions below expect the hub readdressed, the connection kept and the listed
        // address updated to match.
        Assert.True(await manager.SetSelectedDeviceNetworkSettings(
            IPAddress.Parse("127.0.0.2"), IPAddress.Parse("255.255.0.0"), IPAddress.Parse("127.0.0.254")));

        Assert.Equal(IPAddress.Parse("127.0.0.2"), device.Address);
        Assert.True(hub.IsConnected);
        Assert.Equal("127.0.0.2", manager.Devices[0].Info.IpAddress);
        Assert.Equal(IPAddress.Parse("255.255.0.0"), await hub.GetNetworkMask());
        Assert.Equal(IPAddress.Parse("127.0.0.254"), await hub.GetGatewayAddress());
        // DHCP reads as off after the static settings are applied.
        Assert.False(await hub.GetDhcpUsed());

        await hub.SetDhcpUsed(true);
        Assert.True(await hub.GetDhcpUsed());
        // Turning DHCP on leaves the hub's address at 127.0.0.2.
        Assert.Equal(IPAddress.Parse("127.0.0.2"), await hub.GetIpAddress());

        // A fresh discovery finds the hub at its new address and reconnects to it by MAC.
        Refresh(manager);
        Assert.True(await manager.ConnectToDeviceFromMac("00:50:C2:10:00:01"));
        Assert.Equal("127.0.0.2", manager.Devices[0].Info.IpAddress);
        Assert.True(manager.Devices[0].Hub.IsConnected);
    }

    [Fact]
    public async Task NetworkSettings_RefusedByTheHub_FailsAndKeepsTheListedAddress()
    {
        m_standIn.AddHub(new SimulatedHub("A", 11, MAC_A, 1));
        var manager = Discover();
        Assert.True(await manager.ConnectToDevice(0));
        // DHCP is switched on first. The test then expects the static settings to be refused and
        // the listed address to stay 127.0.0.1.
        await manager.Devices[0].Hub.SetDhcpUsed(true);

        await Assert.ThrowsAnyAsync<Exception>(() => manager.SetSelectedDeviceNetworkSettings(
            IPAddress.Parse("127.0.0.3"), IPAddress.Parse("255.0.0.0"), IPAddress.Any));
        Assert.Equal("127.0.0.1", manager.Devices[0].Info.IpAddress);
    }

    [Fact]
    public async Task RenameHub_NameReadBackIntoTheList()
    {
        var device = m_standIn.AddHub(new SimulatedHub("A", 12, MAC_A, 1));
        var manager = Discover();
        Assert.True(await manager.ConnectToDevice(0));
        var hub = manager.Devices[0].Hub;

        // WaitAsync caps the rename at one second.
        await hub.SetDeviceName("Press 2").WaitAsync(TimeSpan.FromMilliseconds(1000));
        var name = await hub.GetDeviceName();
        // Copies the name read back from the hub into the listed device info; the last assertion
        // checks that list entry.
        manager.EditSelectedDevice(info => info.With(hubName: name), out _);

        Assert.Equal("Press 2", device.Name);
        Assert.Equal("Press 2", manager.Devices[0].Info.HubName);
    }

    [Fact]
    public async Task RenameHub_RefusedWhileAnotherToolHasFullAccess()
    {
        var device = m_standIn.AddHub(new SimulatedHub("A", 12, MAC_A, 1));
        var manager = Discover();
        Assert.True(await manager.ConnectToDevice(0));
        // The arguments are motor, status word, shutdown register and warning register. The
        // warning register gets the CvFullAccess bit, which the test expects to block the rename
        // and leave the name "A".
        device.SetMotorRegisters(1, 0, 0, 1u << (int)MotorWarningBits.CvFullAccess);

        await Assert.ThrowsAnyAsync<Exception>(() => manager.Devices[0].Hub.SetDeviceName("Other"));
        Assert.Equal("A", device.Name);
    }

    [Fact]
    public async Task LoadGroupConfigFile_SendsItsParametersAndFileNames()
    {
        var device = m_standIn.AddHub(new SimulatedHub("A", 11, MAC_A, 1));
        var manager = Discover();
        Assert.True(await manager.ConnectToDevice(0));
        var hub = manager.Devices[0].Hub;
        // A freshly connected hub is expected to accept a configuration.
        Assert.True(hub.CanSendConfig());

        var file = Path.Combine(Path.GetTempPath(), $"cell-{Guid.NewGuid():N}.hub");
        // The file uses sections with key = value lines. The test expects the unknown key under
        // Motor Info not to make the load fail.
        File.WriteAllLines(file,
        [
            "[System Config]", "NumNodes = 2", "Node00 = Hub", "Node01 = Axis",
            "[Node00-Hub]", "UserID0 = Press 7", "KeepAliveTimeout = 5", "IpAddress = 2130706435", "PN = 1-2-3-4-5-6-7",
            "[Node01-Axis]", "EStopDec = 1500",
            "[01-Motor Info]", "UnknownKey = 1",
        ]);
        // The test expects the tracker to end at 100 once the load finishes.
        var tracker = new ProgressTracker(-1, 100, "Starting...");
        var stages = new List<string>();
        // Records each stage name, so the test can check that the stages run in order: Sending...,
        // then Saving....
        IWeakEvent<ValueChangedEventArgs<string>>.EventHandler onStage = (_, e) => stages.Add(e.NewValue);
        tracker.TrackerStageChanged.AddHandler(onStage);

        // SendConfig returns with the load finished. It gives the name from UserID0 and an error
        // value instead of throwing.
        var (name, error) = hub.SendConfig(file, false, tracker);
        File.Delete(file);

        Assert.Null(error);
        Assert.Equal("Press 7", name);
        Assert.Equal("Press 7", device.Name);
        Assert.Equal(100, tracker.CurrentProgress);
        Assert.Equal(["Sending...", "Saving..."], stages);

        // Each message the hub received, as upper-case hex, for the substring checks below.
        var messages = device.ConfigMessages.Select(m => Convert.ToHexString(m)).ToList();
        Assert.Contains("00013505", messages);                                                   // hub KeepAliveTimeout = 5
        Assert.Contains("010041" + Convert.ToHexString(BitConverter.GetBytes(1500.0)), messages); // motor EStopDec = 1500
        Assert.DoesNotContain(messages, m => m.StartsWith("000018"));                             // IpAddress kept
        // The file name is sent as ASCII bytes, once after B0 and once after B1.
        var fileName = Convert.ToHexString(System.Text.Encoding.ASCII.GetBytes(Path.GetFileName(file)));
        Assert.Contains("B0" + fileName, messages);
        Assert.Contains("B1" + fileName, messages);
        Assert.Equal(3, messages.Count(m => m == "FF"));                                          // repeated while in progress
        // The loading flag is clear again once SendConfig has returned.
        Assert.False(hub.IsLoadingConfig);
    }

    [Fact]
    public async Task LoadGroupConfigFile_ResetThenReconnectByMac()
    {
        var device = m_standIn.AddHub(new SimulatedHub("A", 11, MAC_A, 1));
        var manager = Discover();
        Assert.True(await manager.ConnectToDevice(0));
        var hub = manager.Devices[0].Hub;

        // The path a load takes when it does not keep the network settings: DeviceVM stores the
        // MAC without colons, adds its reconnect step to the refresh end, resets the hub and
        // refreshes. Its constructor wires handlers that reach the WPF application class, so the
        // view model is made without it and given only the two fields that step reads.
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        var vm = (DeviceVM)RuntimeHelpers.GetUninitializedObject(typeof(DeviceVM));
        // This field is kept so its value can be read later; the step under test receives it with
        // the colons removed.
        var expectedMac = typeof(DeviceVM).GetField("m_configLoadExpectedMacAddress", hidden);
        typeof(DeviceVM).GetField("m_deviceManager", hidden).SetValue(vm, manager);
        expectedMac.SetValue(vm, hub.DeviceInfo.MacAddress.Replace(":", ""));
        manager.DevicesRefreshEnd.AddHandler(typeof(DeviceVM).GetMethod("DeviceRefresh_ConnectFromChangedSettings", hidden)
            .CreateDelegate<IWeakEvent<EventArgs>.EventHandler>(vm));

        // Wait bounds the reset at five seconds. Afterwards the hub counts one reset and the tool
        // is disconnected.
        Assert.True(hub.ResetDevice().Wait(5000));
        Assert.Equal(1, device.ResetCount);
        Assert.False(hub.IsConnected);

        Refresh(manager);
        // The test takes the field turning null as the sign that the reconnect step has run. It
        // then expects hub 0 selected and connected again.
        WaitFor(() => expectedMac.GetValue(vm) == null);
        Assert.Equal(0, manager.SelectedDeviceIndex);
        Assert.True(manager.Devices[0].Hub.IsConnected);
    }

    [Fact]
    public async Task LoadGroupConfigFile_MissingNodeCountIsAnError()
    {
        m_standIn.AddHub(new SimulatedHub("A", 11, MAC_A, 1));
        var manager = Discover();
        Assert.True(await manager.ConnectToDevice(0));
        var file = Path.Combine(Path.GetTempPath(), $"cell-{Guid.NewGuid():N}.hub");
        // No NumNodes line. The test expects SendConfig to return a null name and an
        // ArgumentException instead of throwing.
        File.WriteAllLines(file, ["[System Config]", "Node00 = Hub", "[Node00-Hub]", "UserID0 = X"]);

        var (name, error) = manager.Devices[0].Hub.SendConfig(file, false, new ProgressTracker(0, 100, ""));
        File.Delete(file);

        Assert.Null(name);
        Assert.IsType<ArgumentException>(error);
    }

    [Fact]
    public async Task Polling_FollowsMotorRegistersAndTheLockBit()
    {
        // Product code 13 gives a Hub4E, which offers the motor tab at index 2 used below.
        var device = m_standIn.AddHub(new SimulatedHub("A", 13, MAC_A, 1));
        var manager = Discover();
        Assert.True(await manager.ConnectToDevice(0));
        var hub = manager.Devices[0].Hub;
        var motor2 = hub.Assembly.MotorAssemblyTabs[2];

        // Two warning bits at once, one of them the bit AnyMotorHasWarning is asked about.
        var warning = 1u << (int)MotorWarningBits.CvFullAccess | 1u << (int)MotorWarningBits.TrqSat;
        device.SetMotorRegisters(2, 0x21, 1u << (int)MotorShutdownBits.TempHigh, warning);
        // Registers reach the tool only by polling, so the test waits until the warning register
        // shows the new value. The checks that follow expect status and shutdown to have arrived
        // by then too.
        WaitFor(() => motor2.WarningReg.Value == warning);

        Assert.Equal(0x21u, motor2.StatusWord.Value);
        Assert.True(BitFieldHelper.HasStatus(motor2.StatusWord.Value, MotorStatuswordBits.CmdComplete));
        Assert.True(BitFieldHelper.HasShutdown(motor2.ShutdownReg.Value, MotorShutdownBits.TempHigh));
        Assert.True(hub.AnyMotorHasWarning(MotorWarningBits.CvFullAccess));

        // Clearing the registers shows polling follows changes both ways: the warning check turns
        // false and the shutdown register reads 0.
        device.SetMotorRegisters(2, 0x21, 0, 0);
        WaitFor(() => !hub.AnyMotorHasWarning(MotorWarningBits.CvFullAccess));
        Assert.Equal(0u, motor2.ShutdownReg.Value);
    }
}
