// Stand-in: the receiving cards behind the LED controllers. No device can be had here, so the
// cards are one in-memory store shared by the Mars, self-test tool, cabinet API and UServer stand-ins:
// each write keeps its bytes under its controller, its target card and its address, and a read gives them back.
using ProtocalLibComomon;
using SI.ControllerNetworkLayer;
using System;
using System.Collections.Generic;
using System.Text;
using ThirdGenProtocol;
using ThirdGenProtocolLib;

namespace Stubs
{
    internal static class ReceivingCards
    {
        /// <summary>
        /// A target part that covers every value
        /// </summary>
        public const int Any = -1;

        private class CardWrite
        {
            public string Controller;
            public uint Address;
            public int Sender, Output, ScanIndex, SubCard;
            public byte[] Data;
        }

        private static readonly List<CardWrite> writes = new List<CardWrite>();

        public static bool Write(string controller, uint address, int sender, int output, int scanIndex, int subCard, byte[] data)
        {
            if (string.IsNullOrEmpty(controller) || data == null)
            {
                return false;
            }

            lock (writes)
            {
                writes.Add(new CardWrite { Controller = controller, Address = address, Sender = sender, Output = output, ScanIndex = scanIndex, SubCard = subCard, Data = (byte[])data.Clone() });
            }
            return true;
        }

        /// <summary>
        /// The first length bytes of the latest write to that address that covers the card, or null
        /// </summary>
        public static byte[] Read(string controller, uint address, int sender, int output, int scanIndex, int subCard, int length)
        {
            lock (writes)
            {
                for (int i = writes.Count - 1; i >= 0; i--)
                {
                    CardWrite w = writes[i];
                    if (w.Controller == controller && w.Address == address && Covers(w.Sender, sender) && Covers(w.Output, output) && Covers(w.ScanIndex, scanIndex) && Covers(w.SubCard, subCard))
                    {
                        if (w.Data.Length < length)
                        {
                            return null;
                        }
                        byte[] data = new byte[length];
                        Array.Copy(w.Data, data, length);
                        return data;
                    }
                }
            }
            return null;
        }

        public static bool Write(string ip, SelfTestWriteRequestCard request)
        {
            return Write(ip, request.ScanboardAddr, Any, request.IsBroadcast ? Any : request.OutputId, request.IsBroadcast ? Any : request.ScanIndex, request.SubCardID == 255 ? Any : request.SubCardID, request.Data);
        }

        public static string Read(string ip, SelfTestReadRequestCard request)
        {
            byte[] data = Read(ip, request.ScanboardAddr, Any, request.OutputId, request.ScanIndex, request.SubCardID, request.Length);
            return data == null ? null : Convert.ToBase64String(data);
        }

        /// <summary>
        /// Checks a bin page and stores each block's data at its address for every card of the controller;
        /// a controller with no address can't be reached
        /// </summary>
        public static bool PutBinPage(string ip, string binBase64)
        {
            byte[] page = Convert.FromBase64String(binBase64);
            if (page.Length < 64 || Encoding.ASCII.GetString(page, 0, 4) != "RCCB" || BitConverter.ToInt32(page, 4) != page.Length)
            {
                return false;
            }

            List<IPackage> blocks = DataAccessorMars.Instance.ChangeBinToPackages(page);
            if (blocks.Count == 0)
            {
                return false;
            }

            foreach (PackageRequestV3 block in blocks)
            {
                if (!Write(ip, block.ScanboardAddr, Any, Any, Any, Any, block.DataThree))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Covers(int written, int read)
        {
            return written == Any || written == read;
        }
    }
}
