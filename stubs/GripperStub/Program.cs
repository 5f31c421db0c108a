// Stand-in for the gripper at the far end of WindowsFormsApp2's serial line (not its firmware):
// it reads the line on stdin and answers on stdout, so socat can put it on a pty. It speaks the
// frames that Form1 sends and keeps the control and status registers of index 0x2C00; no motion
// or part is simulated. The wake-up byte that Form1 sends on every opening puts it back into text
// mode with CRC off. Argument: the node id, 32 by default.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace GripperStub
{
    class Program
    {
        static void Main(string[] args)
        {
            byte nodeId = args.Length > 0 ? Convert.ToByte(args[0]) : (byte)32;
            new Gripper(nodeId).Run(Console.OpenStandardInput(), Console.OpenStandardOutput());
        }
    }

    class Gripper
    {
        private readonly byte nodeId;
        private bool binaryMode;
        private bool crcOn;
        private readonly byte[] control = new byte[4];
        private bool error, moveCompleted, recipeReady, home, atBase, limit;

        public Gripper(byte nodeId)
        {
            this.nodeId = nodeId;
        }

        private int Mode { get { return control[3] << 2 | control[2] >> 6; } }
        private bool Enabled { get { return (control[0] & 0x01) != 0 && !error; } }

        public void Run(Stream input, Stream output)
        {
            while (true)
            {
                if (!binaryMode)
                {
                    StringBuilder text = new StringBuilder();
                    int b;
                    while ((b = input.ReadByte()) != 0x0D)
                    {
                        if (b < 0) return;
                        text.Append((char)b);
                    }
                    // A lone CR (the wake-up byte) gives no text and is ignored.
                    if (text.ToString() == "0x" + Convert.ToString(nodeId, 16) + " W 0x82000 0x1")
                        binaryMode = true;
                    continue;
                }

                // The wake-up byte where a frame would begin: the port is opened again, so back to
                // text commands with CRC off (a node id of 0x0D starts every frame and cannot tell).
                int first = input.ReadByte();
                if (first == 0x0D && nodeId != 0x0D)
                {
                    binaryMode = crcOn = false;
                    continue;
                }
                byte[] rest = first < 0 ? null : ReadBytes(input, 12);
                byte[] header = rest == null ? null : new[] { (byte)first }.Concat(rest).ToArray();
                byte[] data = header == null ? null : ReadBytes(input, header[11] << 8 | header[12]);
                byte[] crc = data == null || !crcOn ? null : ReadBytes(input, 2);
                if (data == null || (crcOn && crc == null) || ReadBytes(input, 4) == null)
                    return;
                if (header[0] != nodeId)
                    continue;
                if (crcOn && Crc(header, data) != (crc[0] << 8 | crc[1]))
                    continue;

                int index = header[6] << 8 | header[7];
                byte subIndex = header[8];
                bool write = header[3] == 1;
                if (write && index == 0x2000 && subIndex == 6 && data.Length >= 1)
                    crcOn = data[0] == 1;
                else if (write && index == 0x2C00 && subIndex == 3 && data.Length >= 4)
                    WriteControl(data);
                else if (!write && index == 0x2C00 && subIndex == 0x24)
                {
                    byte[] reply = Reply(header);
                    output.Write(reply, 0, reply.Length);
                    output.Flush();
                }
            }
        }

        private void WriteControl(byte[] data)
        {
            bool moveBefore = (control[0] & 0x02) != 0;
            Array.Copy(data, control, 4);
            if ((control[0] & 0x20) != 0)
                error = true;
            else if ((control[0] & 0x04) != 0)
                error = false;
            recipeReady = control[1] <= 7;

            bool move = (control[0] & 0x02) != 0;
            bool stop = (control[2] & 0x08) != 0;
            if (!move)
                moveCompleted = false;
            else if (!moveBefore && Enabled && !stop)
            {
                int mode = Mode;
                moveCompleted = true;
                home = mode == 900;
                limit = mode == 100 || mode == 200 || mode == 300;
                atBase = mode == 101 || mode == 201;
            }
        }

        private byte[] Reply(byte[] header)
        {
            int mode = Mode;
            bool jog = Enabled && (control[0] & 0x08) != 0 && (mode == 901 || mode == 902);
            bool recipeMode = mode == 100 || mode == 101 || mode == 200 || mode == 201 || mode == 300;
            bool undefined = Enabled && !home && !atBase && !limit;

            byte[] data = new byte[8];
            data[0] = (byte)((Enabled ? 0x01 : 0) | (error ? 0x04 : 0) | (jog ? 0x08 : 0) | (moveCompleted ? 0x40 : 0) | (recipeReady ? 0x80 : 0));
            data[2] = (byte)((home ? 0x01 : 0) | (atBase ? 0x02 : 0) | (limit ? 0x20 : 0) | (undefined ? 0x40 : 0) | (recipeMode ? 0x80 : 0));

            byte[] answerHeader = (byte[])header.Clone();
            answerHeader[11] = 0;
            answerHeader[12] = (byte)data.Length;

            MemoryStream reply = new MemoryStream();
            reply.Write(answerHeader, 0, 13);
            reply.Write(data, 0, data.Length);
            if (crcOn)
            {
                int crc = Crc(answerHeader, data);
                reply.WriteByte((byte)(crc >> 8));
                reply.WriteByte((byte)crc);
            }
            for (int i = 0; i < 4; i++)
                reply.WriteByte(0x55);
            return reply.ToArray();
        }

        /// <summary>CRC-16, polynomial 0x8005, start 0, MSB first, no reflection, no final xor.</summary>
        private static int Crc(byte[] header, byte[] data)
        {
            int crc = 0;
            byte[] all = new byte[header.Length + data.Length];
            header.CopyTo(all, 0);
            data.CopyTo(all, header.Length);
            foreach (byte b in all)
            {
                crc ^= b << 8;
                for (int j = 0; j < 8; j++)
                    crc = ((crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1) & 0xFFFF;
            }
            return crc;
        }

        private static byte[] ReadBytes(Stream input, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = input.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }
    }
}
