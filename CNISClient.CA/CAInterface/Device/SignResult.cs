namespace CNISClient.CA.CAInterface.Device
{
    /// <summary>
    /// 签名/验签实体
    /// </summary>
    public class SignResult
    {
        /// <summary>待签名数据业务主键</summary>
        public string dataPk { get; set; }
        /// <summary>待签名数据业务对象</summary>
        public string dataOwner { get; set; }
        /// <summary>待签名数据业务描述</summary>
        public string dataDesc { get; set; }
        /// <summary>用户ID</summary>
        public string userId { get; set; }
        /// <summary>签名序列号</summary>
        public string signSn { get; set; }
        /// <summary>证书序列号</summary>
        public string certSn { get; set; }
        /// <summary>签名证书(Base64)</summary>
        public string signCert { get; set; }
        /// <summary>签名值(Base64)</summary>
        public string signature { get; set; }
        /// <summary>时间戳(Base64)</summary>
        public string timestamp { get; set; }
    }
}
