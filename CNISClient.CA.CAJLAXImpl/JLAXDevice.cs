/*
 * Signs, timestamps and verifies text through a vendor's client components, acting as one CA
 * device behind the DefaultCADevice interface. Init reads the sign and timestamp server addresses.
 * Each signing call first runs CheckUserLogin, which shows a login dialog when no session is
 * cached and keeps the certificate, PIN and DN it returns in instance fields. Signing itself runs
 * locally on a fresh JITVCTKEx object. Timestamping and verification instead open a server
 * connection on the shared JITClient, make one call, and close it again. The array and byte[]
 * overloads only loop over or decode their input and then call the string overloads.
 */
using System;
using System.Text;
using log4net;
using JITClientCOMAPILib;
using CNISClient.CA.CAInterface.Device;
using CNISClient.CA.CAInterface.Ex;
using JITComVCTKExLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;

namespace CNISClient.CA.CAJLAXImpl
{
    /// <summary>
    /// 吉林安信证书机构
    /// </summary>
    public class JLAXDevice : DefaultCADevice
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(JLAXDevice));

        /// <summary>
        /// Last vendor error code seen by Timestamp, VerifySignature and VerifyTimestamp; the
        /// connect helpers use their own local of the same name, so they never change this field.
        /// </summary>
        private int errorCode;

        //调用安信接口的时候隐掉本客户端自己的加密机连接界面
        private string InitParam = "<?xml version=\"1.0\" encoding=\"utf-8\"?><authinfo><liblist><lib type=\"SKF\" version=\"1.1\" dllname=\"bXRva2VuX2dtMzAwMF9wY3NjLmRsbA==\" ><algid val=\"SHA1\" sm2_hashalg=\"sm3\"/></lib></liblist></authinfo>";

        /// <summary>
        /// Single client object shared by every server operation; each operation opens its own
        /// connection with a connect helper and closes it with FinalizeServerConnectEx before
        /// returning.
        /// </summary>
        private JITClientProcClass JITClient = new JITClientProcClass();
        /// <summary>
        /// Replaced by a new object on each string Signature call and finalized before that call
        /// returns, so it holds no state between signatures.
        /// </summary>
        private JITVCTKEx VCTK = null;

        //保存本次登录的证书信息
        private string strCertId;
        /// <summary>
        /// The fields from here to certDN make up the cached login session; only CheckUserLogin
        /// writes them, and Signature, GetSignCert and GetUserPic read them.
        /// </summary>
        private string strUserCert;
        private string strCertvalidDateStart;
        private string strCertvalidDateEnd;
        private string strPicBase64;
        private string strEmpName;
        private string strEmpIdNo;
        /// <summary>
        /// PIN and certificate DN kept from the login dialog so Signature can select the same key
        /// and unlock it without asking again.
        /// </summary>
        private string keyPassword;
        private string certDN;

        #region 初始化设备

        /// <summary>
        /// Empty hosts and port 8000 stay in effect until Init assigns values read from its
        /// configuration.
        /// </summary>
        private string signSrvIP = "";
        private int signSrvPort = 8000;
        private string tsSrvIP = "";
        private int tsSrvPort = 8000;
        #endregion

        /// <summary>
        /// 配置初始化接口
        /// </summary> 
        /// <param name="xmlParams"> 配置信息</param>
        public override void Init(string xmlParams)
        {
            try
            {
                // Despite the parameter name, the input is parsed as a JSON object with the keys
                // signSrvIP, signSrvPort, tsSrvIP and tsSrvPort.
                JObject p = JObject.Parse(xmlParams);

                // Keys are read in order, so if one is missing or has the wrong type, the cast
                // throws and the keys already read keep their new values while the rest keep their
                // previous ones; the exception is only logged.
                this.signSrvIP = (string)p["signSrvIP"];
                this.signSrvPort = (int)p["signSrvPort"];

                this.tsSrvIP = (string)p["tsSrvIP"];
                this.tsSrvPort = (int)p["tsSrvPort"];
            }
            catch (Exception e)
            {
                log.Error("解析初始化参数失败", e);
            }
        }

        /// <summary>
        /// 数字签名接口，调用此接口时，应弹出用户界面，供用户编辑签名内容
        /// 如果用户未插入数字证书,或者不存在,此时需要自动弹出登录界面,供用户登录
        /// </summary>
        /// <param name="data">原文</param>
        /// <param name="dataPk">业务数据主键</param>
        /// <param name="dataOwner">数据所属人,E.g.某某某</param>
        /// <param name="dataDesc">数据描述</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>签名结果（数字信封，签名证书）</returns>
        public override SignResult Signature(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            // Every failure path in this method shows a message box and returns null instead of
            // throwing, so callers must check for null.
            if (string.IsNullOrEmpty(data))
            {
                System.Windows.Forms.MessageBox.Show("签名原文不能为空", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            // May open the modal login dialog; a failed or cancelled login ends the call here with
            // null.
            if (!CheckUserLogin(empName, empIdNo))
            {
                return null;
            }

            #region 调用吉林安信的签名控件进行签名       

            //创建VCTK证书控件对象
            try
            {
                // A new control object per call, so the Initialize, SetCert and SetPinCode
                // sequence below always starts from a fresh state.
                VCTK = new JITVCTKEx();
            }
            catch (Exception e)
            {
                log.Error("创建VCTK对象失败", e);
                System.Windows.Forms.MessageBox.Show("创建VCTK对象失败。", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return null;
            }

            //初始化设备
            VCTK.Initialize(InitParam);
            // After Initialize succeeds, every early return calls VCTK.Finalize to release the
            // control.
            if (VCTK.GetErrorCode() != 0)
            {
                string errMsg = VCTK.GetErrorMessage(VCTK.GetErrorCode());
                log.Error(errMsg);
                System.Windows.Forms.MessageBox.Show(errMsg, "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                VCTK.Finalize();
                return null;
            }
            //GM3000适配器登录类型 
            VCTK.SetCertChooseType(1);
            //选择证书
            VCTK.SetCert("SC", this.certDN, "", "", "", "");
            if (VCTK.GetErrorCode() != 0)
            {
                System.Windows.Forms.MessageBox.Show("选择认证证书失败。", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                VCTK.Finalize();
                return null;
            }

            //签名
            string signedMsg = "";

            //输入口令
            VCTK.SetPinCode(this.keyPassword);
            if (VCTK.GetErrorCode() == 0)
            {
                //进行签名
                signedMsg = VCTK.AttachSignStr("", data);
            }
            #endregion

            if (signedMsg == null || signedMsg == "")
            {
                System.Windows.Forms.MessageBox.Show("客户端签名失败，调用吉林安信的AttachSignStr返回数据为空, " + VCTK.GetErrorMessage(VCTK.GetErrorCode()),
                    "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);

                VCTK.Finalize();
                return null;
            }
            
             VCTK.Finalize();

            //构造返回值
            SignResult result = new SignResult()
            {
                dataPk = dataPk,
                dataOwner = dataOwner,
                dataDesc = dataDesc,
                userId = userId,
                signSn = "",
                certSn = this.strCertId,
                signCert = this.strUserCert,
                signature = signedMsg
            };

            return result;
        }

        /// <summary>
        /// 数字签名接口，调用此接口时，应弹出用户界面，供用户编辑签名内容
        /// 如果用户未插入数字证书,或者不存在,此时需要自动弹出登录界面,供用户登录
        /// </summary>
        /// <param name="data">原文列表</param>
        /// <param name="dataPk">业务数据主键列表</param>
        /// <param name="dataOwner">数据所属人列表,E.g.某某某</param>
        /// <param name="dataDesc">数据描述</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>签名结果（数字信封签名证书）数组</returns>
        public override SignResult[] Signature(string[] data, string[] dataPk, string[] dataOwner,string[] dataDesc, string empName, string empIdNo, string userId)
        {
            if (data == null)
            {
                System.Windows.Forms.MessageBox.Show("签名原文不能为空", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            // Produces one result per data entry; a slot is null where that item's signing failed,
            // and the loop continues with the remaining items.
            SignResult[] results = new SignResult[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Shorter metadata arrays fall back to their first element. For example, with 3
                // data items and dataPk of length 1, all three results get dataPk[0]. An empty
                // metadata array makes this index throw IndexOutOfRangeException.
                results[i] = Signature(data[i], dataPk.Length > i ? dataPk[i] : dataPk[0], dataOwner.Length > i ? dataOwner[i] : dataOwner[0],
                    dataDesc.Length > i ? dataDesc[i] : dataDesc[0],
                    empName, empIdNo, userId);
            }
            return results;
        }

        /// <summary>
        /// 数字签名接口，弹出用户界面，供用户编辑签名内容
        /// </summary>
        /// <param name="data">原文</param>
        /// <param name="dataPk">业务数据主键</param>
        /// <param name="dataOwner">数据所属人,E.g.某某某</param>
        /// <param name="dataDesc">数据描述</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>签名结果（数字信封，签名证书）</returns>
        public override SignResult Signature(byte[] data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            try
            {
                // The bytes are decoded as UTF-8 before signing, so the signature covers the
                // decoded text, not the raw bytes.
                string rawData = Encoding.UTF8.GetString(data);

                // Any exception from decoding or from the string overload is wrapped in
                // CABizException, but failures that the string overload reports by returning null
                // still come back as null.
                return Signature(rawData, dataPk, dataOwner, dataDesc, empName, empIdNo, userId);
            }
            catch(Exception e)
            {
                throw new CABizException("对数据进行签名发生异常", e);
            }
        }

        /// <summary>
        /// 数字签名加盖时间戳接口
        /// </summary>
        /// <param name="data">原文</param>
        /// <param name="dataPk">业务数据主键</param>
        /// <param name="dataOwner">数据所属人,E.g.某某某</param>
        /// <param name="dataDesc">数据描述</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>签名结果（数字信封，签名证书）</returns>
        public override SignResult SignatureAndTimestamp(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            // The timestamp covers the original data, not the signature. It is requested only
            // after signing succeeds.
            SignResult signResult = Signature(data, dataPk, dataOwner, dataDesc, empName, empIdNo, userId);
            if (signResult == null)
            {
                return null;
            }

            SignResult tsSignResult = Timestamp(data, empName, empIdNo, userId);

            // If only timestamping fails, the signature is still returned, with its timestamp left
            // unset.
            if (tsSignResult != null)
            {
                signResult.timestamp = tsSignResult.timestamp;
            }

            return signResult;
        }

        /// <summary>
        /// 数字签名加盖时间戳接口
        /// </summary>
        /// <param name="data">原文</param>
        /// <param name="dataPk">业务数据主键</param>
        /// <param name="dataOwner">数据所属人,E.g.某某某</param>
        /// <param name="dataDesc">数据描述</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>签名结果（数字信封，签名证书）</returns>
        public override SignResult[] SignatureAndTimestamp(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId)
        {
            // Unlike the plain array Signature, there is no null check on data here; the same
            // first-element fallback applies to the metadata arrays.
            SignResult[] signResults = new SignResult[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                signResults[i] = SignatureAndTimestamp(data[i], dataPk.Length > i ? dataPk[i] : dataPk[0], dataOwner.Length > i ? dataOwner[i] : dataOwner[0],
                    dataDesc.Length > i ? dataDesc[i] : dataDesc[0], empName, empIdNo, userId);
            }
            return signResults;
        }

        /// <summary>
        /// 数字签名加盖时间戳接口
        /// </summary>
        /// <param name="data">原文</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>签名结果（数字信封，签名证书）</returns>
        public override SignResult Timestamp(string data, string empName, string empIdNo, string userId)
        {
            // Stays null when the server returns nothing. On success, only the timestamp property
            // of the result is filled.
            SignResult signResult = null;

            if (string.IsNullOrEmpty(data))
            {
                System.Windows.Forms.MessageBox.Show("签名原文不能为空", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            log.Info("准备调用TsaSign: " + data);

            // No login check is made here; timestamping uses the server connection only and needs
            // no certificate from the session.
            ConnectToTsaServer(tsSrvIP, tsSrvPort);

            // The vendor's TsaSign call with an empty first argument and mode 1. The returned
            // string is stored as is in SignResult.timestamp.
            string timestamp = JITClient.TsaSign("", 1, data);

            log.Info("调用TsaSign返回: " + timestamp);

            if (timestamp == null || timestamp == "")
            {
                // The error code is read only on the empty-result path and is kept in the shared
                // errorCode field.
                errorCode = JITClient.GetErrorCodeEx();

                string strErrMsg = "加盖时间戳失败, 调用吉林安信的TsaSign接口没有返回数据, " + errorCode + JITClient.GetErrorMessage(errorCode);
                System.Windows.Forms.MessageBox.Show(strErrMsg, "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);

                log.Error(strErrMsg);
            }
            else
            {
                signResult = new SignResult()
                {
                    timestamp = timestamp
                };
            }

            // Runs on both the success and the failure branch, so every call opens and closes its
            // own timestamp connection.
            JITClient.FinalizeServerConnectEx();

            return signResult;
        }

        /// <summary>
        /// 数字签名加盖时间戳接口
        /// </summary>
        /// <param name="data">原文</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>签名结果（数字信封，签名证书）</returns>
        public override SignResult[] Timestamp(string[] data, string empName, string empIdNo, string userId)
        {
            if (data == null)
            {
                System.Windows.Forms.MessageBox.Show("签名原文不能为空", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            // A failed item leaves a null slot and the loop continues; every item opens and closes
            // its own server connection.
            SignResult[] results = new SignResult[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                results[i] = Timestamp(data[i], empName, empIdNo, userId);
            }
            return results;
        }

        /// <summary>
        /// 验证签名是否正确
        /// </summary>
        /// <param name="orginData">原文</param>
        /// <param name="signData">签名</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>正确性</returns>
        public override bool VerifySignature(string orginData, string signData, string empName, string empIdNo, string userId)
        {
            // Verification also requires a cached session matching empIdNo, so it can show the
            // login dialog too.
            if (!CheckUserLogin(empName, empIdNo))
            {
                return false;
            }

            // An attached signature carries its own content, which must be the original text.
            ConnectToSignServer(signSrvIP, signSrvPort);

            // Checks the signature first; then the embedded content is read back and compared with
            // orginData by ordinal string equality. For example, text signed as "abc" does not
            // verify against "abc " because of the trailing space.
            errorCode = JITClient.VerifyAttachedSign(signData);
            if (errorCode != 0 || JITClient.GetAttachedSignData(signData) != orginData)
            {
                log.Error("验证失败！ " + errorCode + JITClient.GetErrorMessage(errorCode));

                // Both exits close the connection, so nothing stays open between verification
                // calls.
                JITClient.FinalizeServerConnectEx();

                return false;
            }

            JITClient.FinalizeServerConnectEx();

            return true;
        }

        /// <summary>
        /// 验证签名是否正确
        /// </summary>
        /// <param name="orignData">原文</param>
        /// <param name="signData">签名</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>正确性</returns>
        public override bool VerifySignature(byte[] orignData, byte[] signData, string empName, string empIdNo, string userId)
        {
            try
            {
                // Both arrays are decoded as UTF-8, so the signature bytes must hold the text form
                // that Signature returned; exceptions are wrapped in CABizException.
                string rawData = Encoding.UTF8.GetString(orignData);
                string signedData = Encoding.UTF8.GetString(signData);

                return VerifySignature(rawData, signedData, empName, empIdNo, userId);
            }
            catch (Exception e)
            {
                throw new CABizException("验签时发生异常", e);
            }
        }

        /// <summary>
        /// 验证时间戳是否正确
        /// </summary>
        /// <param name="data">原文</param>
        /// <param name="timestamp">时间戳</param>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>时间戳正确性</returns>
        public override string VerifyTimestamp(string data, string timestamp, string empName, string empIdNo, string userId)
        {
            ConnectToTsaServer(tsSrvIP, tsSrvPort);

            // Only the timestamp token is sent to the server; the data and employee arguments are
            // not used, and no login check is made.
            string tsignstr = JITClient.VerifyTsaSign(timestamp);

            errorCode = JITClient.GetErrorCodeEx();
            // Success is judged by GetErrorCodeEx, not by the returned string. On success that
            // string is returned as is; on failure the result is null.
            if (errorCode == 0)
            {
                JITClient.FinalizeServerConnectEx();
                
                return tsignstr;
            }

            log.Error("验证失败！ " + errorCode + JITClient.GetErrorMessage(errorCode));

            JITClient.FinalizeServerConnectEx();

            return null;
        }

        /// <summary>
        /// 获取签名证书
        /// </summary>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>签名证书</returns>
        public override X509Certificate2 GetSignCert(string empName, string empIdNo, string userId)
        {
            if (!CheckUserLogin(empName, empIdNo))
            {
                return null;
            }

            // strUserCert holds the base64 certificate from the login dialog; it is decoded to DER
            // bytes before the X509Certificate2 is built.
            return new X509Certificate2(Convert.FromBase64String(strUserCert));
        }

        /// <summary>
        /// 获取经办人照片
        /// </summary>
        /// <param name="empName">经办人姓名</param>
        /// <param name="empIdNo">经办人身份证号</param>
        /// <param name="userId">经办人登录账号</param>
        /// <returns>base64编码照片</returns>
        public override string GetUserPic(string empName, string empIdNo, string userId)
        {
            if (!CheckUserLogin(empName, empIdNo))
            {
                return null;
            }

            // The base64 photo cached at login; the same value decides in CheckUserLogin whether
            // the login counts as successful.
            return strPicBase64;
        }

        #region 私有方法
        /// <summary>
        /// Returns true when a session is usable, and shows the login dialog only when needed.
        /// </summary>
        private bool CheckUserLogin(string empName, string empIdNo)
        {
            // Only the ID number is compared, not the name. A new login is needed when no
            // certificate ID is cached or a different person's ID number is passed, which replaces
            // the whole cached session.
            if (string.IsNullOrEmpty(strCertId) || empIdNo != this.strEmpIdNo)
            {
                LoginForm loginForm = new LoginForm();
                // The requested name and ID number are passed to the dialog before it is shown
                // modally; the results are read from its properties once ShowDialog returns.
                loginForm.AttachXTXApp(empName, empIdNo);
                loginForm.ShowDialog();

                // All fields are copied before the success test, so a failed login still replaces
                // the cached values with whatever the dialog holds.
                strCertId = loginForm.StrCertId;
                strUserCert = loginForm.StrUserCert;
                strCertvalidDateStart = loginForm.StrCertvalidDateStart;
                strCertvalidDateEnd = loginForm.StrCertvalidDateEnd;
                strPicBase64 = loginForm.StrPicBase64;
                strEmpIdNo = loginForm.StrEmpIdNo;

                keyPassword = loginForm.KeyPassword;
                certDN = loginForm.CertDN;

                // A login counts as successful only if the dialog produced a photo; an empty photo
                // returns false even when a certificate was read.
                if (string.IsNullOrEmpty(loginForm.StrPicBase64))
                {
                    loginForm.Dispose();
                    return false;
                }

                loginForm.Dispose();
                loginForm = null;
            }
            return true;
        }

        #region 连接时间戳服务器
        /// <summary>
        /// Prepares the shared JITClient for a timestamp request in three steps: connect to the
        /// host, set the service URI, then choose SHA1 as the algorithm.
        /// </summary>
        private void ConnectToTsaServer(string tsSrvIP, int tsSrvPort)
        {
            int errorCode;
            //连接时间戳服务器
            errorCode = JITClient.InitServerConnectEx(tsSrvIP, tsSrvPort);
            if (errorCode != 0)
            {
                log.Error(JITClient.GetErrorMessage(errorCode));
            }

            //连接Server服务
            errorCode = JITClient.SetServerUriEx("/signserver/service/xml");
            if (errorCode != 0)
            {
                log.Error(JITClient.GetErrorMessage(errorCode));
                // A failure in this step or the algorithm step closes the connection and returns
                // without telling the caller, which then goes on with its own server call.
                JITClient.FinalizeServerConnectEx();
                return;
            }

            //设置算法
            errorCode = JITClient.SetAlgorithmEx("SHA1", "");
            if (errorCode != 0)
            {
                log.Error(JITClient.GetErrorMessage(errorCode));
                JITClient.FinalizeServerConnectEx();
                return;
            }

        }
        #endregion

        #region 连接签名服务器
        /// <summary>
        /// Prepares the shared JITClient for verification: connect, set the service URI, then set
        /// an empty certificate alias, the last step in place of the algorithm setting used for
        /// timestamps.
        /// </summary>
        private void ConnectToSignServer(string signSrvIP, int signSrvPort)
        {
            int errorCode;
            //连接签名服务端
            errorCode = JITClient.InitServerConnectEx(signSrvIP, signSrvPort);
            if (errorCode != 0)
            {
                log.Error(JITClient.GetErrorMessage(errorCode));
            }

            //连接Server服务
            errorCode = JITClient.SetServerUriEx("/signserver/service/xml");
            if (errorCode != 0)
            {
                log.Error(JITClient.GetErrorMessage(errorCode));
                JITClient.FinalizeServerConnectEx();
                return;
            }

            //设置证书别名
            errorCode = JITClient.SetCertAliasEx("");
            if (errorCode != 0)
            {
                log.Error(JITClient.GetErrorMessage(errorCode));
                JITClient.FinalizeServerConnectEx();
                return;
            }
        }
        #endregion

        #endregion
    }
}
