// STAND-IN: the PC/SC reader library (pcsc-sharp) and the reader, a device. Only the types and
// members the program uses. One simulated reader exists while the environment variable
// SANAL_KART names the virtual card's folder (written by SanalEshs kur); none otherwise. Its
// card answers SELECT with 90 00 and READ BINARY with its elementary file (kart.ef) and 90 00.
using System;
using System.IO;
using System.Linq;

namespace PCSC
{
    public enum SCardScope { User = 0, Terminal = 1, System = 2 }
    public enum SCardShareMode { Exclusive = 1, Shared = 2, Direct = 3 }
    public enum SCardReaderDisposition { Leave = 0, Reset = 1, Unpower = 2, Eject = 3 }
    [Flags]
    public enum SCardProtocol { Unset = 0, T0 = 1, T1 = 2, Any = T0 | T1 }
    public enum SCardError { Success = 0, InvalidHandle = 6, NoReadersAvailable = 0x2E, NotTransacted = 0x16, ReaderUnavailable = 0x17 }

    public interface ISCardContext : IDisposable
    {
        string[] GetReaders();
    }

    public class ContextFactory
    {
        public static readonly ContextFactory Instance = new ContextFactory();

        public ISCardContext Establish(SCardScope scope)
        {
            return new SanalBaglam();
        }

        class SanalBaglam : ISCardContext
        {
            public string[] GetReaders()
            {
                return KartKlasoru() == null ? new string[0] : new[] { "Sanal Kart Okuyucu 0" };
            }

            public void Dispose() { }
        }

        internal static string KartKlasoru()
        {
            string klasor = Environment.GetEnvironmentVariable("SANAL_KART");
            return !string.IsNullOrEmpty(klasor) && File.Exists(Path.Combine(klasor, "kart.ef")) ? klasor : null;
        }
    }

    public class SCardPCI
    {
        /// <summary>
        /// Ignores the protocol and always returns IntPtr.Zero, whereas pcsc-sharp returns the
        /// address of the system's control structure for T0 or T1.
        /// </summary>
        public static IntPtr GetPci(SCardProtocol protocol)
        {
            return IntPtr.Zero;
        }
    }

    public interface ICardReader
    {
        SCardProtocol Protocol { get; }
        int Transmit(byte[] sendBuffer, byte[] receiveBuffer);
    }

    public class SCardReader
    {
        private byte[] dosya;

        public SCardReader(ISCardContext context) { }

        public bool IsConnected { get { return dosya != null; } }
        public SCardProtocol ActiveProtocol { get; private set; }

        public SCardError Connect(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol)
        {
            string klasor = ContextFactory.KartKlasoru();
            if (klasor == null) return SCardError.ReaderUnavailable;
            dosya = File.ReadAllBytes(Path.Combine(klasor, "kart.ef"));
            ActiveProtocol = SCardProtocol.T1;
            return SCardError.Success;
        }

        /// <summary>
        /// Both control arguments are ignored and nothing is sent to a card. The reply depends only
        /// on the instruction byte: B0 gives kart.ef plus 90 00, A4 gives 90 00, and anything else
        /// gives 6D 00. pcsc-sharp instead sends the command through SCardTransmit.
        /// </summary>
        public SCardError Transmit(IntPtr sendPci, byte[] sendBuffer, SCardPCI receivePci, ref byte[] receiveBuffer)
        {
            if (dosya == null) return SCardError.InvalidHandle;
            byte[] durum = { 0x90, 0x00 };
            byte[] cevap = sendBuffer.Length > 1 && sendBuffer[1] == 0xB0 ? dosya.Concat(durum).ToArray()
                : sendBuffer.Length > 1 && sendBuffer[1] == 0xA4 ? durum : new byte[] { 0x6D, 0x00 };
            receiveBuffer = cevap;
            return SCardError.Success;
        }

        public SCardError EndTransaction(SCardReaderDisposition disposition)
        {
            return SCardError.Success;
        }

        public SCardError Disconnect(SCardReaderDisposition disposition)
        {
            dosya = null;
            return SCardError.Success;
        }
    }
}

namespace PCSC.Iso7816
{
    public enum IsoCase { Case1 = 0, Case2Short = 1, Case3Short = 2, Case4Short = 3 }

    public class ResponseApdu
    {
        private readonly byte[] cevap;

        public ResponseApdu(byte[] response, IsoCase isoCase, SCardProtocol protocol)
        {
            cevap = response;
        }

        public bool HasData { get { return cevap != null && cevap.Length > 2; } }

        public byte[] GetData()
        {
            return HasData ? cevap.Take(cevap.Length - 2).ToArray() : null;
        }
    }
}
