/*
 * Signs, timestamps and verifies business data through COM signing, timestamp and verification
 * engines, behind the DefaultCADevice contract. Signing, timestamping, signature verification,
 * certificate and picture calls first go through CheckUserLogin. That method either reuses a
 * cached certificate session or opens a modal login dialog, then copies the dialog's certificate
 * id, Base64 certificate, validity dates, seal picture and id number into instance fields. Array
 * and byte overloads funnel into the single-string overloads, so user prompts and error dialogs
 * come from there. Failures show a message box and return null or false; the byte overloads
 * instead wrap thrown exceptions in CABizException.
 */
using CNISClient.CA.CAInterface.Device;
using CNISClient.CA.CAInterface.Ex;
using log4net;
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;


namespace CNISClient.CA.CABJCAImpl
{
    /// <summary>
    /// Each instance owns its own COM engines and its own cached login, so two instances keep
    /// separate sessions and each prompts for its own login.
    /// </summary>
    public class BJCADevice : DefaultCADevice
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(BJCADevice));


         // 离线验签
        BJCA_SVS_CLIENTCOMLib.BJCASVSEngine svs = new BJCA_SVS_CLIENTCOMLib.BJCASVSEngine();
         // 初始化时间戳类
        BJCA_TS_CLIENTCOMLib.BJCATSEngine ts = new BJCA_TS_CLIENTCOMLib.BJCATSEngine();
        // 初始化取图类
        GETKEYPICLib.GetPic pic = new GETKEYPICLib.GetPic();
        // 初始化XTXAPP类
        XTXAppCOMLib.XTXApp xtxapp = new XTXAppCOMLib.XTXApp();




        /// <summary>
        /// The fields below form the login cache and are written only by CheckUserLogin. strCertId
        /// and strEmpIdNo decide whether a new login is needed. strUserCert and strPicBase64 are
        /// handed back by the signing, certificate and picture methods.
        /// </summary>
        private string strCertId;
        private string strUserCert;
        private string strCertvalidDateStart;
        private string strCertvalidDateEnd;
        private string strPicBase64;
        private string strEmpName;
        private string strEmpIdNo;

        /// <summary>
        /// Takes no part in setup or teardown. The COM engines are created by the field
        /// initializers when the instance is constructed, and Close leaves them untouched.
        /// </summary>
        public override void Init(string xmlParams)
        {

        }

        public override void Close()
        {

        }

        /**
         * 业务签名,传入的数据不是二进制包数据的直接使用该方法,其他传入格式使用getSignResult(byte[] data)
         * 
         * @param data
         *            待签名数据
         * @param dataPk
         *            待签名数据业务主键
         * @param dataOwner
         *            待签名数据业务对象
         * @param dataDesc
         *            待签名数据业务描述
         * @param empName
         *            持有者姓名
         * @param empIdNo
         *            持有者证件号码
         * @param userId
         *            用户ID
         * @return 签名/验签实体
         * @throws Exception
         */
        public override SignResult Signature(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            // An empty or null original is rejected before any login prompt, so the user is not
            // asked to log in for nothing.
            if (string.IsNullOrEmpty(data))
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }

            // 检查登录
            if (!CheckUserLogin(empName, empIdNo))
            {
                // Login was cancelled or produced no seal picture; the caller gets null with no
                // further message here.
                return null;
            }

            // 签名原文为Base64编码(签名原文必须为Base64编码格式的数据,并且Base64编码
            // 之后数据不能超过2048个字符,该前提使用证书算法签名,如果使用国密证书相应的进行放大)
            // 使用证书私钥进行Pkcs1格式签名,返回签名后的Base64编码
            string signature = xtxapp.SOF_SignData(strCertId, data);

            // The engine reports failure as an empty or null string, not an exception. Its last
            // error message is appended so the user sees the reason.
            if (signature == null || signature == "")
            {
               
                MessageBox.Show("客户端签名失败，调用北京CA的SOF_SignData返回数据为空, " + xtxapp.SOF_GetLastErrMsg(), "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }

            // 返回签名结果
            return new SignResult()
            {
                dataPk = dataPk,
                dataOwner = dataOwner,
                dataDesc = dataDesc,
                userId = userId,
                signSn = "",
                certSn = strCertId,
                signCert = strUserCert,
                signature = signature
            };
            
        }

        /// <summary>
        /// 业务签名
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataPk"></param>
        /// <param name="dataOwner"></param>
        /// <param name="dataDesc"></param>
        /// <param name="empName"></param>
        /// <param name="empIdNo"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override SignResult[] Signature(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId)
        {
            // Only data is checked for null here; dataPk, dataOwner and dataDesc must be non-null
            // and, when data has items, hold at least one element each.
            if (data == null)
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }

            // 签名结果
            SignResult[] signResults = new SignResult[data.Length];

            // 循环调用Signature进行签名
            for (int i = 0; i < data.Length; i++)
            {
                // Metadata arrays shorter than data fall back to their first element. With three
                // data items and a one-element dataPk, all three results get dataPk[0]. A failed
                // item leaves null in its slot, shows its own message box, and the loop goes on to
                // the next item.
                signResults[i] = Signature(
                    data[i],
                    dataPk.Length > i ? dataPk[i] : dataPk[0],
                    dataOwner.Length > i ? dataOwner[i] : dataOwner[0],
                    dataDesc.Length > i ? dataDesc[i] : dataDesc[0],
                    empName, empIdNo, userId
                );
            }

            return signResults;
        }

        /**
         * 业务签名,传入的数据是二进制数据的使用该方法
         * 
         * @param data
         *            待签名数据
         * @param dataPk
         *            待签名数据业务主键
         * @param dataOwner
         *            待签名数据业务对象
         * @param dataDesc
         *            待签名数据业务描述
         * @param empName
         *            持有者姓名
         * @param empIdNo
         *            持有者证件号码
         * @param userId
         *            用户ID
         * @return 签名/验签实体
         * @throws Exception
         */
        public override SignResult Signature(byte[] data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            try
            {
                // Bytes are decoded as UTF-8 and signed as text. Any exception, including from a
                // null array, is rethrown as CABizException with the original as inner exception.
                return this.Signature(System.Text.Encoding.UTF8.GetString(data), dataPk, dataOwner, dataDesc, empName, empIdNo, userId);
            }
            catch (Exception e)
            {
                throw new CABizException("对数据进行签名发生异常", e);
            }
        }

        /**
         * 业务签名并加时间戳,传入的数据不是二进制包数据的直接使用该方法,其他传入格式使用
         * getSignResult(byte[] data)
         * 
         * @param data
         *            待签名数据
         * @param dataPk
         *            待签名数据业务主le键
         * @param dataOwner
         *            待签名数据业务对象
         * @param dataDesc
         *            待签名数据业务描述
         * @param empName
         *            持有者姓名
         * @param empIdNo
         *            持有者证件号码
         * @param userId
         *            用户ID
         * @return 签名/验签实体
         * @throws Exception
         */
        public override SignResult SignatureAndTimestamp(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            // Signing runs first, so the login check (and any dialog) happens there. The later
            // Timestamp call then normally finds the cached session.
            SignResult signResult = this.Signature(data, dataPk, dataOwner, dataDesc, empName, empIdNo, userId);

            if (signResult == null)
            {
                return null;
            }

            // The timestamp is taken over the same original data, not over the signature value.
            SignResult tsSignResult = this.Timestamp(data, empName, empIdNo, userId);

            if (tsSignResult == null)
            {
                return null;
            }

            // Only the timestamp field is copied; all other fields come from the signature result.
            signResult.timestamp = tsSignResult.timestamp;

            return signResult;
        }

        /// <summary>
        /// 业务签名并加时间戳
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataPk"></param>
        /// <param name="dataOwner"></param>
        /// <param name="dataDesc"></param>
        /// <param name="empName"></param>
        /// <param name="empIdNo"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override SignResult[] SignatureAndTimestamp(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId)
        {
            // Uses the same first-element fallback for short metadata arrays as the array
            // Signature overload. A failed item stays null in the result.
            SignResult[] signResults = new SignResult[data.Length];

            for (int i = 0; i < data.Length; i++)
            {
                signResults[i] = this.SignatureAndTimestamp(
                    data[i],
                    dataPk.Length > i ? dataPk[i] : dataPk[0],
                    dataOwner.Length > i ? dataOwner[i] : dataOwner[0],
                    dataDesc.Length > i ? dataDesc[i] : dataDesc[0],
                    empName, empIdNo, userId
                );
            }

            return signResults;
        }

        /**
         * 获取时间戳
         * 
         * @param data
         *            待盖时间戳的数据
         * @param empName
         *            持有者姓名
         * @param empIdNo
         *            持有者证件号码
         * @param userId
         *            用户ID
         * @return 时间戳加盖后的 Base64 字符串
         * @throws Exception
         */
        public override SignResult Timestamp(string data, string empName, string empIdNo, string userId)
        {
            if (string.IsNullOrEmpty(data))
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }

            // 检查登录
            if (!CheckUserLogin(empName, empIdNo))
            {
                return null;
            }

            log.Info("准备调用CreateTSByOriginalData: " + data);
            // The engine returns an empty or null string on failure; GetLastError supplies the
            // detail for both the dialog and the log.
            string timestamp = ts.CreateTSByOriginalData(data);
            log.Info("调用CreateTSByOriginalData返回: " + timestamp);
            if (timestamp == null || timestamp == "")
            {
                string error = "加盖时间戳失败, 调用北京CA的CreateTSByOriginalData接口没有返回数据, " + ts.GetLastError();
                MessageBox.Show(error, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                log.Error(error);
                return null;
            }

            // Only timestamp is filled; SignatureAndTimestamp merges it into the signature result.
            return new SignResult()
            {
                timestamp = timestamp
            };
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <param name="data"></param>
        /// <param name="empName"></param>
        /// <param name="empIdNo"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override SignResult[] Timestamp(string[] data, string empName, string empIdNo, string userId)
        {
            // Items are stamped one by one, each with its own login check and error dialog. Null
            // slots mark items that failed.
            if (data == null)
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }

            // 时间戳签名结果
            SignResult[] tsResults = new SignResult[data.Length];

            // 循环调用Timestamp进行加时间戳
            for (int i = 0; i < data.Length; i++)
            {
                tsResults[i] = this.Timestamp(data[i], empName, empIdNo, userId);
            }

            return tsResults;
        }

        /**
         * 验证签名
         * 
         * @param orginData
         *            签名原文 Base64字符串
         * @param signData
         *            签名密文 Base64字符串
         * @param empName
         *            持有者姓名
         * @param empIdNo
         *            持有者证件号码
         * @param userId
         *            用户ID
         * @return 验签是否通过
         * @throws Exception
         */
        public override bool VerifySignature(string orginData, string signData, string empName, string empIdNo, string userId)
        {
            // 检查登录
            if (!CheckUserLogin(empName, empIdNo))
            {
                return false;
            }

            // Verification below uses the certificate cached by the current login, not one
            // supplied with the signature. So it checks signatures against the logged-in user's
            // certificate.
            string result = xtxapp.SOF_GetCertInfo(strUserCert, 17);

            // 验签
            int iRet = svs.VerifySignedData(this.strUserCert, orginData, signData);
            // The engine signals a valid signature with 0; every other return code is treated as a
            // failed check.
            if (iRet == 0)
            {
                return true;
            }

            return false;
        }


       

        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="orignData"></param>
        /// <param name="signData"></param>
        /// <param name="empName"></param>
        /// <param name="empIdNo"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override bool VerifySignature(byte[] orignData, byte[] signData, string empName, string empIdNo, string userId)
        {
            try
            {
                //原文
                string orignDataOrigin = System.Text.Encoding.UTF8.GetString(orignData);

                //签名值
                string signDataOrigin = System.Text.Encoding.UTF8.GetString(signData);

                return this.VerifySignature(orignDataOrigin, signDataOrigin, empName, empIdNo, userId);
            }
            catch (Exception e)
            {
                throw new CABizException("验签时发生异常", e);
            }
        }

        /**
         * 验证时间戳,使用该方法验证 参数为BASE64编码之前的签名原文
         * 
         * @param data
         *            时间戳签名原文
         * @param timestamp
         *            时间戳原文
         * @param empName
         *            持有者姓名
         * @param empIdNo
         *            持有者证件号码
         * @param userId
         *            用户ID
         * @return 时间戳签名时间,null标示验证失败
         * @throws Exception
         */
        public override string VerifyTimestamp(string data, string timestamp, string empName, string empIdNo, string userId)
        {
            // 验证时间戳,入参为Base64编码后的签名原文
            int iRet = ts.VerifyTS(timestamp, data);

            // Timestamp verification needs no login and uses only the timestamp engine.
            string result3 = ts.GetTSInfo(timestamp, 3);//表示获取签名证书的序列号

            if (iRet == 0)
            {
                // The time string is sliced by position: characters 0–3 give the year, 4–5 the
                // month, 6–7 the day, 8–9 the hour, 10–11 the minute and 12–13 the second. These
                // are joined as "yyyy/MM/dd HH:mm:ss". A string shorter than 14 characters makes
                // Substring throw ArgumentOutOfRangeException.
                string time = ts.GetTSInfo(timestamp, 1);
                string Year = time.Substring(0, 4);
                string Month = time.Substring(4, 2);
                string Day = time.Substring(6, 2);
                string Hour = time.Substring(8, 2);
                string Minute = time.Substring(10, 2);
                string Second = time.Substring(12, 2);
                string SignTime = Year + "/" + Month + "/" + Day + " " + Hour + ":" + Minute + ":" + Second;
                return SignTime;
            }
            // Null here means the engine returned a non-zero code for this timestamp and data
            // pair.
            return null;
        }

        /**
         * 获取签名证书
         * 
         * @param empName
         *            持有者姓名
         * @param empIdNo
         *            持有者证件号码
         * @param userId
         *            用户ID
         * @return 签名证书对象 null标示获取失败
         * @throws Exception
         */
        public override X509Certificate2 GetSignCert(string empName, string empIdNo, string userId)
        {
            // Convert.FromBase64String throws FormatException if the cached certificate is not
            // valid Base64.
            if (!CheckUserLogin(empName, empIdNo))
            {
                return null;
            }

            // Uses the Base64 certificate cached by the last successful login check.
            return new X509Certificate2(Convert.FromBase64String(strUserCert));
        }

        /**
         * 获取KEY印章图片
         * 
         * @param empName
         *            持有者姓名
         * @param empIdNo
         *            持有者证件号码
         * @param userId
         *            用户ID
         * @return 图片Base64字符串
         * @throws Exception
         */
        public override string GetUserPic(string empName, string empIdNo, string userId)
        {
            //检查登录
            if (!CheckUserLogin(empName, empIdNo))
            {
                // Returns whatever picture the last login dialog produced for the cached session.
                return null;
            }

            return strPicBase64;
        }

   


        /// <summary>
        /// 检查用户登录，传入姓名和身份证号
        /// </summary>
        /// <param name="empName">姓名</param>
        /// <param name="empIdNo">身份证号</param>
        /// <returns></returns>
        private bool CheckUserLogin(string empName, string empIdNo)
        {
            // 如果未登录或登录者不同
            if (string.IsNullOrEmpty(strCertId) || empIdNo != strEmpIdNo || !xtxapp.SOF_IsLogin(strCertId))
            {
                // 弹出登录框
                LoginForm frmLogin = new LoginForm();
                // The dialog gets the shared engines plus the expected name and id number. After
                // ShowDialog returns, it exposes the chosen certificate's data through its
                // properties.
                frmLogin.AttachXTXApp(xtxapp, svs, pic, empName, empIdNo);
                frmLogin.ShowDialog();

                // 存储证书信息
                strCertId = frmLogin.StrCertId;                              // 证书ID
                // The cache is overwritten even when the login then fails. A later call may
                // therefore see a non-empty strCertId from a dialog that produced no picture.
                strUserCert = frmLogin.StrUserCert;                          // 证书内容
                strCertvalidDateStart = frmLogin.StrCertvalidDateStart;      // 证书起始日期
                strCertvalidDateEnd = frmLogin.StrCertvalidDateEnd;          // 证书结束日期
                strPicBase64 = frmLogin.StrPicBase64;                        // 印章图片Base64字符串
                strEmpIdNo = frmLogin.StrEmpIdNo;                            // 身份证号


                // An empty seal picture is the only login failure this method detects. Cancelling
                // or an unusable certificate is expected to surface this way.
                if (string.IsNullOrEmpty(frmLogin.StrPicBase64))
                {
                    frmLogin.Dispose();
                    return false;
                }


                frmLogin.Dispose();
                frmLogin = null;
            }
            // Reached either when the cached session still matches, meaning the same id number and
            // the engine reports the certificate logged in, or after a dialog that produced a
            // picture.
            return true;

        
        }



    }
}
