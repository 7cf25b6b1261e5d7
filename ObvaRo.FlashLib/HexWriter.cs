/*
 * Sends an Intel hex firmware file to a device over an RrClient. Each line is parsed into a
 * record, data records whose bytes are all 0xFF are dropped, and contiguous data records are
 * merged in two passes. The remaining records are re-encoded as raw bytes and packed into
 * NM_WRITE_AREA messages. A message grows until it reaches 700 bytes or the records run out, and
 * progress is reported before each send.
 */
using ObvaRo.RRSystem.FlashLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ObvaRo.FlashLib
{
    public static class HexWriter
    {
        /// <summary>
        /// Will write the intel hex firmware file to the external device.
        /// </summary>
        /// <param name="client">Handle to a device created with RrClient.Connect(info).</param>
        /// <param name="stream">Reader over a valid .hex file.</param>
        public static void WriteHex(RrClient client, StreamReader stream, byte module, Action<int> writeProgress)
        {
            int res;
            byte[] outData;

            List<IntelRecord> recs = new List<IntelRecord>();

            string line;
            while ((line = stream.ReadLine()) != null)
            {
                // Substring(1) drops the leading ':' start code; the trailing checksum byte is
                // never parsed.
                IntelRecord rec = ParseRecord(line.Substring(1));

                // Only data records are tested; a zero-length data record also counts as empty and
                // is skipped.
                if (rec.recordType == 0)
                {
                    // skip empty records
                    Boolean empty = true;
                    for (int i = 0; i < rec.len; i++)
                    {
                        if (rec.data[i] != 0xFF)
                        {
                            empty = false;
                            break;
                        }
                    }

                    if (empty)
                        continue;
                }
                recs.Add(rec);
            }
            // Each pass merges pairs, so two passes can join up to four consecutive records: four
            // 16-byte lines become one 64-byte record.
            recs = Compress(recs);
            recs = Compress(recs);  // second time

            outData = null;

            int total = recs.Count;
            while (recs.Count > 0)
            {
                
                // Whole records are appended until the buffer holds 700 bytes, so a message can
                // exceed 700 by part of one record, and the last message may be shorter.
                while ((outData == null || outData.Length < 700) && recs.Count > 0)
                {
                    outData = ConcatByte(outData, RecToArray(recs[0]));
                    recs.RemoveAt(0);
                }
                if (writeProgress != null)
                {
                    // Progress is the share of merged records packed so far; 30 of 120 gives 25.
                    writeProgress(100 * (total - recs.Count) / total);
                }

                // Any status other than ERR_NONE aborts the whole write with an exception.
                res = client.Write(NativeMessageType.NM_WRITE_AREA, outData).Status;

                if (res != NativeConstants.ERR_NONE)
                {
                    throw new Exception(string.Format("Write failed. (Status={0})", res));
                }


                outData = null;
            }

            PrintLn("Writing successful.");

        }

        static Byte[] ConcatByte(byte[] x, byte[] y)
        {
            if (x == null)
                return y;

            if (y == null)
                return x;

            Byte[] dst = new Byte[x.Length + y.Length];
            x.CopyTo(dst, 0);
            y.CopyTo(dst, x.Length);

            return dst;
        }

        /// <summary>
        /// Returns a copy without the first byte; an input shorter than 2 gives an empty array.
        /// </summary>
        static Byte[] PopByte(Byte[] x)
        {
            if (x.Length < 2)
                return new byte[0];

            List<Byte> result = x.ToList();
            result.RemoveAt(0);

            return result.ToArray();
        }

        /// <summary>
        /// Returns a copy with the byte appended; an empty input gives a one-byte array.
        /// </summary>
        static Byte[] PushByte(Byte[] x, Byte a)
        {
            if (x.Length < 1)
                return new byte[] { a };

            List<Byte> result = x.ToList();
            result.Add(a);

            return result.ToArray();
        }


        struct IntelRecord
        {
            public Byte len;
            public Byte[] addr;
            public Byte recordType;
            public Byte[] data;
        }

        /// <summary>
        /// Reads hex pairs after the start code: the length, two address bytes with the high byte
        /// first, the type, then len data bytes.
        /// </summary>
        static IntelRecord ParseRecord(string line)
        {
            IntelRecord rec = new IntelRecord();
            int index = 0;

            rec.len = Convert.ToByte(line.Substring(index, 2), 16);
            index += 2;
            rec.addr = new byte[2];
            rec.addr[0] = Convert.ToByte(line.Substring(index, 2), 16);
            index += 2;
            rec.addr[1] = Convert.ToByte(line.Substring(index, 2), 16);
            index += 2;
            rec.recordType = Convert.ToByte(line.Substring(index, 2), 16);
            index += 2;

            rec.data = new byte[rec.len];
            for (int i = 0; i < rec.len; i++)
            {
                rec.data[i] = Convert.ToByte(line.Substring(index, 2), 16);
                index += 2;
            }

            return rec;
        }

        static void Print(string str)
        {
            Trace.WriteIf(FlashLibDefs.flashLibSwitch.TraceVerbose, str, FlashLibDefs.flashLibTraceCategory);
        }

        static void PrintLn(string str)
        {
            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceVerbose, str, FlashLibDefs.flashLibTraceCategory);
        }

        static void PrintRecord(IntelRecord rec)
        {
            Print(rec.len.ToString("X2"));
            Print(" ");
            Print(rec.addr[0].ToString("X2"));
            Print(" ");
            Print(rec.addr[1].ToString("X2"));
            Print(" ");
            Print(rec.recordType.ToString("X2"));

            Print(" ");
            for (int i = 0; i < rec.len; i++)
            {
                Print(rec.data[i].ToString("X2"));
                Print(" ");
            }

            PrintLn(" ");
        }

        static byte[] RecToArray(IntelRecord rec)
        {
            // Keeps the field order of a hex line but as raw bytes and without a checksum.
            return ConcatByte(new Byte[] { rec.len, rec.addr[0], rec.addr[1], rec.recordType }, rec.data);
        }

        /// <summary>
        /// Merges a data record with the next one when the next starts exactly where it ends and
        /// both addresses lie in the same 0x8000 window. For example, 0x1000 with len 16 merges
        /// with 0x1010, but 0x7FF0 and 0x8000 stay apart; i++ skips a merged partner.
        /// </summary>
        static List<IntelRecord> Compress(List<IntelRecord> recs)
        {
            List<IntelRecord> newRecs = new List<IntelRecord>();

            for (int i = 0; i < recs.Count; i++)
            {
                // Big-endian address: bytes 0x12, 0x34 give 0x1234.
                UInt16 address = (UInt16)((recs[i].addr[0] << 8) + recs[i].addr[1]);

                if ((recs[i].recordType == 0) && (recs[i + 1].recordType == 0))
                {
                    UInt16 nextAddress = (UInt16)((recs[i + 1].addr[0] << 8) + recs[i + 1].addr[1]);

                    if ((nextAddress == (address + recs[i].len)) && ((address/0x8000) == (nextAddress/0x8000)))
                    {
                        IntelRecord rec = new IntelRecord();
                        rec.addr = recs[i].addr;
                        rec.data = ConcatByte(recs[i].data, recs[i + 1].data);
                        rec.len = (byte)(recs[i].len + recs[i + 1].len);
                        rec.recordType = 0;

                        newRecs.Add(rec);

                        i++;
                    }
                    else
                    {
                        newRecs.Add(recs[i]);
                    }
                   
                }
                else
                {
                    newRecs.Add(recs[i]);
                }
            }

            return newRecs;
        }
    }
}
