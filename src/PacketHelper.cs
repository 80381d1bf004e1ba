/*
 * Builds and trims lists of PositionPacket entries used as a fixed-length history. NewPacketList
 * fills a list with one starting packet repeated size times, and TrimList drops the oldest entries
 * from the front.
 */
using System.Collections.Generic;
using UnityEngine;

public class PacketHelper
{
    
    public PacketHelper()
    {
   
    }
    public static List<PositionPacket> NewPacketList(Vector3 pos, float rot, float time, int size)
    {
            
 
        List<PositionPacket> newList = new List<PositionPacket>();
        PositionPacket posNew = new PositionPacket(pos, rot, Vector2.zero);
        for(int i = 0; i < size; i++)
        {
            newList.Add(posNew);
        }
        return newList;
    }

    public static void TrimList(List<PositionPacket> packetList, int size)
    {
        // Index 0 is treated as the oldest entry, so a list of 7 trimmed to 5 loses its first two
        // packets.
        while(packetList.Count > size) 
            packetList.RemoveAt(0);
    }
    
}                
