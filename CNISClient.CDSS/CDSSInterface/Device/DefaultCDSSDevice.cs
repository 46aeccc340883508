using System;
using Newtonsoft.Json.Linq;

namespace CNISClient.CDSS.CDSSInterface.Device
{
    /// <summary>
    /// 医政版临床决策支持相关操作实现类
    /// </summary>
    public abstract class DefaultCDSSDevice : CDSSDevice
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="xmlParams">配置文件xml段</param>
        public virtual void Init(String xmlParams)
        {
            
        }

        /// <summary>
        /// 关闭释放资源
        /// </summary>
        public virtual void Close()
        {
            
        }

        /// <summary>
        /// 切换页面接口1.0
        /// </summary>
        /// <param name="pageSource">提示类型，具体参考【4、切换页面参数枚举说明1.0】</param>
        /// <param name="pateintId">患者ID</param>
        /// <param name="patient_name">患者姓名</param>
        /// <param name="visitId">就诊号</param>
        /// <param name="userId">用户Id</param>
        /// <param name="username">用户名称</param>
        /// <param name="userDeptCode">用户科室Id</param>
        /// <param name="userDeptName">用户科室名称</param>
        /// <param name="educationTitle">学历职称</param>
        public virtual void SwitchCDSSPage(string pageSource, String pateintId, String patient_name, String visitId, String userId, String username, String userDeptCode, String userDeptName, String educationTitle)
        {
        }

        /// <summary>
        /// 切换页面接口2.0
        /// </summary>
        /// <param name="pageSource">提示类型，具体参考【6、切换页面参数代码说明】</param>
        /// <param name="recordType">记录类型</param>
        /// <param name="recordAction">操作类型</param>
        /// <param name="patientInfo">患者信息</param>
        /// <param name="userInfo">用户信息</param>
        /// <param name="recordData">可变参数</param>
        public virtual void SwitchCDSSPage2(string pageSource, string recordType, string recordAction, JObject patientInfo, JObject userInfo, JArray recordData)
        {
        }
    }
}
