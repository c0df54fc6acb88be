/*
 * Keeps partial datagrams keyed by acknowledgment number and feeds each new segment to its match,
 * or starts a new datagram. SeekComplete hands completed datagrams to NMConsole.DataEnqueue and
 * drops broken ones and ones older than ten minutes. Both are called once per captured segment.
 */
using System;
using System.Collections.Generic;
using PacketDotNet;
using SharpPcap;
using NetMonitor.View;
using NetMonitor.AmfFormat;

namespace NetMonitor.Network
{
    // Patialに受信したデータグラムと完成したデータグラムを管理する
    class DatagramList
    {
        public List<Datagram> PartialDatagrams = new List<Datagram>();

        public void AddSegment(TCPSegment seg)
        {
            Datagram newD = null;

            for (int i=0;i<PartialDatagrams.Count;i++)
            {
				// Ackが同じdatagramに接続
                if (PartialDatagrams[i].AcknowledgmentNumber == seg.AcknowledgmentNumber)
                {
                    newD = PartialDatagrams[i];
                    newD.AddSegment(seg);
                    newD.CheckComplete();
                    return;
                }
            }

            // 既定のDatagramに当てはまらなかった場合は新しく作る
            if (newD == null)
            {
                newD = new Datagram();
                newD.AcknowledgmentNumber = seg.AcknowledgmentNumber;
                // A datagram is kept only if its first segment has payload, so a lone empty or
                // FIN-only segment creates nothing.
                if (newD.AddSegment(seg))
                {
                    newD.CheckComplete();
                    PartialDatagrams.Add(newD);
                }
            }
        }

        /// <summary>
        /// Partialの中から、完了もしくは破損を調べ、
        /// 完成だったら、完了リストに移し、
        /// 破損だったら、完了リストから抹消する
        /// </summary>
        public void SeekComplete()
        {
            Datagram partialData = null;
            for (int i = 0; i < PartialDatagrams.Count; i++)
            {
                partialData = PartialDatagrams[i];
                partialData.CheckComplete();
                if (partialData.IsCompleted)
                {
                    PartialDatagrams.Remove(partialData);
                    NMConsole.DataEnqueue(partialData);
                    // Stepping back after a removal keeps the next datagram from being skipped.
                    i--;
                }
                else if (partialData.Time < DateTime.Now - TimeSpan.FromMinutes(10))
                {
                    partialData.IsBroken = true;
                }
                // Also removes datagrams that CheckComplete itself marked broken, for example
                // after a decode failure.
                if (partialData.IsBroken)
                {
                    PartialDatagrams.Remove(partialData);
                    i--;
                }
            }
        }
    }

}
