/*
 * Holds the flash chip identifiers and the trace switch and category shared by the flashing
 * helpers.
 */
using System.Diagnostics;

namespace ObvaRo.FlashLib
{
    public class FlashLibDefs
    {
        /// <summary>
        /// Numeric values are not in declaration order, so a chip is identified by its value, not
        /// its position; UNKNOWN is 0.
        /// </summary>
        public enum FlashIds
        {
            UNKNOWN = 0,

            ALTERA_EPCS1 = 1,
            AMIC_A25L016 = 7,
            AMIC_A25L40P = 23,
            AMIC_A25L40PT = 8,
            AMIC_A25L40PUM = 9,
            AMIC_A25L80P = 10,
            ATMEL_AT25DF021 = 11,
            ATMEL_AT25DF041A = 2,
            ATMEL_AT25F512 = 12,
            ATMEL_AT25FS010 = 5,
            ESMT_F25L004A = 13,
            MACRONIX_MX25L1005C = 24,
            MICRON_M25P40 = 25,
            NUMONYX_M25P10 = 14,
            NUMONYX_M25P16 = 15,
            NUMONYX_M45P10E = 16,
            SPANSION_S25FL204K = 17,
            SST_SST25VF010 = 18,
            SST_SST25VF016 = 19,
            SST_SST25VF040 = 20,
            ST_M25PE10 = 3,
            ST_M25PE20 = 4,
            WINBOND_W25X10 = 21,
            WINBOND_W25X20 = 22,
            WINBOND_W25X40 = 6,

            SST_25VF016b = 101,
            ADESTO_AT25SF041 = 102,

            SST_26F064b = 103,

            TI_TIVA = 108,

            fiManufacturerSpecific = 255,
        }
        
        public const string flashLibTraceCategory = "FLASHLIB-COMMAND";
        /// <summary>
        /// HexWriter traces only when this switch is at Verbose level, and it writes under the
        /// category above.
        /// </summary>
        public static TraceSwitch flashLibSwitch = new TraceSwitch("FlashLibCommand", "Traces FlashLib commands.");
    }
}
