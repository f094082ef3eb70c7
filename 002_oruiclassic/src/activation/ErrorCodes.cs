namespace activation
{
    /// <summary>
    /// Error codes that an ActException carries.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// The only code, so every ActException carries it.
        /// </summary>
        ERR_UNKNOWN_ERROR
    }
}
