// Stand-in for the app's Bluetooth LE guitar plug-in (BLEHelper, BLEDevice, BLEDefine): a simulated radio on the frame loop with
// two guitars in range; scans find them, it connects, reports its battery and records the LED commands it takes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BLEDevice
{
    public string Name { get; }
    public string Address { get; }
    // 0..10, as the battery gauge reads it
    public int BatteryLevel { get; set; }
    // every LED command the device took while connected, in order
    public readonly List<string> LedCommands = new List<string>();

    public BLEDevice(string name, string address, int batteryLevel) { Name = name; Address = address; BatteryLevel = batteryLevel; }

    // the guitar's own play button
    public void PressPlayButton() { if (BLEHelper.instance.connectedDevice == this) BLEHelper.instance.RaisePlayButton(); }
}

public static class BLEDefine
{
    // the first TurnOnLight argument names the instrument frame: OOXX is the 4-string (ukulele) chord frame
    public enum TurnOnLightType { OOXX = 4 }
}

public class BLEHelper
{
    public static readonly BLEHelper instance = new BLEHelper();

    public const float InitializeTime = 0.2f, DiscoverTime = 1f, ConnectTime = 0.5f;

    // devices the radio can reach
    public readonly List<BLEDevice> DevicesInRange = new List<BLEDevice> { new BLEDevice("iGuitar-0001", "C4:7F:51:00:00:01", 8), new BLEDevice("iGuitar-0002", "C4:7F:51:00:00:02", 3) };

    public event Action onInitialize;
    public event Action<BLEDevice> onDeviceDiscoved;
    public event Action<BLEDevice> onDeviceConnected;
    public event Action onDeviceConnectFailed;
    public event Action<int> onBatteryLevelUpdate;
    public event Action onDevicePlayButtonPressed;

    public bool isInitialized { get; private set; }
    public bool isConnected { get { return connectedDevice != null; } }
    public BLEDevice connectedDevice { get; private set; }
    public bool isVolumeCosplaMode { get; set; }

    readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();
    Action scan;

    void After(float seconds, Action action)
    {
        pending.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
        EngineLoop.Frame -= Tick;
        EngineLoop.Frame += Tick;
    }

    void Tick()
    {
        foreach (var p in pending.Where(p => p.Key <= Time.time).ToList())
        {
            pending.Remove(p);
            p.Value();
        }
        if (pending.Count == 0) EngineLoop.Frame -= Tick;
    }

    public void Initialize()
    {
        After(InitializeTime, () => { isInitialized = true; onInitialize?.Invoke(); });
    }

    public void StartScan()
    {
        StopScan();
        scan = () =>
        {
            scan = null;
            foreach (BLEDevice d in DevicesInRange.ToList()) onDeviceDiscoved?.Invoke(d);
        };
        Action mine = scan;
        After(DiscoverTime, () => { if (scan == mine) mine(); });
    }

    public void StopScan() { scan = null; }

    public void ConnectToDevice(BLEDevice device)
    {
        After(ConnectTime, () =>
        {
            if (device == null || !DevicesInRange.Contains(device)) { onDeviceConnectFailed?.Invoke(); return; }
            connectedDevice = device;
            onDeviceConnected?.Invoke(device);
            onBatteryLevelUpdate?.Invoke(device.BatteryLevel);
        });
    }

    public void DisconnectAll() { connectedDevice = null; }

    // a fresh app (EngineLoop.Reset): the plug-in forgets its listeners, its connection and what it was doing
    internal void Reset()
    {
        onInitialize = null; onDeviceDiscoved = null; onDeviceConnected = null; onDeviceConnectFailed = null; onBatteryLevelUpdate = null; onDevicePlayButtonPressed = null;
        isInitialized = false;
        connectedDevice = null;
        pending.Clear();
        scan = null;
    }

    internal void RaisePlayButton() { onDevicePlayButtonPressed?.Invoke(); }

    void Send(string command)
    {
        BLEDevice d = connectedDevice;
        if (d == null) return;
        lock (d.LedCommands) d.LedCommands.Add(command);
    }

    static string Show<T>(T[] values) { return values == null ? "null" : "[" + string.Join(",", values) + "]"; }

    public void TurnOnLight(int stringNum, int[] ledArr, bool isFlash, bool mode) { Send("TurnOnLight " + stringNum + " " + Show(ledArr) + " flash=" + isFlash + " mode=" + mode); }
    public void TurnOnLight(int stringNum, sbyte[] fretArr, bool isFlash, int capo) { Send("TurnOnLight " + stringNum + " frets=" + Show(fretArr) + " flash=" + isFlash + " capo=" + capo); }
    public void TurnOnLight(int stringNum, sbyte[] fretArr, int[] soundArr, bool isFlash, int capo) { Send("TurnOnLight " + stringNum + " frets=" + Show(fretArr) + " sounds=" + Show(soundArr) + " flash=" + isFlash + " capo=" + capo); }
    public void TurnOnLight(int stringNum, int stringIndex) { Send("TurnOnLight " + stringNum + " string=" + stringIndex); }
    public void TurnAllLight(bool on) { Send("TurnAllLight " + on); }
    public void TurnOffAllLight() { Send("TurnOffAllLight"); }
    public void TurnOnAILight(bool on = true) { Send("TurnOnAILight " + on); }
    public void doLedBlink(float level) { Send("doLedBlink " + level); }
}

namespace BluetoothLowEnergy
{
    internal static class NamespaceAnchor { }
}

namespace BIT.SimpleBLE
{
    internal static class NamespaceAnchor { }
}
