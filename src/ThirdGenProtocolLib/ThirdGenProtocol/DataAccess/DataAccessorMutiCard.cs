/*
 * Sends and reads third-generation parameter packages for plug-in card controllers, aimed either
 * at the globally selected equipment (isPublicDevice) or at a list the caller supplies. Incoming
 * requests are normalised to PackageRequestCardV3 so a sub-card id can be attached. They are then
 * sent either as one bulk binary push through XxControllerCabinetController or as per-equipment
 * self-test writes and reads through XxControllerSelfTestToolController. In Send and Read only the
 * Devolop connection mode performs I/O, and the package's SleepTime, Timeout and AfterTimeout
 * waits follow in that order. Results go to DeviceLog and elapsed milliseconds to SpendTime.
 */
using Common.Log;
using ProtocalLibComomon;
using Nova.SampleFrameWork.Common;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DeviceLogHelper;
using ProtocalLibComomon.Logic;
using System.Threading;
using SI.ControllerNetworkLayer;
using SI.ControllerMode.EquipmentSearch;
using Newtonsoft.Json;
using SI.ControllerMode;
using Singleton;
using ThirdGenProtocolLib.Common;

namespace ThirdGenProtocolLib
{
    /// <summary>
    /// 第三代数据访问器实现-插卡式
    /// 备注：和DataAccesorUServer的区别是，插卡式在创建发送对象时，要加SubCardID。
    /// </summary>
    public class DataAccessorMutiCard : AbstractService<DataAccessorMutiCard>, IDataAccessor
    {
        /// <summary>
        /// 当前设备连接模式
        /// </summary>
        public EquipmentConnectionMode EquipmentMode
        {
            // Read on every access, so a mode change on SelectedEquipmentManager affects the next
            // Send or Read without recreating this service.
            get
            {
                return SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode;
            }
        }

        #region 下发=========================================


        /// <summary>
        /// Pushes the whole payload once, base64-encoded, to the IpAddress of the first target
        /// equipment along with the ids of every target, so all listed devices are covered by one
        /// call. A true return maps to Ok and false to ClientTimeout. SendData also calls this in
        /// port mode and for non-broadcast sends to an explicit list.
        /// </summary>
        public PackageResult SendBinData(IPackage iPackage, Boolean isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false)
        {
            LogHelper.WriteLog(new MsgInfo() { Caption = "参数下发【插卡式】", ErrLevel = ErrLevel.Debug });
            DeviceLog.LogDevices(isPublicDevice, listEquipment);

            PackageRequestV3 package = iPackage as PackageRequestV3;
            if (package == null)
            {
                DeviceLog.LogResult(PackageResult.ParameterError);
                return PackageResult.ParameterError;
            }

            // A null or empty payload is rejected before any equipment check, so the result is
            // ParameterError even when nothing is selected.
            if (package.DataThree == null || package.DataThree.Length == 0)
            {
                return PackageResult.ParameterError;
            }
            // SpendTime covers only the controller call, not the validation above.
            Stopwatch sw = Stopwatch.StartNew();
            PackageResult result = PackageResult.Ok;
            if (isPublicDevice)
            {
                if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoSelectedEquipment);
                    return PackageResult.NoSelectedEquipment;
                }
                // Every selected id goes into idList, while only the IpAddress of the first
                // selected equipment is contacted.
                List<ulong> idList = new List<ulong>();
                SelectedEquipmentManager.Instance.SelectedEquipmentList.ForEach(c => idList.Add(c.Id));
                if (XxControllerCabinetController.Instance.MxPutCabinetRvCardBinAsync(SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress, idList, Convert.ToBase64String(package.DataThree), true))
                {
                    result = PackageResult.Ok;
                }
                else
                {
                    result = PackageResult.ClientTimeout;
                }
            }
            else
            {
                if (listEquipment == null || listEquipment.Count == 0)
                {
                    return PackageResult.NoSelectedEquipment;
                }

                List<ulong> idList = new List<ulong>();
                listEquipment.ForEach(c => idList.Add(c.Id));
                if (XxControllerCabinetController.Instance.MxPutCabinetRvCardBinAsync(listEquipment[0].IpAddress, idList, Convert.ToBase64String(package.DataThree), true))
                {
                    result = PackageResult.Ok;
                }
                else
                {
                    result = PackageResult.ClientTimeout;
                }
            }

            package.SpendTime = sw.ElapsedMilliseconds;

            DeviceLog.LogResult(result);
            return result;
        }

        /// <summary>
        /// 读取数据【插卡式】
        /// </summary>
        /// <param name="iPackage"></param>
        /// <param name="isPublicDevice"></param>
        /// <param name="Equipment"></param>
        /// <returns></returns>
        public PackageReadResult ReadData(IPackage iPackage, Boolean isPublicDevice = true, AbstractEquipment Equipment = null, int clientTimeout = 30000)
        {
            LogHelper.WriteLog(new MsgInfo() { Caption = "参数回读【插卡式】", Content = JsonConvert.SerializeObject(iPackage),ErrLevel = ErrLevel.Debug });
            DeviceLog.LogDevice(isPublicDevice, Equipment);

            // A card request is used as is, and a plain PackageRequestV3 is copied field by field
            // without SendStarTime or SpendTime. Any other IPackage leaves package null and yields
            // ParameterError.
            PackageRequestCardV3 package = null;
            if (iPackage is PackageRequestCardV3)
            {
                package = (PackageRequestCardV3)iPackage;
            }
            else if (iPackage is PackageRequestV3)
            {
                PackageRequestV3 tempPackage = (PackageRequestV3)iPackage;
                package = new PackageRequestCardV3()
                {
                    AfterTimeout = tempPackage.AfterTimeout,
                    DataThree = tempPackage.DataThree,
                    Length = tempPackage.Length,
                    PortIndex = tempPackage.PortIndex,
                    ScanboardAddr = tempPackage.ScanboardAddr,
                    ScanBoardIndex = tempPackage.ScanBoardIndex,
                    SleepTime = tempPackage.SleepTime,
                    Timeout = tempPackage.Timeout
                };
            }

            if (package == null)
            {
                DeviceLog.LogResult(PackageResult.ParameterError);
                return new PackageReadResult() { State = PackageResult.ParameterError };
            }
            // The sub-card id comes from the manager's CardId for the shared selection, or from
            // the given equipment's cabinet OutputCardID. With no equipment it keeps its existing
            // value, which is 0 for a freshly copied request.
            if (isPublicDevice)
            {
                package.SubCardID = SelectedEquipmentManager.Instance.CardId;
            }
            else
            {
                if (Equipment != null)
                {
                    package.SubCardID = (Equipment as MxControllerEquipment).CabinetInfo.OutputCardID;
                }
            }

            // A read needs a non-zero Length, and zero returns ParameterError after the sub-card
            // id has been assigned.
            if (package.Length == 0)
            {
                return new PackageReadResult() { State = PackageResult.ParameterError };
            }
            PackageReadResult result = new PackageReadResult();
            if (isPublicDevice)
            {
                if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    result.State = PackageResult.NoSelectedEquipment;
                    return result;
                }
                // Only the first selected equipment is read, even when several are selected.
                result = Read(package, SelectedEquipmentManager.Instance.SelectedEquipmentList[0], clientTimeout);
            }
            else
            {
                if (Equipment == null)
                {
                    result.State = PackageResult.NoSelectedEquipment;
                    return result;
                }
                result = Read(package, Equipment, clientTimeout);
            }
            DeviceLog.LogResult(result);
            return result;
        }

        #endregion

        #region 插卡式下发、发包实现==============================================================


        /// <summary>
        /// 发送数据【插卡式】
        /// </summary>
        /// <param name="iPackage"></param>
        /// <param name="isPublicDevice"></param>
        /// <param name="listEquipment"></param>
        /// <param name="isBroadcast"></param>
        /// <param name="clientTimeout"></param>
        /// <param name="isSingleCardBoard">单模组广播</param>
        /// <returns></returns>
        public PackageResult SendData(IPackage iPackage, Boolean isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000,bool isSingleCardBoard = false)
        {
            LogHelper.WriteLog(new MsgInfo() { Caption = "参数下发【插卡式】", Content = JsonConvert.SerializeObject(iPackage), ErrLevel = ErrLevel.Debug });
            DeviceLog.LogDevices(isPublicDevice, listEquipment);

            PackageRequestV3 package = iPackage as PackageRequestV3;
            if (package == null)
            {
                DeviceLog.LogResult(PackageResult.ParameterError);
                return PackageResult.ParameterError;
            }

            if (package.DataThree == null || package.DataThree.Length == 0)
            {
                return PackageResult.ParameterError;
            }

            // Timing starts after validation. In port mode the request is converted with
            // ToBinPackage and handed to SendBinData, which skips sub-card handling and the
            // post-send waits.
            Stopwatch sw = Stopwatch.StartNew();
            if (SelectedEquipmentManager.Instance.IsPortMode)
            {
                PackageResult pr = SendBinData(package.ToBinPackage(), isPublicDevice, listEquipment, isBroadcast);
                package.SpendTime = sw.ElapsedMilliseconds;
                return pr;
            }
            // A card request keeps its own SubCardID. Only a plain request gets one, either from
            // CardId (shared selection) or from the first listed equipment's OutputCardID.
            PackageRequestCardV3 pkg = null;
            if (iPackage is PackageRequestCardV3)
            {
                pkg = (PackageRequestCardV3)iPackage;
            }
            else if (iPackage is PackageRequestV3)
            {
                pkg = new PackageRequestCardV3()
                {
                    AfterTimeout = package.AfterTimeout,
                    DataThree = package.DataThree,
                    Length = package.Length,
                    PortIndex = package.PortIndex,
                    ScanboardAddr = package.ScanboardAddr,
                    ScanBoardIndex = package.ScanBoardIndex,
                    SleepTime = package.SleepTime,
                    Timeout = package.Timeout
                };

                if (isPublicDevice)
                {
                    pkg.SubCardID = SelectedEquipmentManager.Instance.CardId;
                }
                else
                {
                    if(listEquipment!= null && listEquipment.Count > 0)
                    {
                        pkg.SubCardID = (listEquipment?[0] as MxControllerEquipment).CabinetInfo.OutputCardID;
                    }
                }
            }
           
            var result = PackageResult.Ok;
            if (isPublicDevice)
            {
                if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoSelectedEquipment);
                    return PackageResult.NoSelectedEquipment;
                }
                
                // In broadcast mode one Send to the first selected equipment covers the group.
                // IsSingleCardBoardCast then decides inside Send whether the sub-card id is
                // replaced by 255.
                if (SelectedEquipmentManager.Instance.IsBroadcast)
                {
                    var r = Send(pkg, SelectedEquipmentManager.Instance.SelectedEquipmentList[0], true, clientTimeout, SelectedEquipmentManager.Instance.IsSingleCardBoardCast);
                    pkg.SpendTime = sw.ElapsedMilliseconds;

                    return r;
                }
                else
                {
                    // Otherwise each selected equipment gets its own Send, in list order, and the
                    // loop stops at the first result other than Ok and returns it. For example,
                    // with three selected and the second failing, the third is never written.
                    for (int i = 0; i < (SelectedEquipmentManager.Instance.SelectedEquipmentList?.Count ?? 0); i++)
                    {
                        result = Send(pkg, SelectedEquipmentManager.Instance.SelectedEquipmentList[i], SelectedEquipmentManager.Instance.IsBroadcast, clientTimeout, SelectedEquipmentManager.Instance.IsSingleCardBoardCast);
                        if (result != PackageResult.Ok)
                            break;
                    }
                }
            }
            else
            {
                if (listEquipment == null || listEquipment.Count == 0)
                {
                    return PackageResult.NoSelectedEquipment;
                }

                // For an explicit list, broadcast sends one request to the first equipment with a
                // fixed 30000 ms timeout rather than clientTimeout. Non-broadcast converts the
                // card package with ToBinPackage and does a bulk push to all listed ids.
                if (isBroadcast)
                {
                    var r = Send(pkg, listEquipment[0], isBroadcast, 30000,isSingleCardBoard);
                    pkg.SpendTime = sw.ElapsedMilliseconds;
                    return r;
                }
                else
                {
                    result = SendBinData(pkg.ToBinPackage(), isPublicDevice, listEquipment, isBroadcast);
                }
            }

            pkg.SpendTime = sw.ElapsedMilliseconds;
            DeviceLog.LogResult(result);
            return result;
        }

        /// <summary>
        /// 发送数据【插卡式】
        /// </summary>
        /// <param name="package"></param>
        /// <param name="equipment"></param>
        /// <param name="isBroadcast"></param>
        /// <param name="clientTimeout"></param>
        /// <param name="isSingleCardBoardcast">模组广播</param>
        /// <returns></returns>
        private PackageResult Send(PackageRequestCardV3 package, AbstractEquipment equipment, bool isBroadcast = false, int clientTimeout = 30000,bool isSingleCardBoardcast = false)
        {
            // Starts as UnKown, and that is the value returned for USB, Serial, DetectionSoftware
            // and any other mode, since only Devolop issues a write. The waits below still run in
            // every mode.
            var result = PackageResult.UnKown;
            switch (EquipmentMode)
            {
                case EquipmentConnectionMode.USB:
                    break;
                case EquipmentConnectionMode.Serial:
                    break;
                case EquipmentConnectionMode.Devolop:
                    // The write is addressed by the equipment's output id and index, the package's
                    // scan-board address and the cabinet's OutputCardID, and it carries the
                    // broadcast flag. The sub-card id comes from the equipment, not from
                    // package.SubCardID.
                    SelfTestWriteRequestCard writeReq = new SelfTestWriteRequestCard((int)equipment.OutputId, (int)equipment.Index, package.ScanboardAddr, package.DataThree, 0, isBroadcast, (equipment as MxControllerEquipment).CabinetInfo.OutputCardID);
                    // For a broadcast that is not limited to a single card board, the sub-card id
                    // is replaced with 255. A non-broadcast write keeps the equipment's
                    // OutputCardID.
                    if (!isSingleCardBoardcast & isBroadcast)
                    {
                        writeReq.SubCardID = 255;
                    }               
                    if (XxControllerSelfTestToolController.Instance.WriteCardV1(equipment.IpAddress, writeReq, clientTimeout))
                    {
                        result = PackageResult.Ok;
                    }
                    else
                    {
                        result = PackageResult.ClientTimeout;
                    }

                    break;
                case EquipmentConnectionMode.DetectionSoftware:
                    break;
                default:
                    break;
            }

            // The three waits run in order whether or not the write succeeded: SleepTime ms, then
            // a scanner-state check, then AfterTimeout ms.
            if (package.SleepTime > 0)
            {
                Thread.Sleep(package.SleepTime);
            }

            if (package.Timeout > 0)
            {
                // Timeout becomes a count by integer division by 1000 plus one. For example,
                // Timeout 2500 gives 2500/1000 + 1 = 3, and Timeout 999 gives 1.
                PollingScannerLogic.Instance.CheckOneScannerState(package.Timeout / 1000 + 1, 500, 1000, equipment);
            }

            if (package.AfterTimeout > 0)
            {
                Thread.Sleep(package.AfterTimeout);
            }

            DeviceLog.LogResult(result);
            return result;
        }

        /// <summary>
        /// 读取数据【插卡式】
        /// </summary>
        /// <param name="package"></param>
        /// <param name="equipment"></param>
        /// <returns></returns>
        private PackageReadResult Read(PackageRequestCardV3 package, AbstractEquipment equipment, int clientTimeout = 30000)
        {
            // Outside Devolop mode this freshly constructed result is returned unchanged.
            PackageReadResult result = new PackageReadResult();
            switch (EquipmentMode)
            {
                case EquipmentConnectionMode.USB:
                    break;
                case EquipmentConnectionMode.Serial:
                    break;
                case EquipmentConnectionMode.Devolop:
                    SelfTestReadRequestCard readReq = new SelfTestReadRequestCard((int)equipment.OutputId, (int)equipment.Index, package.ScanboardAddr, package.Length, 0, (equipment as MxControllerEquipment).CabinetInfo.OutputCardID);
                    // GetCardV1 returns the bytes as a base64 string, and a null or empty string
                    // counts as ClientTimeout. A string that is not valid base64 would make
                    // Convert.FromBase64String throw a FormatException.
                    var re = XxControllerSelfTestToolController.Instance.GetCardV1(equipment.IpAddress, readReq, clientTimeout);
                    if (!String.IsNullOrEmpty(re))
                    {
                        result.State = PackageResult.Ok;
                        result.Data = Convert.FromBase64String(re);
                    }
                    else
                    {
                        result.State = PackageResult.ClientTimeout;
                        result.Data = null;
                    }
                    break;
                case EquipmentConnectionMode.DetectionSoftware:
                    break;
                default:
                    break;
            }

            // These are the same post-operation waits as in Send, run after the read completes.
            // They add to the caller's waiting time but do not change the returned data.
            if (package.SleepTime > 0)
            {
                Thread.Sleep(package.SleepTime);
            }

            if (package.Timeout > 0)
            {
                PollingScannerLogic.Instance.CheckOneScannerState(package.Timeout / 1000 + 1, 500, 1000, equipment);
            }

            if (package.AfterTimeout > 0)
            {
                Thread.Sleep(package.AfterTimeout);
            }

            DeviceLog.LogResult(result);
            return result;
        }
        #endregion

        #region 【新接口】下发数据,预留接口，当前暂不使用========================
        /// <summary>
        /// Forwards to SendData, and deviceType is ignored.
        /// </summary>
        public PackageResult SendDataNew(IPackage package, Boolean isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000, bool isSingleCardBoardcast = false, byte deviceType = 1)
        {
            return SendData(package, isPublicDevice, listEquipment, isBroadcast, clientTimeout, isSingleCardBoardcast);
        }
        #endregion
    }
}
