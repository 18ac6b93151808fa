/*
 * Sends and reads third-generation packages through UServerService, aimed either at the globally
 * selected equipment or at a list the caller supplies. A read goes to one equipment as a
 * SelfTestReadUServer request, and its base64 reply is decoded. A write is a broadcast
 * SelfTestWriteUServer to the first equipment, a per-equipment write loop, or in port mode a bulk
 * base64 push of all target ids through SendBinData. No sub-card id travels on the request; the
 * cabinet's OutputCardID is read from each MxControllerEquipment. SendData applies the SleepTime,
 * Timeout and AfterTimeout waits after writing and records elapsed time in SpendTime.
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
using SI.ControllerMode;
using Nova.SampleFrameWork.Utilities;
using SI.ControllerNetworkLayer.CSharp;
using ThirdGenProtocolLib.Common;

namespace ThirdGenProtocolLib
{
    /// <summary>
    /// 第三代数据访问器实现
    /// </summary>
    public class DataAccessorUServer : Singleton.AbstractService<DataAccessorUServer>, IDataAccessor
    {
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="package"></param>
        /// <param name="isPublicDevice"></param>
        /// <param name="Equipment"></param>
        /// <returns></returns>
        public PackageReadResult ReadData(IPackage package, Boolean isPublicDevice = true, AbstractEquipment Equipment = null, int clientTimeout = 30000)
        {
            PackageReadResult readResult = new PackageReadResult();
            // Rejects input that is not a PackageRequestV3 and a zero Length, then reads from the
            // first selected equipment or from the given one.
            PackageRequestV3 packageRequestV3 = package as PackageRequestV3;
            if (packageRequestV3 == null)
            {
                // The logged result and the returned result are separate instances with the same
                // ParameterError state.
                DeviceLog.LogResult(new PackageReadResult() { State = PackageResult.ParameterError });
                return new PackageReadResult() { State = PackageResult.ParameterError };
            }

            if (packageRequestV3.Length == 0)
            {
                readResult.State = PackageResult.ParameterError;
                DeviceLog.LogResult(readResult);
                return readResult;
            }

            AbstractEquipment equipment = null;
            if (isPublicDevice)
            {
                if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    readResult.State = PackageResult.NoSelectedEquipment;
                    DeviceLog.LogResult(readResult);
                    return readResult;
                }
                // Only the first selected equipment is read.
                equipment = SelectedEquipmentManager.Instance.SelectedEquipmentList[0];
            }
            else
            {
                if (Equipment == null)
                {
                    readResult.State = PackageResult.NoSelectedEquipment;
                    DeviceLog.LogResult(readResult);
                    return readResult;
                }
                equipment = Equipment;
            }

            // The read request carries the output id, the index, the scan-board address cast to
            // int, the cabinet's OutputCardID and the requested length. clientTimeout is not
            // passed to GetData, and no waits follow the read.
            SelfTestReadUServer readReq = new SelfTestReadUServer((int)equipment.OutputId, (int)equipment.Index, (int)(packageRequestV3.ScanboardAddr), (equipment as MxControllerEquipment).CabinetInfo.OutputCardID, packageRequestV3.Length);
            var re = UServerService.Instance.GetData(equipment.IpAddress, readReq);
            // A non-empty reply is decoded into Data; a string that is not valid base64 would make
            // FromBase64String throw a FormatException.
            if (!String.IsNullOrEmpty(re))
            {
                readResult.State = PackageResult.Ok;
                readResult.Data = Convert.FromBase64String(re);
            }
            else
            {
                readResult.State = PackageResult.ClientTimeout;
                readResult.Data = null;
            }

            return readResult;
        }

        public PackageResult SendBinData(IPackage package, Boolean isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false)
        {
            // This is a direct cast, so a package of another type throws InvalidCastException. The
            // payload goes out once, base64-encoded, to the first target's IpAddress with the ids
            // of all targets; true maps to Ok and false to ClientTimeout.
            PackageRequestV3 packageV3 = (PackageRequestV3)package;
            if (packageV3.DataThree == null || packageV3.DataThree.Length == 0)
            {
                DeviceLog.LogResult(PackageResult.ParameterError);
                return PackageResult.ParameterError;
            }

            PackageResult result;
            bool openResult = false;
            if (isPublicDevice)
            {
                // 当 ListMySelExEquipment   控制器个数大于等于1时，根据当前模式，下发数据
                if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoSelectedEquipment);
                    return PackageResult.NoSelectedEquipment;
                }
                else
                {
                    List<ulong> idList = new List<ulong>();
                    SelectedEquipmentManager.Instance.SelectedEquipmentList.ForEach(c => idList.Add(c.Id));
                    openResult = UServerService.Instance.MxPutBinAsyncUServer(SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress, idList, Convert.ToBase64String(packageV3.DataThree), true);
                    // The raw bool is logged here, not the mapped PackageResult.
                    DeviceLog.LogResult(openResult);
                    if (openResult)
                    {
                        result = PackageResult.Ok;
                    }
                    else
                    {
                        result = PackageResult.ClientTimeout;
                    }
                }
            }
            else
            {
                // 根据选中设备下发
                if (listEquipment == null || listEquipment.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoSelectedEquipment);
                    return PackageResult.NoSelectedEquipment;
                }

                List<ulong> idList = new List<ulong>();
                listEquipment.ForEach(c => idList.Add(c.Id));
               // Same bulk push as the shared branch, with the caller's list supplying both the IP
               // to contact (first entry) and the ids.
               openResult =  UServerService.Instance.MxPutBinAsyncUServer(listEquipment[0].IpAddress, idList, Convert.ToBase64String(packageV3.DataThree), true);
                DeviceLog.LogResult(openResult);
                if (openResult)
                {
                    result = PackageResult.Ok;
                }
                else
                {
                    result = PackageResult.ClientTimeout;
                }
            }

            return result;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="package"></param>
        /// <param name="isPublicDevice"></param>
        /// <param name="listEquipment"></param>
        /// <param name="isBroadcast"></param>
        /// <param name="clientTimeout"></param>
        /// <param name="isSingleCardBoardcast"></param>
        /// <returns></returns>
        public PackageResult SendData(IPackage package, Boolean isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000, bool isSingleCardBoardcast = false)
        {
            // Same direct cast as SendBinData. In port mode the package goes through ToBinPackage
            // to SendBinData and returns without the waits below.
            PackageRequestV3 pkgV3 = (PackageRequestV3)package;

            Stopwatch sw = Stopwatch.StartNew();
            if (SelectedEquipmentManager.Instance.IsPortMode)
            {
                PackageResult pr = SendBinData(pkgV3.ToBinPackage(), isPublicDevice, listEquipment, isBroadcast);
                pkgV3.SpendTime = sw.ElapsedMilliseconds;
                return pr;
            }

            // usedEquipment is always the first target, and it is the one whose scanner state is
            // polled after writing, even when the loop wrote to several.
            AbstractEquipment usedEquipment = null;
            PackageResult result = PackageResult.UnKown;

            if (isPublicDevice)
            {
                if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoSelectedEquipment);
                    return PackageResult.NoSelectedEquipment;
                }
                usedEquipment = SelectedEquipmentManager.Instance.SelectedEquipmentList[0];
                // Broadcast sends one write with the broadcast flag true to the first equipment,
                // and isSingleCardBoardcast plays no part in this class.
                if (SelectedEquipmentManager.Instance.IsBroadcast)
                {
                    SelfTestWriteUServer writeReq = new SelfTestWriteUServer((int)usedEquipment.OutputId, (int)usedEquipment.Index, pkgV3.ScanboardAddr, pkgV3.DataThree, true, (usedEquipment as MxControllerEquipment).CabinetInfo.OutputCardID);
                    result = UServerService.Instance.WriteData(usedEquipment.IpAddress, writeReq, clientTimeout) == true ? PackageResult.Ok : PackageResult.ClientTimeout;
                }
                else
                {
                    // Non-broadcast hands off to the private list overload, which writes to each
                    // equipment in order and stops at the first failure. Any failure becomes
                    // ClientTimeout.
                    result = SendData(SelectedEquipmentManager.Instance.SelectedEquipmentList, pkgV3, clientTimeout) == true ? PackageResult.Ok : PackageResult.ClientTimeout;
                }
            }
            else
            {
                if (listEquipment == null || listEquipment.Count == 0)
                {
                    DeviceLog.LogResult(PackageResult.NoSelectedEquipment);
                    return PackageResult.NoSelectedEquipment;
                }
                usedEquipment = listEquipment[0];
                if (isBroadcast)
                {
                    SelfTestWriteUServer writeReq = new SelfTestWriteUServer((int)usedEquipment.OutputId, (int)usedEquipment.Index, pkgV3.ScanboardAddr, pkgV3.DataThree, true, (usedEquipment as MxControllerEquipment).CabinetInfo.OutputCardID);
                    result = UServerService.Instance.WriteData(usedEquipment.IpAddress, writeReq, clientTimeout) == true ? PackageResult.Ok : PackageResult.ClientTimeout;
                }
                else
                {
                    result = SendData(listEquipment, pkgV3, clientTimeout) == true ? PackageResult.Ok : PackageResult.ClientTimeout;
                }
            }

            // The waits run after the write whatever its result: SleepTime ms, then the
            // scanner-state check, then AfterTimeout ms.
            if (pkgV3.SleepTime > 0)
            {
                Thread.Sleep(pkgV3.SleepTime);
            }

            if (pkgV3.Timeout > 0)
            {
                // Here Timeout is divided by 100 rather than 1000, and 100 and 100 are the other
                // arguments. For example, Timeout 2500 gives 2500/100 + 1 = 26.
                PollingScannerLogic.Instance.CheckOneScannerState(pkgV3.Timeout / 100 + 1, 100, 100, usedEquipment);
            }

            if (pkgV3.AfterTimeout > 0)
            {
                Thread.Sleep(pkgV3.AfterTimeout);
            }

            // SpendTime includes the post-write waits.
            pkgV3.SpendTime = sw.ElapsedMilliseconds;
            return result;
        }

        #region 【新接口】下发数据,预留接口，当前暂不使用
        /// <param name="package">数据包</param>
        /// <param name="isPublicDevice">false:指定设备下发</param>
        /// <param name="listEquipment">isPublicDevice设置为false时有效，重载SendData会根据内部公共数据下发，设为false时listEquipment必须有效</param>
        /// <param name="isBroadcast">是否广播</param>
        /// <returns></returns>
        public PackageResult SendDataNew(IPackage package, Boolean isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30000, bool isSingleCardBoardcast = false, byte deviceType = 1)
        {
            // Forwards to SendData, and deviceType is ignored.
            return SendData(package, isPublicDevice, listEquipment, isBroadcast, clientTimeout, isSingleCardBoardcast);
        }
        #endregion

        #region 发包实现==============================================================
        /// <summary>
        /// 根据控制器个数发包
        /// </summary>
        /// <param name="equips"></param>
        /// <param name="pkg"></param>
        /// <returns></returns>
        private bool SendData(List<AbstractEquipment> equips, PackageRequestV3 pkg, int clientTimeout = 0)
        {
            // Each write uses broadcast false and that equipment's own output id, index and
            // OutputCardID. An empty list returns true without writing, and clientTimeout defaults
            // to 0 when omitted, though both callers pass one.
            AbstractEquipment item;
            for (int i = 0; i < equips.Count; i++)
            {
                item = equips[i];
                SelfTestWriteUServer writeReq = new SelfTestWriteUServer((int)item.OutputId, (int)item.Index, pkg.ScanboardAddr, pkg.DataThree, false, (item as MxControllerEquipment).CabinetInfo.OutputCardID);

                // Equipment after a failed one is not written. For example, with three and the
                // first failing, only one write is attempted.
                if (!UServerService.Instance.WriteData(item.IpAddress, writeReq, clientTimeout))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
