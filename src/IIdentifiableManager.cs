namespace MyBlocks
{
    /// <summary>
    /// What ModLoader, the id list handler and the server's login call on every registry.
    /// </summary>
    public interface IIdentifiableManager
    {
        void Clear();
        void OnAllItemsLoaded();
        void OverrideIdList(string[] idList);
        void SendIdListToClient(ushort toClient);
    }
}
