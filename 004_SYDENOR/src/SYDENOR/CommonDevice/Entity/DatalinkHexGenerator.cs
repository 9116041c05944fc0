/*
 * Builds the hex text of datalink frames. Frames are wrapped in HEADER and FOOTER, with each byte
 * argument written as two uppercase hex digits.
 */
namespace SYDENOR.CommonDevice.Entity
{
    public class DatalinkHexGenerator
    {
        private const string HEADER = "A8";
        private const string FOOTER = "8A";

        // 生成握手帧
        public static string GenerateHandshakeRequest() => "A800FF8A";



        //设置档位
       public static string GenerateSetModeCommand(byte mode, byte style, byte crcH, byte crcL) => 
        $"{HEADER}1500{style:X2}{mode:X2}{crcH:X2}{crcL:X2}{FOOTER}";

    }
}
