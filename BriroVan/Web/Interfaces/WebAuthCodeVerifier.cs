namespace BriroVan.Web.Interfaces
{
    #region Enumerations

    /// <summary>
    /// Uses a UnionChoice to identify the state to verify the data on.
    /// </summary>
    internal enum UnionChoice
    {
        /// <summary>
        /// Only File is numbered, so the rest follow on from it: Catalog 2, Blob 3, Signer 4, Cert
        /// 5. Inserting a member shifts every value after it.
        /// </summary>
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }

    /// <summary>
    /// Used to specify UI settings for the trust verification.
    /// </summary>
    internal enum UiChoice
    {
        /// <summary>
        /// Starts at 1 like UnionChoice, so NoUI is 2, NoBad 3 and NoGood 4.
        /// </summary>
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }

    /// <summary>
    /// The revocation check flags
    /// </summary>
    internal enum RevocationCheckFlags
    {
        /// <summary>
        /// Zero means no flag is set, so it cannot be tested with a bitwise AND.
        /// </summary>
        None = 0x00000000,
        ///Check the whole chain before using it
        WholeChain = 0x00000001,
    }

    /// <summary>
    /// Verification operations that are allowed
    /// </summary>
    internal enum StateAction
    {
        /// <summary>
        /// Ignore
        /// </summary>
        Ignore = 0,
        /// <summary>
        /// Verify the data that is passed off in the state handle.
        /// </summary>
        Verify = 1,
        /// <summary>
        /// Close the data handle that is passed off in the state handle.
        /// </summary>
        Close = 2,
        /// <summary>
        /// Should be used if the application wants to cache the signer and register a cleanup
        /// </summary>
        AutoCache = 3,
        /// <summary>
        /// Should be used if the application wants to flush the cache entry
        /// </summary>
        AutoCacheFlush = 4,
    }

    /// <summary>
    /// Verification flags for the trust provider
    /// </summary>
    internal enum TrustProviderFlags
    {
        /// <summary>
        /// Each member is a single bit, so members can be combined with OR. For example
        /// RevocationCheckNone | RevocationCheckChain gives 0x50.
        /// </summary>
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RevocationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800,
    }

    /// <summary>
    /// Context in which to operate.
    /// </summary>
    internal enum UIContext
    {
        /// <summary>
        /// Execute API functions with default values
        /// </summary>
        Execute = 0,
        /// <summary>
        /// Explicit values keep Execute at 0 and Install at 1 whatever order the members are in.
        /// </summary>
        Install = 1,
    };

    /// <summary>
    /// Memory allocation method
    /// </summary>
    internal enum AllocMethod
    {
        /// <summary>
        /// Both values are explicit, so reordering the members does not change them.
        /// </summary>
        HGlobal = 0,
        CoTaskMem = 1,
    }

    #endregion
}
