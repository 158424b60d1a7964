using System.Net;
using System.Net.Sockets;
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc.Network;

/// <summary>
/// Клиент выборки точного времени из Internet-сервера NTP
/// </summary>
[PublicAPI]
public class NtpClient
{
    public DateTime GetNetworkUtcTime()
    {
        var packet = Query();
        // The local receive time plus the computed offset gives an estimate of the server's clock.
        return packet.DestinationTimestamp + packet.CorrectionOffset;
    }

    public TimeSpan GetCorrectionOffset()
    {
        var packet = Query();
        return packet.CorrectionOffset;
    }

    public NtpPacket Query()
    {
        // Only the first resolved address is tried, with no fallback to the others.
        var addresses = Dns.GetHostEntry(NtpServer ?? throw new InvalidOperationException("Server address is not set")).AddressList;
        if ((addresses == null) || (addresses.Length == 0))
            throw new InvalidOperationException("Cannot resolve address for server " + NtpServer);
        var address = addresses[0];
        address.AssertNoNull();
        // Port 123 is the standard NTP port.
        var ipEndPoint = new IPEndPoint(address, 123);
        using var socket = new Socket(ipEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        socket.Connect(ipEndPoint);
        // The receive timeout must be set before Receive. If it expires, Receive throws a
        // SocketException.
        socket.ReceiveTimeout = Convert.ToInt32(Timeout.TotalMilliseconds);
        var request = new NtpPacket();
        request.ValidateRequest();
        socket.Send(request.Bytes as byte[] ?? request.Bytes.ToArray());
        // The buffer is larger than a 48-byte reply so that optional extension fields still fit.
        // The packet is cut to the bytes actually read.
        var bytes = new byte[160];
        var received = socket.Receive(bytes);
        var result = new byte[received];
        Array.Copy(bytes, result, received);
        // The arrival time is stamped right away so that processing time does not distort the
        // offset.
        var reply = new NtpPacket(result) { DestinationTimestamp = DateTime.UtcNow };
        // The origin check ties the reply to this request. A late reply to an earlier request is
        // rejected.
        reply.ValidateReply(request);
        return reply;
    }

    /// <summary>
    /// Пакет SNTP
    /// </summary>
    [PublicAPI]
    public class NtpPacket
    {
        private readonly byte[] _bytes;
        /// <summary>
        /// NTP timestamps count from 1900-01-01, not from the Unix epoch.
        /// </summary>
        private static readonly DateTime _epoch = new(1900, 1, 01);

        /// <summary>
        /// Содержимое пакета
        /// </summary>
        public IReadOnlyList<byte> Bytes => _bytes;

        /// <summary>
        /// Состояние часов сервера, в том числе сигнал предупреждения о предстоящей вставке дополнительной секунды в координированное мировое время (UTC)
        /// </summary>
        public NtpLeapIndicator LeapIndicator => (NtpLeapIndicator)((_bytes[0] & 0xC0) >> 6);

        /// <summary>
        /// Номер версии SNTP. В запросе указывается версия 4.
        /// </summary>
        public int VersionNumber
        {
            get => (_bytes[0] & 0x38) >> 3;
            // Only the three version bits are replaced, and the mode and leap bits keep their
            // values.
            set => _bytes[0] = (byte)((_bytes[0] & (~0x38)) | (value << 3));
        }

        /// <summary>
        /// Режим работы SNTP: сервер или клиент.
        /// </summary>
        public NtpMode Mode
        {
            get => (NtpMode)(_bytes[0] & 0x7);
            set => _bytes[0] = (byte)((_bytes[0] & (~0x7)) | (int)value);
        }

        /// <summary>
        /// Уровень стратума показывает от какого источника точного времени получает своё время SNTP-сервер 
        /// </summary>
        public int Stratum => _bytes[1];

        /// <summary>
        /// Максимальный интервал между успешными последовательными сообщениями. Выражается в степенях 2, в секундах
        /// </summary>
        public int Poll => _bytes[2];

        /// <summary>
        /// Точность системных часов
        /// </summary>
        public int Precision => (sbyte)(_bytes[3]);

        /// <summary>
        /// Общее время прохождения запроса к основному серверу времени и обратно. Единица измерения 1 секунда.
        /// </summary>
        public TimeSpan RootDelay => GetTimeSpan32(4);

        /// <summary>
        /// Максимальная ошибка относительно основного эталона времени
        /// </summary>
        /// <remarks>
        /// Единица измерения 1 секунда.
        /// </remarks>
        public TimeSpan RootDispersion => GetTimeSpan32(8);

        /// <summary>
        /// Код или адрес IP уровня 1 SNTP-сервера.
        /// </summary>
        /// <remarks>
        ///  Для первичных серверов (уровень-1) код назначается службой IANA. Для вторичных серверов (уровня-2 и ниже) указывается IP-адрес первичного сервера. При использовании IPv6, к IP-адресу применяется операция обрезки MD5 хэша для того чтобы сохранить единообразие с IPv4.
        /// </remarks>
        public uint ReferenceId => GetUInt32BE(12);

        /// <summary>
        /// Самая последняя синхронизация SNTP с эталонным источником.
        /// </summary>
        public DateTime ReferenceTimestamp
        {
            get => GetDateTime64(16);
            set => SetDateTime64(16, value);
        }

        /// <summary>
        /// Клиентское время отправки запроса
        /// </summary>
        public DateTime OriginTimestamp => GetDateTime64(24);

        /// <summary>
        /// Время получения запроса сервером
        /// </summary>
        /// <remarks>
        /// Информация о времени получения запроса сервером.
        /// </remarks>
        public DateTime ReceiveTimestamp => GetDateTime64(32);

        /// <summary>
        /// Время отправки ответа сервера
        /// </summary>
        public DateTime TransmitTimestamp
        {
            get => GetDateTime64(40);
            set => SetDateTime64(40, value);
        }

        /// <summary>
        /// Время получения ответа клиентом
        /// </summary>
        public DateTime DestinationTimestamp { get; set; }

        /// <summary>
        /// Время затраченное на сетевой обмен
        /// </summary>
        public TimeSpan RoundTripTime => (ReceiveTimestamp - OriginTimestamp) + (DestinationTimestamp - TransmitTimestamp);

        /// <summary>
        /// Разница между текущим временем удалённого узла и временем локального клиента
        /// </summary>
        public TimeSpan CorrectionOffset => TimeSpan.FromTicks(((ReceiveTimestamp - OriginTimestamp) - (DestinationTimestamp - TransmitTimestamp)).Ticks / 2);

        public NtpPacket()
            : this(new byte[48])
        {
            Mode = NtpMode.Client;
            VersionNumber = 4;
            // The server echoes this value as the origin timestamp. ValidateReply depends on that.
            TransmitTimestamp = DateTime.UtcNow;
        }

        internal NtpPacket(byte[] bytes)
        {
            ArgumentValidation.NotNull(bytes, nameof(bytes));
            // Anything shorter than 48 bytes would make the fixed-offset reads below run past the
            // end of the array.
            if (bytes.Length < 48)
                throw new ArgumentException("SNTP reply packet must be at least 48 bytes long.");
            _bytes = bytes;
        }

        internal void ValidateRequest()
        {
            if (Mode != NtpMode.Client)
                throw new ArgumentException("This is not a request SNTP packet.");

            if (VersionNumber == 0)
                throw new ArgumentException("Protocol version of the request is not specified.");

            if (TransmitTimestamp == DateTime.MinValue)
                throw new ArgumentException("TransmitTimestamp must be set in request packet.");
        }

        internal void ValidateReply(NtpPacket request)
        {
            if (Mode != NtpMode.Server)
                throw new ArgumentException("This is not a reply SNTP packet.");
            if (VersionNumber == 0)
                throw new ArgumentException("Protocol version of the reply is not specified.");

            // Stratum 0 means a kiss code. In that case the reference id holds the code, not an
            // address.
            if (Stratum == 0)
                throw new ArgumentException($"Received Kiss-o'-Death SNTP packet with code 0x{ReferenceId:x}.");

            if (LeapIndicator == NtpLeapIndicator.AlarmCondition)
                throw new ArgumentException("SNTP server has unsynchronized clock.");

            if (OriginTimestamp != request.TransmitTimestamp)
                throw new ArgumentException("Origin timestamp in reply doesn't match transmit timestamp in request.");
        }

        private DateTime GetDateTime64(int offset)
        {
            var v = GetUInt64BE(offset);
            // A zero timestamp means the field was not set, so reading it throws instead of
            // returning 1900.
            if (v == 0)
                throw new InvalidOperationException($"Field at offset {offset} is missing");
            // The low 32 bits are a fraction of a second. One unit is 1e7/2^32 ≈ 0.00233 ticks, so
            // 2^32 units make exactly one second.
            return new DateTime(_epoch.Ticks + Convert.ToInt64(v * 0.0023283064365386963));
        }

        private void SetDateTime64(int offset, DateTime? value)
        {
            // This is the inverse, 2^32/1e7 units per tick. Dates before 1900 cannot be converted
            // and throw.
            ulong x = value is null ? 0 : Convert.ToUInt64((value.Value.Ticks - _epoch.Ticks) * 429.4967296);
            SetUInt64BE(offset, x);
        }

        private TimeSpan GetTimeSpan32(int offset)
        {
            // The 16.16 fixed-point format gives 65536 for one second.
            return TimeSpan.FromSeconds(GetInt32BE(offset) / 65536.0);
        }

        private ulong GetUInt64BE(int offset)
        {
            // The wire order is big-endian. This code assumes BitConverter reads little-endian, as
            // it does on common platforms.
            return SwapEndianness(BitConverter.ToUInt64(_bytes, offset));
        }

        private void SetUInt64BE(int offset, ulong value)
        {
            Array.Copy(BitConverter.GetBytes(SwapEndianness(value)), 0, _bytes, offset, 8);
        }

        private int GetInt32BE(int offset)
        {
            return (int)GetUInt32BE(offset);
        }

        private uint GetUInt32BE(int offset)
        {
            return SwapEndianness(BitConverter.ToUInt32(_bytes, offset));
        }

        private static uint SwapEndianness(uint x)
        {
            return ((x & 0x000000ff) << 24) +
                ((x & 0x0000ff00) << 8) +
                ((x & 0x00ff0000) >> 8) +
                ((x & 0xff000000) >> 24);
        }

        private static ulong SwapEndianness(ulong x)
        {
            // The two 32-bit halves swap places, and each half is also byte-reversed.
            return ((ulong)SwapEndianness((uint)x) << 32) |
                SwapEndianness((uint)(x >> 32));
        }
    }

    /// <summary>
    /// Состояние часов сервера, в том числе сигнал предупреждения о предстоящей вставке дополнительной секунды в координированное мировое время (UTC)
    /// </summary>
    [PublicAPI]
    public enum NtpLeapIndicator
    {
        NoWarning = 0,
        LastMinuteHas61Seconds = 1,
        LastMinuteHas59Seconds = 2,
        AlarmCondition = 3
    }

    /// <summary>
    /// Режим работы SNTP: сервер или клиент
    /// </summary>
    public enum NtpMode
    {
        Client = 3,
        Server = 4
    }

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(3);

    public string? NtpServer { get; set; } = "pool.ntp.org";
}
