/*
 * Converts colors between System.Drawing and WPF media types, and turns an OPC UA unsigned-integer
 * reading into a Semaphore state for display. A reading goes first through SemValue2Enum, which
 * checks its status code before its number, and the resulting state goes to GetColor, which picks
 * a color from App.settings. eOpcStatus gives the bit values of a defect's Status word.
 */
using Opc.Ua;
using static Omega.Project;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Omega
{
    public static class ClrConvert
    {
        /// <summary>
        /// Extension method that copies alpha and the three channels unchanged; FromMediaClr is its
        /// exact inverse.
        /// </summary>
        public static Color ToMediaClr(this System.Drawing.Color clr)
        {
            return Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
        }

        /// <summary>
        /// Bits of a defect's Status value; the unit sets one bit for each condition it reports.
        /// </summary>
        [System.Flags]
        public enum eOpcStatus : uint
        {
            Hardware = 0x0001,
            ICP = 0x0002,
            CtrlCell = 0x0004,
            Setup = 0x0008,
            Overload = 0x0010,
            CondHigh = 0x0020,
            CondLow = 0x0040,
            CondNotValid = 0x0080,
            CondNotMet = 0x0100,
            NotRunning = 0x0200,
            Stopped = 0x0400,
            NoValue = 0x0800,
        }

        public static System.Drawing.Color FromMediaClr(Color clr)
        {
            return System.Drawing.Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
        }

        /// <summary>
        /// The status code is checked first, so the numeric value matters only when the code is
        /// Good; for example, Good with value 2 gives Yellow, Good with 7 gives Unknown.
        /// </summary>
        public static Semaphore SemValue2Enum(OpcUIntValue semValue)
        {
            switch (semValue.ValueInfo.Code)
            {
                case StatusCodes.Good:
                    {
                        switch (semValue.Value)
                        {
                            case 0:
                                return Semaphore.Transparent;
                            case 1:
                                return Semaphore.Green;
                            case 2:
                                return Semaphore.Yellow;
                            case 3:
                                return Semaphore.Red;
                            default:
                                return Semaphore.Unknown;
                        }
                    }
                // No data, a communication error and still waiting for the first value are all
                // shown as not connected.
                case StatusCodes.GoodNoData:
                case StatusCodes.BadCommunicationError:
                case StatusCodes.BadWaitingForInitialData:
                    {
                        return Semaphore.NotConnected;
                    }
                // An invalid or unknown node id maps to WrongProject.
                case StatusCodes.BadNodeIdInvalid:
                case StatusCodes.BadNodeIdUnknown:
                    {
                        return Semaphore.WrongProject;
                    }
                // Every other status code, whether good or bad, ends as Unknown.
                default:
                    {
                        return Semaphore.Unknown;
                    }
            }
        }

        /// <summary>
        /// NotConnected and Transparent share the background color, so both look alike on screen.
        /// </summary>
        public static Color GetColor(Semaphore sem)
        {
            switch (sem)
            {
                case Semaphore.WrongProject: return App.settings.HDWMWrongProject;
                case Semaphore.NotConnected: return App.settings.HDWMBackground;
                case Semaphore.Transparent: return App.settings.HDWMBackground;
                case Semaphore.Gray: return App.settings.HDWMGray;
                case Semaphore.Green: return App.settings.HDWMGreen;
                case Semaphore.Yellow: return App.settings.HDWMYellow;
                case Semaphore.Red: return App.settings.HDWMRed;
                // Unknown and any state not listed above fall through to a fixed aqua color.
                default: return ClrConvert.ToMediaClr(System.Drawing.Color.Aqua);
            }
        }
    }
}
