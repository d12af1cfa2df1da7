/*
 * Generic base for singleton registries of identifiable items. Items are kept both in an ordered
 * list, whose positions are their indexes, and in a dictionary keyed by identifier string. On
 * initialization each manager adds itself to IdentifiableManagerManager under its ManagerId. The
 * server writes a manager's ordered identifier list into a message, and a client that receives it
 * reorders its own list to match, so indexes agree on both sides.
 */
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;
using MyBlocks.Networking;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyBlocks
{
    public abstract class IdentifiableManager<Manager, T> : Singleton<Manager>, IIdentifiableManager
        where Manager : IdentifiableManager<Manager, T>, new() where T : class, IIdentifiable
    {
        public List<T> ItemList { get; protected set; } = new List<T>();
        public Dictionary<string, T> ItemDictionary { get; protected set; } = new Dictionary<string, T>();

        public abstract string ManagerId { get; }
        public abstract string ItemDescriptor { get; }

        #region Public Methods

        protected override void Initialize()
        {
            base.Initialize();

            // Dictionary.Add throws if another manager has already used this ManagerId.
            IdentifiableManagerManager.ManagerDictionary.Add(ManagerId, this);
        }

        public void Clear()
        {
            ItemList.Clear();
            ItemDictionary.Clear();
        }

        public T GetItem(int index)
        {
            if (index < 0 || index >= ItemList.Count)
                return null;

            return ItemList[index];
        }

        public T GetItem(string id)
        {
            if (!ItemDictionary.TryGetValue(id, out var item)) {
                Debug.LogWarning("Could not find " + ItemDescriptor + " with id '" + id + "'");
                return null;
            }

            return item;
        }

        /// <summary>
        /// Registers an item in this manager.
        /// </summary>
        public virtual IIdentifiable Register(T item)
        {
            // The index is the count before adding, so it equals the item's list position: the
            // third registered item gets index 2.
            int nextIndex = ItemList.Count;

            item.SetIndex(nextIndex);
            ItemList.Add(item);
            // A repeated identifier replaces the dictionary entry, but both items stay in the
            // list.
            ItemDictionary[item.Identifier.ToString()] = item;

            Debug.Log($"[{ManagerId}] Registered Item: {item.Identifier} [{item.Index}]");
            return item;
        }

        /// <summary>
        /// Called after all items were loaded in this manager.
        /// </summary>
        public virtual void OnAllItemsLoaded()
        {
        }

        public void SendIdListToClient(ushort toClient)
        {
            ServerSendIdentifiableIdList(this, toClient);
        }

        public Message PrepareIdListMessage()
        {
            return ServerPrepareIdentifiableIdList(this);
        }

        public void OverrideIdList(string[] idList)
        {
            // A null or empty list leaves the current order untouched.
            if (idList == null || idList.Length == 0) {
                Debug.LogWarning("No " + ItemDescriptor + " list received by the server!");
                return;
            }

            string str = "Received " + ItemDescriptor + " List: ";
            for (int i = 0; i < idList.Length; i++) {
                str += $"\n#{i}: {idList[i]}";
            }

            Debug.Log(str);

            // Only the list is rebuilt. The dictionary still holds every registered item and is
            // what maps each received id back to an item.
            ItemList.Clear();

            for (int i = 0; i < idList.Length; i++) {
                T item = GetItem(idList[i]);
                // An id unknown on this side logs a warning in GetItem and adds null, which keeps
                // later positions aligned with the server's indexes.
                item?.SetIndex(i);

                ItemList.Add(item);
            }
        }

        #endregion

        #region Networking

        private static void ServerSendIdentifiableIdList(IdentifiableManager<Manager, T> manager, ushort toClient)
        {
            Message message = ServerPrepareIdentifiableIdList(manager);
            Server.Instance.Send(message, toClient);
        }

        private static Message ServerPrepareIdentifiableIdList(IdentifiableManager<Manager, T> manager)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.IdentifiableIdList);

            message.Add(manager.ManagerId);
            // The manager id comes first, then the identifiers in list order;
            // ClientHandleIdentifiableIdList reads them back in the same order.
            message.Add(manager.ItemList.Select(x => x.Identifier.ToString()).ToArray());

            return message;
        }

        #endregion
    }
}
