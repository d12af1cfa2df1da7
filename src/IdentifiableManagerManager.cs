/*
 * Static registry of identifiable managers by ManagerId, filled as each manager initializes. Its
 * client handler passes a received id list to the manager that the message names.
 */
using MyBlocks.Networking;
using PhoenixLib.RiptideNetworking;
using System.Collections.Generic;

namespace MyBlocks
{
    public static class IdentifiableManagerManager
    {
        public static Dictionary<string, IIdentifiableManager> ManagerDictionary { get; private set; } = new Dictionary<string, IIdentifiableManager>();

        #region Networking

        [MessageHandler((ushort)ServerToClientId.IdentifiableIdList)]
        private static void ClientHandleIdentifiableIdList(Message message)
        {
            string managerId = message.GetString();

            if (string.IsNullOrEmpty(managerId)) 
                return;

            // An empty or unknown manager id returns before the id array is read, so such a
            // message is dropped.
            if (!ManagerDictionary.ContainsKey(managerId))
                return;

            string[] idList = message.GetStrings();
            ManagerDictionary[managerId].OverrideIdList(idList);
        }

        #endregion
    }
}
