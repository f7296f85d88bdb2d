using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Tracks open devices and hands out connections; all state is static and unsynchronized, so it
    /// is shared across the process.
    /// </summary>
    internal class MPosConnectionBuilderImplementation
    {
        /// <summary>
        /// 引数で渡されたデバイス識別子を追加する
        /// Add the device identifier passed as the argument
        /// </summary>
        /// <param name="id"></param>
        public static void AddDevice(int id)
        {
            // Removing first keeps at most one entry per device id when the same id is added
            // twice.
            _DeviceList.RemoveAll(x => x.DeviceId == id);

            MPosDeviceOpenCloseInfo info = new MPosDeviceOpenCloseInfo();
            info.DeviceId = id;
            _DeviceList.Add(info);

            MPosDebug.WriteLine("ConnectionBuilderImplementation AddDevice : _DeviceList.Count = " + MPosConnectionBuilderImplementation._DeviceList.Count);
        }


        /// <summary>
        /// 引数で渡されたデバイス識別子を削除する
        /// Remove the device identifier passed as the argument
        /// </summary>
        /// <param name="id"></param>
        public static void RemoveDevice(int id)
        {
            _DeviceList.RemoveAll(x => x.DeviceId == id);

            // When the last device is removed the shared BGATE connection is dropped, so the next
            // BGATE Build creates a fresh one.
            if (MPosConnectionBuilderImplementation._DeviceList.Count <= 0)
            {
                MPosDebug.WriteLine("ConnectionBuilderImplementation RemoveDevice : _DeviceList.Count = " + MPosConnectionBuilderImplementation._DeviceList.Count);
                _bGateConnection = null;
            }
        }
        /// <summary>
        /// デバイス件数を取得する
        /// Get device count
        /// </summary>
        /// <returns></returns>
        public static int GetDeviceCount()
        {

            MPosDebug.WriteLine("ConnectionBuilderImplementation GetDeviceCount : _DeviceList.Count = " + MPosConnectionBuilderImplementation._DeviceList.Count);

            return _DeviceList.Count;
        }


        public static IMPosConnection Build(MPosInterfaceType connectionType, string connectionInfo, int commandMode)
        {
            MPosDebug.WriteLine("ConnectionBuilderImplementation Build : START");
            // Casting an integer that is not a defined enum value gives a value with no member;
            // such values return null.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == (int)connectionType) == false)
            {
                MPosDebug.WriteLine("ConnectionBuilderImplementation Build : NOT MPosInterfaceType Member");
                MPosDebug.WriteLine("ConnectionBuilderImplementation Build : END");
                return null;
            }


            IMPosConnection connection = null;
            switch (connectionType)
            {
                case MPosInterfaceType.NETWORK:
                case MPosInterfaceType.Bluetooth:
                case MPosInterfaceType.BLE:
                case MPosInterfaceType.USB:
                    // BGATE connections are shared: every device gets the same instance until the
                    // device list becomes empty. While no device is listed nobody uses it, so a
                    // failed open does not leave its address to the next one.
                    if ((MPosCommandMode)commandMode == MPosCommandMode.BGATE)
                    {
                        if (_bGateConnection == null || _DeviceList.Count == 0)
                        {
                            _bGateConnection = new MPosConnectionImplementation(connectionType, connectionInfo, commandMode);
                        }
                        MPosDebug.WriteLine("ConnectionBuilderImplementation Build : _bGateConnection");
                        connection = _bGateConnection;
                    }
                    else if ((MPosCommandMode)commandMode == MPosCommandMode.BYPASS)
                    {
                        connection = new MPosConnectionImplementation(connectionType, connectionInfo, commandMode);
                        MPosDebug.WriteLine("ConnectionBuilderImplementation Build : _byPassConnection");
                    }
                    // Any other command mode leaves the connection null.
                    break;
                default:
                    break;
            }
            MPosDebug.WriteLine("ConnectionBuilderImplementation Build : END");
            return connection;
        }
        /// <summary>
        /// Set by the first BGATE Build while no device is listed, so later connection details are
        /// ignored until the list is empty again.
        /// </summary>
        private static IMPosConnection _bGateConnection = null;
        private static List<MPosDeviceOpenCloseInfo> _DeviceList = new List<MPosDeviceOpenCloseInfo>();
        internal class MPosDeviceOpenCloseInfo
        {
            public int DeviceId { get; set; } = -1;
        }

    }
}
