/*
 * Defines the contract that a CA signing device implementation fills in. Init receives a
 * configuration string, the abstract methods sign, time-stamp, verify and read certificates or
 * seal images for an employee, and Close releases resources. Init and Close do nothing by default,
 * so a subclass overrides them only when it needs to. Each signing call returns SignResult
 * objects, and the batch overloads take parallel arrays.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace CNISClient.CA.CAInterface.Device
{
    /// <summary>
    /// CA签名设备实现类的基类
    /// </summary>
    public abstract class DefaultCADevice
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="xmlParams">配置参数</param>
        public virtual void Init(String xmlParams)
        {

        }

        /// <summary>
        /// 关闭释放资源
        /// </summary>
        public virtual void Close()
        {

        }

        public abstract SignResult Signature(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId);

        public abstract SignResult[] Signature(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId);

        public abstract SignResult Signature(byte[] data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId);

        public abstract SignResult SignatureAndTimestamp(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId);

        public abstract SignResult[] SignatureAndTimestamp(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId);

        public abstract SignResult Timestamp(string data, string empName, string empIdNo, string userId);

        public abstract SignResult[] Timestamp(string[] data, string empName, string empIdNo, string userId);

        /// <summary>
        /// Takes the original text and a SignResult's signature value, the way the example program
        /// passes results[i].signature.
        /// </summary>
        public abstract bool VerifySignature(string orginData, string signData, string empName, string empIdNo, string userId);

        public abstract bool VerifySignature(byte[] orignData, byte[] signData, string empName, string empIdNo, string userId);

        /// <summary>
        /// Returns a string, which the example program prints as the time-stamp's time.
        /// </summary>
        public abstract string VerifyTimestamp(string data, string timestamp, string empName, string empIdNo, string userId);

        public abstract X509Certificate2 GetSignCert(string empName, string empIdNo, string userId);

        public abstract string GetUserPic(string empName, string empIdNo, string userId);
    }
}
