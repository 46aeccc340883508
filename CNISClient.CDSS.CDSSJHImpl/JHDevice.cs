/*
 * Sends the current patient and user context to an external clinical decision support assembly
 * that is loaded at run time. Init must run first: it reads a JSON configuration that may name the
 * assembly's path. SwitchCDSSPage then loads that assembly, or the default path if none is
 * configured, builds a JSON payload and passes it to the assembly's SendData method.
 */
using CNISClient.CDSS.CDSSInterface.Device;
using Newtonsoft.Json;
using CNISClient.CDSS.CDSSInterface.Ex;
using log4net;
using System.IO;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

namespace CNISClient.CDSS.CDSSJHImpl
{
    public class JHDevice : DefaultCDSSDevice
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(JHDevice));

        private const string DEFAULT_PATH = "D:\\jhemr\\CDSS_CSharp.dll";

        /// <summary>
        /// Starts empty so that SwitchCDSSPage still works if Init was never called or failed to
        /// parse; the default path is then used.
        /// </summary>
        private JObject config = new JObject();

        public override void Init(string xmlParams)
        {
            try
            {
                // The parameter is parsed as JSON; a parse failure is only logged and leaves the
                // previous config in place.
                config = JObject.Parse(xmlParams);
            }
            catch (Exception e)
            {
                log.Error("初始化嘉禾CDSS设备发生异常", e);
            }
        }

        public override void SwitchCDSSPage(string pageSource, string pateintId, string patientName, string visitId,
            string userId, string username, string userDeptCode, string userDeptName, string educationTitle)
        {
            // A missing key, a JSON null or a blank string all fall back to DEFAULT_PATH.
            string dllPath = config["dllPath"] == null ? "" : (string)config["dllPath"];
            if (string.IsNullOrWhiteSpace(dllPath))
            {
                dllPath = DEFAULT_PATH;
            }

            // The user sees a message box first, then the exception stops the call before anything
            // is loaded.
            if (!File.Exists(dllPath))
            {
                string msg = dllPath + "不存在, 请先安装嘉禾CDSS系统";
                MessageBox.Show(msg);
                throw new CDSSBizException(msg);
            }

            Assembly assembly = Assembly.LoadFrom(dllPath);
            Type SendClass = assembly.GetType("CDSS_CSharp.CSharpDLL");
            ConstructorInfo constructor = SendClass.GetConstructor(new Type[] { });
            MethodInfo sendDataMethod = SendClass.GetMethod("SendData");

            // For example, a page source of "12" is sent as "80-12".
            pageSource = "80-" + pageSource;

            JObject data = new JObject();
            data["pageSource"] = pageSource;
            data["patient_id"] = pateintId;
            data["patient_name"] = patientName;
            data["visit_id"] = visitId;
            // The nested object must exist before its fields are assigned below.
            data["yonghuxinxi"] = new JObject();
            data["yonghuxinxi"]["user_id"] = userId;
            data["yonghuxinxi"]["user_name"] = username;
            data["yonghuxinxi"]["user_dept_code"] = userDeptCode;
            data["yonghuxinxi"]["user_dept"] = userDeptName;
            data["yonghuxinxi"]["education_title"] = educationTitle;

            object obj = constructor.Invoke(new object[] { });
            // The current process handle is passed as an int, so on a 64-bit process ToInt32
            // throws if the handle value does not fit in 32 bits. The Process, and so the handle,
            // is released when this method returns.
            using Process currentProcess = Process.GetCurrentProcess();
            int handle = currentProcess.Handle.ToInt32();
            string json = data.ToString();
            log.Info("准备调用SendData, " + json);
            // The argument order, handle then JSON string, must match SendData's parameters.
            sendDataMethod.Invoke(obj, new object[] { handle, json });
            log.Info("准备调用SendData完成");
        }
    }
}
