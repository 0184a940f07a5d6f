/*
 * Drives Silabser and the built console program against the stubs/device program, whose plug and
 * unplug commands add and remove a named port. After plug, the port is listed in the registry
 * store that this process and its children share through MONO_REGISTRY_PATH. The file COMn.meter
 * serves as the meter's end of the line: the tests read what was sent from it and write the
 * meter's answers to it. Every test plugs a port and unplugs it before it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DaldeDor;
using General_agreement_Analysis;
using Xunit;

// Silabser and the program against the meter stand-in (stubs/device) in a registry store of the test's own; run
// under stubs/run, which puts the advapi32 and modem-line stand-ins in place.
public class DeviceTests
{
    /// <summary>
    /// The process id in the name keeps separate test runs from sharing one store.
    /// </summary>
    static readonly string Store = Path.Combine(Path.GetTempPath(), "meter-registry-" + Process.GetCurrentProcess().Id);

    static DeviceTests()
    {
        // This is set in the static constructor so that Mono's registry in this process reads the
        // same store before any test touches Silabser.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Store);
    }

    static string Stubs
    {
        get
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // The loop climbs from the output folder until stubs/device is found; TrimEnd makes
            // GetDirectoryName drop the last folder rather than just a trailing slash.
            while (!File.Exists(Path.Combine(dir, "stubs", "device")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "stubs");
        }
    }

    static void Device(params string[] args)
    {
        // UseShellExecute must be false for EnvironmentVariables to reach the child.
        ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Stubs, "device"), string.Join(" ", args)) { UseShellExecute = false };
        start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Store;
        using (Process process = Process.Start(start))
            process.WaitForExit();
    }

    static void WaitFor(Func<bool> condition)
    {
        // The loop makes at most 100 checks 100 ms apart, about ten seconds; the final Assert
        // evaluates the condition once more, so a late success still passes.
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    static byte[] ReadMeter(FileStream meter, int count)
    {
        byte[] buffer = new byte[count];
        // A read that never completes fails after five seconds instead of hanging, and Take trims
        // the buffer to the bytes actually read, which may be fewer than count.
        Task<int> read = meter.ReadAsync(buffer, 0, count);
        Assert.True(read.Wait(5000));
        return buffer.Take(read.Result).ToArray();
    }

    [Fact]
    public void Plugging_in_raises_Insert_with_the_port_and_pulling_out_raises_PullOut_after_release()
    {
        Silabser silabser = new Silabser();
        List<string> seen = new List<string>();
        silabser.DeviceStatusChanged += status => seen.Add(status + " " + silabser.IsConnect);
        // The status events come without InitPort, so this pause lets the watching begun by the
        // constructor start before the device appears.
        Thread.Sleep(1500);

        Device("plug", "COM7");
        WaitFor(() => seen.Count == 1);
        // The handler records IsConnect when the event fires, so Insert arrives with the port
        // already in ComList but not yet open.
        Assert.Equal("Insert False", seen[0]);
        Assert.Equal(new[] { "COM7" }, silabser.ComList);
        silabser.OpenDev("COM7");
        Assert.True(silabser.IsConnect);
        Thread.Sleep(1500); // the deletion watcher polls once a second too: let it see the device

        Device("unplug");
        WaitFor(() => seen.Count == 2);
        // False here shows that the open port was released before PullOut was raised.
        Assert.Equal("PullOut False", seen[1]);
    }

    [Fact]
    public void OpenDev_sendCommand_and_DataChanged_carry_bytes_both_ways()
    {
        Device("plug", "COM7");
        Silabser silabser = new Silabser();
        silabser.InitPort();
        silabser.OpenDev("COM7");
        Assert.True(silabser.IsConnect);
        List<byte[]> received = new List<byte[]>();
        silabser.DataChanged += received.Add;
        // FileShare.ReadWrite lets this stream share the file with the port, and a buffer size of
        // one keeps reads and writes from waiting in FileStream's buffer.
        using (FileStream meter = new FileStream("COM7.meter", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
        {
            silabser.sendCommand(new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xB0, 0x0D });
            Assert.Equal("D5 02 00 00 00 01 B0 0D ", Silabser.ByteToHex(ReadMeter(meter, 8)));

            meter.Write(new byte[] { 0xD5, 0x01, 0x00, 0x02 }, 0, 4);
            meter.Flush();
            // Mono's SerialPort never raises DataReceived on Linux; this raises it as the runtime would.
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            // SerialDataReceivedEventArgs has no public constructor, so both it and OnDataReceived
            // are reached by reflection; SerialData.Chars is the ordinary data-arrived kind.
            object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
            raise.Invoke(silabser.Port, new[] { args });
            Assert.Equal(new byte[] { 0xD5, 0x01, 0x00, 0x02 }, received.Single());
        }
        silabser.closeDev();
        Assert.False(silabser.IsConnect || silabser.Port.IsOpen);
        Device("unplug");
    }

    [Fact]
    public void A_port_missing_from_SERIALCOMM_or_one_that_cannot_open_leaves_ComList_empty()
    {
        Device("plug", "COM8");
        string serialcomm = Path.Combine(Store, "LocalMachine/hardware/devicemap/serialcomm/values.xml");
        // With values.xml moved away, the SERIALCOMM key lists no ports and InitPort finds
        // nothing; moving the file back makes COM8 visible again.
        File.Move(serialcomm, serialcomm + ".off");
        Silabser silabser = new Silabser();
        silabser.InitPort();
        Assert.Empty(silabser.ComList);

        File.Move(serialcomm + ".off", serialcomm);
        silabser.InitPort();
        Assert.Equal(new[] { "COM8" }, silabser.ComList);
        Device("unplug");
        // After unplug the port cannot open, so OpenDev leaves IsConnect false and also empties
        // ComList.
        silabser.OpenDev("COM8");
        Assert.False(silabser.IsConnect);
        Assert.Empty(silabser.ComList);
    }

    [Fact]
    public void The_program_connects_sends_typed_commands_and_reports_PullOut()
    {
        Device("plug", "COM9");
        string exe = Path.Combine(Stubs, "../DaldeDor/bin/Debug/net48/DaldeDor.exe");
        ProcessStartInfo start = new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Store;
        using (Process program = Process.Start(start))
        using (FileStream meter = new FileStream("COM9.meter", FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
        {
            Func<string> line = () =>
            {
                Task<string> read = program.StandardOutput.ReadLineAsync();
                Assert.True(read.Wait(10000));
                return read.Result;
            };
            // Main prints this after InitPort and Open, before it reads any input.
            Assert.Equal("Connected on COM9", line());

            program.StandardInput.WriteLine("GetHOLD_short");
            program.StandardInput.Flush();
            Assert.Equal(new MeterCMD().GetHOLD_short, ReadMeter(meter, 10));
            Assert.Equal("Sent D5 02 00 00 00 03 90 00 00 0D ", line());

            program.StandardInput.WriteLine("GetNothing");
            program.StandardInput.Flush();
            Assert.Equal("Unknown command: GetNothing", line());

            Device("unplug");
            Assert.Equal("PullOut", line());
            // Closing standard input ends Main's read loop, which closes the device and lets the
            // program exit.
            program.StandardInput.Close();
            Assert.True(program.WaitForExit(10000));
        }
    }
}
