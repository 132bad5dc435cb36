/*
 * Stand-in for the OPC UA status code types of the OPC Foundation .NET stack (Opc.Ua.StatusCode and
 * Opc.Ua.StatusCodes), which the package registry here does not serve. It holds only what Omega
 * uses: the 32-bit code, its comparisons, IsGood and the few standard codes the program names.
 */
namespace Opc.Ua
{
    /// <summary>
    /// A 32-bit OPC UA status code; the top two bits are the severity (00 good, 01 uncertain,
    /// 10 bad).
    /// </summary>
    public struct StatusCode
    {
        public uint Code { get; }

        public StatusCode(uint code)
        {
            Code = code;
        }

        public static implicit operator StatusCode(uint code) => new StatusCode(code);

        public static bool IsGood(StatusCode code) => (code.Code & 0xC0000000) == 0;

        public static bool operator ==(StatusCode a, StatusCode b) => a.Code == b.Code;
        public static bool operator !=(StatusCode a, StatusCode b) => a.Code != b.Code;
        public static bool operator ==(StatusCode a, uint b) => a.Code == b;
        public static bool operator !=(StatusCode a, uint b) => a.Code != b;

        public override bool Equals(object? obj) => obj is StatusCode other && other.Code == Code;
        public override int GetHashCode() => Code.GetHashCode();

        public override string ToString()
        {
            switch (Code)
            {
                case StatusCodes.Good: return "Good";
                case StatusCodes.GoodNoData: return "GoodNoData";
                case StatusCodes.BadCommunicationError: return "BadCommunicationError";
                case StatusCodes.BadWaitingForInitialData: return "BadWaitingForInitialData";
                case StatusCodes.BadNodeIdInvalid: return "BadNodeIdInvalid";
                case StatusCodes.BadNodeIdUnknown: return "BadNodeIdUnknown";
                default: return string.Format("0x{0:X8}", Code);
            }
        }
    }

    /// <summary>
    /// The standard OPC UA values of the codes Omega uses.
    /// </summary>
    public static class StatusCodes
    {
        public const uint Good = 0x00000000;
        public const uint GoodNoData = 0x00A50000;
        public const uint BadCommunicationError = 0x80050000;
        public const uint BadWaitingForInitialData = 0x80320000;
        public const uint BadNodeIdInvalid = 0x80330000;
        public const uint BadNodeIdUnknown = 0x80340000;
    }
}
