/*
 * Abstract base for the remote instrument drivers. It holds the LF terminator and the IEEE 488.2
 * event-status and status-byte bit masks shared across instruments, and it declares the contract a
 * driver fills in. That contract is a debug switch, a millisecond timeout, Open and Close around a
 * device session, text and IEEE block sends, and Receive.
 */
namespace SignalStudio.IO.Driver
{
    /* リモートインタフェース上位基本機能モジュール */
    internal abstract class IO_Interface
    {


        internal const byte GPIB_CODE_LF = 0x0a;  //  The Keysight coding data terminator[LF]
        /// <summary>
        /// Alias of the LF code, so the line terminator and the block terminator are the same byte.
        /// </summary>
        internal const byte GPIB_CODE_EOL = GPIB_CODE_LF;


        // 機種共通状態定数
        internal const uint GPIB_ESR_PON = 1 << 7;  // 標準イベントステータス“パワーオン”ビット
        internal const uint GPIB_ESR_URQ = 1 << 6;  // 標準イベントステータス“ユーザ要求”ビット
        internal const uint GPIB_ESR_CMD = 1 << 5;  // 標準イベントステータス“コマンドエラー”ビット
        internal const uint GPIB_ESR_EXE = 1 << 4;  // 標準イベントステータス“実行エラー”ビット
        internal const uint GPIB_ESR_DDE = 1 << 3;  // 標準イベントステータス“デバイス依存エラー”ビット
        internal const uint GPIB_ESR_QYE = 1 << 2;  // 標準イベントステータス“クイエリエラー”ビット
        internal const uint GPIB_ESR_RQC = 1 << 1;  // 標準イベントステータス“要求コントロール”ビット
        internal const uint GPIB_ESR_OPC = 1 << 0;  // 標準イベントステータス“操作完了”ビット


        //Bit Weighting
        //ステータスバイト(STB)定数
        internal const uint GPIB_STB_BIT_OPR = 1 << 7;
        /// <summary>
        /// MSS and RQS are both bit 6: IEEE 488.2 reads this bit as RQS in a serial poll and as MSS
        /// in the *STB? reply.
        /// </summary>
        internal const uint GPIB_STB_BIT_MSS = 1 << 6;
        internal const uint GPIB_STB_BIT_RQS = 1 << 6;
        internal const uint GPIB_STB_BIT_ESB = 1 << 5;
        internal const uint GPIB_STB_BIT_MAV = 1 << 4;
        internal const uint GPIB_STB_BIT_DQB = 1 << 3;
        internal const uint GPIB_STB_BIT_EQB = 1 << 2;
        internal const uint GPIB_STB_BIT_USR1 = 1 << 1;
        internal const uint GPIB_STB_BIT_USR0 = 1 << 0;



        internal abstract bool Debug
        {
            get;
            set;
        }


        /// <summary>
        /// Timeout in milliseconds for I/O on the open session.
        /// </summary>
        internal abstract uint IoTimeout
        {
            get;
            set;
        }


        /// <summary>
        /// Returns true only when the device session is ready for sends.
        /// </summary>
        internal abstract bool Open(string deviceIdentifyName);
        internal abstract void Close();
        internal abstract bool SendCommand(string cmd);
        internal abstract string Receive();
        internal abstract bool SendIEEEBlockData(string cmd, byte[] data);


        internal IO_Interface()
        {
        }


    }
}
