namespace FakeFriend
{
    /// <summary>
    /// How a bot's items follow the host's. The order is the panel's toolbar order, which casts
    /// the toolbar index to this type.
    /// </summary>
    internal enum ItemMode
    {
        CopyHost,
        RandomSameTier,
        None,
    }
}
