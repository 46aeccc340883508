/*
 * Creates each CDSSDevice once per full class name by loading it through reflection and calling
 * Init with the XML parameters, then returns that cached instance; later calls reuse it and ignore
 * their other arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using CNISClient.CDSS.CDSSInterface.Ex;

namespace CNISClient.CDSS.CDSSInterface.Device
{
    /// <summary>
    /// 临床决策支持设备管理工具
    /// </summary>
    public class CDSSDeviceManager
    {
        public static CDSSDevice GetDevice(string assemblyName, string fullClassName, String xmlParam)
        {
            if (!devices.ContainsKey(fullClassName))
            {
                lock (_lock)
                {
                    // Rechecked under the lock so two threads that both missed the first check
                    // cannot each create and initialize a device.
                    if (!devices.ContainsKey(fullClassName))
                    {
                        try
                        {
                            Assembly deviceAssembly = Assembly.Load(assemblyName);
                            CDSSDevice device = deviceAssembly.CreateInstance(fullClassName) as CDSSDevice;
                            device.Init(xmlParam);
                            // Cached only after Init succeeds, so a failed load leaves no entry
                            // and the next call retries.
                            devices[fullClassName] = device;
                        }
                        catch (Exception ex)
                        {
                            throw new CDSSBizException("获取临床决策支持设备实现类发生异常", ex);
                        }
                    }
                }
            }

            return devices[fullClassName];
        }

        private static ConcurrentDictionary<string, CDSSDevice> devices = new ConcurrentDictionary<string, CDSSDevice>();
        private static object _lock = new object();
    }
}
