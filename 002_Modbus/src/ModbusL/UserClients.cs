/*
 * Keeps the list of user connections and an index that marks the current one. Adding a connection
 * makes it current. Deleting by serial number resets each matching client's serial transport
 * before removing it, then points the index at the first remaining entry.
 */
using Modbus.ModbusClientNS;
using System.Collections.Generic;

namespace ModbusL
{
    public class UserClients
    {
        public List<UserClient> modbusClients = new List<UserClient>();
        int idxCurrentClient;

        public void AddClients(UserClient userClient)
        {
            modbusClients.Add(userClient);
            idxCurrentClient = modbusClients.Count - 1;
        }
        public void DeleteClient(int serialnNum)
        {
            // The loop walks a copy, so matches can be removed from the live list mid-loop; every
            // entry with that serial number goes.
            foreach (var us in new List<UserClient>(modbusClients))
                if (serialnNum == us.SerialNum)
                {
                    us.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.ResetSerial();
                    modbusClients.Remove(us);
                }
            // When the list is emptied, the index is left as it was, so GetCurrentClient then
            // returns null through its bounds check.
            if (modbusClients.Count > 0)
            {
                idxCurrentClient = 0;
            }
        }
        public UserClient GetCurrentClient()
        {
            // Out of range returns null, e.g. index 2 with only two clients.
            if (idxCurrentClient==-1|| idxCurrentClient + 1 > modbusClients.Count)
                return null;

            return modbusClients[idxCurrentClient];
        }
        public void RemoveAll()
        {
            try
            {
                foreach (var m in modbusClients)
                {
                    m.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.ResetSerial();
                }
                modbusClients.Clear();
            }
            catch { }
        }
        public int GetIdxCurrentClient()
        {
            return idxCurrentClient;
        }
        public void SetIdxCurrentClient(int newIdx)
        {
            idxCurrentClient = newIdx;
        }
    }



}
