/*
 * Declares a clinical decision support device. It is initialised with a parameter string, asked to
 * show the CDSS page for a patient and user (as separate fields or as JSON objects), and then
 * closed.
 */
using System;
using Newtonsoft.Json.Linq;

namespace CNISClient.CDSS.CDSSInterface.Device
{
    /// <summary>
    /// 临床决策支持设备接口
    /// </summary>
    public interface CDSSDevice
    {
        void Init(String xmlParams);

        void Close();

        void SwitchCDSSPage(string pageSource, String pateintId, String patient_name, String visitId, String userId, String username, String userDeptCode, String userDeptName, String educationTitle);

        void SwitchCDSSPage2(string pageSource, string recordType, string recordAction, JObject patientInfo, JObject userInfo, JArray recordData);
    }
}
