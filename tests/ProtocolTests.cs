/*
 * Checks framing and decoding by building frames byte by byte and passing them to a fresh
 * AgreementDataprocessing, collecting every AgreementObj that its DataChange raises. Frame and
 * Record build the byte layouts, and Decode feeds its chunks to one parser in order, so a frame
 * split across calls or preceded by noise arrives as a device would deliver it. The MeterCMD test
 * also decodes each command frame back to its own command byte.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using General_agreement_Analysis;
using Xunit;

public class ProtocolTests
{
    // A type-2 frame: D5 02, the payload's length high byte first, the payload (command first), 0D.
    static byte[] Frame(params byte[] payload)
    {
        // BitConverter gives the int low byte first on little-endian hosts, so reversing puts the
        // high byte first: a two-byte payload gives 00 00 00 02, and Frame(0xB0, 0x01) is D5 02 00
        // 00 00 02 B0 01 0D.
        byte[] length = BitConverter.GetBytes(payload.Length).Reverse().ToArray();
        return new byte[] { 0xD5, 0x02 }.Concat(length).Concat(payload).Concat(new byte[] { 0x0D }).ToArray();
    }

    static byte[] Record(float value, byte point, params byte[] marks)
    {
        // One reading is a four-byte float in host order, then the point byte, then whatever mark
        // bytes are given: three for real-time readings and none for log data.
        return BitConverter.GetBytes(value).Concat(new[] { point }).Concat(marks).ToArray();
    }

    static List<AgreementObj> Decode(params byte[][] chunks)
    {
        List<AgreementObj> frames = new List<AgreementObj>();
        AgreementDataprocessing processing = new AgreementDataprocessing();
        processing.DataChange += frames.Add;
        foreach (byte[] chunk in chunks)
            processing.addData(chunk);
        return frames;
    }

    [Fact]
    public void Framing_gives_one_event_per_complete_frame()
    {
        byte[] a = Frame(0xB0, 0x01), b = Frame(0xB0, 0x02);
        // Both frames arrive in one chunk and give two events, whose counts come from the byte
        // after B0.
        Assert.Equal(new[] { 1, 2 }, Decode(a.Concat(b).ToArray()).Select(f => f.LogGroupCount));

        // The first five bytes stop inside the length field, so no event fires until the rest
        // arrives, and MData then holds the whole frame, header and 0D included.
        Assert.Empty(Decode(a.Take(5).ToArray()));
        Assert.Equal(a, Decode(a.Take(5).ToArray(), a.Skip(5).ToArray()).Single().MData);
    }

    [Fact]
    public void Framing_resynchronises_on_noise_a_bad_end_byte_and_an_impossible_length()
    {
        byte[] good = Frame(0xB0, 0x09);
        byte[] badEnd = Frame(0xB0, 0x01);
        badEnd[badEnd.Length - 1] = 0x00;
        // A length of FFFFFFFF can never be met by the bytes that follow.
        byte[] impossible = { 0xD5, 0x02, 0xFF, 0xFF, 0xFF, 0xFF, 0xB0, 0x0D };

        Assert.Equal(new[] { 9, 9 }, Decode(new byte[] { 0x01, 0x02 }.Concat(good).ToArray(), good).Select(f => f.LogGroupCount));
        // The first event is already the good frame, so the frame ending in 00 raised nothing.
        Assert.Equal(9, Decode(badEnd, good, good).First().LogGroupCount);
        Assert.Equal(9, Decode(impossible, good).Single().LogGroupCount);
        // with nothing after, the frame behind noise or a bad end byte is raised at once
        Assert.Equal(9, Decode(new byte[] { 0x01, 0x02 }.Concat(good).ToArray()).Single().LogGroupCount);
        Assert.Equal(9, Decode(badEnd.Concat(good).ToArray()).Single().LogGroupCount);
    }

    [Fact]
    public void Every_command_frame_is_framed_with_its_command_byte()
    {
        MeterCMD cmd = new MeterCMD();
        // Bytes 0 to 5 are D5 02 and the length, and byte 6 is the command, so bytes 7 and 8 carry
        // the argument: 5 goes out high byte first as 00 05.
        Assert.Equal(new byte[] { 0x00, 0x05 }, cmd.GetloggroupCmd(5).Skip(7).Take(2));
        List<byte[]> sent = typeof(MeterCMD).GetProperties().Select(p => (byte[])p.GetValue(cmd)).ToList();
        sent.Add(cmd.GetShutDown(300));
        // 300 is 0x012C, and GetShutDown sends it low byte first as 2C 01, unlike GetloggroupCmd.
        Assert.Equal(new byte[] { 0x2C, 0x01 }, sent.Last().Skip(7).Take(2));

        foreach (byte[] frame in sent)
        {
            AgreementObj obj = Decode(frame).Single();
            // Byte 6 of each frame equals the value of its Enum_CMD.
            Assert.Equal(frame[6], (byte)obj.CMD);
            Assert.Equal(frame, obj.MData);
        }
    }

    [Fact]
    public void Real_time_frame_gives_gear_counts_mark_and_each_reading()
    {
        // The invariant culture keeps the decimal separator a '.' in ShowValue.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // DataSize 8 matches each record here: four float bytes, the point byte and three marks.
        byte[] payload = new byte[] { 0xC3, 0x09, 0x02, 0x02, 0x08, 0x01, 0x00, 0x00 }
            .Concat(Record(1.237f, 2, 0x01, 0x08, 0x03))
            .Concat(Record(-1.237f, 1, 0x02, 0x22, 0x11)).ToArray();

        AgreementObj obj = Decode(Frame(payload)).Single();

        Assert.Equal(Enum_CMD.Real, obj.CMD);
        Assert.Equal(Enum_Gear.CH_ACV, obj.Gear);
        Assert.Equal(2, obj.ShowCount);
        Assert.Equal(2, obj.DataCount);
        Assert.Equal(8, obj.DataSize);
        Assert.Equal(Enum_GlobaMark.Max, obj.GlobalMark);
        MeterAllDataShow first = obj.MeterDatalist[0], second = obj.MeterDatalist[1];
        Assert.Equal(1.237f, first.Value);
        // Values are cut, not rounded: 1.237 with two decimals shows 1.23, and -1.237 with one
        // shows -1.2.
        Assert.Equal("1.23", first.ShowValue);
        Assert.Equal(Enum_FunMark.A, first.FunMark);
        Assert.Equal(Enum_Unit.V_AC, first.UnitMark);
        Assert.Equal(Enum_OtherMark.Max, first.OtherMark);
        Assert.Equal("-1.2", second.ShowValue);
        Assert.Equal(Enum_FunMark.B, second.FunMark);
        Assert.Equal(Enum_Unit.Temp_C, second.UnitMark);
        Assert.Equal(Enum_OtherMark.Avg, second.OtherMark);
    }

    [Fact]
    public void ShowValue_follows_the_decimals_and_the_status_codes()
    {
        byte[] points = { 0, 0xF0, 0xF1, 0xFF, 0xE1, 0xE0 };
        byte[] payload = new byte[] { 0xC3, 0x01, 0x01, (byte)points.Length, 0x05, 0x00, 0x00, 0x00 }
            .Concat(points.SelectMany(p => Record(12.7f, p))).ToArray();

        // With 12.7, point 0 cuts to "12", and the status bytes F0, F1, FF, E1 and E0 replace the
        // number with -OL, +OL, OL, ---- and an empty string.
        Assert.Equal(new[] { "12", "-OL", "+OL", "OL", "----", "" },
            Decode(Frame(payload)).Single().MeterDatalist.Select(r => r.ShowValue));

        // like positive ones, negative readings and zero are cut toward zero, whatever the decimals
        payload = new byte[] { 0xC3, 0x01, 0x01, 0x04, 0x05, 0x00, 0x00, 0x00 }
            .Concat(Record(-12.3f, 0)).Concat(Record(-12f, 0)).Concat(Record(0f, 0)).Concat(Record(0f, 2)).ToArray();
        // -12.3 gives -12 just as 12.7 gave 12, and zero with two decimals keeps them as 0.00.
        Assert.Equal(new[] { "-12", "-12", "0", "0.00" },
            Decode(Frame(payload)).Single().MeterDatalist.Select(r => r.ShowValue));
    }

    [Fact]
    public void Log_group_count_information_and_data_are_decoded()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(3, Decode(Frame(0xB0, 0x03)).Single().LogGroupCount);

        // After B1 come three host-order ints (the start value, sampling rate 1000 and count 42),
        // then three bytes holding the type count 2, then for each type a mark byte, a unit byte,
        // and the high and low alarms as floats.
        byte[] info = new byte[] { 0xB1 }
            .Concat(BitConverter.GetBytes(1782864000)).Concat(BitConverter.GetBytes(1000)).Concat(BitConverter.GetBytes(42))
            .Concat(new byte[] { 0x00, 0x02, 0x0A })
            .Concat(new byte[] { 0x1A, 0x26 }).Concat(BitConverter.GetBytes(30f)).Concat(BitConverter.GetBytes(1f))
            .Concat(new byte[] { 0x1C, 0x2B }).Concat(BitConverter.GetBytes(90f)).Concat(BitConverter.GetBytes(10f)).ToArray();
        // a start in summer time, in a zone whose offset then differs from its 1970 one
        string zone = Environment.GetEnvironmentVariable("TZ");
        LogGroupInformation group;
        try
        {
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            // ClearCachedData drops the cached local time zone, so the new TZ applies when the
            // start value is converted.
            CultureInfo.CurrentCulture.ClearCachedData();
            group = Decode(Frame(info)).Single().LogInformation;
            Assert.Equal(new DateTime(2026, 7, 1, 2, 0, 0), group.StartDate);
        }
        finally
        {
            // Restoring TZ and clearing the cache again keeps later tests on the original zone.
            Environment.SetEnvironmentVariable("TZ", zone);
            CultureInfo.CurrentCulture.ClearCachedData();
        }
        Assert.Equal(1000, group.SamplingRate);
        Assert.Equal(42, group.DataCount);
        Assert.Equal(2, group.TypeNumber);
        Assert.Equal(new[] { Enum_FunMark.Val, Enum_FunMark.HumdOnly }, group.Type.Select(t => t.LogMark).ToArray());
        Assert.Equal(new[] { Enum_Unit.Speed_ms, Enum_Unit.Humidity }, group.Type.Select(t => t.LogUnit).ToArray());
        Assert.Equal(new[] { 30f, 90f }, group.Type.Select(t => t.LogHighAlarm));
        Assert.Equal(new[] { 1f, 10f }, group.Type.Select(t => t.LogLowAlarm));

        byte[] data = new byte[] { 0xB2 }.Concat(Record(3.456f, 2)).Concat(Record(7f, 0xFF)).ToArray();
        List<MeterAllDataShow> readings = Decode(Frame(data)).Single().MeterDatalist;
        Assert.Equal(new[] { "3.45", "OL" }, readings.Select(r => r.ShowValue));
        Assert.Equal(new[] { 3.456f, 7f }, readings.Select(r => r.Value));
        // B2 readings carry no mark bytes, so every unit is None; the FF status shows OL while
        // Value keeps 7.
        Assert.All(readings, r => Assert.Equal(Enum_Unit.None, r.UnitMark));
    }

    [Fact]
    public void GetEnumDesc_gives_the_description_or_the_name()
    {
        AgreementDataprocessing processing = new AgreementDataprocessing();
        Assert.Equal("°C", processing.GetEnumDesc(Enum_Unit.Temp_C));
        // Real has no description, so its name comes back.
        Assert.Equal("Real", processing.GetEnumDesc(Enum_CMD.Real));
    }
}
