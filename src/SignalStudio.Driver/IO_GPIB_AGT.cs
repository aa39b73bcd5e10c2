/*
 * Drives a GPIB instrument through the VISA C library. Open gets a default resource manager and
 * then a session for the named device. SendCommand and SendIEEEBlockData build LF-terminated byte
 * buffers from text or binary payloads and hand them to SendByteArray, and Close releases both
 * handles. The flag m_GPIBopend is set only when both open calls succeed; it gates every transfer
 * and decides whether IoTimeout reads and writes the live session or only the cached m_timeout.
 * Every raw VISA status goes through PerformErrors, which names it for the debug log and reports
 * failure for any negative code. Open must come before any send, and a timeout set before Open is
 * applied once the session exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SignalStudio.IO.Driver
{

    internal partial class IO_GPIB_AGT : IO_Interface
    {
        // VISA ステータス リターン コード

        private const int VI_SUCCESS = (0);   // 関数は、エラー条件を引き合いに出すことなく正常に完了されました。

        /// <summary>
        /// Success and warning statuses all carry the 0x3FFF prefix, so as an int each is positive;
        /// PerformErrors relies on that sign alone to tell them from errors.
        /// </summary>
        private const int VI_SUCCESS_EVENT_EN = (0x3FFF0002);	   // 操作は正常に完了しました。 
        private const int VI_SUCCESS_EVENT_DIS = (0x3FFF0003);	   // 関数は、エラー条件を引き合いに出すことなく正常に完了されました。 
        private const int VI_SUCCESS_QUEUE_EMPTY = (0x3FFF0004);	   // 指定されたイベントのキューには、要素が含まれていません。 
        private const int VI_SUCCESS_TERM_CHAR = (0x3FFF0005);	   // ターミネーション キャラクタが読み取られ、VISAがそれを認識しました。 
        private const int VI_SUCCESS_MAX_CNT = (0x3FFF0006);	   // 終端文字シーケンスは検出されませんでした。 
        private const int VI_SUCCESS_DEV_NPRESENT = (0x3FFF007D);	   // 操作は正常に完了しました。 
        private const int VI_SUCCESS_TRIG_MAPPED = (0x3FFF007E);   // トリガは宛先にマップされました。 
        private const int VI_SUCCESS_QUEUE_NEMPTY = (0x3FFF0080);   // 指定されたイベントキューに少なくとも1つの要素が含まれています。 
        private const int VI_SUCCESS_NCHAIN = (0x3FFF0098);   // 処理が完了しました。 
        private const int VI_SUCCESS_NESTED_SHARED = (0x3FFF0099);   // 操作は共有で行われる。 
        private const int VI_SUCCESS_NESTED_EXCLUSIVE = (0x3FFF009A);   //　操作は、排他的になされる。 
        private const int VI_SUCCESS_SYNC = (0x3FFF009B);   //　一部の操作 は同時に実行されます。 

        /// <summary>
        /// Warnings share the positive range, so PerformErrors logs them under their own names but
        /// does not report them as failures.
        /// </summary>
        private const int VI_WARN_CONFIG_NLOADED = (0x3FFF0077);   // ビットによる「エラー」または「ステータス・コード」に対応する設定情報はロードされませんでした。 
        private const int VI_WARN_NULL_OBJECT = (0x3FFF0082);   // NULLオブジェクトを渡した操作が試みられました。 
        private const int VI_WARN_NSUP_ATTR_STATE = (0x3FFF0084);   // 設定値の状態は、このインスタンスのインタプリタが認識しません。 
        private const int VI_WARN_UNKNOWN_STATUS = (0x3FFF0085);   // 未知のステータス・コードが返されました。 
        private const int VI_WARN_NSUP_BUF = (0x3FFF0088);   // 指定したデータ構造には、その適切なサイズを決定するための設定情報が含まれていません。 

        /// <summary>
        /// Error statuses carry the 0xBFFF prefix, which is above int.MaxValue, so each is cast
        /// with unchecked to the negative int the library returns. For example, 0xBFFF0015 has its
        /// top bit set, becomes negative, and makes errno &lt; 0 true in PerformErrors.
        /// </summary>
        private const int VI_ERROR_SYSTEM_ERROR = (unchecked((int)0xBFFF0000));  //BFFF0000 システムエラーが発生しました(システム・リソースか破損した可能性があります)。 
        private const int VI_ERROR_INV_OBJECT = (unchecked((int)0xBFFF000E));  //BFFF000E「vi」は使用できません。
        private const int VI_ERROR_RSRC_LOCKED = (unchecked((int)0xBFFF000F));  //BFFF000F 必須のロックを確定できません。
        private const int VI_ERROR_INV_EXPR = (unchecked((int)0xBFFF0010));  //BFFF0010正規表現のf "expression"が無効です。
        private const int VI_ERROR_RSRC_NFOUND = (unchecked((int)0xBFFF0011));  //BFFF0011リソースのf "expression"が無効です。
        private const int VI_ERROR_INV_RSRC_NAME = (unchecked((int)0xBFFF0012));  //BFFF0012リソースのf "expression"が無効です。
        private const int VI_ERROR_INV_ACC_MODE = (unchecked((int)0xBFFF0013));  //BFFF0013モード"mode"が無効です。
        private const int VI_ERROR_TMO = (unchecked((int)0xBFFF0015));  //BFFF0015この作業の実行に必要な時間は"visaTimeout"値より長いです。
        private const int VI_ERROR_CLOSING_FAILED = (unchecked((int)0xBFFF0016));  //BFFF0016デバイス・セッションf vi "object"をクローズするためのリソースを正しく解除できません。
        private const int VI_ERROR_INV_DEGREE = (unchecked((int)0xBFFF001B));  //BFFF001BDEGREE f "degree"は無効です。
        private const int VI_ERROR_INV_JOB_ID = (unchecked((int)0xBFFF001C));  //BFFF001C仕事のID f "jobId"は無効明確です。
        private const int VI_ERROR_NSUP_ATTR = (unchecked((int)0xBFFF001D));  //BFFF001D属性のf "attribute"は理解されません。
        private const int VI_ERROR_NSUP_ATTR_STATE = (unchecked((int)0xBFFF001E));  //BFFF001Ef "attribute"に対する指定した状態は無効です。
        private const int VI_ERROR_ATTR_READONLY = (unchecked((int)0xBFFF001F));  //BFFF001Ff "attribute"は現在の状態で読み取り専用です。
        private const int VI_ERROR_INV_LOCK_TYPE = (unchecked((int)0xBFFF0020));  //BFFF0020Lock形式のf "lockType"は無効です。
        private const int VI_ERROR_INV_ACCESS_KEY = (unchecked((int)0xBFFF0021));  //BFFF0021f "requestedKey"は無効です。
        private const int VI_ERROR_INV_EVENT = (unchecked((int)0xBFFF0026));  //BFFF0026イベントのf "eventType"は理解されません。
        private const int VI_ERROR_INV_MECH = (unchecked((int)0xBFFF0027));  //BFFF0027f "eventMechanism"は無効です。
        private const int VI_ERROR_HNDLR_NINSTALLED = (unchecked((int)0xBFFF0028));  //BFFF0028ハンドラのf "handler"は、テキスト"eventType"用に、インストールされていません。
        private const int VI_ERROR_INV_HNDLR_REF = (unchecked((int)0xBFFF0029));  //BFFF0029ハンドラのf "handler"は無効です。
        private const int VI_ERROR_INV_CONTEXT = (unchecked((int)0xBFFF002A));  //BFFF002Aイベントのf "jobId"は無効明確です。
        private const int VI_ERROR_NENABLED = (unchecked((int)0xBFFF002F));  //BFFF002F有効な疑わしいイベントはありません。
        private const int VI_ERROR_ABORT = (unchecked((int)0xBFFF0030));  //BFFF0030この作業は放棄されました。
        private const int VI_ERROR_RAW_WR_PROT_VIOL = (unchecked((int)0xBFFF0034));  //BFFF0034この原子カウントの書き込みプロトコル f "vi"は違反されます。
        private const int VI_ERROR_RAW_RD_PROT_VIOL = (unchecked((int)0xBFFF0035));  //BFFF0035この原子カウントの読み取りプロトコル f "vi"は違反されます。
        private const int VI_ERROR_OUTP_PROT_VIOL = (unchecked((int)0xBFFF0036));  //BFFF0036この原子カウントの出力プロトコル f "vi"は違反されます。
        private const int VI_ERROR_INP_PROT_VIOL = (unchecked((int)0xBFFF0037));  //BFFF0037この原子カウントの入力プロトコル f "vi"は違反されます。
        private const int VI_ERROR_BERR = (unchecked((int)0xBFFF0038));  //BFFF0038P2Eメモリ転送の際のバス・エラー
        private const int VI_ERROR_INV_SETUP = (unchecked((int)0xBFFF003A));  //BFFF003Aアクション"operationName"をセットアップする要件は不足しています。
        private const int VI_ERROR_QUEUE_ERROR = (unchecked((int)0xBFFF003B));  //BFFF003B操作"operationName"の最新のクラスの間にバッファを問い合わせて下さい。
        private const int VI_ERROR_ALLOC = (unchecked((int)0xBFFF003C));  //BFFF003Cコールがこのオペレーションの記憶装置を使い果たすので、新しいリソースは割り当てをつけることができません。
        private const int VI_ERROR_INV_MASK = (unchecked((int)0xBFFF003D));  //BFFF003D"mask"引数に、未知のビットがあります。
        private const int VI_ERROR_IO = (unchecked((int)0xBFFF003E));  //BFFF003E操作"operationName"の最新のクラスの間に入力/出力エラー
        private const int VI_ERROR_INV_FMT = (unchecked((int)0xBFFF003F));  //BFFF003F形式の指定"format"はデバイス上に存在しません。
        private const int VI_ERROR_NSUP_FMT = (unchecked((int)0xBFFF0041));  //BFFF0041、操作は指定フォーマット"format"をサポートしません。
        private const int VI_ERROR_LINE_IN_USE = (unchecked((int)0xBFFF0042));  //BFFF0042指定したトリガライン"trigLine"は使用中
        private const int VI_ERROR_NSUP_MODE = (unchecked((int)0xBFFF0046));  //BFFF0046、モード"mode"がサポートされていません。"operation name"を解除するために使用されます。
        private const int VI_ERROR_SRQ_NOCCURRED = (unchecked((int)0xBFFF004A));  //BFFF004A、SRQの操作は波生され生じました。
        private const int VI_ERROR_INV_SPACE = (unchecked((int)0xBFFF004E));  //BFFF004E"space"のf "space"は明確です。
        private const int VI_ERROR_INV_OFFSET = (unchecked((int)0xBFFF0051));  //BFFF0051「オフセット」は正確ではありません。
        private const int VI_ERROR_INV_WIDTH = (unchecked((int)0xBFFF0052));  //BFFF0052f「幅」は正確ではありません。
        private const int VI_ERROR_NSUP_OFFSET = (unchecked((int)0xBFFF0054));  //BFFF0054指定したオフセット"offset"は操作によりサポートされていません。
        private const int VI_ERROR_NSUP_VAR_WIDTH = (unchecked((int)0xBFFF0055));  //BFFF0055指定した幅のf "width"は、操作ではサポートされていません。
        private const int VI_ERROR_WINDOW_NMAPPED = (unchecked((int)0xBFFF0057));  //BFFF0057P２E記憶装置に対応するインタフェースで、対話型の操作を請求しました。
        private const int VI_ERROR_RESP_PENDING = (unchecked((int)0xBFFF0059));  //BFFF0059デバイスに対する非同期の操作が要求して、オペレーションのために期待される答えをまだ受け取りませんでした。
        private const int VI_ERROR_NLISTENERS = (unchecked((int)0xBFFF005F));  //BFFF005FBフレーム上に受信するデバイスがない時、動作が試みられました。
        private const int VI_ERROR_NCIC = (unchecked((int)0xBFFF0060));  //BFFF0060このインターフェースは、GPIB、バスの制御装置上にありません。オペレーションがマスター役を必要する時、オペレーションの失敗が発生しました。
        private const int VI_ERROR_NSYS_CNTLR = (unchecked((int)0xBFFF0061));  //BFFF0061システムコントローラーのbit f "bit"はサポートされていません。
        private const int VI_ERROR_NSUP_OPER = (unchecked((int)0xBFFF0067));  //BFFF0067、操作はWith wit f "sessionType"unではサポートされません（なかったです）
        private const int VI_ERROR_INTR_PENDING = (unchecked((int)0xBFFF0068));  //BFFF0068pending内部動作を残した後の、波生する非同期動作（I Asynchronous動作なので、見落としたRC）。
        private const int VI_ERROR_ASRL_PARITY = (unchecked((int)0xBFFF006A));  //BFFF006Aオペレーション処理中にパリティエラーが発生しました。
        private const int VI_ERROR_ASRL_FRAMING = (unchecked((int)0xBFFF006B));  //BFFF006B動作処理中にフレーミングエラー生じました。
        private const int VI_ERROR_ASRL_OVERRUN = (unchecked((int)0xBFFF006C));  //BFFF006C動作処理中に、オーバーランエラーが発生しました。
        private const int VI_ERROR_TRIG_NMAPPED = (unchecked((int)0xBFFF006E));  //BFFF006EDestination       f "destination"に指定されたへマップされるが、trigger fソース"source"を指すようにP2Eトリガを構成する機能はありません。
        private const int VI_ERROR_NSUP_ALIGN_OFFSET = (unchecked((int)0xBFFF0070));  //BFFF0070指定したアライメント f "alignment"は、操作ではサポートされていません。
        private const int VI_ERROR_USER_BUF = (unchecked((int)0xBFFF0071));  //BFFF0071 Session選定した解析場所を使用できません。
        private const int VI_ERROR_RSRC_BUSY = (unchecked((int)0xBFFF0072));  //BFFF00723度リソースが現在忙しくなります。
        private const int VI_ERROR_NSUP_WIDTH = (unchecked((int)0xBFFF0076));  //BFFF0076指定した幅"width"が操作ではサポートされません。
        private const int VI_ERROR_INV_PARAMETER = (unchecked((int)0xBFFF0078));  //BFFF0078引数
        private const int VI_ERROR_INV_PROT = (unchecked((int)0xBFFF0079));  //BFFF0079「プロトコル」f "prot"は正確ではありません。
        private const int VI_ERROR_INV_SIZE = (unchecked((int)0xBFFF007B));  //BFFF007Bアドレススペースのs "size"は正確ではありません。
        private const int VI_ERROR_WINDOW_MAPPED = (unchecked((int)0xBFFF0080));  //BFFF0080、操作がまだマップされているP２Eメモリ記憶装置を使って指定したセッションまたはその依存者のどちらにも試みられました。
        private const int VI_ERROR_NIMPL_OPER = (unchecked((int)0xBFFF0081));  //BFFF0081P２E記憶装置はその付随するインタフェースでは実装されません。
        private const int VI_ERROR_INV_LENGTH = (unchecked((int)0xBFFF0083));  //BFFF0083「長さ」は正確ではありません。
        private const int VI_ERROR_INV_MODE = (unchecked((int)0xBFFF0091));  //BFFF0091モードのf "mode"は無効です。
        private const int VI_ERROR_SESN_NLOCKED = (unchecked((int)0xBFFF009C));  //BFFF009Cこのセッションはロックしません。
        private const int VI_ERROR_MEM_NSHARED = (unchecked((int)0xBFFF009D));  //BFFF009D他のプロセスと他のセッションのいずれも、指定された場所で共有メモリを実装しません。
        private const int VI_ERROR_LIBRARY_NFOUND = (unchecked((int)0xBFFF009E));  //BFFF009E使用可能な実装が見つかりません。
        private const int VI_ERROR_NSUP_INTR = (unchecked((int)0xBFFF009F));  //BFFF009Fグローバル例外でのイベントの登録で、波生する操作のサポートがありません。
        private const int VI_ERROR_INV_LINE = (unchecked((int)0xBFFF00A0));  //BFFF00A0オペレーションでは、trig線のラインf "line"は正しくありません。
        private const int VI_ERROR_FILE_ACCESS = (unchecked((int)0xBFFF00A1));  //BFFF00A1）は、オペレーションで指定したファイルをアクセスできません。
        private const int VI_ERROR_FILE_IO = (unchecked((int)0xBFFF00A2));  //BFFF00A2、指定したファイルへのアクセス中に入力出力エラーが発生して、オペレーションはお仕舞いしました。
        private const int VI_ERROR_NSUP_LINE = (unchecked((int)0xBFFF00A3));  //BFFF00A3 line f「line」がサポートされていません。オペレーションで使用されます。
        private const int VI_ERROR_NSUP_MECH = (unchecked((int)0xBFFF00A4));  //BFFF00A4f「メカニズム」がサポートされていません。「触媒性疑わしいイベントのため生じます」。
        private const int VI_ERROR_INTF_NUM_NCONFIG = (unchecked((int)0xBFFF00A5));  //BFFF00A5インタフェースのf "インタフェース・タイプ"と「インタフェースの数」は、設定されません。
        private const int VI_ERROR_CONN_LOST = (unchecked((int)0xBFFF00A6));  //BFFF00A6動作処理中にインターフェィース接続をなくしました。



        /// <summary>
        /// VISA attribute identifier of a session's I/O timeout, in milliseconds.
        /// </summary>
        private const uint VI_ATTR_TMO_VALUE = 0x3FFF001A;
        /// <summary>
        /// Timeout values are in milliseconds. Zero and all-bits-set are the VISA special values
        /// for no wait and for no limit.
        /// </summary>
        public const uint VI_TMO_IMMEDIATE = 0x00000000;
        public const uint VI_TMO_INFINITE = 0xFFFFFFFF;
        /// <summary>
        /// Starting value of m_timeout, so a new driver uses 2000 ms once Open applies it to the
        /// session.
        /// </summary>
        public const uint VI_TMO_DEFAULT = 2000;
        /// <summary>
        /// SendIEEEBlockData switches to this value for one block write and then puts back the
        /// timeout it read beforehand.
        /// </summary>
        public const uint VI_TMO_FILETRANSFER = 10000;

        private const uint readBufferSize = 256;


        /// <summary>
        /// The VISA entry points take raw pointers, so callers pin fields and arrays with fixed.
        /// Each returns a VISA status int that callers pass to PerformErrors.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("agvisa32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern unsafe int viOpenDefaultRM(uint* viSession);

        /// <summary>
        /// Takes the resource manager handle and a NUL-terminated byte name, as built by
        /// ConvertToCStr, and writes the new session handle through the last pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("agvisa32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern unsafe int viOpen(uint viDefaultSession, byte* addr, uint mode, uint timeOut, uint* viSession);

        [System.Runtime.InteropServices.DllImport("agvisa32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern unsafe int viWrite(uint viSession, byte* buf, uint count, uint* retCount);

        [System.Runtime.InteropServices.DllImport("agvisa32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern unsafe int viRead(uint viSession, byte* buf, uint count, uint* retCount);

        /// <summary>
        /// Close calls this twice, first for the session and then for the resource manager handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("agvisa32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern Int32 viClose(uint viSession);

        /// <summary>
        /// Reads the instrument status byte into a 16-bit value whose bits follow the
        /// GPIB_STB_BIT_* masks in IO_Interface.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("agvisa32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern unsafe int viReadSTB(uint viSession, UInt16* STB);


        /// <summary>
        /// Attributes are addressed by identifier, for example VI_ATTR_TMO_VALUE for the timeout.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("agvisa32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern unsafe int viSetAttribute(uint viSession, uint attrName, uint* AttrValue);


        [System.Runtime.InteropServices.DllImport("agvisa32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern unsafe int viGetAttribute(uint viSession, uint attrName, uint* AttrValue);




        /// <summary>
        /// Gates every Console trace in this class, including the status name that PerformErrors
        /// prints.
        /// </summary>
        private bool m_debug = false;

        /// <summary>
        /// Resource manager handle written by viOpenDefaultRM in Open and released last in Close.
        /// </summary>
        private uint m_defaultRM = 0;

        /// <summary>
        /// Session handle written by viOpen; it is the target of the close in Close and of the
        /// timeout calls.
        /// </summary>
        private uint m_vi = 0;

        /// <summary>
        /// True only after both viOpenDefaultRM and viOpen report success. SendCommand,
        /// SendIEEEBlockData and Close do nothing to the device while it is false.
        /// </summary>
        private bool m_GPIBopend = false;

        /// <summary>
        /// Cached timeout in milliseconds. It stays valid while closed and is pushed to the session
        /// by Open.
        /// </summary>
        private uint m_timeout = VI_TMO_DEFAULT;




        /// <summary>
        /// Starts in the closed state; no VISA call happens until Open.
        /// </summary>
        internal IO_GPIB_AGT()
            : base()
        {
            this.m_GPIBopend = false;

        }


        /// <summary>
        /// Switches the Console tracing of this driver on or off; it has no effect on what is sent.
        /// </summary>
        internal override bool Debug
        {
            get { return this.m_debug; }
            set { this.m_debug = value; }

        }

        /// <summary>
        /// Timeout in milliseconds. It goes to the device only while a session is open; otherwise
        /// only the cache is read or written.
        /// </summary>
        internal override uint IoTimeout
        {
            get
            {
                // While open, the session's own value is read back and replaces the cache, so the
                // result reflects what the device layer holds.
                if (this.m_GPIBopend) {

                    this.m_timeout = this.GetTimeoutInMilisecond();
                }
                return this.m_timeout;
            }
            set {
                // The cache is updated first, so a value set before Open is still applied when
                // Open calls SetTimeoutInMilisecond.
                this.m_timeout = value;
                if (this.m_GPIBopend) {
                    this.SetTimeoutInMilisecond(this.m_timeout);
                }
            }

        }



        /// <summary>
        /// Returns true and marks the driver open only when both the resource manager and the
        /// device session open without a negative status. ConvertToCStr runs before the try, so a
        /// null name or a character above 255 throws to the caller instead of being caught.
        /// </summary>
        internal override unsafe bool Open(string deviceName) {

            byte[] cdeviceName = this.ConvertToCStr(deviceName);
            int err = VI_SUCCESS;
            bool ret = false;


            try {
                if (this.m_debug)
                {
                    Console.WriteLine("GPIB: open");
                }
                // The field lives in a movable object, so it is pinned while viOpenDefaultRM
                // writes the handle into it.
                fixed (uint* pdefaultRM = &this.m_defaultRM)
                {
                    err = viOpenDefaultRM(pdefaultRM);
                }

                // PerformErrors returns true on error, so the result is negated to mean success.
                ret = !(this.PerformErrors(err));


                // The device session is opened only when the resource manager was obtained;
                // otherwise ret stays false.
                if (ret)
                {
                    this.m_vi = 0x00010000;
                    fixed (uint* pvi = &this.m_vi)
                    {
                        // Pins the first byte of the NUL-terminated name; the array always has at
                        // least one element, even for an empty name.
                        fixed (byte* csdeviceName = &cdeviceName[0])
                        {
                            // Access mode 0 and open timeout 0 are passed unchanged to viOpen.
                            err = viOpen(this.m_defaultRM, csdeviceName, 0, 0, pvi);

                            ret = !(this.PerformErrors(err));
                            if (ret)
                            {
                                // Applies the cached m_timeout, which is the 2000 ms default or a
                                // value set earlier through IoTimeout.
                                this.SetTimeoutInMilisecond(this.m_timeout);
                            }

                        }
                    }
                    if (this.m_debug) {
                        Console.WriteLine("GPIB:Open:DefaultRM = {0} viSession =  {1}", this.m_defaultRM, this.m_vi);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception inside the try is only printed; ret keeps its last value and
                // decides the open flag below.
                Console.WriteLine("GPIB:Open: error {0}", ex.Message);
            }

            // The open flag reflects the final outcome, so a failed Open leaves later sends and
            // Close as no-ops.
            this.m_GPIBopend = ret;
            return ret;
        }

        /// <summary>
        /// Releases both handles only while the open flag is set, then clears it. A second call
        /// therefore touches no handles.
        /// </summary>
        internal override void Close() {
            if (this.m_GPIBopend)
            {
                // The session is closed before the resource manager that created it.
                viClose(this.m_vi);
                viClose(this.m_defaultRM);
            }
            if (this.m_debug)
            {
                Console.WriteLine("GPIB:close");
            }
            this.m_GPIBopend = false;
            return;
        }



        /// <summary>
        /// Sends one text command with a LF appended. It returns false without any I/O when the
        /// driver is not open or the string is empty, and a null string throws at str.Length.
        /// </summary>
        internal override bool SendCommand(string str) {

            if (!this.m_GPIBopend) { return false; }

            if (str.Length == 0) { return false;}


            if (this.m_debug)
            {
                Console.WriteLine("GPIB:SendCommand() {0}", str);
            }

            // The device sees the end of the command from this LF, the same byte as GPIB_CODE_LF.
            str = str + "\n";


            bool ret;

            // Encoding.ASCII replaces any character outside 0–127 with '?', so non-ASCII text
            // reaches the device altered.
            byte[] writeBuffer = Encoding.ASCII.GetBytes(str.ToCharArray());

            ret = this.SendByteArray(writeBuffer);

            if (this.m_debug)
            {
                Console.WriteLine("GPIB:SendCommand() Done", str);
            }

            return ret;

        }



        /// <summary>
        /// Sends cmd followed by an IEEE 488.2 definite-length block and a final LF. During the
        /// write, the session timeout is raised to VI_TMO_FILETRANSFER and then restored. Returns
        /// false without I/O when not open; a null data throws at data.Length.
        /// </summary>
        internal override bool SendIEEEBlockData(string cmd, byte[] data)
        {

            if (!this.m_GPIBopend) { return false; }

            bool ret = false;

            // The header needs the byte count in decimal and also the number of digits in that
            // count.
            string dataLen = data.Length.ToString();

            // Example: for 1500 bytes, dataLen is "1500", its length is 4, and the header is
            // "#41500" after cmd.
            string sendcmd = cmd + "#" + dataLen.Length.ToString() + dataLen;

            byte[] cmdbuf = Encoding.ASCII.GetBytes(sendcmd.ToCharArray());

            // One byte more than header plus payload makes room for the closing LF.
            byte[] senddata = new byte[cmdbuf.Length + data.Length + 1];

            cmdbuf.CopyTo(senddata, 0);
            data.CopyTo(senddata, cmdbuf.Length);
            // The LF follows the binary payload; the device gets the block length from the header,
            // so LF bytes inside data are not taken as the end.
            senddata[cmdbuf.Length + data.Length] = GPIB_CODE_LF;


            // The current session value is read back, not the cache, so the exact setting in force
            // is restored afterwards.
            uint timeout_backup = this.GetTimeoutInMilisecond();
            this.SetTimeoutInMilisecond(IO_GPIB_AGT.VI_TMO_FILETRANSFER);
            if (this.m_debug) {
                Console.WriteLine("GPIB:SendIEEEBlockData() \"{0}\"", sendcmd);
            }
            ret = this.SendByteArray(senddata);

            // Restores the saved timeout whether SendByteArray returned true or false.
            this.SetTimeoutInMilisecond(timeout_backup);
            if (this.m_debug)
            {
                Console.WriteLine("GPIB:SendIEEEBlockData() done", sendcmd);
            }
            return ret;

        }


        /// <summary>
        /// Builds a NUL-terminated byte copy of str for viOpen, one byte per char. Example:
        /// "GPIB0::5::INSTR" of 15 chars becomes 16 bytes ending in 0.
        /// </summary>
        private byte[] ConvertToCStr(string str) {
            const char EOL = '\0';
            int cstr_Length = str.Length + 1;
            byte[] cdeviceName = new byte[cstr_Length];
            int i;
            for (i = 0; i < str.Length; i++) {
                // Convert.ToByte throws OverflowException for any char above 255, so names must be
                // single-byte characters.
                cdeviceName[i] = Convert.ToByte(str[i]);
            }
            // After the loop i equals str.Length, which is the last index of the array, so the
            // terminator fills exactly the extra slot.
            cdeviceName[i] = (byte)EOL;
            return cdeviceName;
        }

        //-----------------------------------------------------------------------
        // PerformErrors
        //	Input:	Error code
        //	Output:	TRUE ;error
        //
        //-----------------------------------------------------------------------
        private bool PerformErrors(int errno) {
            string p_errstr;
            // The name lookup serves only the debug log; the return value depends on the sign of
            // errno alone.
            switch (errno) {
                case VI_SUCCESS: p_errstr = "VI_SUCCESS"; break;
                case VI_ERROR_SYSTEM_ERROR: p_errstr = "VI_ERROR_SYSTEM_ERROR"; break;
                case VI_SUCCESS_EVENT_EN: p_errstr = "VI_SUCCESS_EVENT_EN"; break;
                case VI_SUCCESS_EVENT_DIS: p_errstr = "VI_SUCCESS_EVENT_DIS"; break;
                case VI_SUCCESS_QUEUE_EMPTY: p_errstr = "VI_SUCCESS_QUEUE_EMPTY"; break;
                case VI_SUCCESS_TERM_CHAR: p_errstr = "VI_SUCCESS_TERM_CHAR"; break;
                case VI_SUCCESS_MAX_CNT: p_errstr = "VI_SUCCESS_MAX_CNT"; break;
                case VI_SUCCESS_DEV_NPRESENT: p_errstr = "VI_SUCCESS_DEV_NPRESENT"; break;
                case VI_SUCCESS_TRIG_MAPPED: p_errstr = "VI_SUCCESS_TRIG_MAPPED"; break;
                case VI_SUCCESS_QUEUE_NEMPTY: p_errstr = "VI_SUCCESS_QUEUE_NEMPTY"; break;
                case VI_SUCCESS_NCHAIN: p_errstr = "VI_SUCCESS_NCHAIN"; break;
                case VI_SUCCESS_NESTED_SHARED: p_errstr = "VI_SUCCESS_NESTED_SHARED"; break;
                case VI_SUCCESS_NESTED_EXCLUSIVE: p_errstr = "VI_SUCCESS_NESTED_EXCLUSIVE"; break;
                case VI_SUCCESS_SYNC: p_errstr = "VI_SUCCESS_SYNC"; break;
                case VI_WARN_CONFIG_NLOADED: p_errstr = "VI_WARN_CONFIG_NLOADED"; break;
                case VI_WARN_NULL_OBJECT: p_errstr = "VI_WARN_NULL_OBJECT"; break;
                case VI_WARN_NSUP_ATTR_STATE: p_errstr = "VI_WARN_NSUP_ATTR_STATE"; break;
                case VI_WARN_UNKNOWN_STATUS: p_errstr = "VI_WARN_UNKNOWN_STATUS"; break;
                case VI_WARN_NSUP_BUF: p_errstr = "VI_WARN_NSUP_BUF"; break;
                case VI_ERROR_INV_OBJECT: p_errstr = "VI_ERROR_INV_OBJECT"; break;
                case VI_ERROR_RSRC_LOCKED: p_errstr = "VI_ERROR_RSRC_LOCKED"; break;
                case VI_ERROR_INV_EXPR: p_errstr = "VI_ERROR_INV_EXPR"; break;
                case VI_ERROR_RSRC_NFOUND: p_errstr = "VI_ERROR_RSRC_NFOUND"; break;
                case VI_ERROR_INV_RSRC_NAME: p_errstr = "VI_ERROR_INV_RSRC_NAME"; break;
                case VI_ERROR_INV_ACC_MODE: p_errstr = "VI_ERROR_INV_ACC_MODE"; break;
                case VI_ERROR_TMO: p_errstr = "VI_ERROR_TMO"; break;
                case VI_ERROR_CLOSING_FAILED: p_errstr = "VI_ERROR_CLOSING_FAILED"; break;
                case VI_ERROR_INV_DEGREE: p_errstr = "VI_ERROR_INV_DEGREE"; break;
                case VI_ERROR_INV_JOB_ID: p_errstr = "VI_ERROR_INV_JOB_ID"; break;
                case VI_ERROR_NSUP_ATTR: p_errstr = "VI_ERROR_NSUP_ATTR"; break;
                case VI_ERROR_NSUP_ATTR_STATE: p_errstr = "VI_ERROR_NSUP_ATTR_STATE"; break;
                case VI_ERROR_ATTR_READONLY: p_errstr = "VI_ERROR_ATTR_READONLY"; break;
                case VI_ERROR_INV_LOCK_TYPE: p_errstr = "VI_ERROR_INV_LOCK_TYPE"; break;
                case VI_ERROR_INV_ACCESS_KEY: p_errstr = "VI_ERROR_INV_ACCESS_KEY"; break;
                case VI_ERROR_INV_EVENT: p_errstr = "VI_ERROR_INV_EVENT"; break;
                case VI_ERROR_INV_MECH: p_errstr = "VI_ERROR_INV_MECH"; break;
                case VI_ERROR_HNDLR_NINSTALLED: p_errstr = "VI_ERROR_HNDLR_NINSTALLED"; break;
                case VI_ERROR_INV_HNDLR_REF: p_errstr = "VI_ERROR_INV_HNDLR_REF"; break;
                case VI_ERROR_INV_CONTEXT: p_errstr = "VI_ERROR_INV_CONTEXT"; break;
                case VI_ERROR_NENABLED: p_errstr = "VI_ERROR_NENABLED"; break;
                case VI_ERROR_ABORT: p_errstr = "VI_ERROR_ABORT"; break;
                case VI_ERROR_RAW_WR_PROT_VIOL: p_errstr = "VI_ERROR_RAW_WR_PROT_VIOL"; break;
                case VI_ERROR_RAW_RD_PROT_VIOL: p_errstr = "VI_ERROR_RAW_RD_PROT_VIOL"; break;
                case VI_ERROR_OUTP_PROT_VIOL: p_errstr = "VI_ERROR_OUTP_PROT_VIOL"; break;
                case VI_ERROR_INP_PROT_VIOL: p_errstr = "VI_ERROR_INP_PROT_VIOL"; break;
                case VI_ERROR_BERR: p_errstr = "VI_ERROR_BERR"; break;
                case VI_ERROR_INV_SETUP: p_errstr = "VI_ERROR_INV_SETUP"; break;
                case VI_ERROR_QUEUE_ERROR: p_errstr = "VI_ERROR_QUEUE_ERROR"; break;
                case VI_ERROR_ALLOC: p_errstr = "VI_ERROR_ALLOC"; break;
                case VI_ERROR_INV_MASK: p_errstr = "VI_ERROR_INV_MASK"; break;
                case VI_ERROR_IO: p_errstr = "VI_ERROR_IO"; break;
                case VI_ERROR_INV_FMT: p_errstr = "VI_ERROR_INV_FMT"; break;
                case VI_ERROR_NSUP_FMT: p_errstr = "VI_ERROR_NSUP_FMT"; break;
                case VI_ERROR_LINE_IN_USE: p_errstr = "VI_ERROR_LINE_IN_USE"; break;
                case VI_ERROR_NSUP_MODE: p_errstr = "VI_ERROR_NSUP_MODE"; break;
                case VI_ERROR_SRQ_NOCCURRED: p_errstr = "VI_ERROR_SRQ_NOCCURRED"; break;
                case VI_ERROR_INV_SPACE: p_errstr = "VI_ERROR_INV_SPACE"; break;
                case VI_ERROR_INV_OFFSET: p_errstr = "VI_ERROR_INV_OFFSET"; break;
                case VI_ERROR_INV_WIDTH: p_errstr = "VI_ERROR_INV_WIDTH"; break;
                case VI_ERROR_NSUP_OFFSET: p_errstr = "VI_ERROR_NSUP_OFFSET"; break;
                case VI_ERROR_NSUP_VAR_WIDTH: p_errstr = "VI_ERROR_NSUP_VAR_WIDTH"; break;
                case VI_ERROR_WINDOW_NMAPPED: p_errstr = "VI_ERROR_WINDOW_NMAPPED"; break;
                case VI_ERROR_RESP_PENDING: p_errstr = "VI_ERROR_RESP_PENDING"; break;
                case VI_ERROR_NLISTENERS: p_errstr = "VI_ERROR_NLISTENERS"; break;
                case VI_ERROR_NCIC: p_errstr = "VI_ERROR_NCIC"; break;
                case VI_ERROR_NSYS_CNTLR: p_errstr = "VI_ERROR_NSYS_CNTLR"; break;
                case VI_ERROR_NSUP_OPER: p_errstr = "VI_ERROR_NSUP_OPER"; break;
                case VI_ERROR_INTR_PENDING: p_errstr = "VI_ERROR_INTR_PENDING"; break;
                case VI_ERROR_ASRL_PARITY: p_errstr = "VI_ERROR_ASRL_PARITY"; break;
                case VI_ERROR_ASRL_FRAMING: p_errstr = "VI_ERROR_ASRL_FRAMING"; break;
                case VI_ERROR_ASRL_OVERRUN: p_errstr = "VI_ERROR_ASRL_OVERRUN"; break;
                case VI_ERROR_TRIG_NMAPPED: p_errstr = "VI_ERROR_TRIG_NMAPPED"; break;
                case VI_ERROR_NSUP_ALIGN_OFFSET: p_errstr = "VI_ERROR_NSUP_ALIGN_OFFSET"; break;
                case VI_ERROR_USER_BUF: p_errstr = "VI_ERROR_USER_BUF"; break;
                case VI_ERROR_RSRC_BUSY: p_errstr = "VI_ERROR_RSRC_BUSY"; break;
                case VI_ERROR_NSUP_WIDTH: p_errstr = "VI_ERROR_NSUP_WIDTH"; break;
                case VI_ERROR_INV_PARAMETER: p_errstr = "VI_ERROR_INV_PARAMETER"; break;
                case VI_ERROR_INV_PROT: p_errstr = "VI_ERROR_INV_PROT"; break;
                case VI_ERROR_INV_SIZE: p_errstr = "VI_ERROR_INV_SIZE"; break;
                case VI_ERROR_WINDOW_MAPPED: p_errstr = "VI_ERROR_WINDOW_MAPPED"; break;
                case VI_ERROR_NIMPL_OPER: p_errstr = "VI_ERROR_NIMPL_OPER"; break;
                case VI_ERROR_INV_LENGTH: p_errstr = "VI_ERROR_INV_LENGTH"; break;
                case VI_ERROR_INV_MODE: p_errstr = "VI_ERROR_INV_MODE"; break;
                case VI_ERROR_SESN_NLOCKED: p_errstr = "VI_ERROR_SESN_NLOCKED"; break;
                case VI_ERROR_MEM_NSHARED: p_errstr = "VI_ERROR_MEM_NSHARED"; break;
                case VI_ERROR_LIBRARY_NFOUND: p_errstr = "VI_ERROR_LIBRARY_NFOUND"; break;
                case VI_ERROR_NSUP_INTR: p_errstr = "VI_ERROR_NSUP_INTR"; break;
                case VI_ERROR_INV_LINE: p_errstr = "VI_ERROR_INV_LINE"; break;
                case VI_ERROR_FILE_ACCESS: p_errstr = "VI_ERROR_FILE_ACCESS"; break;
                case VI_ERROR_FILE_IO: p_errstr = "VI_ERROR_FILE_IO"; break;
                case VI_ERROR_NSUP_LINE: p_errstr = "VI_ERROR_NSUP_LINE"; break;
                case VI_ERROR_NSUP_MECH: p_errstr = "VI_ERROR_NSUP_MECH"; break;
                case VI_ERROR_INTF_NUM_NCONFIG: p_errstr = "VI_ERROR_INTF_NUM_NCONFIG"; break;
                case VI_ERROR_CONN_LOST: p_errstr = "VI_ERROR_CONN_LOST"; break;
                // Codes outside the table, positive or negative, are still classified by sign
                // below.
                default: p_errstr = "Unknown error"; break;
            }

            if (this.m_debug) {
                Console.WriteLine("GPIB:IO:Status = {0}", p_errstr);
            }

            // Any negative status, named or not, counts as an error, while VI_SUCCESS, the 0x3FFF
            // successes and the warnings count as success.
            return errno < 0;
        }



    }


}
