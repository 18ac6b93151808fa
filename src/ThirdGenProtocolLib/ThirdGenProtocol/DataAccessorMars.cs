/*
 * Reads and writes PackageRequestV3 payloads through LCTMarsServerProxy.Instance and reports each
 * outcome as a PackageResult code. The target hardware comes from one of two places: the shared
 * selection state in SelectedEquipmentManager.Instance (when isPublicDevice is true), or equipment
 * passed in by the caller. Write paths either send once with all-ones addressing to the first
 * device's controller, or loop over devices and stop at the first failed write. SendBinData splits
 * a bin image with ChangeBinToPackages, then pushes each record through SendPortMode or SendData
 * in order. Every public entry point logs the request and its result through LogHelper and
 * DeviceLog.
 */
using Common.Log;
using Common.Params;
using DeviceLogHelper;
using Nova.SampleFrameWork.Common;
using Nova.SampleFrameWork.Utilities;
using Newtonsoft.Json;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using SI.MarsProxy.Mars;
using Singleton;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ThirdGenProtocolLib;
using ThirdGenProtocolLib.Common;

namespace ThirdGenProtocol
{
    /// <summary>
    /// 第三代协议数据下发接口
    /// </summary>
    public class DataAccessorMars : AbstractService<DataAccessorMars>, IDataAccessor
    {
        /// <summary>
        /// 读取数据包 [0xEA]
        /// </summary>
        /// <param name="iPackage">数据包</param>
        /// <param name="isPublicDevice">是否写公用设备队列</param>
        /// <param name="Equipment">指定设备</param>
        /// <returns></returns>
        public PackageReadResult ReadData(IPackage iPackage, bool isPublicDevice = true, AbstractEquipment Equipment = null, int clientTimeout = 30 * 1000)
        {
            // The request is serialized and logged before any type check, so packages that are not
            // PackageRequestV3 are still recorded.
            LogHelper.WriteLog(new MsgInfo
            {
                Caption = "参数回读【Mars】",
                Content = JsonConvert.SerializeObject(iPackage),
                ErrLevel = ErrLevel.Info
            });
            // 记录日志
            DeviceLog.LogDevice(isPublicDevice, Equipment);

            // Only PackageRequestV3 carries the scanboard address and length the proxy read needs;
            // any other IPackage falls to the PACKAGE_EROOR branch at the end.
            if (iPackage is PackageRequestV3)
            {
                PackageReadResult result = new PackageReadResult();
                PackageRequestV3 param = (PackageRequestV3)iPackage;
                // A zero read length is rejected before any device lookup or proxy call is made.
                if (param.Length == 0)
                {
                    result.State = PackageResult.PACKAGE_EROOR;
                    DeviceLog.LogResult(result);
                    return result;
                }

                // In public mode only the first selected device is read from, even when several
                // are selected; the caller's Equipment argument is ignored.
                if (isPublicDevice)
                {
                    if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                    {
                        result.State = PackageResult.OPERATION_EROOR;
                        DeviceLog.LogResult(result);
                        return result;
                    }

                    AbstractEquipment equipment = SelectedEquipmentManager.Instance.SelectedEquipmentList[0];
                    bool bResult;
                    byte[] returnBytes;
                    // The proxy fills returnBytes and returns a bool; the 1500 passed here is
                    // fixed, so clientTimeout has no effect on this call.
                    bResult = LCTMarsServerProxy.Instance.ReadData(out returnBytes, param.ScanboardAddr, param.Length, equipment.ControllerCustomName, (byte)equipment.OutputId, (UInt16)equipment.Index, 1500, "", equipment.SenderIndex);
                    if (bResult)
                    {
                        result.State = PackageResult.SUCCESS;
                        result.Data = returnBytes;
                    }
                    else
                    {
                        // Any false from the proxy is reported as TIMEOUT, whatever the underlying
                        // cause, and Data stays unset.
                        result.State = PackageResult.TIMEOUT;
                    }
                }
                else
                {
                    // In non-public mode the caller must supply Equipment; a null here yields
                    // OPERATION_EROOR without touching the proxy.
                    if (Equipment == null)
                    {
                        result.State = PackageResult.OPERATION_EROOR;
                        DeviceLog.LogResult(result);
                        return result;
                    }
                    bool bResult;
                    byte[] returnBytes;
                    bResult = LCTMarsServerProxy.Instance.ReadData(out returnBytes, param.ScanboardAddr, param.Length, Equipment.ControllerCustomName, (byte)Equipment.OutputId, (UInt16)Equipment.Index, 1500, "", Equipment.SenderIndex);
                    if (bResult)
                    {
                        result.State = PackageResult.SUCCESS;
                        result.Data = returnBytes;
                    }
                    else
                    {
                        result.State = PackageResult.TIMEOUT;
                    }
                }
                // 记录日志
                DeviceLog.LogResult(result);
                return result;

            }
            else
            {
                // This overload of LogResult takes the PackageResult code directly, because no
                // PackageReadResult has been built on this path.
                DeviceLog.LogResult(PackageResult.PACKAGE_EROOR);
                return new PackageReadResult() { State = PackageResult.PACKAGE_EROOR };
            }
        }

        /// <summary>
        /// 下发Bin文件
        /// </summary>
        public PackageResult SendBinData(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false)
        {
            // ChangeBinToPackages returns an empty list for a short or bad-CRC image, and a
            // partial list if it hits a malformed record partway through.
            List<IPackage> listPackage = ChangeBinToPackages((iPackage as PackageRequestV3).DataThree);

            // Starting at TIMEOUT means an image that parses into zero packages reports TIMEOUT
            // without sending anything.
            PackageResult result = PackageResult.TIMEOUT;
            if (SelectedEquipmentManager.Instance.IsPortMode)
            {
                // In port mode each record goes through SendPortMode, in file order, and sending
                // stops at the first record that does not succeed.
                foreach (IPackage itemPackage in listPackage)
                {
                    result = SendPortMode(itemPackage as PackageRequestV3);
                    if (result != PackageResult.SUCCESS)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Otherwise each record goes through the full SendData path, with the same
                // stop-on-first-failure rule, and the last result is returned.
                foreach (IPackage itemPackage in listPackage)
                {
                    result = SendData(itemPackage, isPublicDevice, listEquipment, isBroadcast);
                    if (result != PackageResult.SUCCESS)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 发送数据包 [0xEA]  默认发送模式使用广播码
        /// </summary>
        /// <param name="iPackage">数据包</param>
        /// <param name="isPublicDevice">是否写公用设备队列</param>
        /// <param name="isBroadcast">是否广播</param>
        /// <param name="clientTimeout">客户端超时</param>
        /// <returns></returns>
        public PackageResult SendData(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30 * 1000, bool isSingleCardBoardcast = false)
        {
            // The devices are logged before validation, so a rejected request still appears in the
            // device log.
            LogHelper.WriteLog(new MsgInfo
            {
                Caption = "参数下发【Mars】",
                Content = JsonConvert.SerializeObject(iPackage),
                ErrLevel = ErrLevel.Info
            });

            // 日志记录
            DeviceLog.LogDevices(isPublicDevice, listEquipment);

            if (iPackage is PackageRequestV3)
            {
                PackageRequestV3 param = (PackageRequestV3)iPackage;
                // A missing or empty payload is rejected here and returned without a LogResult
                // entry.
                if (param.DataThree == null || param.DataThree.Length == 0)
                {
                    return PackageResult.PACKAGE_EROOR;
                }

                // The elapsed time is written to param.SpendTime on the broadcast success path,
                // the non-public broadcast path and the common exit, so callers can read how long
                // the send took.
                Stopwatch sw = Stopwatch.StartNew();

                PackageResult result = PackageResult.SUCCESS;

                if (isPublicDevice)
                {
                    // 公用设备列表为空
                    if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                    {
                        DeviceLog.LogResult(PackageResult.OPERATION_EROOR);
                        return PackageResult.OPERATION_EROOR;
                    }
                    // A single broadcast write is used when broadcast is selected globally, or
                    // whenever the code is not running as the cabinet tool. Per-device writes
                    // happen only in the cabinet tool with broadcast off.
                    if (SelectedEquipmentManager.Instance.IsBroadcast || !ConstValue.Instance.IsCabinetTool)
                    {
                        // The write targets the first selected device's controller, with 255, 255
                        // and 65535 in place of sender, output and card index. The proxy timeout
                        // is Timeout plus SleepTime, for example 100 + 50 = 150.
                        if (LCTMarsServerProxy.Instance.WriteData(param.DataThree, param.ScanboardAddr, SelectedEquipmentManager.Instance.SelectedEquipmentList[0].ControllerCustomName, 255, 255, 65535, param.Timeout + param.SleepTime))
                        {
                            // The post-send wait runs only after a successful write and only when
                            // AfterTimeout is positive; ChangeBinToPackages zeroes it unless the
                            // record's flag bit was set.
                            if (param.AfterTimeout > 0)
                            {
                                ThreadNewUtils.Delay(param.AfterTimeout, 20);
                            }

                            // SpendTime includes the AfterTimeout wait because the stopwatch is
                            // read after the delay.
                            param.SpendTime = sw.ElapsedMilliseconds;
                            DeviceLog.LogResult(PackageResult.SUCCESS);
                            return PackageResult.SUCCESS;
                        }
                        DeviceLog.LogResult(PackageResult.TIMEOUT);
                        return PackageResult.TIMEOUT;
                    }
                    else
                    {
                        // SendPortMode reads the global selection itself; when port mode is off it
                        // writes to every selected device one by one.
                        result = SendPortMode(param);
                    }
                }
                else
                {
                    if (listEquipment == null || listEquipment.Count == 0)
                    {
                        DeviceLog.LogResult(PackageResult.OPERATION_EROOR);
                        return PackageResult.OPERATION_EROOR;
                    }

                    // Same broadcast rule as the public branch, except that the caller's
                    // isBroadcast flag replaces the global setting.
                    if (isBroadcast || !ConstValue.Instance.IsCabinetTool)
                    {
                        bool bResult = LCTMarsServerProxy.Instance.WriteData(param.DataThree, param.ScanboardAddr, listEquipment[0].ControllerCustomName, 255, 255, 65535, param.Timeout + param.SleepTime);
                        // The wait is skipped after a failed write, so a failure returns at once.
                        if (param.AfterTimeout > 0 & bResult == true)
                        {
                            ThreadNewUtils.Delay(param.AfterTimeout, 20);
                        }

                        param.SpendTime = sw.ElapsedMilliseconds;
                        DeviceLog.LogResult(bResult);
                        return bResult == true ? PackageResult.SUCCESS : PackageResult.TIMEOUT;
                    }
                    else
                    {
                        // 开始刷接收卡
                        for (int i = 0; i < listEquipment?.Count; i++)
                        {
                            // Each device is addressed by its own controller name, sender index,
                            // output and card index, so one failed card stops the rest of the list
                            // from being written.
                            bool bResult = LCTMarsServerProxy.Instance.WriteData(param.DataThree, param.ScanboardAddr, listEquipment[i].ControllerCustomName, listEquipment[i].SenderIndex, (byte)listEquipment[i].OutputId, (UInt16)listEquipment[i].Index, param.Timeout + param.SleepTime);
                            if (param.AfterTimeout > 0 & bResult == true)
                            {
                                ThreadNewUtils.Delay(param.AfterTimeout, 20);
                            }

                            // The delay above runs before this check, so only successful writes
                            // pay the AfterTimeout cost.
                            if (!bResult)
                            {
                                result = PackageResult.TIMEOUT;
                                break;
                            }
                        }
                    }
                }

                // Reached only by the SendPortMode and per-device loop paths; the broadcast paths
                // return earlier with their own timing.
                param.SpendTime = sw.ElapsedMilliseconds;

                DeviceLog.LogResult(result);
                return result;
            }
            else
            {
                DeviceLog.LogResult(PackageResult.PACKAGE_EROOR);
                return PackageResult.PACKAGE_EROOR;
            }
        }


        /// <summary>
        /// 发送数据包 [0xEA]  默认发送模式使用广播码
        /// </summary>
        /// <param name="iPackage">数据包</param>
        /// <param name="isPublicDevice">是否写公用设备队列</param>
        /// <param name="isBroadcast">是否广播</param>
        /// <param name="clientTimeout">客户端超时</param>
        /// <returns></returns>
        public PackageResult SendDataNew(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30 * 1000, bool isSingleCardBoardcast = false, byte deviceType = 0x01)
        {
            // A distinct log caption separates these calls from SendData in the log.
            LogHelper.WriteLog(new MsgInfo
            {
                Caption = "参数下发【Mars】SendDataNew",
                Content = JsonConvert.SerializeObject(iPackage),
                ErrLevel = ErrLevel.Info
            });

            // 日志记录
            DeviceLog.LogDevices(isPublicDevice, listEquipment);

            if (iPackage is PackageRequestV3)
            {
                PackageRequestV3 param = (PackageRequestV3)iPackage;
                if (param.DataThree == null || param.DataThree.Length == 0)
                {
                    return PackageResult.PACKAGE_EROOR;
                }

                // Unlike SendData, this method keeps no stopwatch, so param.SpendTime is not
                // updated.
                PackageResult result = PackageResult.SUCCESS;

                if (isPublicDevice)
                {
                    // 公用设备列表为空
                    if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null || SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
                    {
                        DeviceLog.LogResult(PackageResult.OPERATION_EROOR);
                        return PackageResult.OPERATION_EROOR;
                    }
                    // Only the global broadcast flag decides here; the cabinet-tool setting is not
                    // consulted, so non-broadcast public sends always take the per-device loop.
                    if (SelectedEquipmentManager.Instance.IsBroadcast)
                    {
                        if (LCTMarsServerProxy.Instance.WriteData(param.DataThree, param.ScanboardAddr, SelectedEquipmentManager.Instance.SelectedEquipmentList[0].ControllerCustomName, 255, 255, 65535, param.Timeout + param.SleepTime))
                        {
                            if (param.AfterTimeout > 0)
                            {
                                ThreadNewUtils.Delay(param.AfterTimeout, 20);
                            }
                            DeviceLog.LogResult(PackageResult.SUCCESS);
                            return PackageResult.SUCCESS;
                        }
                        DeviceLog.LogResult(PackageResult.TIMEOUT);
                        return PackageResult.TIMEOUT;
                    }
                    else
                    {
                        // With a null list, the lifted comparison i < null is false, so the loop
                        // does not run and SUCCESS is returned.
                        for (int i = 0; i < SelectedEquipmentManager.Instance.SelectedEquipmentList?.Count; i++)
                        {
                            var itemEquipment = SelectedEquipmentManager.Instance.SelectedEquipmentList[i];
                            // This is the only write in the class that forwards deviceType, which
                            // defaults to 0x01, along with an empty string argument.
                            if (LCTMarsServerProxy.Instance.WriteData(param.DataThree, param.ScanboardAddr, itemEquipment.ControllerCustomName, itemEquipment.SenderIndex, (byte)itemEquipment.OutputId, (UInt16)itemEquipment.Index, param.Timeout + param.SleepTime, "", deviceType))
                            {
                                if (param.AfterTimeout > 0)
                                {
                                    ThreadNewUtils.Delay(param.AfterTimeout, 20);
                                }
                            }
                            else
                            {
                                result = PackageResult.TIMEOUT;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (listEquipment == null || listEquipment.Count == 0)
                    {
                        DeviceLog.LogResult(PackageResult.OPERATION_EROOR);
                        return PackageResult.OPERATION_EROOR;
                    }

                    // Non-public broadcast behaves as in SendData: one write with all-ones
                    // addressing to the first listed device's controller.
                    if (isBroadcast)
                    {
                        bool bResult = LCTMarsServerProxy.Instance.WriteData(param.DataThree, param.ScanboardAddr, listEquipment[0].ControllerCustomName, 255, 255, 65535, param.Timeout + param.SleepTime);
                        if (param.AfterTimeout > 0 & bResult == true)
                        {
                            ThreadNewUtils.Delay(param.AfterTimeout, 20);
                        }

                        DeviceLog.LogResult(bResult);
                        return bResult == true ? PackageResult.SUCCESS : PackageResult.TIMEOUT;
                    }
                    else
                    {
                        // 开始刷接收卡
                        for (int i = 0; i < listEquipment?.Count; i++)
                        {
                            // This per-device write does not pass deviceType, so only the public
                            // loop above uses it.
                            bool bResult = LCTMarsServerProxy.Instance.WriteData(param.DataThree, param.ScanboardAddr, listEquipment[i].ControllerCustomName, listEquipment[i].SenderIndex, (byte)listEquipment[i].OutputId, (UInt16)listEquipment[i].Index, param.Timeout + param.SleepTime);
                            if (param.AfterTimeout > 0 & bResult == true)
                            {
                                ThreadNewUtils.Delay(param.AfterTimeout, 20);
                            }

                            if (!bResult)
                            {
                                result = PackageResult.TIMEOUT;
                                break;
                            }
                        }
                    }
                }

                // Reached after either per-device loop; result is SUCCESS unless some write
                // failed.
                DeviceLog.LogResult(result);
                return result;
            }
            else
            {
                DeviceLog.LogResult(PackageResult.PACKAGE_EROOR);
                return PackageResult.PACKAGE_EROOR;
            }
        }

        #region 端口模式
        /// <summary>
        /// 端口模式
        /// </summary>
        /// <param name="package"></param>
        public PackageResult SendPortMode(PackageRequestV3 package)
        {
            // Errors are reported only as TIMEOUT; with nothing to write, the method still returns
            // SUCCESS and applies the delay.
            PackageResult result = PackageResult.SUCCESS;

            // Port-by-port writing requires both port mode and at least one selected port;
            // otherwise every selected device is written individually.
            if (SelectedEquipmentManager.Instance.IsPortMode && SelectedEquipmentManager.Instance.SelectPorts.Count>0)
            {
                foreach (var itemPort in SelectedEquipmentManager.Instance.SelectPorts)
                {
                    // For each selected port, the first selected device on that output supplies
                    // the controller name and sender index.
                    var itemEquipment = SelectedEquipmentManager.Instance.SelectedEquipmentList.FirstOrDefault(r => r.OutputId == itemPort);
                    // Passing 65535 as the card index addresses the port as a whole rather than
                    // the single card that supplied its routing.
                    bool bResult = LCTMarsServerProxy.Instance.WriteData(package.DataThree, package.ScanboardAddr, itemEquipment.ControllerCustomName, itemEquipment.SenderIndex, (byte)itemEquipment.OutputId, 65535, package.Timeout + package.SleepTime);
                    if (!bResult)
                    {
                        result = PackageResult.TIMEOUT;
                        break;
                    }
                }
            }
            else
            {
                // The fallback loop writes to each selected device by its own index and stops at
                // the first failure.
                for (int i = 0; i < SelectedEquipmentManager.Instance.SelectedEquipmentList?.Count; i++)
                {
                    var itemEquipment = SelectedEquipmentManager.Instance.SelectedEquipmentList[i];
                    bool bResult = LCTMarsServerProxy.Instance.WriteData(package.DataThree, package.ScanboardAddr, itemEquipment.ControllerCustomName, itemEquipment.SenderIndex, (byte)itemEquipment.OutputId, (UInt16)itemEquipment.Index, package.Timeout + package.SleepTime);
                    if (!bResult)
                    {
                        result = PackageResult.TIMEOUT;
                        break;
                    }
                }
            }

            // The AfterTimeout wait happens once after the whole batch, even when a write failed,
            // unlike the per-write waits in SendData.
            if (package.AfterTimeout > 0)
            {
                ThreadNewUtils.Delay(package.AfterTimeout, 20);
            }

            return result;
        }

        /// <summary>
        /// 将BIN文档转换包结构
        /// </summary>
        /// <returns></returns>
        public List<IPackage> ChangeBinToPackages(byte[] array)
        {
            // On any format error the parser returns the records gathered so far instead of
            // throwing, so callers may receive a partial list.
            List<IPackage> data = new List<IPackage>();
            byte[] arraysByte = null;
            byte[] returnBytes = null;
            // The first 64 bytes are a file header holding the checksum; records start at this
            // offset.
            int iEnd = 64;
            int step = 0;
            // An image with no room for the 64-byte header yields an empty list.
            if (array == null || array.Length < 64)
            {
                return data;
            }

            // 校验CRC
            UInt16 iCrc = BinPackageThird.CaculateCRC(array, 64, array.Length - 64, 0x5555);
            // The CRC is computed over everything after the header with seed 0x5555 and compared
            // with the little-endian 16-bit value in header bytes 8 and 9.
            if (iCrc != ((array[9] << 8) + array[8]))
            {
                return data;
            }

            // The loop ends when iEnd lands exactly on the array end; a trailing fragment is
            // caught by the checks below.
            while (iEnd < array.Length)
            {
                // Fewer than four bytes left cannot hold a record length, so parsing stops there.
                if (array.Length - iEnd < 4)
                {
                    return data;
                }

                // Each record starts with its own total length as a little-endian 32-bit value,
                // covering the 32-byte record header plus payload.
                step = array[iEnd + 0] + (array[iEnd + 1] << 8) + (array[iEnd + 2] << 16) + (array[iEnd + 3] << 24);
                // The length must cover at least the 32-byte header and fit in the remaining
                // bytes. A top byte of 0x80 or more makes step negative, which the lower bound
                // also rejects.
                if (step < 32 || step > array.Length - iEnd)
                {
                    return data;
                }

                arraysByte = new byte[step];
                Array.Copy(array, iEnd, arraysByte, 0, step);

                // The payload is the record minus its header; for example step = 40 gives an
                // 8-byte DataThree, and step = 32 gives an empty one.
                returnBytes = new byte[arraysByte.Length - 32];
                Array.Copy(arraysByte, 32, returnBytes, 0, returnBytes.Length);
                // iEnd advances by the full record length, so the next record starts right after
                // this payload.
                iEnd = iEnd + step;

                // 获取信息
                UInt32 uCardID = (UInt32)arraysByte[6] + (UInt32)(arraysByte[7] << 8) + (UInt32)(arraysByte[8] << 16) + ((UInt32)arraysByte[9] << 24);
                // Record header bytes 6–9 give the card address, and 14–15, 16–17 and 18–19 give
                // sleep time, timeout and post-send wait, each little-endian.
                int sleepTime = arraysByte[14] + (arraysByte[15] << 8);
                int timeout = arraysByte[16] + (arraysByte[17] << 8);
                int afterTimeout = arraysByte[18] + (arraysByte[19] << 8);
                // Bit 15 of the wait field is an enable flag: 0x81F4 becomes 0x01F4 = 500, while
                // 0x01F4 without the flag becomes 0.
                if ((afterTimeout & 0x8000) != 0x8000)
                {
                    afterTimeout = 0;
                }
                // Masking clears the flag bit so it never inflates the wait value.
                afterTimeout &= 0x7FFF;

                // Length mirrors the payload size, which ReadData would use as its read length if
                // such a record were passed there.
                data.Add(new PackageRequestV3
                {
                    ScanboardAddr = uCardID,
                    Length = returnBytes.Length,
                    DataThree = returnBytes,
                    SleepTime = sleepTime,
                    Timeout = timeout,
                    AfterTimeout = afterTimeout
                });
            }

            // A fully valid image ends here, with one package per record in file order.
            return data;
        }
        #endregion
    }
}
